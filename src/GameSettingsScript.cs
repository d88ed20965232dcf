using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.EventSystems;

// The Settings Script (on the Settings Game Object) handles the mouse inputs.

public class GameSettingsScript : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Set in the inspector; every pointer callback dereferences it without a null check.
    /// </summary>
    public GameScript game;

    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks are ignored during a replay, but hover feedback below still fires.
        if (!game.replay)
        {
            game.OpenMenu();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        game.HoverSettings(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        game.HoverSettings(false);
    }
}
