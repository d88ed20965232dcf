/*
 * Shows one market listing, either an offer or a demand, with its quantity and price, and turns a
 * click on it into a step in the card action panel. Init stores the listing and the two references
 * and fills both labels. OnClick first defocuses the card and stops if the checkpoint has no
 * player private key. It then either selects the player's own matching listing, or prefills the
 * opposite action's input with the listing price and presses that action's button. Update eases
 * the background tint toward bgColor every frame.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class MarketTagScript : MonoBehaviour
{
    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;
    public ActionScript actionScript;

    public Text kindText;
    public Text amountText;

    public RTYPE market;
    public uint quantity;
    public uint price;

    public Image bgButton;
    public Color bgColor;

    /// <summary>
    /// The price a is kept in thousandths, and the same scaling is reused when OnClick prefills the
    /// action inputs; kindText is only set for R_OFFER and R_DEMAND, so any other kind keeps the
    /// previous text.
    /// </summary>
    public void Init(GameControllerScript gcs, ActionScript action, RTYPE k, uint q, uint a)
    {
        gc = gcs;
        actionScript = action;
        market = k;
        quantity = q;
        price = a;

        if (market == RTYPE.R_OFFER)
        {
            kindText.text = "For Sale (" + quantity.ToString() + ")";
        }
        else if (market == RTYPE.R_DEMAND)
        {
            kindText.text = "Wanted (" + quantity.ToString() + ")";
        }

        // Example: price 12500 shows as "12.500" and 1234567 as "1,234.567"; below 1000 the "#"
        // integer digit is dropped, so 500 shows as ".500".
        amountText.text = (price/(1000f)).ToString("#,#.000");
    }

    #region Monobehaviour Functions

    public void Update()
    {
        // The step is deltaTime * 10, so at 60 frames per second about a sixth of the remaining
        // colour gap closes each frame.
        bgButton.color = Color.Lerp(bgButton.color, bgColor, Time.deltaTime * 10f);
    }

    #endregion

    public void OnClick()
    {
        actionScript.DefocusCard();

        if (gc.checkpoint.playerPrivateKey == "")
        {
            //only can accept offer while online
            return;
        }

        // A listing counts as one of the player's own offers when the NFT ID, the level and the
        // amount all equal the panel's id, level and this tag's price; the first match wins.
        if (market == RTYPE.R_OFFER)
        {
            for (int i = 0; i < gc.checkpoint.checkpoint.myOffers.Count; i++)
            {
                ROffer offer = gc.checkpoint.checkpoint.myOffers[i];
                if (offer.type == RTYPE.R_CARD)
                {
                    if ((offer.card.nft.ID == actionScript.id) && (offer.card.nft.level == actionScript.level) && (offer.amount == price))
                    {
                        actionScript.currentUUID = offer.card.nft.UUID;
                        actionScript.CloseAllOptions();
                        return;
                    }
                }
                else if (offer.type == RTYPE.R_PACK)
                {
                    if ((offer.pack.nft.ID == actionScript.id) && (offer.pack.nft.level == actionScript.level) && (offer.amount == price))
                    {
                        actionScript.currentUUID = offer.pack.nft.UUID;
                        actionScript.CloseAllOptions();
                        return;
                    }
                }
            }

            //haven't open custom offer window
            actionScript.allAction[(int)ACTION.DEMAND].GetComponent<ActionOptionTextScript>().input.text = (price / 1000f).ToString("#,#.000");
            // No own offer matched, so the demand action is opened with its input preset to this
            // listing's price in the label's format.
            actionScript.buttons[(int)ACTION.DEMAND].onClick.Invoke();
        }
        else if (market == RTYPE.R_DEMAND)
        {
            for (int i = 0; i < gc.checkpoint.checkpoint.myDemands.Count; i++)
            {
                RDemand demand = gc.checkpoint.checkpoint.myDemands[i];
                // Own demands match on the same three fields as own offers; the first match wins.
                if ((demand.nft.ID == actionScript.id) && (demand.nft.level == actionScript.level) && (demand.amount == price))
                {
                    //this is our demand
                    if (demand.nft.type == RTYPE.R_CARD)
                    {
                        // Own demands have no UUID, so a key "DEMANDCARD:amount,ID,level" is built
                        // instead, e.g. amount 2000, ID 15, level 0 gives "DEMANDCARD:2000,15,0".
                        actionScript.currentUUID = "DEMANDCARD:" + demand.amount.ToString() + "," + demand.nft.ID.ToString() + "," + actionScript.level.ToString();
                    }
                    else if (demand.nft.type == RTYPE.R_PACK)
                    {
                        actionScript.currentUUID = "DEMANDPACK:" + demand.amount.ToString() + "," + demand.nft.ID.ToString() + "," + actionScript.level.ToString();
                    }
                    actionScript.CloseAllOptions();
                    return;
                }
            }
            
            // An empty currentUUID ends the click before the offer action is opened.
            if (actionScript.currentUUID == "")
            {
                Debug.Log("You don't have this item. Cannot sell.");
                return;
            }

            //haven't open custom demand window
            //find a demand item to fulfill
            for (int i = 0; i < actionScript.UUIDs.Count; i++)
            {
                // Picks the first owned UUID that is not already listed for sale; if every one is
                // listed, currentUUID keeps its earlier value.
                if (!actionScript.sellingUUIDs.Contains(actionScript.UUIDs[i]))
                {
                    actionScript.currentUUID = actionScript.UUIDs[i];
                    break;
                }
            }
            actionScript.allAction[(int)ACTION.OFFER].GetComponent<ActionOptionTextScript>().input.text = (price / 1000f).ToString("#,#.000");
            // The offer action is preset to this demand's price and opened.
            actionScript.buttons[(int)ACTION.OFFER].onClick.Invoke();
        }
        else
        {
            // Any other listing type is only logged.
            Debug.Log("Typ is not an offer and not a demand?");
        }
    }
}
