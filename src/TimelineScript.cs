/*
 * Drives the turn timeline HUD every frame from three values set from outside: whether the local
 * player is active, whether they hold priority, and the current phase. Priority and the current
 * message decide whether the pass button shows and what it says, and the turn animators get a
 * PlayerTurn flag. The phase picks a segment on two fill bars: the cursor jumps to the start of
 * the phase's segment while the current bar eases toward its end. phasePositions must hold at
 * least nine values, indices 0 to 8.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TimelineScript : MonoBehaviour
{
    
    public GameScript game;

    // references to the timeline GameObjects
    public Image timelineCursor;
    public Image timelineCurrent;
    
    public Animator playerTurnHighlight;
    public Animator playerTurnIcon;
    public Animator opponentTurnHighlight;
    public Animator opponentTurnIcon;

    /// <summary>
    /// Index 0 is the icon texture while the player is active, index 1 while the opponent is.
    /// </summary>
    public List<Texture> timelineSprites;
    public RawImage phaseIcons;

    // relative position of the icons in the timeline, translated into UI rect
    public List<float> phasePositions;
    public Text phaseText;
    public Text passButtonText;

    // references to GameState values except in phase we add base phase: leading turn position, before first phase, and end phase: full bar
    public bool playerActive;
    public bool playerPriority;
    public PHASEID currentPhase;

    /// <summary>
    /// Starts as the player's turn with priority at TURNSTART, hides the pass button, clears the
    /// label and sets both bars to the first position.
    /// </summary>
    public void Start()
    {
        playerActive = true;
        playerPriority = true;
        currentPhase = PHASEID.TURNSTART;

        game.passButton.SetActive(false);

        timelineCursor.fillAmount = phasePositions[0];
        timelineCurrent.fillAmount = phasePositions[0];
        phaseText.text = "";
    }

    /// <summary>
    /// Recomputes the whole HUD every frame, so a change to playerActive, playerPriority or
    /// currentPhase shows on the next frame.
    /// </summary>
    public void Update()
    {
        // player icon and background according to turn
        if (playerActive && phaseIcons.texture != timelineSprites[0])
        {
            phaseIcons.texture = timelineSprites[0];
        }
        else if (!playerActive && phaseIcons.texture != timelineSprites[1])
        {
            phaseIcons.texture = timelineSprites[1];
        }


        // Easing factor. At 60 fps it is about 0.17, so the bar closes about a sixth of the
        // remaining gap each frame. Mathf.Lerp clamps it to 1 on frames longer than 0.1 s.
        float lerpamount = Time.deltaTime * 10f;

        // if the player has priority, then display the "priority button"
        if (playerPriority)
        {
            // Option 1 : Display the pass priority
            if (game.currentMsg.msgId == MSGID.TAKEACTION || (game.currentMsg.msgId == MSGID.PICKATTACKERS) || (game.stepByStep && game.currentMsg.msgId == MSGID.STACKSTEP))
            {
                // In step-by-step mode, a stack step request labels the button Step, ahead of any
                // phase label.
                if (game.stepByStep && game.currentMsg.msgId == MSGID.STACKSTEP)
                {
                    passButtonText.text = "Step";
                }
                else
                {
                    // Phase Specific button names
                    if (game.nPasses == 1)
                    {
                        // When nPasses is 1, the label names where passing leads. This test comes
                        // first, so the attack and block labels below apply only for other nPasses
                        // values.
                        if (currentPhase == PHASEID.BUILD)
                        {
                            passButtonText.text = "End Build";
                        }
                        else if (currentPhase == PHASEID.ATTACKPREPARE)
                        {
                            passButtonText.text = "To Fight";
                        }
                        else if (currentPhase == PHASEID.HARVEST)
                        {
                            passButtonText.text = "To Harvest";
                        }
                        else if (currentPhase == PHASEID.ATTACKACTION || currentPhase == PHASEID.RIPOSTEACTION)
                        {
                            passButtonText.text = "To Damage";
                        }
                        else
                        {
                            passButtonText.text = "End Phase";
                        }
                    }
                    // second pass pass / block
                    else if (currentPhase == PHASEID.ATTACKATTACKERS)
                    {
                        // In the attack step only the active player gets Attack or No Attack,
                        // chosen by whether any target arrow exists. For the other player the
                        // label keeps its previous text.
                        if (playerActive)
                        {
                            if (game.targetArrows.Count == 0)
                            {
                                passButtonText.text = "No Attack";
                            }
                            else
                            {
                                passButtonText.text = "Attack";
                            }
                        }
                    }
                    else if (currentPhase == PHASEID.ATTACKBLOCKERS)
                    {
                        if (!playerActive)
                        {
                            // The loop stops at the first arrow that starts from one of the
                            // player's own cards, so nBlockers is only 0 or 1 and just tells
                            // whether any block is declared.
                            int nBlockers = 0;
                            for (int i = 0; i < game.targetArrows.Count; i++)
                            {
                                if (game.targetArrows[i].startCard.state.currentOwner == game.gc.playerID)
                                {
                                    nBlockers++;
                                    break;
                                }
                            }

                            if (nBlockers == 0)
                            {
                                passButtonText.text = "No Block";
                            }
                            else
                            {
                                passButtonText.text = "Block";
                            }
                        }
                    }
                    else if (currentPhase == PHASEID.RIPOSTEATTACKERS)
                    {
                        // In the riposte the roles swap: the inactive player attacks and the
                        // active player blocks.
                        if (!playerActive)
                        {
                            // Switch case for this time around
                            if (game.targetArrows.Count == 0)
                            {
                                passButtonText.text = "No Attack";
                            }
                            else
                            {
                                passButtonText.text = "Attack";
                            }
                        }
                    }
                    else if (currentPhase == PHASEID.RIPOSTEBLOCKERS)
                    {
                        if (playerActive)
                        {
                            int nBlockers = 0;
                            for (int i = 0; i < game.targetArrows.Count; i++)
                            {
                                if (game.targetArrows[i].startCard.state.currentOwner == game.gc.playerID)
                                {
                                    nBlockers++;
                                    break;
                                }
                            }

                            if (nBlockers == 0)
                            {
                                passButtonText.text = "No Block";
                            }
                            else
                            {
                                passButtonText.text = "Block";
                            }
                        }
                    }
                    else
                    {
                        // Any other phase, while nPasses is not 1, gets a plain Pass.
                        passButtonText.text = "Pass";
                    }
                }

                
                // no need to have the pass button active is there is a choice popup open.
                if (game.choicePopUp.activeSelf)
                {
                    game.passButton.SetActive(false);
                }
                else
                {
                    game.passButton.SetActive(true);
                }
                
                
            }
            else
            {
                // Priority without a message that can be acted on hides the button.
                game.passButton.SetActive(false);
            }
            
            
            // Each animator is set only while its object is active. With priority, the player side
            // is flagged on and the opponent side off.
            if (playerTurnHighlight.gameObject.activeSelf)
            {
                playerTurnHighlight.SetBool("PlayerTurn", true);
            }

            if (playerTurnIcon.gameObject.activeSelf)
            {
                playerTurnIcon.SetBool("PlayerTurn", true);
            }

            if (opponentTurnHighlight.gameObject.activeSelf)
            {
                opponentTurnHighlight.SetBool("PlayerTurn", false);
            }

            if (opponentTurnIcon.gameObject.activeSelf)
            {
                opponentTurnIcon.SetBool("PlayerTurn", false);
            }
        }
        else
        {
            // Without priority only a step-by-step stack step shows the button, labelled Step.
            if (game.stepByStep && game.currentMsg.msgId == MSGID.STACKSTEP)
            {
                passButtonText.text = "Step";
                game.passButton.SetActive(true);
            }
            else
            {
                game.passButton.SetActive(false);
            }
            
            if (playerTurnHighlight.gameObject.activeSelf)
            {
                playerTurnHighlight.SetBool("PlayerTurn", false);
            }

            if (playerTurnIcon.gameObject.activeSelf)
            {
                playerTurnIcon.SetBool("PlayerTurn", false);
            }

            if (opponentTurnHighlight.gameObject.activeSelf)
            {
                opponentTurnHighlight.SetBool("PlayerTurn", true);
            }

            if (opponentTurnIcon.gameObject.activeSelf)
            {
                opponentTurnIcon.SetBool("PlayerTurn", true);
            }
        }

        // Timeline fill bar management.
        if (currentPhase == PHASEID.TURNSTART) 
        {
            // At TURNSTART both bars aim at phasePositions[0] and no phase name is shown.
            timelineCursor.fillAmount = phasePositions[0];
            timelineCurrent.fillAmount = Mathf.Lerp(timelineCurrent.fillAmount, phasePositions[0], lerpamount);
            phaseText.text = "";
        }
        else if (currentPhase >= PHASEID.START && currentPhase < PHASEID.BUILD)
        {
            // The bands below rely on PHASEID order. Each one fixes the cursor at
            // phasePositions[k] and eases the current bar toward phasePositions[k+1]; for example,
            // in the build band the cursor sits at index 1 and the bar moves toward index 2.
            timelineCursor.fillAmount = phasePositions[0];
            timelineCurrent.fillAmount = Mathf.Lerp(timelineCurrent.fillAmount, phasePositions[1], lerpamount);
            phaseText.text = "Start";
        }
        else if (currentPhase >= PHASEID.BUILD && currentPhase < PHASEID.ACTIONS)
        {
            timelineCursor.fillAmount = phasePositions[1];
            timelineCurrent.fillAmount = Mathf.Lerp(timelineCurrent.fillAmount, phasePositions[2], lerpamount);
            phaseText.text = "Build";
        }
        else if (currentPhase >= PHASEID.ACTIONS && currentPhase < PHASEID.ATTACKPREPARE)
        {
            timelineCursor.fillAmount = phasePositions[2];
            timelineCurrent.fillAmount = Mathf.Lerp(timelineCurrent.fillAmount, phasePositions[3], lerpamount);
            phaseText.text = "Actions";
        }
        else if (currentPhase >= PHASEID.ATTACKPREPARE && currentPhase < PHASEID.RIPOSTEPREPARE)
        {
            timelineCursor.fillAmount = phasePositions[3];
            timelineCurrent.fillAmount = Mathf.Lerp(timelineCurrent.fillAmount, phasePositions[4], lerpamount);
            // The attack band reads Attack for the active player and Block for the other; the
            // riposte band below reverses this.
            if (playerActive)
            {
                phaseText.text = "Attack";
            }
            else
            {
                phaseText.text = "Block";
            }
        }
        else if (currentPhase >= PHASEID.RIPOSTEPREPARE && currentPhase < PHASEID.ATTACKACTION)
        {
            timelineCursor.fillAmount = phasePositions[4];
            timelineCurrent.fillAmount = Mathf.Lerp(timelineCurrent.fillAmount, phasePositions[5],lerpamount);
            if (playerActive)
            {
                phaseText.text = "Block";
            }
            else
            {
                phaseText.text = "Attack";
            }
        }
        else if (currentPhase >= PHASEID.ATTACKACTION && currentPhase < PHASEID.HARVEST)
        {
            timelineCursor.fillAmount = phasePositions[5];
            timelineCurrent.fillAmount = Mathf.Lerp(timelineCurrent.fillAmount, phasePositions[6],lerpamount);
            phaseText.text = "Actions";
        }
        else if (currentPhase >= PHASEID.HARVEST && currentPhase < PHASEID.END)
        {
            timelineCursor.fillAmount = phasePositions[6];
            timelineCurrent.fillAmount = Mathf.Lerp(timelineCurrent.fillAmount, phasePositions[7],lerpamount);
            phaseText.text = "Harvest";
        }
        else if (currentPhase >= PHASEID.END && currentPhase < PHASEID.TURNEND)
        {
            timelineCursor.fillAmount = phasePositions[7];
            timelineCurrent.fillAmount = Mathf.Lerp(timelineCurrent.fillAmount, phasePositions[8],lerpamount);
            phaseText.text = "End";
        }
        else
        {
            // TURNEND and anything after it put both bars at the last position with no label.
            timelineCursor.fillAmount = phasePositions[8];
            timelineCurrent.fillAmount = Mathf.Lerp(timelineCurrent.fillAmount, phasePositions[8],lerpamount);
            phaseText.text = "";
        }
        
    }
}
