/*
 * Shows or hides its object by build type, at Awake and again every frame. On Steam builds the
 * object is active exactly when inverted is set; on other builds inverted objects are hidden and
 * the rest are left as they are.
 */
using UnityEngine;

public class SteamInvisibleScript : MonoBehaviour
{
    private GameControllerScript gc;

    public bool inverted; // if this is true, the object is opposite

    private void Awake()
    {
        gc = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameControllerScript>();
        if (gc.STEAMBUILD)
        {
            gameObject.SetActive(inverted);
        }

        if (!gc.STEAMBUILD && inverted)
        {
            gameObject.SetActive(!inverted);
        }
    }

    void Update()
    {
        if (gc.STEAMBUILD)
        {
            gameObject.SetActive(inverted);
        }

        if (!gc.STEAMBUILD && inverted)
        {
            gameObject.SetActive(!inverted);
        }
    }
}
