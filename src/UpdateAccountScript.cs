/*
 * Handles keys on the account-update panel. Enter sends the email update only while both the lobby
 * and this panel are active. Tab moves focus to the field below.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using System.Linq;

public class UpdateAccountScript : MonoBehaviour
{
    public GameControllerScript gc;
    public void OnSubmitEvent()
    {

        if (gc.lobbyScreen.activeSelf == true && this.gameObject.activeSelf == true)
        {
            gc.lobbyScreen.GetComponent<LobbyScript>().SettingsUpdateEmail();
        }
    }

    public void OnTabEvent()
    {

        // With nothing selected, Tab does nothing.
        EventSystem thisEvent = EventSystem.current;

        if (thisEvent.currentSelectedGameObject == null)
        {
            return;
        }

        // The next field is found with the Selectable's down navigation.
        Selectable nextSelectable = thisEvent.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
        if (nextSelectable != null)
        {
            // A TMP field is tried first, then a legacy InputField; a button or other selectable
            // below is skipped, so focus stays where it is.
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
