/*
 * Drives one action panel for a card or pack described by an ActionScript. Init and Cancel reset
 * the shared state (the count nPacks and the cached lookups rd and ro) and redraw the item
 * preview. Update then recomputes the description, the count label and which buttons are enabled
 * on every frame. AddPack changes the count within the same limits that Update shows, and Confirm
 * hands the count, plus the input where one is needed, to the ActionScript method for the current
 * action.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Globalization;
using UnityEngine.Serialization;

public class ActionOptionTextScript : MonoBehaviour {

    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;
    public ActionScript actionScript;
    /// <summary>
    /// Selects the branch taken in Init, Update, AddPack and Confirm, so it must be set before Init
    /// is called.
    /// </summary>
    public ACTION action;
    public Text text;
    public InputField input;
    /// <summary>
    /// Cached demand found for the CANCEL action; while it is non-null Update does not look it up
    /// again.
    /// </summary>
    public RDemand rd;
    /// <summary>
    /// Cached offer found for the CANCEL action; Update looks it up again when it is null or
    /// belongs to another UUID.
    /// </summary>
    public ROffer ro;
    public Button confirmButton;
    public Button lessButton;
    public Button moreButton;
    public Text nPacksText;
    /// <summary>
    /// Number of items the action applies to; starts at 1 and AddPack never lowers it below 1.
    /// </summary>
    public int nPacks;

    /// <summary>
    /// Resets the count and the cached lookups so that a reused panel does not keep values from an
    /// earlier action, then reloads the preview and shows the tutorial popup for this action.
    /// </summary>
    public void Init() {

        nPacks = 1;
        nPacksText.text = nPacks.ToString();
        rd = null;
        ro = null;

        int level = 0;
        // An upgrade previews the result, so an item at level 1 is drawn at level 2 with the
        // twinkle flag shown; every other action draws the current level.
        if (action == ACTION.UPGRADE) {
            level = actionScript.level+1;
            actionScript.twinkleFlag.SetActive(true);
        } else {
            level = actionScript.level;
            actionScript.twinkleFlag.SetActive(false);
        }

        if (actionScript.type == RTYPE.R_CARD) {

            MultiCardUIScript card = actionScript.card.GetComponent<MultiCardUIScript>();
            CardInfo c = gc.LoadCardID(actionScript.id);
            card.LoadCard(gc, MODULE.ACTION, c, level, actionScript.UUIDs, actionScript.sellingUUIDs, actionScript.buyingUUIDs, true);

        } else if (actionScript.type == RTYPE.R_PACK) {

            PackUIScript pack = actionScript.pack.GetComponent<PackUIScript>();
            pack.LoadPackInfo(gc, actionScript.id, level, actionScript.UUIDs, actionScript.sellingUUIDs, actionScript.buyingUUIDs);
        }

        // CANCEL has no popup in this chain.
        if(action == ACTION.OPENPACK) {
            gc.game.tutorial.ShowPopUp(TUTORIAL.ACTIONOPEN);
        }else if (action == ACTION.UPGRADE) {
            gc.game.tutorial.ShowPopUp(TUTORIAL.ACTIONUPGRADE);
        }else if (action == ACTION.SEND) {
            gc.game.tutorial.ShowPopUp(TUTORIAL.ACTIONSEND);
        }else if (action == ACTION.BURN) {
            gc.game.tutorial.ShowPopUp(TUTORIAL.ACTIONFIREPIT);
        }else if (action == ACTION.OFFER) {
            gc.game.tutorial.ShowPopUp(TUTORIAL.ACTIONSELL);
        }else if (action == ACTION.DEMAND) {
            gc.game.tutorial.ShowPopUp(TUTORIAL.ACTIONBUY);
        }
    }

    /// <summary>
    /// Undoes what Init changed. Only UPGRADE had drawn the preview at level+1, so only that case
    /// reloads the card or pack at its real level.
    /// </summary>
    public void Cancel() {

        nPacks = 1;
        nPacksText.text = nPacks.ToString();
        rd = null;
        ro = null;

        actionScript.twinkleFlag.SetActive(false);
        if (action == ACTION.UPGRADE) {

            if (actionScript.type == RTYPE.R_CARD) {

                MultiCardUIScript card = actionScript.card.GetComponent<MultiCardUIScript>();
                CardInfo c = gc.LoadCardID(actionScript.id);
                card.LoadCard(gc, MODULE.ACTION, c, actionScript.level, actionScript.UUIDs, actionScript.sellingUUIDs, actionScript.buyingUUIDs, true);

            } else if (actionScript.type == RTYPE.R_PACK) {

                PackUIScript pack = actionScript.pack.GetComponent<PackUIScript>();
                pack.LoadPackInfo(gc, actionScript.id, actionScript.level, actionScript.UUIDs, actionScript.sellingUUIDs, actionScript.buyingUUIDs);
            }
        }
    }

    /// <summary>
    /// Runs every frame, so the labels and button states follow changes to nPacks and to the input
    /// field without any explicit refresh.
    /// </summary>
    public void Update() {
        switch (action) {
            case ACTION.OPENPACK:
                nPacksText.text = nPacks.ToString();
                if (nPacks <= 1) {
                    lessButton.interactable = false;
                } else {
                    lessButton.interactable = true;
                }
                
                // The upper limit is the number of owned items not listed for sale. For example, 5
                // UUIDs with 2 selling gives a limit of 3, and the more button is disabled once
                // nPacks reaches 3.
                if (nPacks >= (actionScript.UUIDs.Count-actionScript.sellingUUIDs.Count)) {
                    moreButton.interactable = false;
                } else {
                    moreButton.interactable = true;
                }

                // For levels above 3 no branch matches, and the text keeps whatever it last
                // showed.
                if (actionScript.level == 0) {
                    text.text = "Open this basic pack and receive 10 cards.\nContent:\n5 commons\n4 uncommons\n1 rare/special";
                } else if (actionScript.level == 1) {
                    text.text = "Open this Upgrade 1 pack and receive 10 cards.\nContent:\n4 commons\n4 uncommons\n2 rare/special";
                } else if (actionScript.level == 2) {
                    text.text = "Open this Upgrade 2 pack and receive 10 cards.\nContent:\n0 commons\n5 uncommons\n5 rare/special";
                } else if (actionScript.level == 3) {
                    text.text = "Open this Upgrade 3 pack and receive 10 cards.\nContent:\n0 commons\n0 uncommons\n10 rare/special";
                }
                confirmButton.interactable = true;
                break;
            case ACTION.UPGRADE:
                nPacksText.text = nPacks.ToString();
                if (nPacks <= 1) {
                    lessButton.interactable = false;
                } else {
                    lessButton.interactable = true;
                }

                if (nPacks >= (actionScript.UUIDs.Count - actionScript.sellingUUIDs.Count)) {
                    moreButton.interactable = false;
                } else {
                    moreButton.interactable = true;
                }

                if (actionScript.type == RTYPE.R_CARD) {

                    // The cost is the setting for the next level, clamped to gc.maxLevel, times
                    // the count. For example, level 1 with CARDLEVEL2 = 500 and nPacks = 3 gives
                    // 1500, shown as "1,500".
                    int targetLevel = actionScript.level + 1;
                    if (targetLevel > gc.maxLevel) { targetLevel = gc.maxLevel; }
                    UInt32 xp = Convert.ToUInt32(gc.settings["CARDLEVEL" + targetLevel.ToString()])* (UInt32)nPacks;
                    string xpTxt = xp.ToString("#,#");

                    if (actionScript.level == 0) {
                        text.text = "Upgrade card to level " + targetLevel.ToString() + ". It will have black borders.\nCost: " + xpTxt + "XP";
                    } else if (actionScript.level == 1) {
                        text.text = "Upgrade card to level " + targetLevel.ToString() + ". It will be full art.\nCost: " + xpTxt + "XP";
                    } else if (actionScript.level == 2) {
                        text.text = "Upgrade card to level " + targetLevel.ToString() + ". It will be shiny full art.\nCost: " + xpTxt + "XP";
                    } else {
                        text.text = "";
                    }

                    // Confirm also stays disabled when no description applies (level 3 or higher),
                    // because the empty text is the signal for that case.
                    if (xp > gc.checkpoint.xpTotal || text.text == "") {
                        confirmButton.interactable = false;
                    } else {
                        confirmButton.interactable = true;
                    }
                } else {

                    int targetLevel = actionScript.level + 1;
                    if (targetLevel > gc.maxLevel) { targetLevel = gc.maxLevel; }
                    // Same calculation as for cards, but it reads the PACKLEVEL settings.
                    UInt32 xp = Convert.ToUInt32(gc.settings["PACKLEVEL" + targetLevel.ToString()]) * (UInt32)nPacks;
                    string xpTxt = xp.ToString("#,#");

                    if (actionScript.level == 0) {
                        text.text = "Upgrade pack to level " + targetLevel.ToString() + ".\nContent will be:\n4 commons\n4 uncommons\n2 rare / special\nCost: " + xpTxt + "XP";
                    } else if (actionScript.level == 1) {
                        text.text = "Upgrade pack to level " + targetLevel.ToString() + ".\nContent will be:\n0 commons\n5 uncommons\n5 rare / special\nCost: " + xpTxt + "XP";
                    } else if (actionScript.level == 2) {
                        text.text = "Upgrade pack to level " + targetLevel.ToString() + ".\nContent will be:\n0 commons\n0 uncommons\n10 rare / special\nCost: " + xpTxt + "XP";
                    } else {
                        text.text = "";
                    }

                    if (xp > gc.checkpoint.xpTotal || text.text == "") {
                        confirmButton.interactable = false;
                    } else {
                        confirmButton.interactable = true;
                    }
                }
                break;
            case ACTION.SEND:
                nPacksText.text = nPacks.ToString();
                if (nPacks <= 1) {
                    lessButton.interactable = false;
                } else {
                    lessButton.interactable = true;
                }

                if (nPacks >= (actionScript.UUIDs.Count - actionScript.sellingUUIDs.Count)) {
                    moreButton.interactable = false;
                } else {
                    moreButton.interactable = true;
                }
                if (actionScript.type == RTYPE.R_CARD) {
                    text.text = "Send this card to this target Public Key:";
                } else {
                    text.text = "Send this pack to this target Public Key:";
                }
                confirmButton.interactable = true;
                break;
            case ACTION.BURN:
                nPacksText.text = nPacks.ToString();

                if (nPacks <= 1) {
                    lessButton.interactable = false;
                } else {
                    lessButton.interactable = true;
                }

                if (nPacks >= (actionScript.UUIDs.Count - actionScript.sellingUUIDs.Count)) {
                    moreButton.interactable = false;
                } else {
                    moreButton.interactable = true;
                }

                // Burning refunds the value of the current level rather than the next one. For
                // example, a level 2 pack with PACKLEVEL2 = 800 and nPacks = 2 yields 1600 XP.
                int level = actionScript.level;
                UInt32 xpBurn = 0;

                if (actionScript.type == RTYPE.R_CARD) {
                    xpBurn = Convert.ToUInt32(gc.settings["CARDLEVEL" + level.ToString()])* (UInt32)nPacks;
                } else {
                    xpBurn = Convert.ToUInt32(gc.settings["PACKLEVEL" + level.ToString()]) * (UInt32)nPacks;
                }
                string xpBurnTxt = xpBurn.ToString("#,#");
                // The refund is written back every frame, so actionScript.xpBurn always matches
                // the count on display.
                actionScript.xpBurn = xpBurn;

                if (actionScript.type == RTYPE.R_CARD) {
                    text.text = "Burn level " + level.ToString() + " card(s) to receive " + xpBurnTxt + "XP:";
                } else {
                    text.text = "Burn level " + level.ToString() + " pack(s) to receive " + xpBurnTxt + "XP:";
                }
                confirmButton.interactable = true;
                break;
            case ACTION.OFFER:
                nPacksText.text = nPacks.ToString();
                if (nPacks <= 1) {
                    lessButton.interactable = false;
                } else {
                    lessButton.interactable = true;
                }

                if (nPacks >= (actionScript.UUIDs.Count - actionScript.sellingUUIDs.Count)) {
                    moreButton.interactable = false;
                } else {
                    moreButton.interactable = true;
                }

                if (actionScript.type == RTYPE.R_CARD) {
                    text.text = "Place card(s) on the market for this amount:";
                } else {
                    text.text = "Place pack(s) on the market for this amount:";
                }
                confirmButton.interactable = true;
                break;
            case ACTION.DEMAND:
                nPacksText.text = nPacks.ToString();
                if (nPacks <= 1) {
                    lessButton.interactable = false;
                } else {
                    lessButton.interactable = true;
                }

                // Checks whether one more item would cost more than the token balance. The "0"
                // prefix makes an empty input parse as 0, and the price is multiplied by 1000 to
                // get token units. For example, input "1.5", nPacks 2 and a balance of 4000 gives
                // 3 × 1500 = 4500 > 4000, so the more button is disabled.
                if (((nPacks + 1) * ((float.TryParse("0" + input.text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float price) ? price : 0f) * 1000f)) > gc.checkpoint.tokensTotal) {
                    moreButton.interactable = false;
                } else {
                    moreButton.interactable = true;
                }

                if (actionScript.type == RTYPE.R_CARD) {
                    text.text = "Place an offer on the market to buy this card(s) for this amount:";
                } else {
                    text.text = "Place an offer on the market to buy this pack(s) for this amount:";
                }

                // Confirm only requires a positive balance; the total for the chosen count is
                // limited through AddPack and the more button.
                if(gc.checkpoint.tokensTotal <= 0) {
                    confirmButton.interactable = false;
                } else {
                    confirmButton.interactable = true;
                }
                break;
            case ACTION.CANCEL:

                // A UUID in sellingUUIDs is cancelled as a sell offer, and one in buyingUUIDs as a
                // buy demand.
                if (actionScript.sellingUUIDs.Contains(actionScript.currentUUID)) {
                    if (actionScript.type == RTYPE.R_CARD) {

                        // The guard keeps the lookup and the input overwrite from repeating every
                        // frame. The stored amount is shown divided by 1000 with three decimals,
                        // so 2500 becomes "2.500".
                        if(ro == null || ro.card.nft.UUID != actionScript.currentUUID) { 
                            ro = gc.checkpoint.FindOfferUUID(actionScript.currentUUID);
                            input.text = ((float)ro.amount / 1000f).ToString("#,#.000");
                            text.text = "Remove your offer to sell this card.";
                        }
                    } else {
                        // Same as the card branch, but it compares the UUID of the pack instead.
                        if (ro == null || ro.pack.nft.UUID != actionScript.currentUUID) { 
                            ro = gc.checkpoint.FindOfferUUID(actionScript.currentUUID);
                            input.text = ((float)ro.amount / 1000f).ToString("#,#.000");
                            text.text = "Remove your offer to sell this pack.";
                        }
                    }
                    confirmButton.interactable = true;
                } else if (actionScript.buyingUUIDs.Contains(actionScript.currentUUID)) {
                    // Unlike the offer case, the demand is looked up only once per reset, with no
                    // UUID comparison.
                    if (rd == null) { 
                        // The amount is the text after the first ':' and before the next ','. For
                        // example, "a:2500,b" gives 2500, which is used together with id and level
                        // to find the demand.
                        UInt32 amount = UInt32.Parse(actionScript.currentUUID.Split(':')[1].Split(',')[0]);
                        rd = gc.checkpoint.FindDemandUUID(amount, actionScript.id, actionScript.level);
                        input.text = ((float)rd.amount / 1000f).ToString("#,#.000");
                        if (actionScript.type == RTYPE.R_CARD) {
                            text.text = "Remove your offer to buy this card.";
                        } else {
                            text.text = "Remove your offer to buy this pack.";
                        }
                    }
                    confirmButton.interactable = true;
                } else {
                    // A UUID found in neither list cannot be cancelled, so confirm is disabled.
                    Debug.Log("Not found " + actionScript.currentUUID);
                    confirmButton.interactable = false;
                }
                break;
        }
    }

    /// <summary>
    /// Applies a step to nPacks. A −1 step at 1 is ignored, and a +1 step at the limit is turned
    /// into 0, so the count stays within the range Update displays.
    /// </summary>
    public void AddPack(int amount) {
        if (nPacks == 1 && amount == -1) {
            return;
        }
        switch (action) {
            case ACTION.OPENPACK:
            case ACTION.UPGRADE:
            case ACTION.SEND:
            case ACTION.BURN:
            case ACTION.OFFER:
                // Same limit as in Update: owned items minus those listed for sale.
                if (nPacks >= (actionScript.UUIDs.Count - actionScript.sellingUUIDs.Count) && amount == 1) {
                    amount = 0;
                }
                break;
            case ACTION.DEMAND:
                // Same token check as in Update. Only a +1 step is blocked, so the count can still
                // drop after the price is raised.
                if ((nPacks + 1) * ((float.TryParse("0" + input.text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float price) ? price : 0f) * 1000f) > gc.checkpoint.tokensTotal && amount == 1) {
                    amount = 0;
                }
                break;
        }

        nPacks += amount;

        // For a demand, a changed count means a changed total, so ActionScript is told to refresh
        // the buy input.
        if (action == ACTION.DEMAND) {
            actionScript.ChangeBuyInput();
        }
    }

    /// <summary>
    /// Sends the final count to the ActionScript handler for the current action. SEND passes the
    /// input text as the target key, while OFFER and DEMAND pass the InputField itself.
    /// </summary>
    public void Confirm() {
        switch (action) {
            case ACTION.OPENPACK:
                actionScript.ConfirmOpenPack(nPacks);
                break;
            case ACTION.UPGRADE:
                actionScript.ConfirmUpgrade(nPacks);
                break;
            case ACTION.SEND:
                actionScript.ConfirmSend(input.text, nPacks);
                break;
            case ACTION.BURN:
                actionScript.ConfirmBurn(nPacks);
                break;
            case ACTION.OFFER:
                actionScript.ConfirmSell(input, nPacks);
                break;
            case ACTION.DEMAND:
                actionScript.ConfirmBuy(input, nPacks);
                break;
            // CANCEL does nothing through this method.
            case ACTION.CANCEL:
                break;
        }
    }
}
