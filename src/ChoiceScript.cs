/*
 * Drives a popup where the player picks from cards, abilities, colours, a surveil keep/discard, or
 * a list of answers, and reports the result to the server. Each Add method fills one list entry
 * and sets `mode`, which later decides how clicks behave and how Submit formats the answer. Click
 * handlers keep the `selected` list and the submit button in step, and Submit or Cancel turns that
 * list into a message for `game.SendServerMessage`. Submit then hides the popup and calls Init to
 * clear it, so callers fill a fresh list through the Add methods each time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class ChoiceScript : MonoBehaviour
{
    [UnityEngine.Serialization.FormerlySerializedAs("gameController")]
    public GameControllerScript gc;
    public GameScript game;

    public GameObject browserBG;
    public UnityEngine.UI.Button hideButton;
    public UnityEngine.UI.Text hideButtonText;

    public GameObject listCardPrefab;
    public GameObject listAbilityPrefab;
    public GameObject choiceParent;
    public List<GameObject> choiceAbilities;

    /// <summary>
    /// Message sent on submit. Cancel and Escape overwrite it, and the first Submit branch catches
    /// CANCEL and PASS before any mode-specific handling.
    /// </summary>
    public MSGID callbackMsgId;
    /// <summary>
    /// How many entries the player should pick. When it is 1, clicking a new entry replaces the
    /// previous pick.
    /// </summary>
    public int choiceAmount;
    /// <summary>
    /// When true, Cancel and Escape do nothing, the cancel button is hidden, and submit is enabled
    /// only when exactly `choiceAmount` entries are picked.
    /// </summary>
    public bool choiceForce;

    public UnityEngine.UI.Text selectionText;
    public UnityEngine.UI.Button cancelButton;
    public UnityEngine.UI.Button submitButton;
    public List<GameObject> selected;
    /// <summary>
    /// 1 = cards, 2 = abilities, 3 = colours, 4 = surveil, 5 = answer list, set by whichever Add
    /// method ran last. Init does not reset it.
    /// </summary>
    public int mode = 0;

    private ChoiceScript()
    {
        // Creates the selection list so Clear, Add and Contains in the other methods have a list
        // to work on.
        selected = new List<GameObject>();
    }

    public void AddCardItem(CardScript cs)
    {
        // A null card adds nothing and returns before `mode` changes.
        if (cs == null)
        {
            return;
        }
        mode = 1;
        var choice = Instantiate(listCardPrefab, choiceParent.transform);
        CardUIScript us = choice.GetComponent<CardUIScript>();
        us.gc = gc;
        // Cards without an nft entry are shown at level 0.
        int level = 0;
        if (cs.nft != null)
        {
            level = cs.nft.level;
        }
        us.LoadCardInfo(gc, cs, level, null, null, null, true);
        // The deck card ID stored here is what Submit sends in mode 1.
        us.cardDeckID = cs.state.deckCardID;
        // Points the item's scroll fix at the ScrollRect found from the list container's parent
        // upward.
        us.GetComponent<FixScrollRect>().parentScrollRect = choiceParent.transform.parent.GetComponentInParent<UnityEngine.UI.ScrollRect>();
        us.GetComponent<FixScrollRect>().parentCardUIItem = us;
        choiceAbilities.Add(choice);
        cancelButton.gameObject.SetActive(!choiceForce);
        Validate();
    }

    public void AddAbilityItem(CardScript cs, int r, MSGID callbackMsgID, string abilityHash, int feedback)
    {
        mode = 2;
        var choice = Instantiate(listAbilityPrefab, choiceParent.transform);
        AbilityScript us = choice.GetComponent<AbilityScript>();
        us.gc = gc;
        us.game = game;
        us.parentCard = cs;
        us.callbackMsgID = callbackMsgID;
        us.GetComponent<FixScrollRect>().parentScrollRect = choiceParent.transform.parent.GetComponentInParent<UnityEngine.UI.ScrollRect>();
        us.GetComponent<FixScrollRect>().parentAbilityItem = us;
        // `r` becomes the stack ID. Submit in mode 2 sends the source card's deck ID and this
        // ability hash as "deckID:hash".
        ABILITYDATA data = new ABILITYDATA
        {
            stackID = System.Convert.ToUInt32(r),
            ownerID = gc.playerID,
            abilityHash = abilityHash,
            fromCard = cs,
            formattedText = cs.GetAbilityHashText(abilityHash),
            targetCards = new List<CardScript>(),
            abilityFeedback = feedback
        };
        us.SetData(data);
        choiceAbilities.Add(choice);
        cancelButton.gameObject.SetActive(!choiceForce);
        Validate();
    }

    public void AddColorItem(CardScript cs, int r, RESSOURCE color)
    {
        mode = 3;
        var choice = Instantiate(listAbilityPrefab, choiceParent.transform);
        AbilityScript us = choice.GetComponent<AbilityScript>();
        us.gc = gc;
        us.game = game;
        us.parentCard = cs;
        // Every colour entry reports PICKCOLOR, whatever message ID was set for the popup.
        us.callbackMsgID = MSGID.PICKCOLOR;
        us.GetComponent<FixScrollRect>().parentScrollRect = choiceParent.transform.parent.GetComponentInParent<UnityEngine.UI.ScrollRect>();
        us.GetComponent<FixScrollRect>().parentAbilityItem = us;
        // The hash holds only the character at index 1 of the colour's symbol string. Submit turns
        // it back into a number with ConvertRessourceSymbol.
        ABILITYDATA data = new ABILITYDATA
        {
            stackID = System.Convert.ToUInt32(r),
            ownerID = gc.playerID,
            abilityHash = Card.ConvertTypeToSymbol(color)[1].ToString(),
            fromCard = cs,
            formattedText = Card.ReplaceSymbols(Card.ConvertTypeToSymbol(color)),
            targetCards = new List<CardScript>()
        };
        us.SetData(data);
        choiceAbilities.Add(choice);
        cancelButton.gameObject.SetActive(!choiceForce);
        Validate();
    }

    public void AddCardSurveil(CardScript cs)
    {
        mode = 4;
        // Surveil sends KEEP through Submit, while the cancel button, relabelled Discard, sends
        // DISCARD through Cancel.
        callbackMsgId = MSGID.KEEP;
        selectionText.text = "Surveil:";
        cancelButton.GetComponentInChildren<Text>().text = "Discard";
        submitButton.GetComponentInChildren<Text>().text = "Keep";
        choiceAmount = 1;
        choiceForce = false;
        var choice = Instantiate(listCardPrefab, choiceParent.transform);
        CardUIScript us = choice.GetComponent<CardUIScript>();
        us.gc = gc;
        int level = 0;
        if (cs.nft != null)
        {
            level = cs.nft.level;
        }
        us.LoadCardInfo(gc, cs, level, null, null, null, true);
        us.cardDeckID = cs.state.deckCardID;
        us.GetComponent<FixScrollRect>().parentScrollRect = choiceParent.transform.parent.GetComponentInParent<UnityEngine.UI.ScrollRect>();
        us.GetComponent<FixScrollRect>().parentCardUIItem = us;
        choiceAbilities.Add(choice);
        cancelButton.gameObject.SetActive(!choiceForce);
        Validate();
    }

    public void AddChoiceItem(CardScript cs, int r, MSGID choice)
    {
        // Both buttons are hidden because in this mode a click on an entry submits at once, from
        // ClickAbility.
        mode = 5;
        selectionText.text = "Make a choice:";
        cancelButton.gameObject.SetActive(false);
        submitButton.gameObject.SetActive(false);
        var answer = Instantiate(listAbilityPrefab, choiceParent.transform);
        AbilityScript us = answer.GetComponent<AbilityScript>();
        us.gc = gc;
        us.game = game;
        us.parentCard = cs;
        us.callbackMsgID = MSGID.CHOICE;
        us.GetComponent<FixScrollRect>().parentScrollRect = choiceParent.transform.parent.GetComponentInParent<UnityEngine.UI.ScrollRect>();
        us.GetComponent<FixScrollRect>().parentAbilityItem = us;
        ABILITYDATA data = new ABILITYDATA
        {
            stackID = System.Convert.ToUInt32(r),
            ownerID = gc.playerID,
            abilityHash = ((int)choice).ToString(),
            fromCard = cs,
            formattedText = choice.ToString(),
            targetCards = new List<CardScript>()
        };
        us.SetData(data);
        choiceAbilities.Add(answer);
        Validate();
    }

    public void Init()
    {
        // Resets selection, labels and buttons to their defaults and destroys every list item.
        // `mode`, `choiceAmount` and `choiceForce` are left as they are.
        selected.Clear();
        selectionText.text = "Select :";
        cancelButton.gameObject.SetActive(true);
        submitButton.gameObject.SetActive(true);
        cancelButton.GetComponentInChildren<Text>().text = "Cancel";
        submitButton.GetComponentInChildren<Text>().text = "Submit";
        // Walks backwards while destroying the items, then clears the list so no destroyed objects
        // remain in it.
        for (int i = choiceAbilities.Count - 1; i >= 0; i--)
        {
            Destroy(choiceAbilities[i]);
        }
        choiceAbilities.Clear();
        browserBG.SetActive(true);
        hideButtonText.text = "Hide";
    }

    /// <summary>
    /// Hiding the background drops the canvas sorting order to 7, the value Submit also restores,
    /// and showing it raises the order to 15.
    /// </summary>
    public void ToggleBG()
    {
        if (browserBG.activeSelf)
        {
            game.canvasScaler.GetComponent<Canvas>().sortingOrder = 7;
            browserBG.SetActive(false);
            hideButtonText.text = "Show";
        }
        else
        {
            game.canvasScaler.GetComponent<Canvas>().sortingOrder = 15;
            browserBG.SetActive(true);
            hideButtonText.text = "Hide";
        }
    }

    public void Escape()
    {
        if (choiceForce)
        {
            return;
        }
        // Escape sends PASS in ability mode and CANCEL in all other modes, including surveil,
        // where Cancel would send DISCARD.
        if (mode == 2)
        {
            callbackMsgId = MSGID.PASS;
        }
        else
        {
            callbackMsgId = MSGID.CANCEL;
        }
        Submit();
        Init();
    }

    public void Cancel()
    {
        if (choiceForce)
        {
            return;
        }
        if (mode == 4)
        {
            callbackMsgId = MSGID.DISCARD;
        }
        else if (mode == 2)
        {
            callbackMsgId = MSGID.PASS;
        }
        else
        {
            callbackMsgId = MSGID.CANCEL;
        }
        Submit();
        Init();
    }

    /// <summary>
    /// Submit stays clickable in every case except a forced choice whose pick count differs from
    /// `choiceAmount`. For example, with a forced choice of 2 and 1 picked, it is disabled.
    /// </summary>
    public void Validate()
    {
        if (selected.Count == choiceAmount)
        {
            submitButton.interactable = true;
        }
        else if (selected.Count < choiceAmount && !choiceForce)
        {
            submitButton.interactable = true;
        }
        else if (!choiceForce)
        {
            submitButton.interactable = true;
        }
        else
        {
            submitButton.interactable = false;
        }
    }

    public void ClickCard(CardUIScript card)
    {
        // In surveil mode clicks do not change the selection; the decision comes only from the
        // Keep and Discard buttons.
        if (mode != 4)
        {
            if (!selected.Contains(card.gameObject))
            {
                // With a single-pick choice, all earlier highlights are cleared first, so the list
                // acts like radio buttons. With larger amounts, clicks keep adding entries with no
                // cap here.
                if (choiceAmount == 1)
                {
                    for (int i = 0; i < selected.Count; i++)
                    {
                        selected[i].GetComponent<CardUIScript>().selected.SetActive(false);
                    }
                    selected.Clear();
                }
                selected.Add(card.gameObject);
                card.selected.SetActive(true);
            }
            else
            {
                selected.Remove(card.gameObject);
                card.selected.SetActive(false);
            }
        }
        Validate();
    }

    public void ClickAbility(AbilityScript abi)
    {
        if (!selected.Contains(abi.gameObject))
        {
            if (choiceAmount == 1)
            {
                for (int i = 0; i < selected.Count; i++)
                {
                    selected[i].GetComponent<AbilityScript>().selected.SetActive(false);
                }
                selected.Clear();
            }
            selected.Add(abi.gameObject);
            abi.selected.SetActive(true);
        }
        else
        {
            selected.Remove(abi.gameObject);
            abi.selected.SetActive(false);
        }
        Validate();
        // In answer mode a click submits at once. If the click removed the only pick and the
        // choice is not forced, Submit sends DECLINE.
        if (mode == 5)
        {
            Submit();
        }
    }

    public void Submit()
    {
        MSGID msgCallback = MSGID.INVALID;
        string msgArgs = "";
        if (callbackMsgId == MSGID.CANCEL || callbackMsgId == MSGID.PASS)
        {
            // During TAKEACTION or PICKATTACKERS, a cancel or pass only closes the popup and sends
            // no message.
            if (game.currentMsg.msgId == MSGID.TAKEACTION || game.currentMsg.msgId == MSGID.PICKATTACKERS)
            {
                game.canvasScaler.GetComponent<Canvas>().sortingOrder = 7;
                this.gameObject.SetActive(false);
                Init();
                return;
            }
            msgCallback = callbackMsgId;
            msgArgs = "";
        }
        else if (mode == 4)
        {
            if (callbackMsgId == MSGID.DISCARD)
            {
                msgCallback = callbackMsgId;
            }
            else
            {
                msgCallback = MSGID.KEEP;
            }
            msgArgs = "";
        }
        else if (mode == 5)
        {
            if (selected.Count == 0 && !choiceForce)
            {
                msgCallback = MSGID.DECLINE;
                msgArgs = "";
            }
            else
            {
                // Only the first pick is read, and its stored integer hash is cast back to the
                // MSGID that was offered.
                msgCallback = (MSGID)(int.Parse(selected[0].GetComponent<AbilityScript>().data.abilityHash));
                msgArgs = "";
            }
        }
        else if (selected.Count == 0 && !choiceForce)
        {
            msgCallback = MSGID.DECLINE;
            msgArgs = "";
        }
        else
        {
            // `v` holds deck IDs and `h` holds hashes per pick. Mode 3 puts 0 in `v`, which its
            // output never uses.
            List<uint> v = new List<uint>();
            List<string> h = new List<string>();
            for (int i = 0; i < selected.Count; i++)
            {
                if (mode == 1)
                {
                    CardUIScript us = selected[i].GetComponent<CardUIScript>();
                    v.Add(us.cardDeckID);
                    h.Add("");
                }
                else if (mode == 2)
                {
                    AbilityScript us = selected[i].GetComponent<AbilityScript>();
                    v.Add(us.data.fromCard.state.deckCardID);
                    h.Add(us.data.abilityHash);
                }
                else if (mode == 3)
                {
                    string hs = ((int)Card.ConvertRessourceSymbol(selected[i].GetComponent<AbilityScript>().data.abilityHash)).ToString();
                    v.Add(0);
                    h.Add(hs);
                }
            }
            // Picks are joined with spaces: mode 1 gives "12 30", mode 2 with hashes a and b gives
            // "12:a 30:b", and mode 3 gives only the colour numbers. A forced choice with nothing
            // picked sends an empty string.
            string result = "";
            for (int i = 0; i < v.Count; i++)
            {
                if (mode == 1)
                {
                    result += v[i].ToString();
                }
                else if (mode == 2)
                {
                    result += v[i].ToString() + ":" + h[i];
                }
                else if (mode == 3)
                {
                    result += h[i];
                }
                if (i < v.Count - 1)
                {
                    result += " ";
                }
            }
            msgCallback = callbackMsgId;
            msgArgs = result;
        }
        // The message text is built before Init runs, because Init clears `selected` and destroys
        // the items it refers to.
        game.canvasScaler.GetComponent<Canvas>().sortingOrder = 7;
        this.gameObject.SetActive(false);
        Init();
        game.SendServerMessage(msgCallback, msgArgs);
    }
}
