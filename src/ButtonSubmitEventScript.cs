/*
 * Passes a submit event on to the attached Button's click listeners.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonSubmitEventScript : MonoBehaviour
{
    public void OnSubmitEvent()
    {
        GetComponent<Button>().onClick.Invoke();
    }
}
