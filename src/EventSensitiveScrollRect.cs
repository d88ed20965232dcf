using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts a dropdown list scrolled to the currently selected option.
/// </summary>
public class EventSensitiveScrollRect : MonoBehaviour
{
    private ScrollRect sr;
    private Dropdown p;

    // Start is called before the first frame update
    public void Start()
    {
        sr = gameObject.GetComponent<ScrollRect>();
        p = gameObject.GetComponentInParent<Dropdown>();
        // Position 1 is the top of the list, so the first option gives 1 and the last gives 0.
        // A single option stays at the top.
        float x = p.options.Count > 1 ? 1 - p.value / (p.options.Count - 1f) : 1;
        sr.normalizedPosition = new Vector2(0, x);
    }
}
