/*
 * Plays music on two AudioSource channels that crossfade, and plays sound effects on AudioSources
 * added at runtime. ChangeSong starts a new song on whichever channel is idle and starts the
 * FadeOut coroutine on the other. FadeOut lowers a channel's volume over one second, then stops it
 * and restores the stored music volume. AddSfx adds one AudioSource component per effect, and
 * Update destroys each one once it stops playing. Volumes come from PlayerPrefs and default to
 * 0.5.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioControlScript : MonoBehaviour
{
    private AudioSource audioSource1;
	private AudioSource audioSource2;

    public List<AudioClip> allSongs;
    public List<AudioSource> sfxSources;
    public List<AudioClip> allSfxs;

	// Start is called before the first frame update
	public void Start()
    {
		AudioSource[] sources = GetComponents<AudioSource>();
		// The first two AudioSource components on the object become the music channels, so the
		// object needs at least two before Start runs.
		audioSource1 = sources[0];
		audioSource2 = sources[1];

		sfxSources = new List<AudioSource>();
    }

    // Update is called once per frame
    public void Update()
    {
        // Remove finished sources
        for (int i = sfxSources.Count-1; i >= 0; i--)
        {
            // The loop runs backward so that RemoveAt does not shift entries that have not been
            // checked yet.
            if (!sfxSources[i].isPlaying)
            {
                Destroy(sfxSources[i]);
                sfxSources.RemoveAt(i);
            }
        }
    }

    public void SetVolume()
    {
        float musicVolumeValue = 0.5f;
        if (PlayerPrefs.HasKey("MusicVolume"))
        {
			musicVolumeValue = PlayerPrefs.GetFloat("MusicVolume");
		}

		audioSource2.volume = musicVolumeValue;
		audioSource1.volume = musicVolumeValue;
	}

    public void ChangeSong(SONG index, bool loop=false)
    {
		float musicVolumeValue = 0.5f;
		if (PlayerPrefs.HasKey("MusicVolume"))
		{
			musicVolumeValue = PlayerPrefs.GetFloat("MusicVolume");
		}

		// NONE fades out each channel that is playing and clears the clip of each idle one.
		if (index == SONG.NONE) 
        {
            if (audioSource1.isPlaying)
            {
				StartCoroutine(FadeOut(1));
			}
            else
            {
				audioSource1.clip = null;
			}

            if (audioSource2.isPlaying)
            {
				StartCoroutine(FadeOut(2));
			}
            else
            {
				audioSource2.clip = null;
			}

        }
		else if (audioSource1.clip == allSongs[(int)index] && audioSource1.isPlaying)
		{
			return;
		}
		else if (audioSource2.clip == allSongs[(int)index] && audioSource2.isPlaying)
		{
			return;
		}
		else if (!audioSource1.isPlaying && !audioSource2.isPlaying)
        {
			audioSource1.clip = allSongs[(int)index];
			audioSource1.volume = musicVolumeValue;
			audioSource1.loop = loop;
			audioSource1.Play();
		}
		else if (audioSource1.isPlaying)
        {
			audioSource2.clip = allSongs[(int)index];
			audioSource2.volume = musicVolumeValue;
			audioSource2.loop = loop;
			audioSource2.Play();

			StartCoroutine(FadeOut(1));
		}
		else if (audioSource2.isPlaying)
		{
			audioSource1.clip = allSongs[(int)index];
			audioSource1.volume = musicVolumeValue;
			audioSource1.loop = loop;
			audioSource1.Play();

			StartCoroutine(FadeOut(2));
		}
        else
        {
            Debug.Log("Both channels are playing???");
        }
    }

	public void FadeOut()
	{
		StartCoroutine(FadeOut(1));
		StartCoroutine(FadeOut(2));
	}

	public IEnumerator FadeOut(int channel)
    {
		AudioSource currentSource = audioSource1;
		if (channel == 2) currentSource = audioSource2;
		
        float musicVolumeValue = 0.5f;
		if (PlayerPrefs.HasKey("MusicVolume"))
		{
			musicVolumeValue = PlayerPrefs.GetFloat("MusicVolume");
		}

        if (currentSource.clip == null)
        {
            currentSource.Stop();
            currentSource.volume = musicVolumeValue;
            yield break;
        }
        else
        {
			float FadeTime = 1f;
			float startVolume = currentSource.volume;
			AudioClip fadingClip = currentSource.clip;

            // A song that ChangeSong starts on this channel meanwhile ends the fade and is left playing.
            while (currentSource.volume > 0 && currentSource.clip == fadingClip)
			{
				// The volume drops linearly. For example, with a start volume of 0.5 at 60 fps,
				// each frame takes about 0.0083, which reaches 0 after about one second.
				currentSource.volume -= startVolume * Time.deltaTime / FadeTime;
				yield return null;
			}
            // The clip was replaced during the fade, so the new song is left alone.
            if (currentSource.clip != fadingClip) yield break;

            currentSource.clip = null;
			currentSource.Stop();
			// The volume is restored so the channel is ready for its next song.
			currentSource.volume = musicVolumeValue;
            yield break;
		}
    }

    public void AddSfx(SFX index, bool variation, Vector3 position)
	{
        // Skips the SFX zero value and any value from ENDSFX up.
        if (index > 0 && index < SFX.ENDSFX)
        {
            bool create = true;
            for (int i = sfxSources.Count-1; i >= 0; i--)
            {
                // Any source already playing this clip for under 0.1 seconds blocks a new one, so
                // rapid repeats of the same effect are merged.
                if (sfxSources[i].clip == allSfxs[(int)index] && sfxSources[i].time < 0.1f)
                {
                    create = false;
                }
            }

            if (create)
            {
                float sfxVolumeValue = 0.5f;
                if (PlayerPrefs.HasKey("SFXVolume"))
                {
                    sfxVolumeValue = PlayerPrefs.GetFloat("SFXVolume");
                }

                AudioSource source = gameObject.AddComponent<AudioSource>();
                source.volume = sfxVolumeValue;
                if (variation)
                {
                    // With variation, the pitch varies by up to 5 percent either way.
                    source.pitch = Random.Range(0.95f, 1.05f);
                }

                source.clip = allSfxs[(int)index];
                source.Play();
                sfxSources.Add(source);
            }
        }
	}

}
