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

        // Enter only submits while both the lobby and this form are shown, so a stray submit event
        // from another screen is ignored.
        if (gc.lobbyScreen.activeSelf == true && this.gameObject.activeSelf == true)
        {
            gc.lobbyScreen.GetComponent<LobbyScript>().SettingsUpdateEmail();
        }
    }

    public void OnTabEvent()
    {

        EventSystem thisEvent = EventSystem.current;

        // With nothing selected there is no Selectable to move from, so Tab does nothing.
        if (thisEvent.currentSelectedGameObject == null)
        {
            return;
        }

        // The next field is found with the Selectable's down navigation; the variable is named
        // previous but holds the field below.
        Selectable previousSelectable = thisEvent.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
        if (previousSelectable != null)
        {
            TMP_InputField previousfield = previousSelectable.GetComponent<TMP_InputField>();
            // TextMeshPro and legacy input fields are tried in turn; a Selectable that is neither
            // leaves the selection unchanged.
            if (previousfield != null)
            {
                thisEvent.SetSelectedGameObject(previousfield.gameObject);
                previousfield.Select();
                previousfield.ActivateInputField();
            }
            else
            {
                InputField previousfield2 = previousSelectable.GetComponent<InputField>();
                if (previousfield2 != null)
                {
                    thisEvent.SetSelectedGameObject(previousfield2.gameObject);
                    previousfield2.Select();
                    previousfield2.ActivateInputField();
                }
            }
        }
        return;

    }
}
