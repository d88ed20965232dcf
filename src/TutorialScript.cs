/*
 * Shows one tutorial popup at a time. A step is marked as seen when it is closed, stored in
 * PlayerPrefs under "tutorial" plus the step's number. ShowPopUp indexes popups by the step's enum
 * value and sets waiting, which blocks further popups until ClosePopup runs. Closing saves the
 * step as seen and may open a single follow-up step.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialScript : MonoBehaviour
{
    public GameScript gameScript;
    public List<GameObject> popups;

    public bool waiting;
    public TUTORIAL tutorialStep;
    private void Awake()
    {
        waiting = false;
        tutorialStep = TUTORIAL.TRANSFORM;
        for (int i = 0; i < popups.Count; i++)
        {
            popups[i].SetActive(false);
        }
    }

    public void Update()
    {
        // This runs every frame after turn 3, but the waiting flag and the saved value keep the
        // chat popup from reopening.
        if (gameScript.nTurn > 3)
        {
            ShowPopUp(TUTORIAL.CHAT);
        }
    }

    public bool ShowPopUp(TUTORIAL step)
    {
        if (waiting)
        {
            return false;
        }

        if (!(PlayerPrefs.HasKey("tutorial" + (int) step) && PlayerPrefs.GetInt("tutorial" + (int) step) >= 1))
        {
            popups[(int) step].SetActive(true);
            tutorialStep = step;
            waiting = true;
            return true;
        }

        return false;
    }

    public void ClosePopup()
    {
        PlayerPrefs.SetInt("tutorial" + (int) tutorialStep, 1);
        PlayerPrefs.Save();
        for (int i = 0; i < popups.Count; i++)
        {
            popups[i].SetActive(false);
        }

        waiting = false;

        // A follow-up that was already seen is skipped, which ends the chain there. Because
        // ShowPopUp sets waiting, at most one follow-up opens per close.
        if (tutorialStep == TUTORIAL.CHAT)
        {
            ShowPopUp(TUTORIAL.CONCEDE);
        }

        if (tutorialStep == TUTORIAL.ATTACK)
        {
            ShowPopUp(TUTORIAL.NEGATIVE);
        }

        if (tutorialStep == TUTORIAL.WORSHIP)
        {
            ShowPopUp(TUTORIAL.ATTACK);
        }

        if (tutorialStep == TUTORIAL.REMIND)
        {
            ShowPopUp(TUTORIAL.WORSHIP);
        }
        
        if (tutorialStep == TUTORIAL.HARVEST)
        {
            ShowPopUp(TUTORIAL.RESERVE);
        }
        
        if (tutorialStep == TUTORIAL.BREAK)
        {
            ShowPopUp(TUTORIAL.PLAY);
        }
        
        if (tutorialStep == TUTORIAL.TRANSFORM)
        {
            ShowPopUp(TUTORIAL.BREAK);
        }
    }
}
