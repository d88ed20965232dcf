/*
 * A row in the card editor's item list that turns its button actions into calls on
 * CardEditorScript, passing its own sibling index as the item position. Refresh sets the label
 * from the editor's tables: mode -1 shows the entry for t, and modes 0 to 2 show the ability whose
 * text matches al.abilityStr.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;


public class AbilityItemScript : MonoBehaviour
{
  public CardEditorScript ces;
  public Text text;
  public TYPE t;
  public ABILITYLIST al;

  // Start is called before the first frame update
  public void Start()
  {
  }

  // Update is called once per frame
  public void Update()
  {
  }

  /// <summary>
  /// The sibling index is the item position, so the row order under the parent must match the
  /// editor's item order.
  /// </summary>
  public void Move( int direction )
  {
    ces.MoveItem( transform.GetSiblingIndex(), direction );
  }

  public void Delete()
  {
    ces.DeleteItem( transform.GetSiblingIndex() );
  }

  public void Select()
  {
    ces.SelectItem( transform.GetSiblingIndex() );
  }

  public void Refresh( int mode )
  {
    switch ( mode )
    {
      case -1: // Type
      {
        // If the type is no longer in the table, the row asks the editor to delete it instead of
        // showing an old label.
        if ( ces.types.ContainsKey( (int)t ) == false ) { ces.DeleteItem( transform.GetSiblingIndex() ); }
        else                       { text.text = ces.types[ (int)t ]; }
        break;
      }

      case 0:
      case 1:
      case 2:
      {
        int loc = -1;
        // This is a linear search by exact string match, and the first matching key wins.
        foreach ( KeyValuePair<int, ABILITYSTRING> kvp in ces.abilities )
        {
          if ( kvp.Value.str == al.abilityStr )
          {
            loc = kvp.Key;
            break;
          }
        }
        // With no match the label keeps its current text and colour.
        if ( loc == -1 ) { return; }

        text.text = ces.abilities[ loc ].str;
        // Green marks an implemented ability and red one that is not.
        text.color = ces.abilities[ loc ].implemented ? Color.green : Color.red;
        break;
      }

      default: { break; }
    }
  }
}
