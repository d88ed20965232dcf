/*
 * Keeps one option group visible for the chosen play format and stores the choice under
 * "PlayFormat". For the replay format it lists replay files from the history folder, newest first,
 * in a dropdown. ChangeReplay then shows the chosen game and its creation time and shows
 * replayPlayer1Toggle only for server replays.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class FormatOptionScript : MonoBehaviour
{
    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;
    public Dropdown formatDropdown;
    public List<GameObject> formatOptionGroups;

	public Dropdown replayDropdown;
    public Text replayText;
	/// <summary>
	/// Maps each dropdown label to its file's full path; the placeholder maps to an empty path.
	/// </summary>
	public Dictionary<string, string> fileList;

    public void Init(int formatValue)
	{
		fileList = new Dictionary<string, string>();
        formatDropdown.value = formatValue;
        formatDropdown.RefreshShownValue();

        OnFormatChange();
	}

    // Change Formats
    public void OnFormatChange()
    {
        int val = formatDropdown.value;
        for (int i=0;i<formatOptionGroups.Count;i+=1)
		{
            formatOptionGroups[i].SetActive(false);
		}

		// Entering replay mode hides replayPlayer1Toggle until a server replay is picked.
		if (val == (int)GAMEFORMAT.REPLAY)
		{
			GetReplays();
			gc.playScreen.GetComponent<PlayGameScript>().replayPlayer1Toggle.gameObject.SetActive(false);
		}

		// Value n shows group n-1, so value 0 shows no group.
		if (val > 0)
        	formatOptionGroups[val-1].SetActive(true);

		PlayerPrefs.SetInt("PlayFormat", val);
    }

	// Change Replays
	public void GetReplays()
	{
		string replayPath = Application.persistentDataPath + "/history";

		// CreateDirectory returns the folder even if it already exists, so the listing always has
		// a folder to read.
		DirectoryInfo d = Directory.CreateDirectory(replayPath);
		FileInfo[] Files = d.GetFiles("*.*");
		List<string> strOptions = new List<string>();
		fileList.Clear();
		strOptions.Clear();

		fileList.Add("Select a game...", "");
		strOptions.Add("Select a game...");
		
		// Sort by recency
		List<FileInfo> sortedFiles = (from file in Files orderby file.CreationTime descending select file).ToList();
		foreach (FileInfo file in sortedFiles)
		{
			// Only names with exactly one dot and the extension replay, partial or final are
			// listed.
			string[] arrTemp = file.Name.Split('.');
			if (arrTemp.Length != 2)
				continue;

			if( arrTemp[1] != "replay" &&
				arrTemp[1] != "partial" &&
				arrTemp[1] != "final")
				continue;

			// "A;B.replay" is labelled "Game #B by A", while a name without ";" such as "X.final"
			// is labelled "Server X".
			string[] gameTemp = arrTemp[0].Split(';');
			string playerName = "UNK";
			string strText = "Game ";
			if (gameTemp.Length == 2)
			{
				playerName = gameTemp[1];
				strText = "Game #" + playerName + " by " + gameTemp[0];
			}
			else
			{
				playerName = gameTemp[0];
				strText = "Server " + playerName;
			}

			// Files are newest first, so when two files give the same label only the newest is
			// kept.
			if (!strOptions.Contains(strText))
			{
				fileList.Add(strText, file.FullName);
				strOptions.Add(strText);
			}
		}

		replayDropdown.ClearOptions();
		replayDropdown.AddOptions(strOptions);
		replayDropdown.value = 0;
		replayText.text = "";
	}

	public void ChangeReplay()
	{
		// The placeholder or an empty label clears the details and hides the toggle.
		string selTxt = replayDropdown.options[replayDropdown.value].text;
		if (selTxt == "Select a game..." || selTxt == "")
		{
			replayText.text = "";
			gc.playScreen.GetComponent<PlayGameScript>().replayPlayer1Toggle.gameObject.SetActive(false);
			return;
		}

		FileInfo selFile = new FileInfo(fileList[selTxt]);
		System.DateTime dt = File.GetCreationTime(selFile.FullName);

		string logText = "";
		logText += selTxt + "\n";
		logText += "Played on " + dt.ToString() + "\n";
		replayText.text = logText;
		
		if (selTxt.StartsWith("Server"))
		{
			gc.playScreen.GetComponent<PlayGameScript>().replayPlayer1Toggle.gameObject.SetActive(true);
		}
		else
		{
			gc.playScreen.GetComponent<PlayGameScript>().replayPlayer1Toggle.gameObject.SetActive(false);
		}
	}

	public void ClearReplays()
	{
		string replayPath = Application.persistentDataPath + "/history";
		DirectoryInfo d = new DirectoryInfo(replayPath);
		// Only *.replay files are deleted; partial and final files stay and appear again after the
		// refresh.
		FileInfo[] Files = d.GetFiles("*.replay");

		Debug.Log("Delete all the replays...");

		foreach (FileInfo file in Files)
		{
			if (File.Exists(file.FullName))
				File.Delete(file.FullName);
		}

		GetReplays();
	}
}
