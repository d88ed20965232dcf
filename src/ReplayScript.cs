/*
 * Plays back a recorded game log by turning it into timed steps and handing each step's command to
 * game.ReceiveServerMessage as if it came from the server. Init reads the file, can take player
 * identities from a server header, and builds replaySteps, each holding its delay since the step
 * before. Update moves gameTimer on each frame, and ExecuteStep sends the current step once its
 * delay has passed. OnTimeChange reads the slider and either runs steps forward to that time or
 * rebuilds the game from step zero. Close puts back the player ID and name saved in Init.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Serialization;

/// <summary>
/// One replayable message; time is the delay after the previous kept step, in seconds for client
/// logs and in server timestamp units divided by a million for server logs.
/// </summary>
public class ReplayStep {
	public long time;
	public bool input;
	public MSG command;
}

public class ReplayScript : MonoBehaviour {
	
	[FormerlySerializedAs("gameController")]public GameControllerScript gc = null;
	public GameScript game = null;

	/// <summary>
	/// Init saves the local identity here because replay playback overwrites gc.playerID and
	/// gc.playerName, and Close restores them.
	/// </summary>
	public uint ORIGINALPLAYERID = 0;
	public string ORIGINALPLAYERNAME;
	
	public List<ReplayStep> replaySteps = null;
	/// <summary>
	/// Index of the next step to send; it equals replaySteps.Count once playback has finished.
	/// </summary>
	public int replayStep = 0;
	public bool play = false;
	public bool suspend = false;

	/// <summary>
	/// A step is sent once gameTimer minus lastGameTimer reaches the step's time; lastGameTimer is
	/// then moved up to gameTimer.
	/// </summary>
	public float lastGameTimer = 0f;
	public float gameTimer = 0f;
	public float nextGameTimer = 0f;

	public Slider timeSlider = null;
	public Text currentTimeText = null;
	public Text endTimeText = null;

	/// <summary>
	/// Scales Time.deltaTime in ExecuteStep; OnForward cycles it through 1, 2 and 4.
	/// </summary>
	public float multiplier;
	public Text multiplierText = null;
	public Image playButton = null;
	public Sprite playSprite = null;
	public Sprite pauseSprite = null;
	/// <summary>
	/// Set when the first line contains "#SERVERGAME"; isServerP1 then chooses whether the P1 or
	/// the P2 side is replayed as the local player.
	/// </summary>
	public bool isServerReplay = false;
	public bool isServerP1 = true;

	public void Init(string replayFile) {
		ORIGINALPLAYERID = gc.playerID;
		ORIGINALPLAYERNAME = gc.playerName;
		
		string data = "";
		
		using (StreamReader sr = new StreamReader(replayFile)) {
			data = sr.ReadToEnd();
			sr.Close();
		}
		
		// An empty file returns before the game or any replay state is reset.
		if (data == "") return;

		isServerP1 = gc.playScreen.GetComponent<PlayGameScript>().replayPlayer1Toggle.isOn;

		// GetLine is used here and in the loop below as giving the first line in [0] and the rest
		// of the text in [1].
		string[] lines = GameControllerScript.GetLine(data);
		if (lines.Length != 0) {
			string[] formatLine = lines[0].Split(new char[] { ';' });
			if(lines[0].Contains("#SERVERGAME")) {
				isServerReplay = true;
				Debug.Log("Replay: This is a server replay " + lines[0]);
				// Header fields 2 to 5 are P1 id, P1 name, P2 id and P2 name; the chosen side
				// becomes the local player and the other becomes the opponent.
				if(isServerP1) {
					gc.playerID = uint.Parse(formatLine[2]);
					gc.playerName = formatLine[3];
					gc.game.opponentID = uint.Parse(formatLine[4]);
					gc.game.opponentName = formatLine[5];
					gc.game.opponentScript.UpdatePlayerName(gc.game.opponentName);
				} else {
					gc.game.opponentID = uint.Parse(formatLine[2]);
					gc.game.opponentName = formatLine[3];
					gc.game.opponentScript.UpdatePlayerName(gc.game.opponentName);

					gc.playerID = uint.Parse(formatLine[4]);
					gc.playerName = formatLine[5];
				}
				
				// Only a server log drops its header line here; in a client log the first line is
				// already a step.
				data = lines [1];
			}
		}
		
		game.Init(true);
		
		multiplierText.text = "";
		multiplier = 1f;
		play = false;
		suspend = false;
		playButton.sprite = playSprite;
		
		lastGameTimer = 0f;
		gameTimer = 0f;
		nextGameTimer = 0f;
		
		replayStep = 0;
		replaySteps = new List<ReplayStep>();
		
		long lastTime = 0;
		long trueTimer = 0;
		
		while (data != "") {
			lines = GameControllerScript.GetLine(data);
			if (lines.Length != 0) {
				
				string[] formatLine = lines[0].Split(new char[] { ';' });
				if(isServerReplay) {
					// Server lines carry the side in field 2, and lines from the side not being
					// replayed are passed over without being parsed.
					if((isServerP1 && formatLine[2] == "P2") || (!isServerP1 && formatLine[2] == "P1")) {
						data = lines [1];
						continue;
					}
				}
				ReplayStep step = new ReplayStep();
				
				long newFormatedTimer = 0;
				
				if(isServerReplay) {
					// Server timestamps are divided by a million and truncated, so 5,300,000
					// becomes 5.
					newFormatedTimer = (int)(long.Parse(formatLine[0])/1000000.0f);
					step.time = newFormatedTimer - lastTime;
				} else {
					string[] timeString = formatLine[0].Split(new char[] { ':' });
					long minut = long.Parse(timeString[0]);
					long seconde = long.Parse(timeString[1]);
					// Client times are "mm:ss", so "02:15" becomes 135 seconds.
					newFormatedTimer = minut * 60 + seconde;
					step.time = newFormatedTimer - lastTime;
				}
				
				// A time earlier than the last kept step gives a zero delay and leaves lastTime
				// unchanged.
				if(step.time < 0) {
					newFormatedTimer = lastTime;
					step.time = 0;
				}
				
				// Until a step has been kept, every line gets a zero delay, so the first kept step
				// fires at once.
				if(replaySteps.Count == 0) {
					newFormatedTimer = 0;
					step.time = 0;
				}

				if(isServerReplay) {
					step.input = formatLine[1]=="Out"?true:false;
				} else {
					step.input = formatLine[1]=="Input"?true:false;
				}
				string headerString = "";

				if(isServerReplay) {
					// The header prefix is rebuilt from its fields so that the JSON after it can
					// be cut out by length, even when the JSON itself contains ';'.
					headerString = formatLine[0]+";"+formatLine[1]+";"+formatLine[2]+";"+formatLine[3]+";";
				} else {
					headerString = formatLine[0]+";"+formatLine[1]+";";
				}

				RMSG[] rmcmd = JsonHelper.FromJson<RMSG>(lines [0].Substring(headerString.Length));
				
				MSG cmd = new MSG();
				// The message id string must match a MSGID name; Enum.Parse throws on any other
				// name.
				cmd.msgId = (MSGID)System.Enum.Parse(typeof(MSGID), rmcmd[0].msgId);
				cmd.args = rmcmd[0].args;
				cmd.expected = new List<MSGID>();
				step.command = cmd;
				
				// Only input lines other than STACKSTEP are kept. trueTimer adds up their delays
				// to give the replay's length.
				if(step.input) {
					if(step.command.msgId != MSGID.STACKSTEP) {
						lastTime = newFormatedTimer;
						trueTimer += step.time;
						replaySteps.Add(step);
					}
				}
			}
			data = lines [1];
		}
		// The extra unit lets the slider go past the last step. OnTimeChange needs a strict
		// excess, so with delays 0, 3 and 2 a maximum of 5 would never send the last step, but 6
		// does.
		trueTimer = trueTimer + 1;
		
		timeSlider.value = 0;
		timeSlider.maxValue = trueTimer;
		currentTimeText.text = "00:00";
		endTimeText.text = gc.FormatTime (trueTimer);
		play = true;
		playButton.sprite = pauseSprite;
	}

	/// <summary>
	/// Stops playback, destroys the replayed game, restores the saved identity and goes back to the
	/// play screen.
	/// </summary>
	public void Close() {
		play = false;
		gameObject.SetActive (false);
		game.DestroyGame ();

		gc.audioControl.FadeOut();
		gc.playerID = ORIGINALPLAYERID;
		gc.playerName = ORIGINALPLAYERNAME;
		game.gameId = 0;
		
		game.playerScript.UpdatePlayerName(gc.playerName);
		game.opponentName = "";
		game.uiCamera.GetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>().renderPostProcessing = true;
		
		gc.gameScreen.SetActive (false);
		gc.backgroundGameUI.SetActive (false);
		gc.gameView.SetActive (false);
		game.canvasScaler.scaleFactor = game.sceneScale = 1;
		gc.playScreen.SetActive (true);
	}

	public void OnPlay() {
		if (play) {
			play = false;
			playButton.sprite = playSprite;
		} else {
			play = true;
			playButton.sprite = pauseSprite;
		}
	}

	/// <summary>
	/// Sends steps one after another until the next READY step. It does nothing while paused or
	/// before the first step has been sent.
	/// </summary>
	public void OnSkip() {
		// Limits the loop to the remaining step count plus one.
		int safeguard = replaySteps.Count-replayStep;
		while (play && replayStep > 0 && replayStep < replaySteps.Count && replaySteps[replayStep].command.msgId != MSGID.READY) {
			// Sets gameTimer so that the time since the last step equals this step's delay, and
			// ExecuteStep's own time increment then makes it fire. With lastGameTimer 10,
			// gameTimer 11 and delay 3, gameTimer becomes 13.
			gameTimer += replaySteps[replayStep].time - (gameTimer - lastGameTimer);

			ExecuteStep(replayStep);
			safeguard--;
			if(safeguard < 0) break;
		}
		game.BGMouseDown();
	}

	public void OnForward() {
		if (multiplier == 1) {
			multiplier = 2;
			multiplierText.text = "2x";
		} else if (multiplier == 2) {
			multiplier = 4;
			multiplierText.text = "4x";
		} else {
			multiplier = 1;
			multiplierText.text = "";
		}
	}

	public void Update() {
		// suspend is raised while the slider value is written, so OnTimeChange returns at once if
		// it runs during that write.
		suspend = true;
		timeSlider.value = gameTimer;
		currentTimeText.text = gc.FormatTime (gameTimer);
		suspend = false;

		if (play) {
			ExecuteStep(replayStep);
		}
	}
	
	/// <summary>
	/// Runs once per frame for the same step until that step's delay has passed. Past the end of
	/// the list it pauses playback.
	/// </summary>
	public void ExecuteStep(int step){
		if (step < replaySteps.Count) {

			// GAMESTART args carry the IDs and names; once applied, args are cut down to the first
			// player's id alone.
			if (replaySteps [step].command.msgId == MSGID.GAMESTART) {
				string[] argParts = replaySteps [step].command.args.Split (new char[] {
					';'
				});

				if (argParts.Length > 1) {
					string firstPlayerId = argParts [0];
					// GAMESTART args hold first player id, game id, local id, local name, opponent
					// id and opponent name, in that order.
					game.gameId = uint.Parse (argParts [1]);
					
					gc.playerID = uint.Parse (argParts [2]);
					gc.playerName = argParts [3];
					game.playerScript.UpdatePlayerName(gc.playerName);

					
					game.opponentID = uint.Parse (argParts [4]);
					game.opponentName = argParts [5];
					game.opponentScript.UpdatePlayerName(game.opponentName);

					// Once trimmed, the args split into a single part. The identity setup
					// therefore does not run again on later frames for this step or after a rewind
					// resets replayStep.
					replaySteps [step].command.args = firstPlayerId;
				}
			}
			
			gameTimer += Time.deltaTime * multiplier;

			// The step is sent on the first frame on which the accumulated time reaches its delay,
			// so any time beyond the delay is not carried over to the next step.
			if (gameTimer - lastGameTimer >= replaySteps [step].time) {
				lastGameTimer = gameTimer;

				game.ReceiveServerMessage (replaySteps [step].command);


				
				replayStep++;
				
				if (replayStep < replaySteps.Count) {
					nextGameTimer = gameTimer + replaySteps [replayStep].time;
				} else {
					nextGameTimer = gameTimer;
				}
			}
		} else {
			play = false;
			playButton.sprite = playSprite;
		}
	}

	public void OnTimeChange() {
		if (suspend) return;
		
		float newTime = timeSlider.value;
		
		// Steps already sent cannot be undone, so a backward move destroys the game and replays
		// from zero up to the new time.
		if (newTime < gameTimer) {
			lastGameTimer = 0;
			nextGameTimer = 0;
			gameTimer = 0;
			
			replayStep = 0;
			
			game.DestroyGame();
			game.endGamePopup.SetActive(false);
			play = true;
			playButton.sprite = pauseSprite;
		}
		if (replayStep >= replaySteps.Count)
			return;
		// Every step whose delay ends before the slider position is sent at once, in order.
		while ((newTime - lastGameTimer) > replaySteps[replayStep].time) {
			// This lines gameTimer up exactly on the step's scheduled time, the same way OnSkip
			// does.
			gameTimer += replaySteps[replayStep].time - (gameTimer - lastGameTimer);
			lastGameTimer = gameTimer;
			
			game.ReceiveServerMessage(replaySteps[replayStep].command);
			
			replayStep++;
			
			if (replayStep < replaySteps.Count) {
				nextGameTimer = gameTimer + replaySteps[replayStep].time;
			} else {
				nextGameTimer = gameTimer;
			}
			
			if (replayStep >= replaySteps.Count)
				break;
		}
		
		game.BGMouseDown();
	}
}
