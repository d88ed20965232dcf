/*
 * A card-style button that shows one ability of a parent card. SetData copies the card's name,
 * icons and line colour, fills in the ability text, and marks the button disabled when the
 * feedback is FAIL. Hovering toggles a highlight. A click goes to the game's choice pop-up only
 * when the button is not being dragged, both references are set, the pop-up is open and the button
 * is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using TMPro;


public class AbilityScript : MonoBehaviour
{
  [FormerlySerializedAs("gameController")] public GameControllerScript gc;
  public GameScript game;
  public CardScript parentCard;

  public GameObject highlight;
  public GameObject selected;
  public bool disabled;
  public GameObject fade;

  public bool dragging;

  public Image cardBG;
  public Image cardHighlight;
  public TextMeshProUGUI cardName;
  public TextMeshProUGUI abilities;
  public Image iconFG;
  public Image iconBG;
  public Image line;

  public ABILITYDATA data;
  public MSGID callbackMsgID;


  public void Awake()
  {
    highlight.SetActive( false );
  }

  /// <summary>
  /// parentCard must be assigned before this call, because its info, icons and line are read here.
  /// </summary>
  public void SetData( ABILITYDATA d )
  {
    data = d;
    cardName.text = parentCard.info.name;
    iconFG.sprite = parentCard.iconFG.sprite;
    iconFG.color = parentCard.iconFG.color;
    iconBG.sprite = parentCard.iconBG.sprite;
    iconBG.color = parentCard.iconBG.color;
    line.color = parentCard.line.color;
    abilities.text = data.formattedText;

    // disabled is reset on every call. A CONFIRM result only writes a log line and leaves the
    // button clickable.
    disabled = false;
    if ( data.abilityFeedback != ABILITYFEEDBACK.SUCCESS )
    {
      if ( data.abilityFeedback == ABILITYFEEDBACK.CONFIRM )
      {
        Debug.Log( "This ability would work, but it would be bad, confirm?" );
      }
      else if ( data.abilityFeedback == ABILITYFEEDBACK.FAIL )
      {
        fade.SetActive( true );
        disabled = true;
      }
    }

    // When the hash holds a single entry, the text is centred and may grow up to size 100.
    if ( data.abilityHash.Length == 1 )
    {
      abilities.alignment = TextAlignmentOptions.Center;
      abilities.fontSizeMax = 100;
    }
  }

  public void OnHover()
  {
    highlight.SetActive( true );
  }

  public void OnExit()
  {
    highlight.SetActive( false );
  }

  public void OnClick()
  {
    if ( dragging ) { return; }
    // Unity's bool conversion treats unassigned or destroyed objects as false, so the click is
    // ignored until both references are set.
    if ( !gc || !game ) { return; }

    if ( ( game.choicePopUp.activeSelf ) && ( disabled == false ) )
    {
      game.choicePopUpScript.ClickAbility( this );
    }
  }
}
