/*
 * Animates a RawImage on the same object by stepping through frames every 0.1 seconds and wrapping
 * back to the first; frames needs at least one texture.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpinnerScript : MonoBehaviour {

    public List<Texture> frames;
    private int currentFrame;

    RawImage target;
    private float timer;
    private float maxTime;

	// Use this for initialization
	void Start () {
        target = GetComponent<RawImage>();
        target.texture = frames[0];
        currentFrame = 0;
        maxTime = 0.1f;
        // The timer starts full, so the first step comes 0.1 seconds after Start.
        timer = maxTime;
	}
	
	// Update is called once per frame
	void Update () {
        timer -= Time.deltaTime;
        if(timer <= 0)
        {
            timer = maxTime;
            ++currentFrame;
            if(currentFrame >= frames.Count)
            {
                currentFrame = 0;
            }
            target.texture = frames[currentFrame];
        }
    }
}
