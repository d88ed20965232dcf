/*
 * Builds and lays out the on-screen stack of pending abilities sent by the game. AddAbility
 * records or replaces an entry, then RefreshNumberOfChild spawns a card view or an ability view
 * for each entry that has no object yet. Update positions and highlights the first five objects
 * every frame. ExecuteAbility plays effects, sound and arrows for the entry being resolved, and
 * RemoveAbility destroys its object, clears the arrows and refreshes. Awake must run before any of
 * these, since it creates both collections.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows pending abilities as a stack. Entry 0 of stackAbilities is the one ExecuteAbility acts on;
/// RemoveAbility drops the entry of its stackID; stackChildren maps each stackID to its spawned object.
/// </summary>
public class StackScript : MonoBehaviour
{
    public GameScript game;
    
    public GameObject abilityPrefab;
    public GameObject cardPrefab;

    /// <summary>
    /// Ordered entries. AddAbility overwrites an entry with a known stackID at its own index and
    /// appends new ones at the end.
    /// </summary>
    public List<ABILITYDATA> stackAbilities;
    /// <summary>
    /// Step per stack index: entry i sits at i times each offset in local space.
    /// </summary>
    public float horizontalOffset;
    public float verticalOffset;

    /// <summary>
    /// Keyed by stackID. An entry whose ability hash matches nothing on its card never gets a key
    /// here.
    /// </summary>
    public Dictionary<uint, GameObject> stackChildren;

    private void Awake()
    {
        stackAbilities = new List<ABILITYDATA>();
        stackChildren = new Dictionary<uint, GameObject>();
    }

    public void Update()
    {
        for (int i = 0; i < stackAbilities.Count; i++)
        {
            var ability = stackAbilities[i];
            if (stackChildren.ContainsKey(ability.stackID))
            {
                GameObject objChild = stackChildren[ability.stackID];
                // Only indices 0 to 4 are shown; entries from index 5 on keep their objects but
                // are hidden.
                if (i >= 5)
                {
                    objChild.SetActive(false);
                }
                else
                {
                    objChild.SetActive(true);
                    // Example: with offsets 10 and -5, entry 2 sits at (20, -10, 0).
                    objChild.transform.localPosition = new Vector3(horizontalOffset * i, verticalOffset * i, 0);

                    // Ability views and card views keep their highlight in different components;
                    // only index 0 has it switched on.
                    var abilityScript = objChild.GetComponent<AbilityScript>();
                    if (abilityScript)
                    {
                        if (i == 0)
                        {
                            abilityScript.cardHighlight.gameObject.SetActive(true);
                        }
                        else
                        {
                            abilityScript.cardHighlight.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        var card = objChild.GetComponent<CardUIScript>();
                        if (card)
                        {
                            if (i == 0)
                            {
                                card.highlight.SetActive(true);
                            }
                            else
                            {
                                card.highlight.SetActive(false);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates an object only for entries that have none and leaves existing objects untouched, so
    /// an entry replaced by AddAbility keeps its old object. Card-type abilities (action,
    /// battlefield, equipment, item, modifier, orb, permanent) get the card prefab and all others
    /// the ability prefab. Entries owned by the opponent are tinted grey.
    /// </summary>
    private void RefreshNumberOfChild()
    {
        for (int i = 0; i < stackAbilities.Count; i++)
        {
            var ability = stackAbilities[i];

            GameObject child = null;
            if (stackChildren.ContainsKey(ability.stackID))
                child = stackChildren[ability.stackID];

            if (child == null)
            {
                // If the hash matches no ability on the card, no object is made and the entry gets
                // no key in stackChildren.
                var hashAbility = ability.fromCard.GetAbilityFromHash(ability.abilityHash);
                if (hashAbility != null)
                {
                    if (hashAbility.ability == ABILITY.BA_ACTION
                        || hashAbility.ability == ABILITY.BA_BATTLEFIELD
                        || hashAbility.ability == ABILITY.BA_EQUIPMENT
                        || hashAbility.ability == ABILITY.BA_ITEM
                        || hashAbility.ability == ABILITY.BA_MODIFIER
                        || hashAbility.ability == ABILITY.BA_ORB
                        || hashAbility.ability == ABILITY.BA_PERMANENT)
                    {
                        child = Instantiate(cardPrefab, this.transform);
                        var card = child.GetComponent<CardUIScript>();
                        // Loads the source card's data into the new view, passing the view's own
                        // level and UUIDs back in.
                        card.LoadCardInfo(game.gc,ability.fromCard,card.level,card.UUIDs,null,null,true); // needed for proper zoom
                        card.cardStackID = ability.stackID; // Set Card Stack ID.
                        if (ability.ownerID != game.gc.playerID)
                        {
                            card.cardBG.color = Color.grey;
                            card.cardBack.color = Color.grey;
                        }
                    }
                    else
                    {
                        child = Instantiate(abilityPrefab, this.transform);
                        var tmpAbilityScript = child.GetComponent<AbilityScript>();
                        tmpAbilityScript.gc = game.gc;
                        tmpAbilityScript.game = game;
                        tmpAbilityScript.parentCard = ability.fromCard;
                        // Harvest and worship texts are centred, with a maximum font size of 80,
                        // before SetData fills and sizes the text.
                        if (hashAbility.ability == ABILITY.BA_HARVEST 
                            || hashAbility.ability == ABILITY.BA_WORSHIP)
                        {
                            tmpAbilityScript.abilities.alignment = TextAlignmentOptions.Center;
                            tmpAbilityScript.abilities.fontSizeMax = 80;
                                
                        }

                        tmpAbilityScript.SetData(ability); // will resize the text actually
                        if (ability.ownerID != game.gc.playerID)
                        {
                            tmpAbilityScript.cardBG.color = Color.grey;
                        }
                    }

                    stackChildren.Add(ability.stackID, child);
                    // childCount already includes the new child. Trace: the first child of an
                    // empty stack gets index 0. A second entry added later (i = 1, two children)
                    // also gets 0, so it moves in front of the first. Entry 0 therefore ends up as
                    // the last sibling.
                    var index = transform.childCount - 1 - i;
                    child.transform.SetSiblingIndex(index);
                }
            }
        }
    }

    /// <summary>
    /// Records the ability under stackID, then spawns any missing objects. If cardID is unknown it
    /// logs and returns without change. subs must not be null, and the targets and harvest lists
    /// are read later by ExecuteAbility.
    /// </summary>
    public void AddAbility(uint stackID, uint ownerID, uint cardID, uint setID, string abilityHash, List<string> subs, List<CardScript> targets, List<RESSOURCELIST> harvest)
    {
        CardScript card = game.FindCard(cardID);

        if (card == null)
        {
            Debug.Log("Could not find card "+cardID);
            return;
        }
        
        // On a set ID mismatch the card's info is replaced with the data for setID and its text is
        // redrawn, so the text built below comes from the received card.
        if (card.info.setCardID != setID)
        {
            Debug.Log("ERROR: the card Set ID differ, it was not revealed "+card.info.setCardID+" "+setID);
            card.info = game.gc.LoadCardID(setID);
            card.UpdateCardText();
        }

        ABILITYDATA ability = new ABILITYDATA();
        ability.stackID = stackID;
        ability.ownerID = ownerID;
        ability.abilityHash = abilityHash;
        ability.fromCard = card;
        // The text is the main ability line followed by one line for each sub-ability hash.
        ability.formattedText = card.GetAbilityHashText(abilityHash);
        for (int i = 0; i < subs.Count; i++)
        {
            ability.formattedText += "\n" + card.GetAbilityHashText(subs[i]);
        }
        ability.targetCards = targets;
        ability.harvest = harvest;

        var cardAbility = card.GetAbilityFromHash(abilityHash);
        if (cardAbility != null && cardAbility.ability == ABILITY.BA_HARVEST)
        {
            // A harvest ability shows its resource list in place of the ability text.
            ability.formattedText = CardScript.GetListString(ability.harvest, false);
        }

        if (cardAbility != null)
        {
            ability.ability = cardAbility.ability;
        }

        if (stackAbilities.Count == 0)
        {
            stackAbilities.Add(ability);
        }
        else
        {
            bool found = false;
            // A stackID already present is overwritten at its index, so a resent ability keeps its
            // place in the stack.
            for (int i = 0; i < stackAbilities.Count; i++)
            {
                if (stackAbilities[i].stackID == stackID)
                {
                    stackAbilities[i] = ability;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                stackAbilities.Add(ability);
            }
        }

        RefreshNumberOfChild();
    }
    /// <summary>
    /// Plays the resolution effects for entry 0: FX at its object, a harvest or worship sound, an
    /// arrow from the source card and one arrow to each target. The entry stays on the stack;
    /// RemoveAbility takes it off.
    /// </summary>
    public void ExecuteAbility(string stackID)
    {
        if (stackAbilities.Count == 0)
        {
            // An execute request with an empty stack is logged, and if a reply is expected, the
            // first expected message is sent with empty arguments so the exchange can continue.
            Debug.Log("Received an extra request to Execute Stack " + stackID+" ARGS: "+game.currentMsg.args+" MSGID: "+game.currentMsg.msgId+" Expected Count: "+game.currentMsg.expected.Count);
            if (game.currentMsg.expected.Count > 0)
            {
                game.SendServerMessage(game.currentMsg.expected[0], ""); // attempt to continue. 
            }

            return;
        }

        // uint.Parse throws on text that is not an unsigned number.
        var id = uint.Parse(stackID);
        if (stackAbilities[0].stackID != id)
        {
            // A mismatch is only logged. The object then comes from id, while harvest, ability,
            // source and targets still come from entry 0.
            Debug.Log("The current stack ID is not the same. Wanted:"+id+" Current:"+stackAbilities[0].stackID);
        }

        if (!stackChildren.ContainsKey(id))
        {
            return;
        }

        var child = stackChildren[id];
        game.SpawnFX(child.transform);
        // The harvest sound scales with the summed multipliers: 1 to 3 is small, up to 9 is
        // medium, and 10 or more is large. For example, multipliers 2 and 5 sum to 7, which is
        // medium. A sum of 0 or less also falls to medium.
        if (stackAbilities[0].harvest.Count > 0)
        {
            int total = 0;
            for (int j = 0; j < stackAbilities[0].harvest.Count; j++)
            {
                total += stackAbilities[0].harvest[j].multiplier;
            }
            
            if (total > 0 && total <= 3)
            {
                game.gc.audioControl.AddSfx(SFX.HARVESTSMALL, true, child.transform.position);
            }
            else if (total < 10)
            {
                game.gc.audioControl.AddSfx(SFX.HARVESTMED, true, child.transform.position);
            }
            else if (total >= 10)
            {
                game.gc.audioControl.AddSfx(SFX.HARVESTLARGE, true, child.transform.position);
            }

        }else if (stackAbilities[0].ability == ABILITY.BA_WORSHIP)
        {
            game.gc.audioControl.AddSfx(SFX.WORSHIP, true, child.transform.position);
        }

        var firstEffect = stackAbilities[0];
        // No arrow is drawn from the source card while it is in either hand or in exile.
        if (!(firstEffect.fromCard.state.zone == PLAYZONE.HAND || 
              firstEffect.fromCard.state.zone == PLAYZONE.HANDOP ||
              firstEffect.fromCard.state.zone == PLAYZONE.EXILE))
        {
            game.currentArrows.Add(
                game.ArrowFX(firstEffect.fromCard.transform.position, child.transform.position, true, Color.cyan, firstEffect.fromCard));
        }

        for (int i = 0; i < firstEffect.targetCards.Count; i++)
        {
            // These range tests depend on PLAYZONE order: player 1 zones run from unit to base and
            // player 2 zones from base to unit. Targets in them are moved one step along z, with
            // opposite signs for each side.
            if (firstEffect.targetCards[i].state.zone >= PLAYZONE.PLAYER1UNIT &&
                firstEffect.targetCards[i].state.zone <= PLAYZONE.PLAYER1BASE)
            {
                firstEffect.targetCards[i].boardPosition.z += 1;
            }
            else if (firstEffect.targetCards[i].state.zone >= PLAYZONE.PLAYER2BASE &&
                     firstEffect.targetCards[i].state.zone <= PLAYZONE.PLAYER2UNIT)
            {
                firstEffect.targetCards[i].boardPosition.z -= 1;
            }

            // Arrows are collected in currentArrows, which RemoveAbility clears through
            // DestroyAllArrows.
            game.currentArrows.Add(game.ArrowFX(child.transform.position,
                firstEffect.targetCards[i].transform.position, true, Color.yellow,null,
                firstEffect.targetCards[i]));
        }
    }
    
    /// <summary>
    /// Pops the entry of stackID, only when an object exists for it; arrows are cleared either
    /// way.
    /// </summary>
    public void RemoveAbility(string stackID)
    {
        if (stackAbilities.Count == 0)
        {
            return;
        }

        var id = uint.Parse(stackID);
        if(stackChildren.ContainsKey(id))
        {
            var child = stackChildren[id];
            stackChildren.Remove(id);
            
            // DestroyImmediate removes the child at once. Destroy would wait until the end of the
            // frame, leaving it counted in childCount when RefreshNumberOfChild computes sibling
            // indices.
            DestroyImmediate(child); // destroy immidiate needed for proper refresh
            // Drops every entry with this ID, wherever it sits in the stack.
            stackAbilities.RemoveAll(ability => ability.stackID == id);
        }

        game.DestroyAllArrows(true);
        RefreshNumberOfChild();
    }

    /// <summary>
    /// Empties both collections, skipping any that were never created, and destroys every child.
    /// Destroy is deferred, so the children remain until the end of the frame.
    /// </summary>
    public void Clear()
    {
        if (stackAbilities != null)
        {
            stackAbilities.Clear();
        }

        if (stackChildren != null)
        {
            stackChildren.Clear();
        }

        for (int i = transform.childCount-1; i >=0; i--)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
    }
}
