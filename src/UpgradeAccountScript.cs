using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class UpgradeAccountScript : MonoBehaviour
{
    public GameControllerScript gc;

    public void OnSubmitEvent()
    {
        // Enter only registers while both the lobby and this form are shown.
        if (gc.lobbyScreen.activeSelf == true && this.gameObject.activeSelf == true)
        {
            gc.lobbyScreen.GetComponent<LobbyScript>().RegisterButton();
        }
    }

    public void OnTabEvent()
    {
        EventSystem thisEvent = EventSystem.current;

        // With nothing selected Tab does nothing.
        if (thisEvent.currentSelectedGameObject == null)
        {
            return;
        }

        // Tab moves to the field below the current one via the down navigation link.
        Selectable previousSelectable = thisEvent.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
        if (previousSelectable != null)
        {
            // Both TMP_InputField and the legacy InputField are handled; other Selectables are
            // skipped.
            TMP_InputField previousfield = previousSelectable.GetComponent<TMP_InputField>();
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
