/*
 * Attaches OnClick to a Button on the same object, if any; each click invokes targetEvent and then
 * shows, hides and toggles the listed objects in that order, skipping null lists and destroyed or
 * unassigned entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIButtonScript : MonoBehaviour
{
    public List<GameObject> hideObjects;
    public List<GameObject> showObjects;
    public List<GameObject> toggleObjects;

    public UnityEngine.Events.UnityEvent targetEvent;

    public void Awake()
    {
        Button btn = GetComponent<Button>();
        if (btn)
        {
            btn.onClick.AddListener(OnClick);
        }
    }

    public void OnClick()
    {
        targetEvent.Invoke();
        if (showObjects != null)
        {
            if (showObjects.Count > 0)
            {
                for (int o = 0; o < showObjects.Count; o++)
                {
                    if (showObjects[o])
                    {
                        showObjects[o].SetActive(true);
                    }
                }
            }
        }
        if (hideObjects != null)
        {
            if (hideObjects.Count > 0)
            {
                for (int o = 0; o < hideObjects.Count; o++)
                {
                    if (hideObjects[o])
                    {
                        hideObjects[o].SetActive(false);
                    }
                }
            }
        }
        // Toggles run last, so an object listed in both showObjects and toggleObjects ends
        // inactive, and one in both showObjects and hideObjects ends hidden.
        if (toggleObjects != null)
        {
            if (toggleObjects.Count > 0)
            {
                for (int o = 0; o < toggleObjects.Count; o++)
                {
                    if (toggleObjects[o])
                    {
                        toggleObjects[o].SetActive(!toggleObjects[o].activeSelf);
                    }
                }
            }
        }
    }
}
