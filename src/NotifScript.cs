/*
 * Picks a notification icon by activating one of four sprites from the transaction type and the
 * resource type.
 */
using System.Collections.Generic;
using UnityEngine;

public class NotifScript : MonoBehaviour
{
    public List<GameObject> sprites;
    
    /// <summary>
    /// Branches are checked in order and the first match wins. Index 0 is used for miner and game;
    /// 1 for card cases, pack opening and choice; 2 for pack cases and pack buying; 3 for token
    /// cases, deposit, gold, withdraw and burn. Nothing is deactivated, and an unlisted pair
    /// activates no sprite.
    /// </summary>
    public void Init(TXID tx, RTYPE ty)
    {
        if ((tx == TXID.TX_MINER) || (tx == TXID.TX_GAME))
        {
            sprites[0].SetActive(true);
        }
        else if (tx == TXID.TX_PACKOPEN)
        {
            sprites[1].SetActive(true);
        }
        else if ((tx == TXID.TX_UPGRADE) && (ty == RTYPE.R_CARD))
        {
            sprites[1].SetActive(true);
        }
        else if ((tx == TXID.TX_UPGRADE) && (ty == RTYPE.R_PACK))
        {
            sprites[2].SetActive(true);
        }
        else if ((tx == TXID.TX_DEMAND) && (ty == RTYPE.R_CARD))
        {
            sprites[1].SetActive(true);
        }
        else if ((tx == TXID.TX_DEMAND) && (ty == RTYPE.R_PACK))
        {
            sprites[2].SetActive(true);
        }
        else if ((tx == TXID.TX_DEMAND) && (ty == RTYPE.R_TOKEN))
        {
            sprites[3].SetActive(true);
        }
        else if ((tx == TXID.TX_OFFER) && (ty == RTYPE.R_CARD))
        {
            sprites[1].SetActive(true);
        }
        else if ((tx == TXID.TX_OFFER) && (ty == RTYPE.R_PACK))
        {
            sprites[2].SetActive(true);
        }
        else if ((tx == TXID.TX_OFFER) && (ty == RTYPE.R_TOKEN))
        {
            sprites[3].SetActive(true);
        }
        else if (tx == TXID.TX_DEPOSIT)
        {
            // Deposit, gold, withdraw, pack buying, burn and choice ignore ty.
            sprites[3].SetActive(true);
        }
        else if ((tx == TXID.TX_SEND) && (ty == RTYPE.R_CARD))
        {
            sprites[1].SetActive(true);
        }
        else if ((tx == TXID.TX_SEND) && (ty == RTYPE.R_PACK))
        {
            sprites[2].SetActive(true);
        }
        else if ((tx == TXID.TX_SEND) && (ty == RTYPE.R_TOKEN))
        {
            sprites[3].SetActive(true);
        }
        else if (tx == TXID.TX_GOLD)
        {
            sprites[3].SetActive(true);
        }
        else if (tx == TXID.TX_WITHDRAW)
        {
            sprites[3].SetActive(true);
        }
        else if (tx == TXID.TX_BUYPACK)
        {
            sprites[2].SetActive(true);
        }
        else if (tx == TXID.TX_BURN)
        {
            sprites[3].SetActive(true);
        }
        else if (tx == TXID.TX_CHOICE)
        {
            sprites[1].SetActive(true);
        }
    }    
}
