/*
 * Handles keys on the account-upgrade panel. Enter triggers registration only while both the lobby
 * and this panel are active. Tab follows down navigation to the next text field.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class UpgradeAccountScript : MonoBehaviour
{
    public GameControllerScript gc;

    public void OnSubmitEvent()
    {
        if (gc.lobbyScreen.activeSelf == true && this.gameObject.activeSelf == true)
        {
            gc.lobbyScreen.GetComponent<LobbyScript>().RegisterButton();
        }
    }

    public void OnTabEvent()
    {
        EventSystem thisEvent = EventSystem.current;

        if (thisEvent.currentSelectedGameObject == null)
        {
            return;
        }

        // Down navigation picks the target, and only TMP or legacy input fields take focus; any
        // other selectable below leaves the selection unchanged.
        Selectable nextSelectable = thisEvent.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
        if (nextSelectable != null)
        {
            TMP_InputField nextTmpField = nextSelectable.GetComponent<TMP_InputField>();
            if (nextTmpField != null)
            {
                thisEvent.SetSelectedGameObject(nextTmpField.gameObject);
                nextTmpField.Select();
                nextTmpField.ActivateInputField();
            }
            else
            {
                InputField nextInputField = nextSelectable.GetComponent<InputField>();
                if (nextInputField != null)
                {
                    thisEvent.SetSelectedGameObject(nextInputField.gameObject);
                    nextInputField.Select();
                    nextInputField.ActivateInputField();
                }
            }
        }
        return;

    }
}
