using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts a dropdown list scrolled to the currently selected option.
/// </summary>
public class EventSensitiveScrollRect : MonoBehaviour
{
    private ScrollRect sr;
    private Dropdown dropdown;

    // Start is called before the first frame update
    public void Start()
    {
        sr = gameObject.GetComponent<ScrollRect>();
        dropdown = gameObject.GetComponentInParent<Dropdown>();
        // Position 1 is the top of the list, so the first option gives 1 and the last gives 0.
        // A single option stays at the top.
        float y = dropdown.options.Count > 1 ? 1 - dropdown.value / (dropdown.options.Count - 1f) : 1;
        sr.normalizedPosition = new Vector2(0, y);
    }
}
