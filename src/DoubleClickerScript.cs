/*
 * Tells single clicks from double clicks. Clicker counts clicks and opens a 0.3 s window on the
 * first one. Update counts that window down in unscaled time and calls the double-click or
 * single-click handler, on cs first and otherwise on cui, then resets.
 */
using UnityEngine;

public class DoubleClickerScript : MonoBehaviour
{
    public CardScript cs;
    public CardUIScript cui;
    private float clicked;
    private float clicktime;
    private float clickdelay = 0.3f;

    public void Update()
    {
        if (clicked == 0.0f)
            return;

        // Unscaled time keeps the window running while timeScale is 0.
        if (clicktime >= 0)
            clicktime -= Time.unscaledDeltaTime;

        // A second click fires at once instead of waiting for the window to end.
        if (clicktime < 0 || clicked >= 2)
        {
            if (clicked > 1)
            {
                if (cs != null)
                    cs.OnCardDoubleClick();
                else
                if (cui != null)
                    cui.OnCardDoubleClick();
            }
            else
            {
                if (cs != null)
                	cs.OnCardSingleClick();
                else
                if (cui != null)
                    cui.OnCardSingleClick();
            }

            clicktime = 0;
            clicked = 0;
        }
    }

    public void Clicker()
    {
        if (clicked == 0)
            clicktime = clickdelay;

        clicked += 1;
    }
}
