/*
 * Serializable snapshot of the account's lists of gold, xp, cards, packs, offers, demands, choices
 * and notifications, together with block, transaction, notification and news markers. The
 * constructor sets every list to empty and every scalar to zero, "" or false, so a new checkpoint
 * has no null members. The card and pack lists are hidden from the Inspector but still serialized.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RCheckPoint
{
    public List<RGold> myGold;
    public List<RXp> myXp;
    [HideInInspector]
    public List<RCard> myCards;
    [HideInInspector]
    public List<RPack> myPacks;
    public List<ROffer> myOffers;
    public List<RDemand> myDemands;
    public List<RChoice> myChoices;
    public List<TxNotification> myNotifications;
    public uint lastBlock;
    public List<string> lastTx;
    public string lastTxHash;
    public string lastNotificationHash;
    public bool acceptNotifications;
    public uint lastNewsID; 


    public RCheckPoint()
    {
        myGold = new List<RGold>();
        myXp = new List<RXp>();
        myCards = new List<RCard>();
        myPacks = new List<RPack>();
        myOffers = new List<ROffer>();
        myDemands = new List<RDemand>();
        myChoices = new List<RChoice>();
        myNotifications = new List<TxNotification>();
        lastBlock = 0;
        lastTx = new List<string>();
        lastTxHash = "";
        lastNotificationHash = "";
        acceptNotifications = false;
        lastNewsID = 0;
    }
}
