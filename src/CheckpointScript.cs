/*
 * Keeps one player's holdings in a checkpoint object and keeps it current from a WebSocket push
 * feed. The holdings are gold outputs, XP outputs, cards, packs, offers, demands, reward choices
 * and notifications, and the checkpoint is saved to a binary file named from the player's public
 * key. The socket's message handler only queues RPushCommand entries. ProcessCommands, started by
 * Init, drains that queue: it loads bulk checkpoints, replays blocks and applies single
 * transactions through ProcessBlockTx, which changes the checkpoint and the running totals and
 * raises notifications. The action methods build signed web requests from checkpoint data and mark
 * their keys in pendingUUIDs, which are cleared when the matching transaction is processed or a
 * failure push arrives. Update dispatches socket messages and, while no socket exists and a public
 * key is set, asks the web server for account data every two seconds.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;
using NativeWebSocket;
using TMPro;


public class CheckpointScript : MonoBehaviour
{


    /// <summary>
    /// Shared controller that this component reaches for web requests, settings values, session
    /// state, screens and UI objects; almost every method here dereferences it.
    /// </summary>
    [FormerlySerializedAs("gameController")] public GameControllerScript gc;

    /// <summary>
    /// The whole persisted state; BlockchainCheckPoint serializes it as one object and, on load,
    /// replaces the reference, so code must not keep an old RCheckPoint across a load or a resync.
    /// </summary>
    public RCheckPoint checkpoint;

    /// <summary>
    /// An empty public key stops all polling in Update; the checkpoint file name and every
    /// ownership test in the binary readers compare against it.
    /// </summary>
    public string playerPublicKey;
    /// <summary>
    /// Every action method returns null, an empty string or nothing before doing any work while
    /// this is empty; Init and Shutdown both clear it.
    /// </summary>
    public string playerPrivateKey;

    /// <summary>
    /// Null means there is no socket: Update then polls the web server, and the ConnectNotifServer
    /// loop ends when it is null.
    /// </summary>
    public WebSocket libraryConnection = null;
    /// <summary>
    /// syncInit is true while the ConnectNotifServer coroutine runs; syncConnect becomes true in
    /// the OnOpen handler and is what lets Update dispatch queued socket messages.
    /// </summary>
    public bool syncInit = false;
    public bool syncConnect = false;

    /// <summary>
    /// FIFO queue filled by the socket's message handler and drained from index 0 by
    /// ProcessCommands; StopServerConnection and ResyncBlockchain empty it, so commands still
    /// queued at that point are dropped.
    /// </summary>
    public List<RPushCommand> pushCommands = new List<RPushCommand>();
    /// <summary>
    /// Set when a checkpoint download or a resync begins; cleared at the end of ProcessCheckpoint
    /// or when a server status push arrives.
    /// </summary>
    public bool checkpointLoading = false;

    /// <summary>
    /// First block reported by the server's account reply; a fresh checkpoint and a resync both
    /// start their lastBlock from this value.
    /// </summary>
    public uint accountFirstBlock;
    /// <summary>
    /// High-water mark of processed block height; the code only raises it (each update is guarded
    /// by a &lt;= comparison), and reaching it during push processing turns notifications back on.
    /// </summary>
    public uint accountLastNotifBlock;
    /// <summary>
    /// In-memory list of the notifications that are listed; XP entries are merged into one entry,
    /// so its length is not the number of transactions.
    /// </summary>
    public List<TxNotification> notifTxs;
    public bool syncing = false;
    /// <summary>
    /// The ConnectNotifServer enumerator, kept so StopServerConnection can stop it; a non-null
    /// value also tells StopServerConnection that a socket needs closing.
    /// </summary>
    public IEnumerator syncCoroutine = null;
    /// <summary>
    /// timerPingServer accumulates frame time while a public key is set, and lastTimer holds its
    /// value at the last poll; only their difference matters.
    /// </summary>
    private float timerPingServer;
    private float lastTimer;
    /// <summary>
    /// Seconds counted down each frame; every miner transaction resets it to the BLOCKTIME setting,
    /// or to 600 when that setting is missing, and Init starts it at 300.
    /// </summary>
    public float nextBlockTime;
    /// <summary>
    /// Counts the games won by the local player since the last miner transaction, which resets it
    /// to 0.
    /// </summary>
    public uint blockQualif;

    public Transform notifAreaGroup;
    public GameObject rewardNotifPrefab;
    /// <summary>
    /// Only its txId is touched here, being set to TX_INVALID whenever the totals are rebuilt or
    /// the history is cleared.
    /// </summary>
    public TxNotification currentNotif;

    /// <summary>
    /// Running sums of gold and XP amounts; InitBlockchain and ProcessCheckpoint recompute them
    /// from the lists, and transaction handlers adjust them as outputs are added or removed.
    /// </summary>
    public uint tokensTotal;
    public uint xpTotal;

    // Pending operations
    public List<string> pendingUUIDs = new List<string>();

    /// <summary>
    /// Sent as the txVersion field of every request that the action methods build.
    /// </summary>
    public string TXVERSION = "3";


    //***************************************
    // Blockchain management
    //***************************************
    /// <summary>
    /// Initialize the blockchain connection
    /// </summary>
    public void Init()
    {

        // Reset so that a fresh checkpoint built before any server reply starts at block 0.
        accountFirstBlock = 0;

        // Keys are cleared here; they must be set again before Update polls or any action method
        // builds a request.
        playerPrivateKey = "";
        playerPublicKey = "";

        // These objects may be null when Init runs, so they are created once and then only
        // cleared, which keeps references held elsewhere valid.
        if (notifTxs == null)
        {
            notifTxs = new List<TxNotification>();
        }

        if (currentNotif == null)
        {
            currentNotif = new TxNotification();
        }

        pendingUUIDs.Clear();

        notifTxs.Clear();

        // Both timers start equal, so the first poll in Update waits until two seconds of frame
        // time have passed.
        timerPingServer = Time.time;
        lastTimer = Time.time;

        nextBlockTime = 300;
        blockQualif = 0;

        // Starts the single loop that drains pushCommands; it runs until the component stops, and
        // every queued push is handled only through it.
        StartCoroutine(ProcessCommands());

    }

    /// <summary>
    /// Shutdown the blockchain connection
    /// </summary>
    public void Shutdown()
    {
        // The socket is stopped and the checkpoint saved before the keys are cleared, because the
        // save builds its file name from playerPublicKey.
        StopServerConnection();
        syncInit = false;
        syncConnect = false;
        BlockchainCheckPoint(false);

        playerPublicKey = "";
        playerPrivateKey = "";
    }

    /// <summary>
    /// Force refresh of blockchain data
    /// </summary>
    public void RefreshNow()
    {
        // Pushes lastTimer 50 seconds back so that the two-second check in Update passes on the
        // next frame; for example, a timer of 100 gives lastTimer 50, and 100 > 52 triggers a
        // poll.
        lastTimer = timerPingServer - 50f;
    }

    //***************************************
    // Unity
    //***************************************
    /// <summary>
    ///  called on frame update
    /// </summary>
    public void Update()
    {
        // Queued socket events reach their handlers only here, on the main thread, and only after
        // OnOpen has set syncConnect.
        if (syncConnect && libraryConnection != null)
        {
            libraryConnection.DispatchMessageQueue();
        }

        // Without a public key nothing counts down and nothing polls.
        if (playerPublicKey != "")
        {
            nextBlockTime -= Time.deltaTime;
            timerPingServer += Time.deltaTime;

            float interval = 2f;

            // With interval 2 and lastTimer 10, a poll happens on the first frame where the
            // accumulated timer passes 12, and lastTimer then moves to that value.
            if (timerPingServer > lastTimer + interval)
            {
                lastTimer = timerPingServer;
                // Polls only while there is no socket; RefreshBlockchainCallback handles the reply
                // and calls SyncLibrary, which creates one and so stops further polling.
                if (libraryConnection == null)
                {
                    Debug.Log("Trying to connect to notifs server...");

                    var data = new Dictionary<string, string>()
                            {
                                {"pubKey", playerPublicKey},
                                };

                    gc.SendWebServerMessage("REFRESHLOBBY2", data, RefreshBlockchainCallback);
                }
            }
        }
    }

    /// <summary>
    /// Called on pause detection
    /// </summary>
    /// <param name="pauseStatus"></param>
    void OnApplicationPause(bool pauseStatus)
    {
        // On pause the checkpoint is written first and then the socket and the sync flags are
        // cleared; on resume a new sync starts only if a session id is present.
        if (pauseStatus)
        {
            BlockchainCheckPoint(false);
            StopServerConnection();
            syncInit = false;
            syncConnect = false;
        }
        else
        {
            if (gc.sessionId != "")
            {
                SyncLibrary();
            }
        }
    }

    /// <summary>
    /// Close library connection
    /// </summary>
    public async void CloseLibraryConnection()
    {
        // the field is let go first: a new connection may be set before this close completes
        var connection = libraryConnection;
        libraryConnection = null;
        if (connection != null)
            await connection.Close();
    }

    /// <summary>
    /// Folder where the checkpoint files are stored
    /// </summary>
    public string GetDataPath()
    {
        // Checkpoint files are written here as "/checkpoint" + RCrypto.Encode(playerPublicKey) +
        // ".dat", one file per public key.
        return Application.persistentDataPath;
    }

    //***************************************
    // BLOCKCHAIN CHECKPOINT
    //***************************************
    /// <summary>
    ///  Blockchain Checkpoint loader and saver
    /// </summary>
    /// <param name="load">If load = false, it saves</param>
    /// <param name="refresh"></param>
    /// <param name="serverNotificationHash"></param>
    public void BlockchainCheckPoint(bool load = false, bool refresh = false, string serverNotificationHash = "")
    {
        // Load branch: reads the saved file unless refresh is requested or no file exists, in
        // which case an empty checkpoint is built; the save branch below overwrites the file.
        if (load == true)
        {
            // refresh true always discards the saved file's contents, which ResyncBlockchain and
            // ProcessCheckpoint rely on to start from empty lists.
            if (refresh == false && File.Exists(GetDataPath() + "/checkpoint" + RCrypto.Encode(playerPublicKey) + ".dat"))
            {
                BinaryFormatter bf = new BinaryFormatter();
                using (FileStream file = File.Open(GetDataPath() + "/checkpoint" + RCrypto.Encode(playerPublicKey) + ".dat", FileMode.Open))
                {
                    // Deserialization replaces the checkpoint reference, so any state written on
                    // the previous object before this call is lost.
                    checkpoint = (RCheckPoint)bf.Deserialize(file);
                    file.Close();

                    // sanity checks
                    if (checkpoint.myGold == null)
                    {
                        // Deserialized list fields can be null; each one is replaced with an empty
                        // list so that later loops can read Count without a null check.
                        checkpoint.myGold = new List<RGold>();
                    }
                    if (checkpoint.myXp == null)
                    {
                        checkpoint.myXp = new List<RXp>();
                    }
                    if (checkpoint.myPacks == null)
                    {
                        checkpoint.myPacks = new List<RPack>();
                    }
                    if (checkpoint.myCards == null)
                    {
                        checkpoint.myCards = new List<RCard>();
                    }
                    if (checkpoint.myOffers == null)
                    {
                        checkpoint.myOffers = new List<ROffer>();
                    }
                    if (checkpoint.myDemands == null)
                    {
                        checkpoint.myDemands = new List<RDemand>();
                    }
                    if (checkpoint.myChoices == null)
                    {
                        checkpoint.myChoices = new List<RChoice>();
                    }
                    if (checkpoint.myNotifications == null)
                    {
                        checkpoint.myNotifications = new List<TxNotification>();
                    }

                    // Seeds the high-water mark from the saved block, so pushes for blocks already
                    // saved do not count as new.
                    accountLastNotifBlock = checkpoint.lastBlock;

                    // Replays the saved notifications without popups; AddNotification ignores them
                    // while acceptNotifications is false and does not add duplicates, because each
                    // is already in myNotifications.
                    for (var i = 0; i < checkpoint.myNotifications.Count; i++)
                    {
                        AddNotification(checkpoint.myNotifications[i], false);
                    }
                }
            }
            else
            {
                // Fresh checkpoint: notifications stay off until a processed transaction's hash
                // equals serverNotificationHash, which is stored here as the point to resume from.
                checkpoint = new RCheckPoint();
                checkpoint.lastNotificationHash = serverNotificationHash;
                checkpoint.acceptNotifications = false;
                // Block processing starts from the account's first block, which a preceding
                // account reply has set.
                checkpoint.lastBlock = accountFirstBlock;
            }

            // Runs after both the file load and the fresh build.
            gc.GetNews();
        }
        else
        {

            // FileMode.Create truncates any existing file, so each save holds exactly the current
            // checkpoint.
            BinaryFormatter bf = new BinaryFormatter();
            using (FileStream file = File.Open(GetDataPath() + "/checkpoint" + RCrypto.Encode(playerPublicKey) + ".dat", FileMode.Create))
            {
                bf.Serialize(file, checkpoint);


                file.Flush();
                file.Close();
            }
            // Safety measure, save the last notif to the server every time we save a block checkpoint
            if (checkpoint.lastNotificationHash != "")
            {
                // Sends the last notification hash with the public key, so the server reply read
                // by InitBlockchainCallback can return it on the next start.
                var data = new Dictionary<string, string>()
                {
                    {"pubKey", playerPublicKey},
                    {"lastTx", checkpoint.lastNotificationHash},
                };

                gc.SendWebServerMessage("SAVELASTTX", data, null);
            }
        }
    }

    //***************************************
    // NOTIFICATIONS SYSTEM
    //***************************************
    /// <summary>
    /// Create a reward animation popup. If you have a notification already on queue, just add up the amount
    /// </summary>
    public void AddRewardNotification(RBlockTransaction t, RTYPE type, RReward r)
    {
        // Copies id, hash and type; only card, pack and XP rewards carry a payload, and token and
        // other notifications are created without one.
        TxNotification tx = new TxNotification();
        tx.txId = t.txId;
        tx.txHash = t.txHash;
        tx.type = type;
        if (r != null)
        {
            if (type == RTYPE.R_CARD)
            {
                tx.card = r.card;
            }
            else if (type == RTYPE.R_PACK)
            {
                tx.pack = r.pack;
            }
            else if (type == RTYPE.R_XP)
            {
                // A new RXp with the same amount is made, so merging in AddNotification changes
                // the notification's XP object and not the reward's.
                tx.xp = new RXp(r.xp.amount);
            }
        }

        AddNotification(tx, true);
    }

    //***************************************
    // CHOICE HANDLING
    //***************************************
    /// <summary>
    /// Add a reward choice notification
    /// </summary>
    public void AddChoiceNotification(RBlockTransaction t, RChoice c)
    {
        // Builds a choice notification carrying the RChoice; the choice itself is stored in
        // checkpoint.myChoices by the caller.
        TxNotification tx = new TxNotification();
        tx.txId = t.txId;
        tx.txHash = t.txHash;
        tx.type = RTYPE.R_CHOICE;
        if (c != null)
        {
            tx.choice = c;
        }
        AddNotification(tx, true);
    }

    /// <summary>
    /// Add an arbitrary notification. When showNotif = true, it will create a prefab popup.
    /// </summary>
    public void AddNotification(TxNotification tx, bool showNotif)
    {
        // While acceptNotifications is false the whole call is a no-op, including the popup, which
        // is how transactions already seen stay silent during replay.
        if (checkpoint.acceptNotifications)
        {
            if (showNotif)
            {
                // The popup is created under notifAreaGroup and its sound plays at the popup's
                // position.
                GameObject no = Instantiate(rewardNotifPrefab, notifAreaGroup);

                no.GetComponent<NotifScript>().Init(tx.txId, tx.type);

                gc.audioControl.AddSfx(SFX.REWARD, true, no.transform.position);
            }

            // only mining and game rewards are listed
            if (tx.txId != TXID.TX_MINER && tx.txId != TXID.TX_GAME)
            {
                return;
            }

            bool done = false;
            // XP notifications collapse into the first listed XP entry: for example, an entry of
            // 50 followed by a new 30 becomes 80, its hash moves to the newer transaction, and no
            // new entry is added.
            if (tx.type == RTYPE.R_XP)
            {
                for (int i = 0; i < notifTxs.Count; i++)
                {
                    if (notifTxs[i].type == RTYPE.R_XP && notifTxs[i].xp != null)
                    {
                        // When that entry was added by this method, the same object is also in
                        // checkpoint.myNotifications, so the merged amount is saved as well.
                        notifTxs[i].xp.amount = notifTxs[i].xp.amount + tx.xp.amount;
                        notifTxs[i].txHash = tx.txHash;
                        done = true;
                        break;
                    }
                }
            }

            if (!done)
            {
                notifTxs.Add(tx);

                // The saved list is deduplicated by txHash, so replaying stored notifications at
                // load does not grow it.
                bool exists = false;
                for (int i = 0; i < checkpoint.myNotifications.Count; i++)
                {
                    if (checkpoint.myNotifications[i].txHash == tx.txHash)
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {

                    checkpoint.myNotifications.Add(tx);
                }

            }
        }
    }

    //***************************************
    // Blockchain Management
    //***************************************
    /// <summary>
    /// Find gold in the checkpoint
    /// </summary>
    public RGold FindGold(string txHash, int txIndex)
    {
        // An empty hash never matches; both hash and output index must match, because one
        // transaction can create several gold outputs.
        if (txHash == "") return null;

        for (int n = 0; n < checkpoint.myGold.Count; n++)
        {
            if (checkpoint.myGold[n].txHash == txHash && checkpoint.myGold[n].txIndex == txIndex)
            {
                return checkpoint.myGold[n];
            }
        }
        return null;
    }

    /// <summary>
    /// Find an offer in the checkpoint
    /// </summary>
    public ROffer FindOffer(string txHash)
    {
        // Matches the offered item's current txHash; offers whose type is neither card nor pack
        // are skipped.
        if (txHash == "") return null;

        for (int n = 0; n < checkpoint.myOffers.Count; n++)
        {
            if (checkpoint.myOffers[n].type == RTYPE.R_PACK)
            {
                if (checkpoint.myOffers[n].pack.nft.txHash == txHash)
                {
                    return checkpoint.myOffers[n];
                }
            }
            else if (checkpoint.myOffers[n].type == RTYPE.R_CARD)
            {
                if (checkpoint.myOffers[n].card.nft.txHash == txHash)
                {
                    return checkpoint.myOffers[n];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Find an offer based on UUID
    /// </summary>
    public ROffer FindOfferUUID(string UUID)
    {
        // Strings shorter than 60 characters return null without scanning.
        if (UUID.Length < 60) return null;

        for (int n = 0; n < checkpoint.myOffers.Count; n++)
        {
            if (checkpoint.myOffers[n].type == RTYPE.R_PACK)
            {
                if (checkpoint.myOffers[n].pack.nft.UUID == UUID)
                {
                    return checkpoint.myOffers[n];
                }
            }
            else if (checkpoint.myOffers[n].type == RTYPE.R_CARD)
            {
                if (checkpoint.myOffers[n].card.nft.UUID == UUID)
                {
                    return checkpoint.myOffers[n];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Find a demand based on transaction id
    /// </summary>
    public RDemand FindDemand(string txHash)
    {
        // Matches the demand's nft.txHash, the hash of the transaction that placed it.
        if (txHash == "") return null;

        for (int n = 0; n < checkpoint.myDemands.Count; n++)
        {
            if (checkpoint.myDemands[n].nft.txHash == txHash)
            {
                return checkpoint.myDemands[n];
            }
        }
        return null;
    }

    /// <summary>
    /// Find a demand based on UUID
    /// </summary>
    public RDemand FindDemandUUID(uint amount, uint id, int level)
    {
        // Matches on item id, level and amount together, not on a UUID; a zero amount or id
        // returns null at once.
        if (amount == 0 || id == 0) return null;

        for (int n = 0; n < checkpoint.myDemands.Count; n++)
        {
            if (checkpoint.myDemands[n].nft.ID == id && checkpoint.myDemands[n].nft.level == level && checkpoint.myDemands[n].amount == amount)
            {
                return checkpoint.myDemands[n];
            }
        }
        return null;
    }

    /// <summary>
    /// Find a xp based on transaction
    /// </summary>
    public RXp FindXp(string txHash)
    {
        // Returns the first XP output created by the given transaction, or null.
        if (txHash == "") return null;

        for (int n = 0; n < checkpoint.myXp.Count; n++)
        {
            if (checkpoint.myXp[n].txHash == txHash)
            {
                return checkpoint.myXp[n];
            }
        }
        return null;
    }

    /// <summary>
    /// Find a card based on uuid
    /// </summary>
    public RCard FindCard(string uuid)
    {
        // Linear scan returning the first card with that UUID; ProcessUUID relies on a null result
        // to avoid adding a card twice.
        if (uuid == "") return null;

        for (int n = 0; n < checkpoint.myCards.Count; n++)
        {
            if (checkpoint.myCards[n].nft.UUID == uuid)
            {
                return checkpoint.myCards[n];
            }
        }
        return null;
    }

    /// <summary>
    /// Find a pack based on uuid
    /// </summary>
    public RPack FindPack(string uuid)
    {
        if (uuid == "") return null;

        for (int n = 0; n < checkpoint.myPacks.Count; n++)
        {
            if (checkpoint.myPacks[n].nft.UUID == uuid)
            {
                return checkpoint.myPacks[n];
            }
        }
        return null;
    }

    /// <summary>
    /// Update a uuid
    /// </summary>
    public void UpdateUUID(RNFT nft, string txHash)
    {
        // Replaces the stored card's nft with the incoming one and then raises its level by one:
        // an incoming level 2 is stored as level 3, with this transaction's hash and the player as
        // owner.
        if (nft.type == RTYPE.R_CARD)
        {
            RCard card = FindCard(nft.UUID);
            if (card != null)
            {
                card.nft = nft;
                card.nft.level = card.nft.level + 1;
                card.nft.txHash = txHash;
                card.nft.ownerKey = playerPublicKey;
            }
        }
        else if (nft.type == RTYPE.R_PACK)
        {
            RPack pack = FindPack(nft.UUID);
            if (pack != null)
            {
                pack.nft = nft;
                pack.nft.level = pack.nft.level + 1;
                pack.nft.txHash = txHash;
                pack.nft.ownerKey = playerPublicKey;
            }
        }
    }

    /// <summary>
    /// Remove a uuid
    /// </summary>
    public void RemoveUUID(RNFT nft)
    {
        // Removes the owned card or pack and then any offer found by its current txHash, since an
        // item on sale is kept in both lists.
        if (nft.type == RTYPE.R_CARD)
        {
            RCard card = FindCard(nft.UUID);
            if (card != null)
            {
                checkpoint.myCards.Remove(card);

                ROffer offer = FindOffer(card.nft.txHash);
                if (offer != null)
                {
                    checkpoint.myOffers.Remove(offer);
                }
            }
        }
        else if (nft.type == RTYPE.R_PACK)
        {
            RPack pack = FindPack(nft.UUID);
            if (pack != null)
            {
                checkpoint.myPacks.Remove(pack);

                ROffer offer = FindOffer(pack.nft.txHash);
                if (offer != null)
                {
                    checkpoint.myOffers.Remove(offer);
                }
            }
        }
    }

    /// <summary>
    /// Get all cards that match filters, id needs to be defined while level = -1 means all levels
    /// </summary>
    public List<RCard> FindAllCards(uint id, int level)
    {
        // Returns cards with this id; level -1 matches every level, for example id 5 with level -1
        // returns all id 5 cards, while level 2 returns only the level 2 ones.
        List<RCard> result = new List<RCard>();

        for (int n = 0; n < checkpoint.myCards.Count; n++)
        {
            if (checkpoint.myCards[n].nft.ID == id)
            {
                if (level == -1)
                {
                    result.Add(checkpoint.myCards[n]);
                }
                else if (checkpoint.myCards[n].nft.level == level)
                {
                    result.Add(checkpoint.myCards[n]);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Get all cards that match filters with sell offers, id needs to be defined while level = -1 means all levels
    /// </summary>
    public List<ROffer> FindAllOfferCards(uint id, int level)
    {
        List<ROffer> result = new List<ROffer>();

        for (int n = 0; n < checkpoint.myOffers.Count; n++)
        {
            // Type is checked before card is read, so pack offers are never dereferenced as cards.
            if (checkpoint.myOffers[n].type == RTYPE.R_CARD && checkpoint.myOffers[n].card.nft.ID == id)
            {
                if (level == -1)
                {
                    result.Add(checkpoint.myOffers[n]);
                }
                else if (checkpoint.myOffers[n].card.nft.level == level)
                {
                    result.Add(checkpoint.myOffers[n]);
                }
            }
        }

        return result;
    }


    /// <summary>
    /// Get all cards that match filters with demand offers, id needs to be defined while level = -1 means all levels
    /// </summary>
    public List<RDemand> FindAllDemandCards(uint id, int level)
    {
        List<RDemand> result = new List<RDemand>();

        for (int n = 0; n < checkpoint.myDemands.Count; n++)
        {
            // Filters demands by their nft type, because a demand has no separate type field here.
            if (checkpoint.myDemands[n].nft.type == RTYPE.R_CARD && checkpoint.myDemands[n].nft.ID == id)
            {
                if (level == -1)
                {
                    result.Add(checkpoint.myDemands[n]);
                }
                else if (checkpoint.myDemands[n].nft.level == level)
                {
                    result.Add(checkpoint.myDemands[n]);
                }
            }
        }

        return result;
    }


    /// <summary>
    /// Get all packs that match filters, id needs to be defined while level = -1 means all levels
    /// </summary>
    public List<RPack> FindAllPacks(uint id, int level)
    {
        List<RPack> result = new List<RPack>();

        for (int n = 0; n < checkpoint.myPacks.Count; n++)
        {
            if (checkpoint.myPacks[n].nft.ID == id)
            {
                if (level == -1)
                {
                    result.Add(checkpoint.myPacks[n]);
                }
                else if (checkpoint.myPacks[n].nft.level == level)
                {
                    result.Add(checkpoint.myPacks[n]);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Get all packs that match filters with sell offers, id needs to be defined while level = -1 means all levels
    /// </summary>
    public List<ROffer> FindAllOfferPacks(uint id, int level)
    {
        List<ROffer> result = new List<ROffer>();

        for (int n = 0; n < checkpoint.myOffers.Count; n++)
        {
            // Same filter as FindAllOfferCards, for pack offers.
            if (checkpoint.myOffers[n].type == RTYPE.R_PACK && checkpoint.myOffers[n].pack.nft.ID == id)
            {
                if (level == -1)
                {
                    result.Add(checkpoint.myOffers[n]);
                }
                else if (checkpoint.myOffers[n].pack.nft.level == level)
                {
                    result.Add(checkpoint.myOffers[n]);
                }
            }
        }

        return result;
    }


    /// <summary>
    /// Get all packs that match filters with demand offers, id needs to be defined while level = -1 means all levels
    /// </summary>
    public List<RDemand> FindAllDemandPacks(uint id, int level)
    {
        List<RDemand> result = new List<RDemand>();

        for (int n = 0; n < checkpoint.myDemands.Count; n++)
        {
            if (checkpoint.myDemands[n].nft.type == RTYPE.R_PACK && checkpoint.myDemands[n].nft.ID == id)
            {
                if (level == -1)
                {
                    result.Add(checkpoint.myDemands[n]);
                }
                else if (checkpoint.myDemands[n].nft.level == level)
                {
                    result.Add(checkpoint.myDemands[n]);
                }
            }
        }

        return result;
    }

    //**********************************
    // CONNECT TO BLOCKCHAIN
    //**********************************
    /// <summary>
    /// Called when the account information is fetched
    /// </summary>
    public void InitBlockchainCallback(string args)
    {
        // The reply is "hash,block"; for example "abc,1200" stores hash abc and first block 1200,
        // and failures show err 1 to 3 in the connection notice.
        if (args == "FAILED")
        {
            Debug.Log("account info failed");

            gc.connectionNotif.GetComponent<TextMeshProUGUI>().text = "Not connected to server. (err:1)";
            gc.connectionNotif.SetActive(true);

            return;
        }

        string[] parameters = args.Split(',');
        if (parameters.Length < 2)
        {
            Debug.Log("Account info problem X" + args + "X");

            gc.connectionNotif.GetComponent<TextMeshProUGUI>().text = "Not connected to server. (err:2)";
            gc.connectionNotif.SetActive(true);

            return;
        }

        // The block field is checked to be all decimal digits before UInt32.Parse reads it.
        if (IsDigitsOnly(parameters[1]) == false)
        {
            // block number is not a decimal number
            Debug.Log("Block number is not decimal");

            gc.connectionNotif.GetComponent<TextMeshProUGUI>().text = "Not connected to server. (err:3)";
            gc.connectionNotif.SetActive(true);
            return;
        }

        gc.connectionNotif.SetActive(false);

        // The hash is stored and also passed on, because InitBlockchain may replace the checkpoint
        // while loading the file.
        checkpoint.lastNotificationHash = parameters[0];
        accountFirstBlock = UInt32.Parse(parameters[1]);

        InitBlockchain(false, checkpoint.lastNotificationHash);
    }

    /// <summary>
    /// Initialize the blockchain connection
    /// </summary>
    public void InitBlockchain(bool refresh, string serverNotificationHash)
    {
        BlockchainCheckPoint(true, refresh, serverNotificationHash);
        // Reapplied after the load, because a checkpoint read from disk carries the hash saved
        // with it, not the one from the server.
        checkpoint.lastNotificationHash = serverNotificationHash;

        // Totals are rebuilt from the loaded lists; for example, gold outputs of 100 and 250 give
        // tokensTotal 350.
        tokensTotal = 0;
        for (int n = 0; n < checkpoint.myGold.Count; n++)
        {
            tokensTotal += checkpoint.myGold[n].amount;
        }

        xpTotal = 0;
        for (int n = 0; n < checkpoint.myXp.Count; n++)
        {
            xpTotal += checkpoint.myXp[n].amount;
        }

        currentNotif.txId = TXID.TX_INVALID;

        // The push connection starts only after the checkpoint is ready, since the socket's
        // opening line sends checkpoint.lastBlock.
        SyncLibrary();
    }

    /// <summary>
    /// If the sync goes bad, get rid of all blockchain info and pull it again
    /// </summary>
    public void ResyncBlockchain()
    {
        // Stops the socket and drops queued pushes first, so nothing is applied to the checkpoint
        // while it is rebuilt.
        checkpointLoading = true;
        StopServerConnection();

        pushCommands.Clear();

        // keep the last news id
        var cachedLastNewsID = checkpoint.lastNewsID;

        // lastBlock and lastTxHash go back to the account start before the reload below.
        checkpoint.lastBlock = accountFirstBlock;
        checkpoint.lastTxHash = "";

        notifTxs.Clear();

        currentNotif.txId = TXID.TX_INVALID;

        gc.lobbyScreen.GetComponent<LobbyScript>().ClearHistory();

        syncing = false;

        // With refresh true a new RCheckPoint is built from scratch and the socket reconnects from
        // accountFirstBlock.
        InitBlockchain(true, checkpoint.lastNotificationHash);

        // Written onto the new checkpoint that InitBlockchain created, since the cached value
        // belonged to the discarded one.
        checkpoint.lastNewsID = cachedLastNewsID;
    }


    /// <summary>
    /// Same reply format and checks as InitBlockchainCallback, with errors 4 to 6, but it
    /// reconnects without reloading the checkpoint.
    /// </summary>
    public void RefreshBlockchainCallback(string args)
    {
        if (args == "FAILED")
        {
            Debug.Log("account info failed");

            gc.connectionNotif.GetComponent<TextMeshProUGUI>().text = "Not connected to server. (err:4)";
            gc.connectionNotif.SetActive(true);
            return;
        }

        string[] parameters = args.Split(',');
        if (parameters.Length < 2)
        {
            gc.connectionNotif.GetComponent<TextMeshProUGUI>().text = "Not connected to server. (err:5)";
            gc.connectionNotif.SetActive(true);
            return;
        }

        if (IsDigitsOnly(parameters[1]) == false)
        {
            // block number is not a decimal number
            Debug.Log("Block number is not decimal");

            gc.connectionNotif.GetComponent<TextMeshProUGUI>().text = "Not connected to server. (err:6)";
            gc.connectionNotif.SetActive(true);
            return;
        }

        gc.connectionNotif.SetActive(false);

        checkpoint.lastNotificationHash = parameters[0];
        accountFirstBlock = UInt32.Parse(parameters[1]);

        SyncLibrary();
    }

    /// <summary>
    /// Force close the server connection and clean up the coroutine
    /// </summary>
    public void StopServerConnection()
    {
        // The queue is always cleared; the socket is closed only when a sync coroutine exists, and
        // the coroutine is stopped before the close.
        pushCommands.Clear();

        if (syncCoroutine != null)
        {
            StopCoroutine(syncCoroutine);
            syncCoroutine = null;
            CloseLibraryConnection();
        }
    }

    //**********************************
    // CONNECT TO LIBRARY
    //**********************************
    /// <summary>
    /// Start the syncing process
    /// </summary>
    public void SyncLibrary()
    {
        // Any earlier sync is stopped first, so at most one connection coroutine runs; its
        // enumerator is stored for the next stop.
        StopServerConnection();
        syncCoroutine = ConnectNotifServer();
        StartCoroutine(syncCoroutine);
    }

    /// <summary>
    /// Retrieves a line from the text while removing it from the original text
    /// </summary>
    public static string[] GetLine(string text)
    {
        // Splits off the first line: "a\nb\nc" gives ["a", "b\nc"], "a" gives ["a", ""], "\nx"
        // gives ["", "x"], and null or empty text gives ["", ""].
        string[] results = new string[] { "", "" };

        if (text == null || text == "")
        {
            return results;
        }

        string[] lines = text.Split('\n', 2);
        if (lines.Length >= 1)
        {
            results[0] = lines[0];
        }
        if (lines.Length >= 2)
        {
            results[1] = lines[1];
        }

        return results;
    }

    /// <summary>
    /// Read a block from blockchain
    /// </summary>
    public void ReadBlock(string data)
    {
        RBlock newBlock = null;

        // Only text starting with "Block:" is parsed; anything else leaves newBlock null and is
        // logged as an error below.
        if (data.StartsWith("Block:"))
        {
            List<string> lines = new List<string>();
            // Collects every line, empty ones included, because an empty line still has text after
            // it; the loop ends only when nothing remains.
            while (true)
            {
                var l = GetLine(data);
                if (l[0] == "" && l[1] == "")
                {
                    break;
                }

                data = l[1];

                lines.Add(l[0]);
            }

            // something went bad
            if (lines.Count == 0)
            {
                return;
            }

            RBlock b = new RBlock(null);
            // Each header line has the form "Label value", and the second space-separated token is
            // taken; the order is hash, height, one line dropped unread, version, a set id for
            // version 1 only, time, previous block, merkle root and transaction count.
            b.blockHash = (lines[0].Split(' ', 3))[1];
            lines.RemoveAt(0);
            b.blockHeight = UInt32.Parse((lines[0].Split(' ', 3))[1]);
            lines.RemoveAt(0);
            lines.RemoveAt(0);
            b.header.versionId = UInt32.Parse((lines[0].Split(' ', 3))[1]);
            lines.RemoveAt(0);

            if (b.header.versionId == 1)
            {
                b.header.setId = UInt32.Parse((lines[0].Split(' ', 3))[1]);
                lines.RemoveAt(0);
            }

            // The time line is parsed after removing its "Time: " prefix, because the value itself
            // may contain spaces.
            b.header.time = DateTime.Parse(lines[0].Replace("Time: ", ""));
            lines.RemoveAt(0);
            b.header.prevBlock = (lines[0].Split(' ', 3))[1];
            lines.RemoveAt(0);
            b.header.merkleRoot = (lines[0].Split(' ', 3))[1];
            lines.RemoveAt(0);
            int transactions = Int32.Parse((lines[0].Split(' ', 3))[1]);
            lines.RemoveAt(0);

            // Reads transaction lines until the header's count is reached; empty lines are skipped
            // and do not count.
            while (transactions > 0)
            {
                string line = lines[0];
                lines.RemoveAt(0);

                // empty lines are not counted as transactions
                if (line == "")
                {
                    continue;
                }

                transactions--;

                b.tx.Add(SplitTransaction(b.blockHeight, line));
            }



            if (lines.Count > 0)
            {
                // Leftover lines are only logged; the block is still applied.
                Debug.Log("WARNING: block " + b.blockHeight.ToString() + " still has lines in it: " + lines.Count.ToString() + " hint: " + lines[0]);
            }

            newBlock = b;
        }

        if (newBlock == null)
        {
            Debug.Log("ERROR: Block is null");
            return;
        }

        // make sure we haven't gone through these transactions before (fail safe in case of error)
        for (int n = 0; n < newBlock.tx.Count; n++)
        {
            // lastTx holds the hashes already applied from single pushes of the current block, so
            // those transactions are not applied twice when the full block arrives.
            if (checkpoint.lastTx.Count == 0 || !checkpoint.lastTx.Contains(newBlock.tx[n].txHash))
            {
                ProcessBlockTx(newBlock.tx[n]);

                checkpoint.lastTxHash = newBlock.tx[n].txHash;

                // accepting new notifs only after we accepted the block before the last accepted tx
                if (checkpoint.acceptNotifications == true)
                {
                    checkpoint.lastNotificationHash = newBlock.tx[n].txHash;
                }

                // With a stored hash H and transactions A, H, B: A is applied silently, H turns
                // notifications on after its own processing, and B then notifies and becomes the
                // new lastNotificationHash.
                if (newBlock.tx[n].txHash == checkpoint.lastNotificationHash)
                {
                    checkpoint.acceptNotifications = true;
                }

            }

            // A miner transaction closes the block: the per-block dedupe list is cleared and
            // lastBlock moves to that block.
            if (newBlock.tx[n].txId == TXID.TX_MINER)
            {
                checkpoint.lastTx.Clear();
                checkpoint.lastBlock = newBlock.tx[n].txBlock;
                checkpoint.lastTxHash = newBlock.tx[n].txHash;
            }
        }

        // After all transactions, lastBlock takes the block's height and the high-water mark is
        // raised to it if it is higher.
        checkpoint.lastBlock = newBlock.blockHeight;
        if (accountLastNotifBlock <= checkpoint.lastBlock)
        {
            accountLastNotifBlock = checkpoint.lastBlock;
        }
    }


    /// <summary>
    /// Syncs with the content library
    /// </summary>
    public IEnumerator ConnectNotifServer()
    {
        // syncInit marks the coroutine as running; syncConnect stays false until OnOpen fires.
        syncInit = true;
        syncConnect = false;

        // The socket address is built from gc.notifServer with the "/notifs/" path over wss.
        libraryConnection = WebSocketFactory.CreateInstance("wss://" + gc.notifServer + "/notifs/");

        // ConnectLibraryConnection is async void and returns at its first await, so this coroutine
        // continues at once.
        ConnectLibraryConnection();
        // ONLY NEEDED FOR NATIVEWEBSOCKET
        yield return null;

        // if a change to network auth occurs then retrigger the connection
        // or if the player is force quitting the game
        while (libraryConnection != null && !gc.wantsToQuit)
        {
            // Waits one frame at a time until the connection field is cleared or the game is
            // quitting.
            yield return null;
        }

        // Cleans up once the loop ends, leaving both sync flags false.
        StopServerConnection();
        syncInit = false;
        syncConnect = false;
    }

    /// <summary>
    /// Get the platform
    /// </summary>
    /// <returns></returns>
    public string GetPlatform()
    {
        // Returns "3", or "7" when gc.STEAMBUILD is set; the value is the last token of the
        // socket's opening line.
        string result = "3";
        if (gc.STEAMBUILD)
        {
            result = "7";
        }

        return result;
    }

    /// <summary>
    /// Connect to a server
    /// </summary>
    public async void ConnectLibraryConnection()
    {
        // the error or close of a connection that was since replaced leaves the new one alone
        var connection = libraryConnection;

        // On open the socket sends one line, "PLAYERID <playerID> <playerVerify> <publicKey>
        // <lastBlock> <platform>", with lastBlock read at that moment, and then enables dispatch.
        libraryConnection.OnOpen += () =>
        {
            libraryConnection.Send(Encoding.UTF8.GetBytes("PLAYERID " + gc.playerID.ToString() + " " + gc.playerVerify + " " + playerPublicKey + " " + checkpoint.lastBlock.ToString() + " " + GetPlatform()));
            syncConnect = true;
        };

        libraryConnection.OnError += (string errMsg) =>
        {
            Debug.Log("Socket Error: " + errMsg);
            // Errors from a socket that has since been replaced are logged but change nothing.
            if (connection != libraryConnection)
            {
                return;
            }
            syncConnect = false;

            // Stopping also stops the ConnectNotifServer coroutine and clears the queue.
            StopServerConnection();

            // A pending game wait is cancelled, because it depends on this socket.
            if (gc.waitScreen.activeSelf)
            {
                gc.waitScreen.GetComponent<WaitRoomScript>().OnCancelEvent();
            }
        };

        libraryConnection.OnClose += (WebSocketCloseCode code) =>
        {
            if (gc.DEVPLAY)
            {
                Debug.Log("If you cannot connect to the local notif, make sure it the server.crt is for the local website and that cert registered in Windows");
            }
            // Same stale-connection test as in the error handler.
            if (connection != libraryConnection)
            {
                return;
            }

            syncConnect = false;

            StopServerConnection();
        };

        libraryConnection.OnMessage += (byte[] bytes) =>
        {
            // One frame can hold several lines, each "<command number> <arguments>"; for example,
            // the line "12 345 678" is read as command 12 with data "345 678".
            string data = Encoding.UTF8.GetString(bytes);

            while (true)
            {
                var L = GetLine(data);
                // Empty lines are skipped; the loop stops only when no text remains.
                if (L[0] == "")
                {
                    if (L[1] == "")
                    {
                        break;
                    }
                    data = L[1];
                    continue;
                }
                data = L[1];

                string[] L2 = L[0].Split(new char[] { ' ' }, 2);

                PUSHTYPE cmd = (PUSHTYPE)Int32.Parse(L2[0]);
                if (cmd == PUSHTYPE.PUSH_CHECKPOINT)
                {
                    // A checkpoint keeps the whole original frame, because its binary body follows
                    // the first line.
                    pushCommands.Add(new RPushCommand(cmd, "", bytes, ""));
                }
                else if (cmd == PUSHTYPE.PUSH_BLOCK)
                {
                    // A block keeps its header arguments plus all remaining text, which is the
                    // block body.
                    pushCommands.Add(new RPushCommand(cmd, L2[1], null, data));
                }
                else
                {
                    pushCommands.Add(new RPushCommand(cmd, L2[1], null, ""));
                }

                // After a block or a checkpoint the rest of the frame belongs to that command, so
                // no further lines are read from it.
                if (cmd == PUSHTYPE.PUSH_BLOCK || cmd == PUSHTYPE.PUSH_CHECKPOINT)
                {
                    break;
                }
            }
        };

        await libraryConnection.Connect();
    }

    /// <summary>
    /// Process commands that are queued by the notification connection
    /// </summary>
    public IEnumerator ProcessCommands()
    {
        // Commands run back to back in one frame until the queue is empty; only an empty queue or
        // a checkpoint load yields.
        while (true)
        {
            if (pushCommands.Count == 0)
            {
                yield return null;
                continue;
            }

            var pushCommand = pushCommands[0];

            PUSHTYPE cmd = pushCommand.cmd;
            string data = pushCommand.data;
            byte[] bytes = pushCommand.bytes;
            string current = pushCommand.current;

            // The command is removed before it is handled, so a handler that throws does not leave
            // it at the head of the queue.
            pushCommands.RemoveAt(0);

            if (cmd == PUSHTYPE.PUSH_CHECKPOINT)
            {
                // take off the command line and new line
                int toremove = 0;
                // Counts bytes up to and including the first newline: for a frame "9 x\nDATA",
                // toremove is 4 and data2 is "DATA"; a frame with no newline leaves data2 empty.
                for (var n = 0; n < bytes.Length; n++)
                {
                    toremove++;

                    if (bytes[n] == '\n')
                    {
                        break;
                    }
                }

                byte[] data2 = new byte[bytes.Length - toremove];
                Array.Copy(bytes, toremove, data2, 0, bytes.Length - toremove);
                gc.UpdateSlider(0, data2.Length);
                checkpointLoading = true;
                syncing = true;
                // Waits for the whole checkpoint load, so later commands are handled only after it
                // has finished.
                yield return ProcessCheckpoint(data2);

            }
            else if (cmd == PUSHTYPE.PUSH_BLOCK)
            {
                // Block data is "<blockID> <blockMax>", which drives the progress slider and marks
                // the final block of the sync.
                string[] L2 = data.Split(new char[] { ' ' }, 2);

                RBlockSync b = new RBlockSync();
                b.blockID = UInt32.Parse(L2[0]);
                b.blockMax = UInt32.Parse(L2[1]);
                b.blockString = current;
                ProcessBlock(b);

            }
            else if (cmd == PUSHTYPE.PUSH_NEWS)
            {
                Debug.Log("GOT A NEWS PUSH");
                gc.GetNews();
            }
            else if (cmd == PUSHTYPE.PUSH_SERVERSTATUS)
            {
                // Status data has two tokens, and the second one is passed to ProcessUpdate.
                string[] L2status = data.Split(new char[] { ' ' }, 2);
                if (L2status.Length == 2)
                {
                    ProcessUpdate(L2status[1]);
                }
                else
                {
                    Debug.Log("ERROR: Blockchain status " + data);
                }

            }
            else if (cmd == PUSHTYPE.PUSH_TX)
            {
                // Transaction data is "<block height> <transaction line>".
                string[] L2 = data.Split(new char[] { ' ' }, 2);
                uint bh = UInt32.Parse(L2[0]);

                ProcessPushNotifs(SplitTransaction(bh, L2[1]));

                // ONLY update the pending item in the queue when the queue is empty
                if (pushCommands.Count == 0)
                {
                    // now update collection
                    if (gc.collectionScreen.activeSelf)
                    {
                        // Refreshes the filtered collection and, if the action panel is open,
                        // reselects its item so that it shows the new state.
                        Debug.Log("Forced Collection Refresh...");

                        var cs = gc.collectionScreen.GetComponent<CollectionScript>();


                        cs.ShowFilteredCollection();

                        if (cs.actionScript.gameObject.activeSelf)
                        {
                            Debug.Log("Forced Action Refresh...");
                            cs.ForceClick(cs.actionScript.id, cs.actionScript.type, cs.actionScript.level, cs.actionScript.currentUUID);
                        }
                    }

                    // save every notif
                    BlockchainCheckPoint(false);

                    var data3 = new Dictionary<string, string>()
                        {
                            {"pubKey", gc.checkpoint.playerPublicKey},
                            {"lastTx", gc.checkpoint.checkpoint.lastNotificationHash},
                        };

                    gc.SendWebServerMessage("SAVELASTTX", data3, null);

                }
            }
            else if (cmd == PUSHTYPE.PUSH_GAME)
            {
                Debug.Log("PUSH GAME: " + data);

                // I'm already in a game, so ignore this message...
                if (gc.game.connected)
                {
                    Debug.Log("PUSH GAME: Already in a game, so ignoring....");
                    // Skips the rest of this command; the loop moves on to the next queued one.
                    continue;
                }

                // Do a quick prejoin game setup if there is none
                if (!gc.waitScreen.activeSelf)
                {
                    WaitRoomScript wrs = gc.waitScreen.GetComponent<WaitRoomScript>();
                    wrs.playerName.text = gc.playerName;
                    wrs.oppName.text = "Reconnecting...";
                    wrs.Init();

                    // go to the wait screen             
                    gc.waitScreen.SetActive(true);
                }

                // The push data is handed to the wait room, which was set up above with
                // "Reconnecting..." as the opponent name if it was not already open.
                gc.waitScreen.GetComponent<WaitRoomScript>().WaitingRoomCallback(data);
            }
            else if (cmd == PUSHTYPE.PUSH_MARKET)
            {

                gc.collectionScreen.GetComponent<CollectionScript>().actionScript.UpdateMarket(data);
            }
            else if (cmd == PUSHTYPE.PUSH_FAILED)
            {
                Debug.Log("CMD FAILED " + data);
                // The data is a transaction id that PendingCallback appended to a pending entry,
                // so RemovePendingTXID can find and drop that entry.
                RemovePendingTXID(data);
            }
            else if (cmd == PUSHTYPE.PUSH_RESYNC)
            {
                // A resync push throws away all local checkpoint data and reconnects from the
                // account's first block.
                ResyncBlockchain();
            }
            else
            {
                Debug.Log("Unknown notif " + cmd);

            }

        }
    }

    /// <summary>
    ///  Process an update after the server status changes
    /// </summary>
    public void ProcessUpdate(string serverStatus)
    {


        // "up" hides the blockchain notice and "down" shows it; any other value leaves it
        // unchanged.
        if (serverStatus == "up")
        {
            gc.blockchainNotif.SetActive(false);
        }
        else if (serverStatus == "down")
        {
            gc.blockchainNotif.SetActive(true);
        }

        // A status push ends any loading state and turns notifications on unconditionally, then
        // reports the current last hash to the server.
        checkpointLoading = false;
        checkpoint.acceptNotifications = true;

        var data = new Dictionary<string, string>()
        {
            {"pubKey", gc.checkpoint.playerPublicKey},
            {"lastTx", gc.checkpoint.checkpoint.lastNotificationHash},
        };

        gc.SendWebServerMessage("SAVELASTTX", data, null);

    }

    /// <summary>
    /// Process the checkpoint save file
    /// </summary>
    public IEnumerator ProcessCheckpoint(byte[] data)
    {
        // fullLength is the slider's total, and each slider update reports the stream position
        // against it.
        int fullLength = data.Length;
        float startTime = Time.realtimeSinceStartup;

        checkpoint.lastBlock = 0;
        checkpoint.lastTxHash = "";

        xpTotal = 0;

        notifTxs.Clear();

        currentNotif.txId = TXID.TX_INVALID;

        // The history is cleared, because the checkpoint below is rebuilt from the downloaded
        // data.
        gc.lobbyScreen.GetComponent<LobbyScript>().ClearHistory();

        // clear memory
        BlockchainCheckPoint(true, true, checkpoint.lastNotificationHash);

        // Yields whenever more than 10 ms have passed since the last yield; every read loop below
        // repeats this so a large checkpoint spreads over several frames.
        if (Time.realtimeSinceStartup - startTime > 0.01f)
        {
            yield return null;
            startTime = Time.realtimeSinceStartup;
        }

        // Nothing is read without a session; the totals below are then left as reset above.
        if (gc.sessionId != "")
        {
            // I am quitting the program so just destroy it
            if (gc.wantsToQuit)
            {
                yield break;
            }

            yield return null;

            using (MemoryStream ms = new MemoryStream(data, false))
            {
                BinaryReader br = new BinaryReader(ms);

                // The layout is: version, set id, last block, one string read and discarded, then
                // counted sections for deprecated entries, XP, offers, demands, gold, choices
                // (version 1003 and later only) and editions.
                uint version = br.ReadUInt32();
                gc.currentSetID = br.ReadUInt32();

                // Read before the XP records, which copy this value as their blockHeight.
                checkpoint.lastBlock = br.ReadUInt32();

                // Strings are an int32 length followed by that many bytes, as ReadBinaryString
                // reads them.
                ReadBinaryString(br);

                if (Time.realtimeSinceStartup - startTime > 0.01f)
                {
                    yield return null;
                    gc.UpdateSlider((int)br.BaseStream.Position, fullLength);
                    startTime = Time.realtimeSinceStartup;
                }

                // god's (deprecated)
                int gods = br.ReadInt32();
                for (int i = 0; i < gods; i++)
                {
                    // I am quitting the program so just destroy it
                    if (gc.sessionId == "" || gc.wantsToQuit)
                    {
                        yield break;
                    }

                    ReadBinaryString(br);

                    if (Time.realtimeSinceStartup - startTime > 0.01f)
                    {
                        yield return null;
                        gc.UpdateSlider((int)br.BaseStream.Position, fullLength);
                        startTime = Time.realtimeSinceStartup;
                    }
                }


                // XP
                int xpCount = br.ReadInt32();
                for (int i = 0; i < xpCount; i++)
                {
                    // I am quitting the program so just destroy it
                    if (gc.sessionId == "" || gc.wantsToQuit)
                    {
                        yield break;
                    }

                    // Records owned by other keys are read and discarded, so the stream stays
                    // aligned and only the player's outputs are kept.
                    RXp xp = ReadBinaryXP(br);
                    if (xp != null)
                    {
                        checkpoint.myXp.Add(xp);
                    }

                    if (Time.realtimeSinceStartup - startTime > 0.01f)
                    {
                        yield return null;
                        gc.UpdateSlider((int)br.BaseStream.Position, fullLength);
                        startTime = Time.realtimeSinceStartup;
                    }
                }

                // Offers (updates ROffer and RCard/RPack, need to do UUID checking)
                int offersCount = br.ReadInt32();
                for (int i = 0; i < offersCount; i++)
                {
                    // I am quitting the program so just destroy it
                    if (gc.sessionId == "" || gc.wantsToQuit)
                    {
                        yield break;
                    }

                    ROffer o = ReadBinaryOffer(br);
                    if (o != null)
                    {
                        // An offered item is also added to the card or pack list, so items on sale
                        // still appear in the collection.
                        checkpoint.myOffers.Add(o);

                        // updates
                        if (o.type == RTYPE.R_CARD)
                        {
                            checkpoint.myCards.Add(o.card);
                        }
                        else if (o.type == RTYPE.R_PACK)
                        {
                            checkpoint.myPacks.Add(o.pack);
                        }
                    }

                    if (Time.realtimeSinceStartup - startTime > 0.01f)
                    {
                        yield return null;
                        gc.UpdateSlider((int)br.BaseStream.Position, fullLength);
                        startTime = Time.realtimeSinceStartup;
                    }
                }

                // Demands
                int demandsCount = br.ReadInt32();
                for (int i = 0; i < demandsCount; i++)
                {
                    // I am quitting the program so just destroy it
                    if (gc.sessionId == "" || gc.wantsToQuit)
                    {
                        yield break;
                    }

                    RDemand d = ReadBinaryDemand(br);
                    if (d != null)
                    {
                        checkpoint.myDemands.Add(d);
                    }

                    if (Time.realtimeSinceStartup - startTime > 0.01f)
                    {
                        yield return null;
                        gc.UpdateSlider((int)br.BaseStream.Position, fullLength);
                        startTime = Time.realtimeSinceStartup;
                    }

                }

                // Gold
                int goldCount = br.ReadInt32();
                for (int i = 0; i < goldCount; i++)
                {
                    // I am quitting the program so just destroy it
                    if (gc.sessionId == "" || gc.wantsToQuit)
                    {
                        yield break;
                    }

                    RGold g = ReadBinaryGold(br);
                    if (g != null)
                    {
                        checkpoint.myGold.Add(g);
                    }

                    if (Time.realtimeSinceStartup - startTime > 0.01f)
                    {
                        yield return null;
                        gc.UpdateSlider((int)br.BaseStream.Position, fullLength);
                        startTime = Time.realtimeSinceStartup;
                    }
                }


                // Choices
                if (version >= 1003)
                {
                    int choicesCount = br.ReadInt32();
                    for (int i = 0; i < choicesCount; i++)
                    {
                        // I am quitting the program so just destroy it
                        if (gc.sessionId == "" || gc.wantsToQuit)
                        {
                            yield break;
                        }

                        RChoice g = ReadBinaryChoice(br);
                        if (g != null)
                        {
                            checkpoint.myChoices.Add(g);
                        }

                        if (Time.realtimeSinceStartup - startTime > 0.01f)
                        {
                            yield return null;
                            gc.UpdateSlider((int)br.BaseStream.Position, fullLength);
                            startTime = Time.realtimeSinceStartup;
                        }
                    }

                }
                else
                {
                    // Older checkpoint files only handle one set, so clear the choice array
                    checkpoint.myChoices.Clear();
                }


                int editionsCount = br.ReadInt32();
                for (int i = 0; i < editionsCount; i++)
                {
                    // I am quitting the program so just destroy it
                    if (gc.sessionId == "" || gc.wantsToQuit)
                    {
                        yield break;
                    }

                    // Edition layout: one uint32 skipped, then a card count; each card entry skips
                    // four fields before its count of card records.
                    br.ReadUInt32();

                    int editionCardCount = br.ReadInt32();
                    for (int k = 0; k < editionCardCount; k++)
                    {
                        // I am quitting the program so just destroy it
                        if (gc.sessionId == "" || gc.wantsToQuit)
                        {
                            yield break;
                        }

                        br.ReadUInt32();
                        br.ReadInt32();
                        br.ReadUInt32();
                        br.ReadUInt32();

                        int editionUUIDCount = br.ReadInt32();
                        for (int l = 0; l < editionUUIDCount; l++)
                        {
                            // I am quitting the program so just destroy it
                            if (gc.sessionId == "" || gc.wantsToQuit)
                            {
                                yield break;
                            }

                            RCard c = ReadBinaryCard(br);
                            // Cards already added through an offer are skipped, so an item on sale
                            // is not listed twice.
                            if (c != null && FindOfferUUID(c.nft.UUID) == null)
                            {
                                checkpoint.myCards.Add(c);
                            }

                            if (Time.realtimeSinceStartup - startTime > 0.01f)
                            {
                                yield return null;
                                gc.UpdateSlider((int)br.BaseStream.Position, fullLength);
                                startTime = Time.realtimeSinceStartup;
                            }
                        }
                    }

                    // Packs
                    int editionPackCount = br.ReadInt32();
                    for (int k = 0; k < editionPackCount; k++)
                    {
                        // I am quitting the program so just destroy it
                        if (gc.sessionId == "" || gc.wantsToQuit)
                        {
                            yield break;
                        }

                        // Each pack entry skips three fields before its count of pack records.
                        br.ReadUInt32();
                        br.ReadUInt32();
                        br.ReadUInt32();

                        int editionUUIDCount = br.ReadInt32();
                        for (int l = 0; l < editionUUIDCount; l++)
                        {
                            // I am quitting the program so just destroy it
                            if (gc.sessionId == "" || gc.wantsToQuit)
                            {
                                yield break;
                            }

                            RPack p = ReadBinaryPack(br);
                            if (p != null && FindOfferUUID(p.nft.UUID) == null)
                            {
                                checkpoint.myPacks.Add(p);
                            }

                            if (Time.realtimeSinceStartup - startTime > 0.01f)
                            {
                                yield return null;
                                gc.UpdateSlider((int)br.BaseStream.Position, fullLength);
                                startTime = Time.realtimeSinceStartup;
                            }
                        }
                    }
                }

                br.Close();

                // Sets the slider to full after the last section has been read.
                gc.UpdateSlider(fullLength, fullLength);

            }

            // create totals
            tokensTotal = 0;
            for (int n = 0; n < checkpoint.myGold.Count; n++)
            {
                tokensTotal += checkpoint.myGold[n].amount;
            }

            xpTotal = 0;
            for (int n = 0; n < checkpoint.myXp.Count; n++)
            {
                xpTotal += checkpoint.myXp[n].amount;
            }

            currentNotif.txId = TXID.TX_INVALID;

            checkpointLoading = false;

            // Raises the high-water mark to the checkpoint's block, so pushes for older blocks do
            // not turn notifications on.
            if (accountLastNotifBlock <= checkpoint.lastBlock)
            {
                accountLastNotifBlock = checkpoint.lastBlock;
            }
        }
    }

    /// <summary>
    /// Decode string
    /// </summary>
    public string ReadBinaryString(BinaryReader br)
    {
        try
        {
            // A zero length returns an empty string, and a length over 50 is logged; a stream that
            // ends early also yields an empty string.
            int count = br.ReadInt32();

            if (count == 0)
            {
                return "";
            }
            else if (count > 50)
            {
                Debug.Log("Reading bytes is LARGE " + count);
            }

            byte[] d = br.ReadBytes(count);

            // The raw bytes are returned as the string RCrypto.PrintByteArray builds from them.
            return RCrypto.PrintByteArray(d);
        }
        catch (EndOfStreamException)
        {
            return "";
        }
    }

    /// <summary>
    /// Wrapper function
    /// </summary>
    public RXp ReadBinaryXP(BinaryReader br)
    {
        // All three fields are read before the owner test, so a foreign record still moves the
        // stream past itself.
        uint amount = br.ReadUInt32();
        string txhash = ReadBinaryString(br);
        string key = ReadBinaryString(br);

        if (key == playerPublicKey)
        {
            RXp xp = new RXp(amount);
            xp.txHash = txhash;
            xp.ownerKey = key;
            xp.blockHeight = checkpoint.lastBlock;

            return xp;
        }

        return null;
    }

    /// <summary>
    /// Wrapper function
    /// </summary>
    public RNFT ReadBinaryNft(BinaryReader br)
    {

        // NFT field order: type, UUID, ID, print, level, artist, txHash, owner key; the card,
        // pack, offer, demand and choice readers all build on this.
        RNFT nft = new RNFT();
        nft.type = (RTYPE)(br.ReadInt32());
        nft.UUID = ReadBinaryString(br);
        nft.ID = br.ReadUInt32();
        nft.print = br.ReadUInt32();
        nft.level = br.ReadInt32();
        nft.artist = br.ReadUInt32();
        nft.txHash = ReadBinaryString(br);
        nft.ownerKey = ReadBinaryString(br);

        return nft;
    }

    /// <summary>
    /// Wrapper function
    /// </summary>
    public RCard ReadBinaryCard(BinaryReader br)
    {
        RNFT n = ReadBinaryNft(br);

        // Four more card fields follow the NFT and are read only to skip them.
        br.ReadInt32();
        br.ReadInt32();
        ReadBinaryString(br);
        br.ReadInt32();

        if (n.ownerKey == playerPublicKey)
        {
            RCard c = new RCard(n.ID, n.print, n.level);
            c.nft = n;
            return c;
        }

        return null;
    }

    /// <summary>
    /// Wrapper function
    /// </summary>
    public RPack ReadBinaryPack(BinaryReader br)
    {
        // A pack record is just the NFT; it is kept only when the owner is this player.
        RNFT n = ReadBinaryNft(br);

        if (n.ownerKey == playerPublicKey)
        {
            RPack p = new RPack(n.ID, n.print, n.level);
            p.nft = n;
            return p;
        }

        return null;
    }

    /// <summary>
    /// Wrapper function
    /// </summary>
    public ROffer ReadBinaryOffer(BinaryReader br)
    {
        // An offer record is its price, an item type and then a card or pack record; other types
        // are logged and return null.
        uint value = br.ReadUInt32();

        RTYPE type = (RTYPE)br.ReadInt32();

        if (type == RTYPE.R_CARD)
        {
            RCard c = ReadBinaryCard(br);
            if (c != null)
            {
                return new ROffer(value, c);
            }
        }
        else if (type == RTYPE.R_PACK)
        {
            RPack p = ReadBinaryPack(br);
            if (p != null)
            {
                return new ROffer(value, p);
            }
        }
        else
        {
            Debug.Log("ERROR: type is not valid " + ((int)type).ToString());
        }

        return null;
    }

    /// <summary>
    /// Wrapper function
    /// </summary>
    public RDemand ReadBinaryDemand(BinaryReader br)
    {
        uint value = br.ReadUInt32();

        // A demand record has one uint32 between the price and the NFT, which is skipped.
        br.ReadUInt32();

        RNFT nft = ReadBinaryNft(br);

        if (nft.ownerKey == playerPublicKey)
        {
            return new RDemand(value, nft);
        }

        return null;
    }

    /// <summary>
    /// Wrapper function
    /// </summary>
    public RGold ReadBinaryGold(BinaryReader br)
    {
        // Gold record order is amount, txHash, output index and owner key; the index pairs with
        // the hash in FindGold.
        uint amount = br.ReadUInt32();
        string txHash = ReadBinaryString(br);
        int index = br.ReadInt32();
        string key = ReadBinaryString(br);

        if (key == playerPublicKey)
        {
            RGold g = new RGold(amount, txHash, index, key);
            return g;
        }

        return null;
    }

    /// <summary>
    /// Wrapper function
    /// </summary>
    public RChoice ReadBinaryChoice(BinaryReader br)
    {
        // A zero count returns null with nothing else read; otherwise each entry is an NFT
        // followed by its XP amount, and the choice's txHash and owner follow the entries.
        int count = br.ReadInt32();
        if (count == 0)
        {
            return null;
        }

        List<RNFT> nfts = new List<RNFT>();
        List<uint> amounts = new List<uint>();
        for (int n = 0; n < count; n++)
        {
            RNFT nft = ReadBinaryNft(br);
            nfts.Add(nft);

            uint amount = br.ReadUInt32();
            amounts.Add(amount);
        }

        string txHash = ReadBinaryString(br);
        string key = ReadBinaryString(br);

        if (key == playerPublicKey)
        {
            RChoice c = new RChoice(txHash, key);
            c.nfts.AddRange(nfts);
            c.amounts.AddRange(amounts);

            return c;
        }

        return null;
    }

    //**********************************
    // PROCESS PUSHES
    //**********************************
    /// <summary>
    /// Process a block
    /// </summary>
    public void ProcessBlock(RBlockSync blockSync)
    {
        // syncing stays true until the block whose id equals the block maximum has been applied.
        syncing = true;
        ReadBlock(blockSync.blockString);

        // For example, block 40 of 100 sets the slider to 40/100.
        gc.UpdateSlider((int)blockSync.blockID, (int)blockSync.blockMax);

        if (blockSync.blockID == blockSync.blockMax)
        {
            // On the final block, every pending marker is cleared and the checkpoint is saved.
            syncing = false;

            pendingUUIDs.Clear();

            BlockchainCheckPoint(false);
        }
    }

    /// <summary>
    /// Process a tx from a current block
    /// </summary>
    public void ProcessPushNotifs(RBlockTransaction rt)
    {
        // make sure we haven't gone through these transactions before (fail safe in case of error)
        if (checkpoint.lastTx.Count == 0 || !checkpoint.lastTx.Contains(rt.txHash))
        {
            ProcessBlockTx(rt);

            // The hash is recorded so that a later full block holding this transaction skips it.
            checkpoint.lastTx.Add(rt.txHash);
            checkpoint.lastTxHash = rt.txHash;

            // accepting new notifs only after we accepted the block before the last accepted tx
            if (checkpoint.acceptNotifications == true)
            {
                checkpoint.lastNotificationHash = rt.txHash;
            }

            if (rt.txHash == checkpoint.lastNotificationHash)
            {
                // Same resume rule as in ReadBlock: the transaction whose hash matches the stored
                // one switches notifications on for those after it.
                checkpoint.acceptNotifications = true;
            }

        }

        // A miner transaction closes the block: the dedupe list empties and lastBlock moves to its
        // block.
        if (rt.txId == TXID.TX_MINER)
        {
            checkpoint.lastTx.Clear();
            checkpoint.lastBlock = rt.txBlock;
            checkpoint.lastTxHash = rt.txHash;

            Debug.Log("End of block " + checkpoint.lastBlock);

            // accepting new notifs only after we accepted the block before the last accepted tx
            if (checkpoint.acceptNotifications == true)
            {
                checkpoint.lastNotificationHash = rt.txHash;
            }

            // Reaching or passing the high-water block forces notifications on: with a mark of 100
            // and a miner transaction in block 101, the mark becomes 101 and this transaction's
            // hash is stored.
            if (accountLastNotifBlock <= checkpoint.lastBlock)
            {
                accountLastNotifBlock = checkpoint.lastBlock;
                checkpoint.lastNotificationHash = rt.txHash;
                checkpoint.acceptNotifications = true;
            }
        }
    }

    /// <summary>
    /// Split a transaction into the tokens they are
    /// </summary>
    public RBlockTransaction SplitTransaction(uint bh, string line)
    {
        // Returns null for an empty line or one starting with '0'; other lines are
        // "timestamp,txid,rest".
        if (line == "" || line[0] == '0')
        {
            return null;
        }

        string[] parts = line.Split(new char[] { ',' }, 3);

        // get timestamp
        DateTime ts = DateTime.Parse(parts[0]);

        // get id
        TXID txid = (TXID)(Int32.Parse(parts[1]));

        // For a set change the rest is split into at most 11 parts; when its second field is not
        // this player's key, the final part, which holds everything after the tenth comma, is
        // dropped.
        if (txid == TXID.TX_CHANGESET)
        {
            string[] set = parts[2].Split(new char[] { ',' }, 11);
            if (set[1] != playerPublicKey)
            {
                var realsetSmall = set.ToList();
                realsetSmall.Insert(0, ((Int32)txid).ToString());
                realsetSmall.RemoveAt(realsetSmall.Count - 1);
                // For example, a rest of 14 fields from another player yields the id followed by
                // its first 10 fields.
                return new RBlockTransaction(line, ts, txid, bh, realsetSmall.ToArray());
            }
            else
            {
                var realset = parts[2].Split(',').ToList();
                realset.Insert(0, ((Int32)txid).ToString());
                return new RBlockTransaction(line, ts, txid, bh, realset.ToArray());
            }
        }

        // make it a bit nicer to use
        var real = parts[2].Split(',').ToList();
        real.Insert(0, ((Int32)txid).ToString());
        return new RBlockTransaction(line, ts, txid, bh, real.ToArray());
    }

    //*************************
    // BLOCKCHAIN UPDATES
    //*************************
    /// <summary>
    /// Process an individual transaction
    /// </summary>
    public void ProcessBlockTx(RBlockTransaction tx)
    {
        // Each case casts tx.txData to its own type; most act only when the relevant address in
        // the transaction is this player's key.
        switch (tx.txId)
        {
            case TXID.TX_CHANGESET:
                {
                    TxDataChangeSet txdata = (TxDataChangeSet)tx.txData;
                    // The current set changes for every player, whoever sent the transaction; only
                    // the sender's own NFTs are added.
                    gc.currentSetID = txdata.newSet;

                    gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Changed Set " + gc.currentSetID.ToString());

                    // updates the set
                    StartCoroutine(gc.GetWebCardSetsRequest(gc.currentSetID));

                    // update my cards with the information
                    if (txdata.addresses[0] == playerPublicKey)
                    {
                        for (int n = 0; n < txdata.nfts.Count; n++)
                        {
                            ProcessUUID(tx, txdata.nfts[n], tx.txHash);
                        }
                    }

                    break;
                }
            case TXID.TX_MINER:
                {
                    // Rewards go to the address at index 0; ProcessUUID returns null for items
                    // already owned, so replays give no second popup or history entry.
                    TxDataMiner txdata = (TxDataMiner)tx.txData;

                    // update my cards with the information
                    if (txdata.addresses[0] == playerPublicKey)
                    {
                        for (int n = 0; n < txdata.nfts.Count; n++)
                        {
                            RReward r = ProcessUUID(tx, txdata.nfts[n], tx.txHash);
                            if (r != null)
                            {
                                AddRewardNotification(tx, txdata.nfts[n].type, r);

                                string rewardGotten = "Xp";

                                if (r.type == RTYPE.R_PACK)
                                {
                                    rewardGotten = "Pack";
                                }
                                else if (r.type == RTYPE.R_CARD)
                                {
                                    rewardGotten = "Card";
                                }


                                gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Won Block Reward: " + rewardGotten + "!");
                            }

                        }
                    }


                    // The block countdown and the win counter reset on every miner transaction,
                    // whoever mined it.
                    if (gc.settings.ContainsKey("BLOCKTIME"))
                    {
                        nextBlockTime = gc.settings["BLOCKTIME"];
                    }
                    else
                    {
                        nextBlockTime = 600;
                    }
                    blockQualif = 0;

                    break;
                }
            case TXID.TX_GAME:
                {
                    TxDataGame txdata = (TxDataGame)tx.txData;

                    // Addresses 1 and 2 are the two players; either player refreshes the event
                    // score.
                    if (txdata.addresses[1] == playerPublicKey || txdata.addresses[2] == playerPublicKey)
                    {
                        gc.GetEventScore(false);
                    }

                    // update my cards with the information
                    if ((txdata.winner == 0 && txdata.addresses[1] == playerPublicKey) ||
                        (txdata.winner == 1 && txdata.addresses[2] == playerPublicKey))
                    {
                        // choice 1 stores a choice pairing each NFT with the burnXPs value at the
                        // same index; otherwise the rewards are granted directly.
                        if (txdata.choice == 1)
                        {
                            // show a choice
                            RChoice c = new RChoice(txdata.txHash, playerPublicKey);
                            for (var n = 0; n < txdata.nfts.Count; n++)
                            {
                                c.nfts.Add(txdata.nfts[n]);
                                c.amounts.Add(txdata.burnXPs[n]);
                            }
                            AddChoiceNotification(tx, c);
                            checkpoint.myChoices.Add(c);
                        }
                        else
                        {
                            for (int n = 0; n < txdata.nfts.Count; n++)
                            {
                                RReward r = ProcessUUID(tx, txdata.nfts[n], tx.txHash);
                                if (r != null)
                                {
                                    AddRewardNotification(tx, txdata.nfts[n].type, r);

                                    string rewardGotten = "Xp";

                                    if (r.type == RTYPE.R_PACK)
                                    {
                                        rewardGotten = "Pack";
                                    }
                                    else if (r.type == RTYPE.R_CARD)
                                    {
                                        rewardGotten = "Card";
                                    }


                                    gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Won Game Reward: " + rewardGotten + "!");
                                }

                            }
                        }

                        // Counts every win by this player, whichever reward path was taken.
                        blockQualif++;
                    }

                    break;
                }
            case TXID.TX_PACKOPEN:
                {
                    TxDataPackOpen txdata = (TxDataPackOpen)tx.txData;

                    // update my cards with the information
                    if (txdata.addresses[0] == playerPublicKey)
                    {
                        // remove all packs used in this transaction
                        for (int n = 0; n < txdata.packs.Count; n++)
                        {
                            // Opened packs are removed from the collection and their pending marks
                            // are cleared together with the action panel.
                            RemoveUUID(txdata.packs[n]);
                            RemovePending(txdata.packs[n].UUID, true);
                        }

                        for (int n = 0; n < txdata.cards.Count; n++)
                        {
                            ProcessUUID(tx, txdata.cards[n], tx.txHash);
                        }

                        // One card notification is raised for the whole opening, and the new cards
                        // go to a popup.
                        AddRewardNotification(tx, RTYPE.R_CARD, null);

                        // generate a popup
                        gc.newCardsPopUp.Init(txdata.cards);

                        gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Pack opened successfully.");
                    }
                    break;
                }
            case TXID.TX_UPGRADE:
                {
                    TxDataUpgrade txdata = (TxDataUpgrade)tx.txData;

                    // update my cards with the information
                    if (txdata.addresses[0] == playerPublicKey)
                    {

                        // remove txos
                        for (int n = 0; n < txdata.txos.Count; n++)
                        {
                            // Spent XP outputs are removed and subtracted from xpTotal; hashes not
                            // found are ignored.
                            RXp xpUsed = FindXp(txdata.txos[n]);
                            if (xpUsed != null)
                            {
                                xpTotal -= xpUsed.amount;
                                checkpoint.myXp.Remove(xpUsed);
                            }
                        }

                        // change
                        if (txdata.changeXp > 0)
                        {
                            // Change is stored as an XP output keyed by this transaction's hash,
                            // created only if no such output exists, and xpTotal is raised by its
                            // amount.
                            RXp xpFound = FindXp(tx.txHash);
                            if (xpFound == null)
                            {
                                xpFound = new RXp(txdata.changeXp);
                                xpFound.txHash = tx.txHash;
                                xpFound.blockHeight = checkpoint.lastBlock;
                                xpFound.ownerKey = playerPublicKey;
                                checkpoint.myXp.Add(xpFound);
                            }
                            xpTotal += xpFound.amount;
                        }

                        // NFT updates              
                        for (int n = 0; n < txdata.nfts.Count; n++)
                        {
                            // UpdateUUID raises each item's level by one and moves it to this
                            // transaction's hash.
                            UpdateUUID(txdata.nfts[n], tx.txHash);
                            RemovePending(txdata.nfts[n].UUID, true);
                        }

                        // remove old offers
                        for (int n = 0; n < txdata.inputs.Count; n++)
                        {
                            // Offers on the upgraded items, found by their input hashes, are
                            // removed.
                            ROffer o = FindOffer(txdata.inputs[n]);
                            if (o != null)
                            {
                                checkpoint.myOffers.Remove(o);
                            }
                        }

                        // The notification takes its type from the first item, so this path
                        // expects at least one NFT.
                        AddRewardNotification(tx, txdata.nfts[0].type, null);

                        gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Upgrade was successful.");
                    }
                    break;
                }
            case TXID.TX_SEND:
                {
                    TxDataSend txdata = (TxDataSend)tx.txData;

                    // update my cards with the information, sender
                    if (txdata.addresses[0] == playerPublicKey)
                    {
                        // The sender path breaks out of the case, so the receiver check below is
                        // never reached for the sender.
                        for (int n = 0; n < txdata.nfts.Count; n++)
                        {
                            RemoveUUID(txdata.nfts[n]);
                            RemovePending(txdata.nfts[n].UUID, true);
                        }
                        gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Sending item was successful.");
                        break;
                    }

                    // update my cards with the information, receiver
                    if (txdata.addresses[1] == playerPublicKey)
                    {
                        for (int n = 0; n < txdata.nfts.Count; n++)
                        {
                            ProcessUUID(tx, txdata.nfts[n], tx.txHash);
                        }
                        AddRewardNotification(tx, txdata.nfts[0].type, null);

                        gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Received an item successfully.");
                    }

                    break;
                }
            case TXID.TX_OFFER:
                {
                    TxDataOffer txdata = (TxDataOffer)tx.txData;

                    // update my cards with the information
                    if (txdata.addresses[0] == playerPublicKey)
                    {
                        // offer is accepted
                        if (txdata.demandUtxo != "")
                        {
                            RemoveUUID(txdata.nft);

                            // process the gold as well
                            ProcessReceivedGold(txdata.addresses, txdata.outputKeys, txdata.outputAmounts, tx.txHash);

                            RemovePending(txdata.nft.UUID, true);
                            AddRewardNotification(tx, RTYPE.R_TOKEN, null);

                            gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Item was sold.");
                        }
                        else
                        {
                            // create a new offer
                            ROffer o = null;
                            if (txdata.nft.type == RTYPE.R_CARD)
                            {
                                RCard c = FindCard(txdata.nft.UUID);
                                if (c != null)
                                {
                                    o = new ROffer(txdata.amount, c);
                                    o.card.nft.txHash = tx.txHash;
                                    o.card.nft.ownerKey = playerPublicKey;
                                }
                            }
                            else if (txdata.nft.type == RTYPE.R_PACK)
                            {
                                RPack p = FindPack(txdata.nft.UUID);
                                if (p != null)
                                {
                                    o = new ROffer(txdata.amount, p);
                                    o.pack.nft.txHash = tx.txHash;
                                    o.pack.nft.ownerKey = playerPublicKey;
                                }
                            }

                            // The listing is added only when no offer with this transaction's hash
                            // exists yet; RemovePending gets false, so the action panel keeps the
                            // item.
                            if (o != null && FindOffer(txdata.txHash) == null)
                            {
                                // found it!, update the tx
                                checkpoint.myOffers.Add(o);

                                RemovePending(txdata.nft.UUID, false);


                                gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Offer was placed on the market.");
                            }
                        }
                    }
                    else
                    {
                        // purchased the nft
                        if (txdata.demandUtxo != "" && txdata.addresses[txdata.demandKey] == playerPublicKey)
                        {

                            ProcessUUID(tx, txdata.nft, tx.txHash);

                            // process the gold as well
                            ProcessReceivedGold(txdata.addresses, txdata.outputKeys, txdata.outputAmounts, tx.txHash);

                            RDemand dd = FindDemand(txdata.demandUtxo);
                            if (dd != null)
                            {
                                checkpoint.myDemands.Remove(dd);
                            }

                            string demandString = "";
                            if (txdata.nft.type == RTYPE.R_CARD)
                            {
                                // Rebuilds the pending key in the same
                                // "DEMANDCARD:amount,id,level" form that DemandCard created, for
                                // example "DEMANDCARD:500,12,1".
                                demandString = "DEMANDCARD:" + txdata.amount.ToString() + "," + txdata.nft.ID.ToString() + "," + txdata.nft.level.ToString();
                            }
                            else if (txdata.nft.type == RTYPE.R_PACK)
                            {
                                demandString = "DEMANDPACK:" + txdata.amount.ToString() + "," + txdata.nft.ID.ToString() + "," + txdata.nft.level.ToString();
                            }

                            RemovePending(demandString, true);
                            AddRewardNotification(tx, txdata.nft.type, null);

                            gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Purchased item successfully.");
                        }
                    }

                    break;
                }
            case TXID.TX_DEMAND:
                {
                    TxDataDemand txdata = (TxDataDemand)tx.txData;

                    // update my cards with the information
                    if (txdata.addresses[0] == playerPublicKey)
                    {
                        // remove all other utxos
                        ProcessPaidGold(txdata.inputTransactions, txdata.inputIndexes);

                        // add new utxos
                        ProcessReceivedGold(txdata.addresses, txdata.outputKeys, txdata.outputAmounts, tx.txHash);

                        // demand accepted
                        if (txdata.offerUtxo != "")
                        {
                            ProcessUUID(tx, txdata.nft, tx.txHash);

                            AddRewardNotification(tx, txdata.nft.type, null);

                            string demandString = "";
                            if (txdata.nft.type == RTYPE.R_CARD)
                            {
                                demandString = "DEMANDCARD:" + txdata.amount.ToString() + "," + txdata.nft.ID.ToString() + "," + txdata.nft.level.ToString();
                            }
                            else
                            {
                                demandString = "DEMANDPACK:" + txdata.amount.ToString() + "," + txdata.nft.ID.ToString() + "," + txdata.nft.level.ToString();
                            }

                            RemovePending(demandString, true);

                            gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Item was purchased.");
                        }
                        else
                        {
                            // A standing demand is stored once, keyed by this transaction's hash,
                            // which CancelDemand later sends as its input.
                            if (FindDemand(txdata.txHash) == null)
                            {
                                RDemand d = new RDemand(txdata.amount, txdata.nft);
                                d.nft.txHash = tx.txHash;
                                d.nft.ownerKey = playerPublicKey;
                                checkpoint.myDemands.Add(d);

                                string demandString = "";
                                if (txdata.nft.type == RTYPE.R_CARD)
                                {
                                    demandString = "DEMANDCARD:" + txdata.amount.ToString() + "," + txdata.nft.ID.ToString() + "," + txdata.nft.level.ToString();
                                }
                                else
                                {
                                    demandString = "DEMANDPACK:" + txdata.amount.ToString() + "," + txdata.nft.ID.ToString() + "," + txdata.nft.level.ToString();
                                }

                                RemovePending(demandString, false);
                                gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Demand was placed on the market.");
                            }
                        }
                    }
                    else
                    {
                        // nft was purchased
                        if (txdata.offerUtxo != "" && txdata.addresses[txdata.offerKey] == playerPublicKey)
                        {
                            RemoveUUID(txdata.nft);

                            // process the gold as well
                            ProcessReceivedGold(txdata.addresses, txdata.outputKeys, txdata.outputAmounts, tx.txHash);

                            RemovePending(txdata.nft.UUID, true);
                            AddRewardNotification(tx, RTYPE.R_TOKEN, null);

                            gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Sold item successfully.");
                        }
                    }

                    break;
                }
            case TXID.TX_CANCEL:
                {
                    TxDataCancel txdata = (TxDataCancel)tx.txData;

                    // update my cards with the information
                    if (txdata.addresses[0] == playerPublicKey)
                    {
                        if (txdata.type == RTYPE.R_OFFER)
                        {
                            ROffer o = FindOffer(txdata.inputTransaction);

                            if (o != null)
                            {
                                // found it!, update the tx
                                checkpoint.myOffers.Remove(o);

                                if (o.type == RTYPE.R_CARD)
                                {
                                    // The item's hash moves to this cancel transaction, and later
                                    // actions send that hash as their input.
                                    o.card.nft.txHash = tx.txHash;
                                    o.card.nft.ownerKey = playerPublicKey;

                                    RemovePending(o.card.nft.UUID, false);

                                    RCard c = FindCard(o.card.nft.UUID);
                                    if (c != null)
                                    {
                                        c.nft.txHash = tx.txHash;
                                    }
                                }
                                else if (o.type == RTYPE.R_PACK)
                                {
                                    o.pack.nft.txHash = tx.txHash;
                                    o.pack.nft.ownerKey = playerPublicKey;
                                    RemovePending(o.pack.nft.UUID, false);

                                    RPack p = FindPack(o.pack.nft.UUID);
                                    if (p != null)
                                    {
                                        p.nft.txHash = tx.txHash;
                                    }
                                }
                                gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Offer was cancelled.");
                            }
                        }
                        else if (txdata.type == RTYPE.R_DEMAND)
                        {
                            RDemand d = FindDemand(txdata.inputTransaction);
                            if (d == null)
                            {
                                Debug.Log("TX_CANCEL: Demand not found");
                                // An unknown demand returns from the whole method, skipping the
                                // refund and the history entry.
                                return;
                            }
                            checkpoint.myDemands.Remove(d);

                            // process the gold as well
                            ProcessReceivedGold(txdata.addresses, txdata.outputKeys, txdata.outputAmounts, tx.txHash);

                            if (d.nft.type == RTYPE.R_CARD)
                            {
                                RemovePending("DEMANDCARD:" + d.amount.ToString() + "," + d.nft.ID.ToString() + "," + d.nft.level.ToString(), true);
                            }
                            else if (d.nft.type == RTYPE.R_PACK)
                            {
                                RemovePending("DEMANDPACK:" + d.amount.ToString() + "," + d.nft.ID.ToString() + "," + d.nft.level.ToString(), true);
                            }

                            gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Demand was cancelled.");
                        }
                    }

                    break;
                }
            case TXID.TX_GOLD:
                {
                    TxDataGold txdata = (TxDataGold)tx.txData;
                    // The tally is signed: paid inputs count negative and received outputs
                    // positive, so a sender spending an output of 1000 to send 300 with fee 10
                    // gets change 690 and a tally of -310, logged as "Tokens sent -0.31".
                    long goldTally = 0;

                    // update my cards with the information
                    if (txdata.addresses[0] == playerPublicKey)
                    {
                        goldTally += ProcessPaidGold(txdata.inputTransactions, txdata.inputIndexes);

                        // Matches the "SENDGOLD:" key that SendGold built from amount plus fee.
                        string pendingKey = "SENDGOLD:" + (txdata.amount + txdata.fee).ToString();
                        RemovePending(pendingKey, false);
                    }
                    else if (txdata.addresses.Contains(playerPublicKey))
                    {
                        AddRewardNotification(tx, RTYPE.R_TOKEN, null);
                    }

                    // add utxos
                    goldTally += ProcessReceivedGold(txdata.addresses, txdata.outputKeys, txdata.outputAmounts, tx.txHash);

                    if (goldTally > 0)
                    {
                        gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Tokens received " + (goldTally / 1000f).ToString());
                    }
                    else if (goldTally < 0)
                    {
                        gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Tokens sent " + (goldTally / 1000f).ToString());
                    }

                    break;
                }
            case TXID.TX_DEPOSIT:
                {
                    TxDataDeposit txdata = (TxDataDeposit)tx.txData;
                    uint goldTally = 0;

                    // For a deposit, the output index equals the address index, so each matching
                    // address gets one gold output at index n.
                    for (int n = 0; n < txdata.addresses.Count; n++)
                    {
                        if (txdata.addresses[n] == playerPublicKey)
                        {
                            // Token amounts are stored in thousandths, so 1500 is shown as 1.5.
                            Debug.Log("Received " + ((float)txdata.outputAmounts[n] / 1000f).ToString() + " tokens for user " + RCrypto.Encode(txdata.addresses[n]));

                            RGold g = new RGold(txdata.outputAmounts[n], tx.txHash, n, playerPublicKey);
                            checkpoint.myGold.Add(g);

                            tokensTotal += g.amount;
                            goldTally += g.amount;

                            AddRewardNotification(tx, RTYPE.R_TOKEN, null);
                        }
                    }

                    if (goldTally > 0)
                    {
                        gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Tokens received " + ((float)goldTally / 1000f).ToString());
                    }

                    break;
                }
            case TXID.TX_WITHDRAW:
                {
                    TxDataWithdraw txdata = (TxDataWithdraw)tx.txData;

                    // update my cards with the information
                    if (txdata.addresses[0] == playerPublicKey)
                    {
                        long goldTally = 0;
                        // A withdrawal nets the spent inputs against the change returned; with
                        // inputs of 1000 and change 200 the history reads "Tokens sent -0.8".
                        goldTally += ProcessPaidGold(txdata.inputTransactions, txdata.inputIndexes);

                        // add utxos
                        goldTally += ProcessReceivedGold(txdata.addresses, txdata.outputKeys, txdata.outputAmounts, tx.txHash);

                        if (goldTally > 0)
                        {
                            gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Tokens received " + (goldTally / 1000f).ToString());
                        }
                        else if (goldTally < 0)
                        {
                            gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Tokens sent " + (goldTally / 1000f).ToString());
                        }

                        // process a notification for withdrawal
                        AddRewardNotification(tx, RTYPE.R_TOKEN, null);
                    }

                    break;
                }
            case TXID.TX_BUYPACK:
                {
                    TxDataBuyPack txdata = (TxDataBuyPack)tx.txData;

                    // update my cards with the information
                    if (txdata.addresses[0] == playerPublicKey)
                    {
                        // remove all other utxos
                        ProcessPaidGold(txdata.inputTransactions, txdata.inputIndexes);

                        // add new utxos
                        ProcessReceivedGold(txdata.addresses, txdata.outputKeys, txdata.outputAmounts, tx.txHash);

                        // add new nfts
                        for (int n = 0; n < txdata.nfts.Count; n++)
                        {
                            ProcessUUID(tx, txdata.nfts[n], tx.txHash);
                        }

                        // Matches the "BUYPACK:" key that BuyPack built from the total price.
                        string pendingKey = "BUYPACK:" + txdata.amount.ToString();
                        RemovePending(pendingKey, false);

                        AddRewardNotification(tx, RTYPE.R_PACK, null);

                        gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Pack was purchased successfully.");

                    }

                    break;
                }
            case TXID.TX_BURN:
                {
                    TxDataBurn txdata = (TxDataBurn)tx.txData;

                    // update my cards with the information
                    if (txdata.addresses[0] == playerPublicKey)
                    {
                        for (int n = 0; n < txdata.nfts.Count; n++)
                        {
                            RemoveUUID(txdata.nfts[n]);
                            RemovePending(txdata.nfts[n].UUID, true);
                        }

                        RReward r = new RReward();
                        r.type = RTYPE.R_XP;
                        // The XP output is keyed by this transaction's hash and created only if
                        // missing, and it is the XP reported in both the notification and the
                        // history.
                        r.xp = FindXp(tx.txHash);
                        if (r.xp == null)
                        {
                            RXp xp = new RXp(txdata.burnXP);
                            xp.txHash = tx.txHash;
                            xp.blockHeight = checkpoint.lastBlock + 1;
                            xp.ownerKey = playerPublicKey;
                            checkpoint.myXp.Add(xp);
                            xpTotal += xp.amount;

                            r.xp = xp;
                        }

                        AddRewardNotification(tx, RTYPE.R_XP, r);

                        gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Burning items was successful, received " + r.xp.amount.ToString() + "Xp.");

                    }

                    break;
                }
            case TXID.TX_CHOICE:
                {
                    TxDataChoice txdata = (TxDataChoice)tx.txData;

                    if (txdata.addresses[0] == playerPublicKey)
                    {
                        // update my cards with the information
                        for (int n = 0; n < txdata.nfts.Count; n++)
                        {
                            // Each chosen item is added; a null result means the item was already
                            // owned and is only logged.
                            RReward r = ProcessUUID(tx, txdata.nfts[n], tx.txHash);
                            if (r == null)
                            {
                                Debug.Log("ERROR: There was a problem processing the choice rewards");
                            }
                        }

                        // Matches the "CHOICE:" key that PickReward built, and the stored choice
                        // is removed by the same input hash.
                        RemovePending(("CHOICE:" + txdata.inputTransaction), false);

                        if (!DeleteChoice(txdata.inputTransaction))
                        {
                            Debug.Log("ERROR: did not find the choice...");
                        }

                        // The change XP output is added without checking for an existing one.
                        RXp xp = new RXp(txdata.changeXp);
                        xp.txHash = tx.txHash;
                        xp.blockHeight = checkpoint.lastBlock + 1;
                        xp.ownerKey = playerPublicKey;
                        checkpoint.myXp.Add(xp);
                        xpTotal += xp.amount;

                        gc.lobbyScreen.GetComponent<LobbyScript>().CreateHistoryItem(tx.timestamp.ToString(), "Chose item " + txdata.choice.ToString() + " was successful, received " + txdata.changeXp.ToString() + "Xp.");

                    }
                    break;
                }
            default:
                {
                    break;
                }
        }
    }

    /// <summary>
    /// Convert a list of strings into a 'word'
    /// </summary>
    public string Implode(List<string> input, string separator)
    {
        // Prefixes the element count: ["a", "b"] with "," gives "2,a,b", and an empty list gives
        // "0".
        string result = input.Count.ToString();
        if (input.Count > 0)
        {
            result = result + separator;
        }
        for (int n = 0; n < input.Count; n++)
        {
            result = result + input[n];
            if (n < input.Count - 1)
            {
                result = result + separator;
            }
        }
        return result;
    }

    /// <summary>
    /// Convert a list of strings into a 'word'
    /// </summary>
    public string JoinImplode(List<string> input1, List<int> input2, string separator)
    {
        // Joins pairs after a count prefix: ["h1", "h2"] and [0, 3] give "2h10h23" with "" and
        // "2,h1,0,h2,3" with ","; input2 must be at least as long as input1.
        string result = input1.Count.ToString();
        if (input1.Count > 0)
        {
            result = result + separator;
        }
        for (int n = 0; n < input1.Count; n++)
        {
            result = result + input1[n] + separator + input2[n].ToString();
            if (n < input1.Count - 1)
            {
                result = result + separator;
            }
        }
        return result;
    }

    /// <summary>
    /// Convert a list of strings into a 'word'
    /// </summary>
    public string JoinImplode(List<string> input1, List<uint> input2, string separator)
    {
        // Same layout as the int overload, for unsigned amounts.
        string result = input1.Count.ToString();
        if (input1.Count > 0)
        {
            result = result + separator;
        }
        for (int n = 0; n < input1.Count; n++)
        {
            result = result + input1[n] + separator + input2[n].ToString();
            if (n < input1.Count - 1)
            {
                result = result + separator;
            }
        }
        return result;
    }

    /// <summary>
    /// Process an uuid on the network
    /// </summary>
    public RReward ProcessUUID(RBlockTransaction tx, RNFT nft, string txHash)
    {
        // Returns a reward only when the item is newly added; a duplicate returns null, and
        // callers skip their popups on that basis.
        RReward r = new RReward();
        r.type = nft.type;

        if (nft.type == RTYPE.R_XP)
        {
            if (FindXp(txHash) == null)
            {
                // For an XP NFT the ID field holds the amount, so an ID of 50 gives an output of
                // 50 XP, dated one block after lastBlock.
                RXp xp = new RXp(nft.ID);
                xp.txHash = txHash;
                xp.blockHeight = checkpoint.lastBlock + 1;
                xp.ownerKey = playerPublicKey;
                checkpoint.myXp.Add(xp);
                xpTotal += xp.amount;

                r.xp = xp;
                return r;
            }
        }
        else if (nft.type == RTYPE.R_CARD)
        {
            if (FindCard(nft.UUID) == null)
            {
                // found the card!
                RCard c = new RCard(nft.ID, nft.print, nft.level);
                c.nft = nft;
                c.nft.txHash = txHash;
                c.nft.ownerKey = playerPublicKey;
                checkpoint.myCards.Add(c);

                r.card = c;
                return r;
            }
        }
        else if (nft.type == RTYPE.R_PACK)
        {
            if (FindPack(nft.UUID) == null)
            {
                // found the pack!
                RPack p = new RPack(nft.ID, nft.print, nft.level);
                p.nft = nft;
                p.nft.txHash = txHash;
                p.nft.ownerKey = playerPublicKey;
                checkpoint.myPacks.Add(p);

                r.pack = p;
                return r;
            }
        }

        return null;
    }

    /// <summary>
    /// Process inputs and remove them from the list of gold the user has.
    /// </summary>
    public long ProcessPaidGold(List<string> inputTransactions, List<int> inputIndexes)
    {
        // Returns the negative sum of the outputs found: spending outputs of 400 and 600 gives
        // -1000; outputs not found are ignored. inputIndexes must run parallel to
        // inputTransactions.
        long amount = 0;

        for (int i = 0; i < inputTransactions.Count; i++)
        {
            RGold g = FindGold(inputTransactions[i], inputIndexes[i]);
            if (g != null)
            {
                checkpoint.myGold.Remove(g);
                tokensTotal -= g.amount;

                amount -= g.amount;
            }
        }

        return (amount);
    }

    /// <summary>
    /// Processed outputs and add them as utxos they are owned by the user
    /// </summary>
    public long ProcessReceivedGold(List<string> addresses, List<int> outputKeys, List<uint> outputAmounts, string txHash)
    {
        // outputKeys[n] indexes into addresses, while the new output's index is n: with addresses
        // [me, other], keys [0, 1] and amounts [690, 300], the player gets 690 at index 0.
        long amount = 0;

        for (int n = 0; n < outputKeys.Count; n++)
        {
            // it a utxo for you!
            if (addresses[outputKeys[n]] == playerPublicKey)
            {
                RGold g = new RGold(outputAmounts[n], txHash, n, playerPublicKey);
                checkpoint.myGold.Add(g);
                tokensTotal += g.amount;

                amount += g.amount;
            }
        }

        return amount;
    }

    //***************************
    // NFT MANIPULATION
    //***************************
    /// <summary>
    /// Generic pending callback, used for all transactions
    /// </summary>
    public void PendingCallback(string args, List<string> uuids)
    {
        // A reply of digits only is taken as a transaction id and appended to the matching pending
        // entry, so "abc" becomes "abc;1234"; RemovePendingTXID later matches on that suffix.
        if (IsDigitsOnly(args))
        {
            for (int n = 0; n < uuids.Count; n++)
            {

                for (int i = 0; i < pendingUUIDs.Count; i++)
                {
                    if (pendingUUIDs[i] == uuids[n])
                    {
                        pendingUUIDs[i] = pendingUUIDs[i] + ";" + args;
                        break;
                    }
                }
            }
        }
        else
        {
            // Any other reply drops the first pending entry for each key, so the item is no longer
            // shown as busy.
            Debug.Log("Error: " + args);

            for (int n = 0; n < uuids.Count; n++)
            {

                for (int i = 0; i < pendingUUIDs.Count; i++)
                {
                    if (pendingUUIDs[i] == uuids[n])
                    {
                        pendingUUIDs.RemoveAt(i);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Open pack action
    /// </summary>
    public List<string> OpenPack(List<string> uuids)
    {
        // Returns null unless there is a private key, at least one pack, and every requested UUID
        // is an owned pack.
        if (playerPrivateKey == "")
        {
            return null;
        }

        if (checkpoint.myPacks.Count == 0)
        {
            Debug.Log("Nothing to open");
            return null;
        }

        if (uuids.Count == 0)
        {
            return null;
        }

        for (var n = 0; n < uuids.Count; n++)
        {
            if (FindPack(uuids[n]) == null)
            {
                return null;
            }
        }

        string a1 = playerPublicKey;
        string a2 = "";
        string t1 = "";
        string t2 = "";
        string np = "";

        for (int n = 0; n < uuids.Count; n++)
        {
            string uuid = uuids[n];
            RPack p = FindPack(uuid);

            // Keys are marked pending before the request goes out, and ProcessBlockTx clears them
            // when the transaction is seen.
            if (!pendingUUIDs.Contains(uuid))
            {
                pendingUUIDs.Add(uuid);
            }

            // t1 and np are joined without separators and used only for signing; a2 and t2 are
            // comma lists sent as inputs and packs.
            t1 = t1 + p.nft.txHash;
            np = np + p.nft.Data();

            a2 = a2 + p.nft.txHash;
            t2 = t2 + p.nft.Print();
            if (n < uuids.Count - 1)
            {
                a2 = a2 + ",";
                t2 = t2 + ",";
            }
        }

        // The signature covers the public key, the input hashes and the pack data, in that order.
        string signature = RCrypto.GetSignature(playerPublicKey + t1 + np, playerPrivateKey);

        var data = new Dictionary<string, string>()
        {
            {"txVersion", TXVERSION},
            {"addresses", a1},
            {"inputs", a2},
            {"packs", t2},
            {"signature", signature},
        };

        // every tx is cached in the uuid until it's processed in blockchain
        gc.PendingWebServerMessage("OPENPACK", data, uuids, PendingCallback);
        // The same list is returned to the caller after the request is queued.
        return uuids;
    }

    /// <summary>
    /// Upgrade a pack
    /// </summary>
    public List<string> UpgradePack(List<string> uuids)
    {
        if (playerPrivateKey == "")
        {
            return null;
        }

        if (checkpoint.myPacks.Count == 0)
        {
            Debug.Log("Nothing to upgrade");
            return null;
        }

        if (uuids.Count == 0)
        {
            return null;
        }

        for (var n = 0; n < uuids.Count; n++)
        {
            if (FindPack(uuids[n]) == null)
            {
                return null;
            }
        }

        string a1 = playerPublicKey;
        string a2 = "";
        string t1 = "";
        string t2 = "";
        string np = "";

        // how much XP does this take
        RPack f = FindPack(uuids[0]);
        if (f == null)
        {
            return null;
        }

        // Only the first pack's level is checked and priced, so every pack in one upgrade is
        // expected to share that level.
        int maxLevel = Convert.ToInt32(gc.settings["MAXLEVEL"]);
        if (f.nft.level >= maxLevel)
        {
            Debug.Log("Max level reached");
            return null;
        }

        int newLevel = f.nft.level + 1;
        // Cost is PACKLEVEL of the next level times the pack count: three level 2 packs with
        // PACKLEVEL3 of 100 need 300.
        uint xpNeeded = Convert.ToUInt32(gc.settings["PACKLEVEL" + newLevel.ToString()]) * Convert.ToUInt32(uuids.Count);

        // search for xp and also remove them from the system so the next transaction doesn't use it. This will get refreshed in the future
        uint foundXp = 0;
        List<string> usedXps = new List<string>();
        // Takes XP outputs in stored order until the cost is covered; outputs whose hash repeats
        // one already taken are removed from the checkpoint and from xpTotal.
        for (int n = 0; n < checkpoint.myXp.Count; n++)
        {
            if (!usedXps.Contains(checkpoint.myXp[n].txHash))
            {
                usedXps.Add(checkpoint.myXp[n].txHash);
                foundXp += checkpoint.myXp[n].amount;

                // we have enough xp
                if (foundXp >= xpNeeded)
                {
                    break;
                }
            }
            else
            {
                xpTotal -= checkpoint.myXp[n].amount;
                checkpoint.myXp.RemoveAt(n);
                n--;
            }
        }

        if (foundXp < xpNeeded)
        {
            // not enough xp
            Debug.Log("Problem with spendable XP list " + foundXp.ToString() + " < " + xpNeeded.ToString());
            return null;
        }

        // b1 is the count followed by the hashes run together, and is signed; b2 is the comma list
        // sent as txos.
        string b1 = usedXps.Count.ToString() + string.Join("", usedXps.ToArray());
        string b2 = string.Join(",", usedXps.ToArray());
        uint change = 0;
        if (foundXp > xpNeeded)
        {
            // For example, 350 found against 300 needed gives a change of 50, which is both signed
            // and sent.
            change = foundXp - xpNeeded;
        }

        for (int n = 0; n < uuids.Count; n++)
        {
            string uuid = uuids[n];
            RPack p = FindPack(uuid);

            if (!pendingUUIDs.Contains(uuid))
            {
                pendingUUIDs.Add(uuid);
            }

            t1 = t1 + p.nft.txHash;
            np = np + p.nft.Data();

            a2 = a2 + p.nft.txHash;
            t2 = t2 + p.nft.Print();
            if (n < uuids.Count - 1)
            {
                a2 = a2 + ",";
                t2 = t2 + ",";
            }
        }

        // The signature covers the key, the inputs, the NFT data, the spent XP and the change, in
        // that order.
        string signature = RCrypto.GetSignature(playerPublicKey + t1 + np + b1 + change.ToString(), playerPrivateKey);

        var data = new Dictionary<string, string>()
        {
            {"txVersion", TXVERSION},
            {"addresses", a1},
            {"inputs", a2},
            {"nfts", t2},
            {"txos", b2},
            {"signature", signature},
            {"changeXp", change.ToString()},
        };

        gc.PendingWebServerMessage("UPGRADE", data, uuids, PendingCallback);
        return uuids;
    }

    /// <summary>
    /// Upgrade a card
    /// </summary>
    public List<string> UpgradeCard(List<string> uuids)
    {
        if (playerPrivateKey == "")
        {
            return null;
        }

        if (checkpoint.myCards.Count == 0)
        {
            Debug.Log("Nothing to upgrade");
            return null;
        }

        if (uuids.Count == 0)
        {
            return null;
        }

        for (var n = 0; n < uuids.Count; n++)
        {
            if (FindCard(uuids[n]) == null)
            {
                return null;
            }
        }

        string a1 = playerPublicKey;
        string a2 = "";
        string t1 = "";
        string t2 = "";
        string np = "";

        // how much XP does this take
        RCard f = FindCard(uuids[0]);
        if (f == null)
        {
            return null;
        }

        int maxLevel = Convert.ToInt32(gc.settings["MAXLEVEL"]);
        if (f.nft.level >= maxLevel)
        {
            Debug.Log("Max level reached");
            return null;
        }

        int newLevel = f.nft.level + 1;
        // Same pricing as packs, using the CARDLEVEL settings.
        uint xpNeeded = Convert.ToUInt32(gc.settings["CARDLEVEL" + newLevel.ToString()]) * Convert.ToUInt32(uuids.Count);

        uint foundXp = 0;
        List<string> usedXps = new List<string>();
        // Same XP gathering as UpgradePack; outputs with repeated hashes are removed from the
        // checkpoint and from xpTotal.
        for (int n = 0; n < checkpoint.myXp.Count; n++)
        {
            if (!usedXps.Contains(checkpoint.myXp[n].txHash))
            {
                usedXps.Add(checkpoint.myXp[n].txHash);
                foundXp += checkpoint.myXp[n].amount;

                // we have enough xp
                if (foundXp >= xpNeeded)
                {
                    break;
                }
            }
            else
            {
                // get rid of these gone as well from the temp list
                xpTotal -= checkpoint.myXp[n].amount;
                checkpoint.myXp.RemoveAt(n);
                n--;
            }
        }

        if (foundXp < xpNeeded)
        {
            // not enough xp
            return null;
        }

        string b1 = usedXps.Count.ToString() + string.Join("", usedXps.ToArray());
        string b2 = string.Join(",", usedXps.ToArray());
        uint change = 0;
        if (foundXp > xpNeeded)
        {
            change = foundXp - xpNeeded;
        }

        // Card lookup is repeated here, and a missing card returns null before the request is
        // built.
        for (int n = 0; n < uuids.Count; n++)
        {
            string uuid = uuids[n];
            RCard cc = FindCard(uuid);
            if (cc == null)
            {
                return null;
            }

            if (!pendingUUIDs.Contains(uuid))
            {
                pendingUUIDs.Add(uuid);
            }

            t1 = t1 + cc.nft.txHash;
            np = np + cc.nft.Data();

            a2 = a2 + cc.nft.txHash;
            t2 = t2 + cc.nft.Print();
            if (n < uuids.Count - 1)
            {
                a2 = a2 + ",";
                t2 = t2 + ",";
            }
        }

        // Uses the same signed layout as UpgradePack.
        string signature = RCrypto.GetSignature(playerPublicKey + t1 + np + b1 + change.ToString(), playerPrivateKey);

        var data = new Dictionary<string, string>()
        {
            {"txVersion", TXVERSION},
            {"addresses", a1},
            {"inputs", a2},
            {"nfts", t2},
            {"txos", b2},
            {"signature", signature},
            {"changeXp", change.ToString()},
        };

        gc.PendingWebServerMessage("UPGRADE", data, uuids, PendingCallback);
        return uuids;
    }

    /// <summary>
    /// Send packs to a different player
    /// </summary>
    public List<string> SendPack(List<string> uuids, string targetKey)
    {
        if (playerPrivateKey == "")
        {
            return null;
        }

        if (checkpoint.myPacks.Count == 0)
        {
            Debug.Log("Nothing to send");
            return null;
        }

        if (uuids.Count == 0)
        {
            return null;
        }
        for (var n = 0; n < uuids.Count; n++)
        {
            if (FindPack(uuids[n]) == null)
            {
                return null;
            }
        }

        // fails when key is invalid
        string target = "";
        try
        {
            // The target is decoded from its encoded form; an empty result or the player's own key
            // returns null.
            target = RCrypto.Decode(targetKey);
        }
        catch (System.FormatException)
        {
            // Decode throws a FormatException rather than returning null, so bail on it.
            return null;
        }

        if (target == "" || target == playerPublicKey)
        {
            return null;
        }

        // Addresses are sender then target, and the NFTs' hashes are the inputs.
        string a1 = playerPublicKey + "," + target;
        string a2 = "";
        string t1 = "";
        string t2 = "";

        string np = "";

        for (int n = 0; n < uuids.Count; n++)
        {
            string uuid = uuids[n];
            RPack p = FindPack(uuid);

            if (!pendingUUIDs.Contains(uuid))
            {
                pendingUUIDs.Add(uuid);
            }

            t1 = t1 + p.nft.txHash;
            np = np + p.nft.Data();

            a2 = a2 + p.nft.txHash;
            t2 = t2 + p.nft.Print();
            if (n < uuids.Count - 1)
            {
                a2 = a2 + ",";
                t2 = t2 + ",";
            }
        }

        // The order differs from opening: key, NFT data, target, then input hashes.
        string signature = RCrypto.GetSignature(playerPublicKey + np + target + t1, playerPrivateKey);


        var data = new Dictionary<string, string>()
        {
            {"txVersion", TXVERSION},
            {"addresses", a1},
            {"inputs", a2},
            {"nfts", t2},
            {"signature", signature},
        };

        gc.PendingWebServerMessage("SEND", data, uuids, PendingCallback);
        return uuids;
    }

    /// <summary>
    /// Send a controlled cards to a different player
    /// </summary>
    public List<string> SendCard(List<string> uuids, string targetKey)
    {
        if (playerPrivateKey == "")
        {
            return null;
        }

        if (checkpoint.myCards.Count == 0)
        {
            Debug.Log("Nothing to send");
            return null;
        }

        if (uuids.Count == 0)
        {
            return null;
        }
        for (var n = 0; n < uuids.Count; n++)
        {
            if (FindCard(uuids[n]) == null)
            {
                return null;
            }
        }

        // fails when key is invalid
        string target = "";
        try
        {
            target = RCrypto.Decode(targetKey);
        }
        catch (System.FormatException)
        {
            // Decode throws a FormatException rather than returning null, so bail on it.
            return null;
        }

        if (target == "" || target == playerPublicKey)
        {
            return null;
        }

        string a1 = playerPublicKey + "," + target;
        string a2 = "";
        string t1 = "";
        string t2 = "";

        string np = "";

        for (int n = 0; n < uuids.Count; n++)
        {
            string uuid = uuids[n];
            RCard c = FindCard(uuid);

            if (!pendingUUIDs.Contains(uuid))
            {
                pendingUUIDs.Add(uuid);
            }

            t1 = t1 + c.nft.txHash;
            np = np + c.nft.Data();

            a2 = a2 + c.nft.txHash;
            t2 = t2 + c.nft.Print();
            if (n < uuids.Count - 1)
            {
                a2 = a2 + ",";
                t2 = t2 + ",";
            }
        }

        // Same signed layout as SendPack.
        string signature = RCrypto.GetSignature(playerPublicKey + np + target + t1, playerPrivateKey);


        var data = new Dictionary<string, string>()
        {
            {"txVersion", TXVERSION},
            {"addresses", a1},
            {"inputs", a2},
            {"nfts", t2},
            {"signature", signature},
        };

        gc.PendingWebServerMessage("SEND", data, uuids, PendingCallback);
        return uuids;
    }

    /// <summary>
    /// Burn a pack for XP
    /// </summary>
    public List<string> BurnPack(List<string> uuids)
    {
        if (playerPrivateKey == "")
        {
            return null;
        }

        if (checkpoint.myPacks.Count == 0)
        {
            Debug.Log("Nothing to burn");
            return null;
        }

        if (uuids.Count == 0)
        {
            return null;
        }

        for (var n = 0; n < uuids.Count; n++)
        {
            if (FindPack(uuids[n]) == null)
            {
                return null;
            }
        }

        string a1 = playerPublicKey;
        string a2 = "";
        string t1 = "";
        string t2 = "";
        uint xp = 0;

        string np = "";

        for (int n = 0; n < uuids.Count; n++)
        {
            string uuid = uuids[n];
            RPack p = FindPack(uuid);

            if (!pendingUUIDs.Contains(uuid))
            {
                pendingUUIDs.Add(uuid);
            }

            // The XP claimed is the sum of PACKLEVEL at each pack's current level: two level 1
            // packs with PACKLEVEL1 of 20 give 40.
            xp += Convert.ToUInt32(gc.settings["PACKLEVEL" + p.nft.level.ToString()]);

            t1 = t1 + p.nft.txHash;
            np = np + p.nft.Data();

            a2 = a2 + p.nft.txHash;
            t2 = t2 + p.nft.Print();
            if (n < uuids.Count - 1)
            {
                a2 = a2 + ",";
                t2 = t2 + ",";
            }
        }

        // The claimed XP amount is part of the signature and is also sent as the xp field.
        string signature = RCrypto.GetSignature(playerPublicKey + np + t1 + xp.ToString(), playerPrivateKey);

        var data = new Dictionary<string, string>()
        {
            {"txVersion", TXVERSION},
            {"addresses", a1},
            {"inputs", a2},
            {"nfts", t2},
            {"xp", xp.ToString()},
            {"signature", signature},
        };

        gc.PendingWebServerMessage("BURN", data, uuids, PendingCallback);
        return uuids;

    }

    /// <summary>
    /// Burn a card for XP
    /// </summary>
    public List<string> BurnCard(List<string> uuids)
    {
        if (playerPrivateKey == "")
        {
            return null;
        }

        if (checkpoint.myCards.Count == 0)
        {
            Debug.Log("Nothing to burn");
            return null;
        }

        if (uuids.Count == 0)
        {
            return null;
        }

        for (var n = 0; n < uuids.Count; n++)
        {
            if (FindCard(uuids[n]) == null)
            {
                return null;
            }
        }

        string a1 = playerPublicKey;
        string a2 = "";
        string t1 = "";
        string t2 = "";
        uint xp = 0;

        string np = "";

        for (int n = 0; n < uuids.Count; n++)
        {
            string uuid = uuids[n];
            RCard c = FindCard(uuid);

            if (!pendingUUIDs.Contains(uuid))
            {
                pendingUUIDs.Add(uuid);
            }

            // Uses the CARDLEVEL settings for each card's current level.
            xp += Convert.ToUInt32(gc.settings["CARDLEVEL" + c.nft.level.ToString()]);

            t1 = t1 + c.nft.txHash;
            np = np + c.nft.Data();

            a2 = a2 + c.nft.txHash;
            t2 = t2 + c.nft.Print();
            if (n < uuids.Count - 1)
            {
                a2 = a2 + ",";
                t2 = t2 + ",";
            }
        }

        string signature = RCrypto.GetSignature(playerPublicKey + np + t1 + xp.ToString(), playerPrivateKey);

        var data = new Dictionary<string, string>()
        {
            {"txVersion", TXVERSION},
            {"addresses", a1},
            {"inputs", a2},
            {"nfts", t2},
            {"xp", xp.ToString()},
            {"signature", signature},
        };

        gc.PendingWebServerMessage("BURN", data, uuids, PendingCallback);
        return uuids;

    }

    /// <summary>
    /// Sell a uuid on the marketplace
    /// </summary>
    public string SellPack(string uuid, uint amount)
    {
        // Returns the UUID on success and an empty string for any failed check.
        if (playerPrivateKey == "")
        {
            return "";
        }

        if (checkpoint.myPacks.Count == 0)
        {
            Debug.Log("Nothing to send");
            return "";
        }

        if (amount == 0)
        {
            return "";
        }

        RPack pp = FindPack(uuid);
        if (pp == null)
        {
            return "";
        }

        // The signature covers the stored owner, the current hash, the NFT data and the asking
        // price.
        string signature = RCrypto.GetSignature(pp.nft.ownerKey + pp.nft.txHash + pp.nft.Data() + amount.ToString(), playerPrivateKey);

        if (!pendingUUIDs.Contains(uuid))
        {
            pendingUUIDs.Add(uuid);
        }

        List<string> uuids = new List<string>();
        if (!uuids.Contains(uuid))
        {
            uuids.Add(uuid);
        }

        var data = new Dictionary<string, string>()
        {
            {"txVersion", TXVERSION},
            {"addresses", playerPublicKey},
            {"inputTransaction", pp.nft.txHash},
            {"signature", signature},
            {"amount", amount.ToString()},
            {"nft", pp.nft.Print()},
        };

        gc.PendingWebServerMessage("OFFER", data, uuids, PendingCallback);

        return uuid;
    }


    /// <summary>
    /// Sell a uuid on the marketplace
    /// </summary>
    public string SellCard(string uuid, uint amount)
    {
        if (playerPrivateKey == "")
        {
            return "";
        }

        if (checkpoint.myCards.Count == 0)
        {
            Debug.Log("Nothing to send");
            return "";
        }

        if (amount == 0)
        {
            return "";
        }

        RCard cc = FindCard(uuid);
        if (cc == null)
        {
            return "";
        }

        // Same signed layout as SellPack.
        string signature = RCrypto.GetSignature(cc.nft.ownerKey + cc.nft.txHash + cc.nft.Data() + amount.ToString(), playerPrivateKey);

        if (!pendingUUIDs.Contains(uuid))
        {
            pendingUUIDs.Add(uuid);
        }

        List<string> uuids = new List<string>();
        if (!uuids.Contains(uuid))
        {
            uuids.Add(uuid);
        }

        var data = new Dictionary<string, string>()
        {
            {"txVersion", TXVERSION},
            {"addresses", playerPublicKey},
            {"inputTransaction", cc.nft.txHash},
            {"signature", signature},
            {"amount", amount.ToString()},
            {"nft", cc.nft.Print()},
        };

        gc.PendingWebServerMessage("OFFER", data, uuids, PendingCallback);

        return uuid;
    }

    /// <summary>
    /// Demand a pack from the marketplace
    /// </summary>
    public string DemandPack(uint id, int lvl, uint amount)
    {
        // Returns the pending demand key, or an empty string when a check fails or funds are
        // short.
        if (playerPrivateKey == "")
        {
            return "";
        }

        if (checkpoint.myGold.Count == 0)
        {
            Debug.Log("cannot buy anything");
            return "";
        }

        if (amount == 0)
        {
            return "";
        }

        float feePercent = gc.settings["FEE"];
        uint minFeePerTx = Convert.ToUInt32(gc.settings["MINFEE"]);

        RNFT nft = new RNFT();
        nft.type = RTYPE.R_PACK;
        nft.ID = id;
        nft.level = lvl;
        nft.artist = 0;

        // The fee is the rounded percentage, raised to the minimum: 1000 at 0.05 gives 50, while
        // 100 gives 5 and is raised to a MINFEE of 10.
        uint fee = Convert.ToUInt32(Mathf.RoundToInt((float)amount * feePercent));

        // there is a minimum fee per tx
        if (fee < minFeePerTx)
        {
            fee = minFeePerTx;
        }

        // find utxos
        uint found = 0;
        List<string> a2 = new List<string>();
        List<int> b2 = new List<int>();
        // Gold outputs are taken in stored order until price plus fee is covered, and their hashes
        // and indexes are the inputs.
        for (int n = 0; n < checkpoint.myGold.Count; n++)
        {
            found += checkpoint.myGold[n].amount;
            a2.Add(checkpoint.myGold[n].txHash);
            b2.Add(checkpoint.myGold[n].txIndex);

            if (found >= amount + fee)
            {
                break;
            }
        }

        if (found < (amount + fee))
        {
            Debug.Log("Not enough tokens");
            return "";
        }

        // create change
        uint change = found - (amount + fee);
        List<int> outputKeys = new List<int>();
        List<uint> outputAmounts = new List<uint>();
        // Change goes to output key 0, which is the player, the only address sent.
        if (change > 0)
        {
            outputKeys.Add(0);
            outputAmounts.Add(change);
        }

        string input = JoinImplode(a2, b2, "");
        // The signature covers the key, the inputs packed as count and hash-index pairs, the
        // price, the fee and the wanted item.
        string signature = RCrypto.GetSignature(playerPublicKey + input + amount.ToString() + fee.ToString() + nft.Data(), playerPrivateKey);

        // This key is rebuilt in the same form when the transaction is processed, so its format
        // must stay in step with ProcessBlockTx.
        string demandString = "DEMANDPACK:" + amount.ToString() + "," + nft.ID.ToString() + "," + nft.level.ToString();

        if (!pendingUUIDs.Contains(demandString))
        {
            pendingUUIDs.Add(demandString);
        }

        List<string> uuids = new List<string>();
        uuids.Add(demandString);

        var data = new Dictionary<string, string>()
        {
            {"txVersion", TXVERSION},
            {"addresses", playerPublicKey},
            {"inputTransactions", string.Join(",", a2.ToArray())},
            {"inputIndexes", string.Join<int>(",", b2.ToArray())},
            {"signature", signature},
            {"amount", amount.ToString()},
            {"fee", fee.ToString()},
            {"outputKeys", string.Join<int>(",", outputKeys.ToArray())},
            {"outputAmounts", string.Join<uint>(",", outputAmounts.ToArray())},
            {"nft", nft.Print()},
        };

        gc.PendingWebServerMessage("DEMAND", data, uuids, PendingCallback);

        return demandString;
    }

    /// <summary>
    /// Demand a card from the marketplace
    /// </summary>
    public string DemandCard(uint id, int lvl, uint amount)
    {
        if (playerPrivateKey == "")
        {
            return "";
        }

        if (checkpoint.myGold.Count == 0)
        {
            Debug.Log("cannot buy anything");
            return "";
        }

        if (amount == 0)
        {
            return "";
        }

        float feePercent = gc.settings["FEE"];
        uint minFeePerTx = Convert.ToUInt32(gc.settings["MINFEE"]);

        RNFT nft = new RNFT();
        nft.type = RTYPE.R_CARD;
        nft.ID = id;
        nft.level = lvl;
        nft.artist = 0;

        // Same fee rule as DemandPack.
        uint fee = Convert.ToUInt32(Mathf.RoundToInt((float)amount * feePercent));

        // there is a minimum fee per tx
        if (fee < minFeePerTx)
        {
            fee = minFeePerTx;
        }

        // find utxos
        uint found = 0;
        List<string> a2 = new List<string>();
        List<int> b2 = new List<int>();
        for (int n = 0; n < checkpoint.myGold.Count; n++)
        {
            found += checkpoint.myGold[n].amount;
            a2.Add(checkpoint.myGold[n].txHash);
            b2.Add(checkpoint.myGold[n].txIndex);

            if (found >= amount + fee)
            {
                break;
            }
        }

        if (found < (amount + fee))
        {
            Debug.Log("Not enough tokens");
            return "";
        }

        // create change
        uint change = found - (amount + fee);
        List<int> outputKeys = new List<int>();
        List<uint> outputAmounts = new List<uint>();
        if (change > 0)
        {
            outputKeys.Add(0);
            outputAmounts.Add(change);
        }

        string input = JoinImplode(a2, b2, "");
        string signature = RCrypto.GetSignature(playerPublicKey + input + amount.ToString() + fee.ToString() + nft.Data(), playerPrivateKey);

        // Card counterpart of the DEMANDPACK key.
        string demandString = "DEMANDCARD:" + amount.ToString() + "," + nft.ID.ToString() + "," + nft.level.ToString();

        if (!pendingUUIDs.Contains(demandString))
        {
            pendingUUIDs.Add(demandString);
        }

        List<string> uuids = new List<string>();
        uuids.Add(demandString);

        var data = new Dictionary<string, string>()
        {
            {"txVersion", TXVERSION},
            {"addresses", playerPublicKey},
            {"inputTransactions", string.Join(",", a2.ToArray())},
            {"inputIndexes", string.Join<int>(",", b2.ToArray())},
            {"signature", signature},
            {"amount", amount.ToString()},
            {"fee", fee.ToString()},
            {"outputKeys", string.Join<int>(",", outputKeys.ToArray())},
            {"outputAmounts", string.Join<uint>(",", outputAmounts.ToArray())},
            {"nft", nft.Print()},
        };

        gc.PendingWebServerMessage("DEMAND", data, uuids, PendingCallback);

        return demandString;
    }

    /// <summary>
    /// Cancel an offer on the marketplace
    /// </summary>
    public string CancelOffer(string uuid)
    {
        if (playerPrivateKey == "")
        {
            return "";
        }

        if (checkpoint.myOffers.Count == 0)
        {
            Debug.Log("Nothing to cancel");
            return "";
        }

        // Offers are found by UUID, so ids under 60 characters fail here.
        ROffer o = FindOfferUUID(uuid);
        if (o == null)
        {
            return "";
        }

        string suid = "";
        string ownerKey = "";
        string intx = "";
        if (o.type == RTYPE.R_CARD)
        {
            suid = o.card.nft.UUID;
            ownerKey = o.card.nft.ownerKey;
            intx = o.card.nft.txHash;
        }
        else if (o.type == RTYPE.R_PACK)
        {
            suid = o.pack.nft.UUID;
            ownerKey = o.pack.nft.ownerKey;
            intx = o.pack.nft.txHash;
        }

        // The signature covers the offer's input hash, its UUID and the stored owner key.
        string signature = RCrypto.GetSignature(intx + suid + ownerKey, playerPrivateKey);

        if (!pendingUUIDs.Contains(uuid))
        {
            pendingUUIDs.Add(uuid);
        }

        List<string> uuids = new List<string>();
        if (!uuids.Contains(uuid))
        {
            uuids.Add(uuid);
        }

        var data = new Dictionary<string, string>()
        {
            {"txVersion", TXVERSION},
            {"addresses", playerPublicKey},
            {"inputTransaction", intx},
            {"signature", signature},
            {"type", ((int)RTYPE.R_OFFER).ToString()},
            {"outputKeys", ""},
            {"outputAmounts", ""},
            {"nft", ""},
        };

        // The cancel is sent with empty outputs and an empty NFT field.
        gc.PendingWebServerMessage("CANCEL", data, uuids, PendingCallback);

        return uuid;
    }

    /// <summary>
    /// Cancel a demand on the marketplace
    /// </summary>
    public string CancelDemand(RDemand rd)
    {
        if (playerPrivateKey == "")
        {
            return "";
        }

        if (checkpoint.myDemands.Count == 0)
        {
            Debug.Log("Nothing to cancel");
            return "";
        }

        if (rd == null)
        {
            return "";
        }

        // The signature covers the demand's hash and owner; the pending key matches the one
        // DemandCard or DemandPack set.
        string signature = RCrypto.GetSignature(rd.nft.txHash + rd.nft.ownerKey, playerPrivateKey);

        string demandString = "";

        if (rd.nft.type == RTYPE.R_CARD)
        {
            demandString = "DEMANDCARD:" + rd.amount.ToString() + "," + rd.nft.ID.ToString() + "," + rd.nft.level.ToString();
        }
        else if (rd.nft.type == RTYPE.R_PACK)
        {
            demandString = "DEMANDPACK:" + rd.amount.ToString() + "," + rd.nft.ID.ToString() + "," + rd.nft.level.ToString();
        }

        if (!pendingUUIDs.Contains(demandString))
        {
            pendingUUIDs.Add(demandString);
        }

        List<string> uuids = new List<string>();
        uuids.Add(demandString);

        var data = new Dictionary<string, string>()
        {
            {"txVersion", TXVERSION},
            {"addresses", playerPublicKey},
            {"inputTransaction", rd.nft.txHash},
            {"signature", signature},
            {"type", ((int)RTYPE.R_DEMAND).ToString()},
            {"outputKeys", ""},
            {"outputAmounts", ""},
        };

        gc.PendingWebServerMessage("CANCEL", data, uuids, PendingCallback);

        return demandString;
    }

    /// <summary>
    /// Send tokens to a player
    /// </summary>
    public string SendGold(uint amount, uint fees, string targetKey)
    {
        if (playerPrivateKey == "")
        {
            return "";
        }


        // find utxos
        uint found = 0;
        List<string> a2 = new List<string>();
        List<int> b2 = new List<int>();
        // Inputs are chosen as in DemandPack; for example, with outputs of 400 and 600, sending
        // 300 with fee 10 uses only the first, leaving change 90.
        for (int n = 0; n < checkpoint.myGold.Count; n++)
        {
            found += checkpoint.myGold[n].amount;
            a2.Add(checkpoint.myGold[n].txHash);
            b2.Add(checkpoint.myGold[n].txIndex);

            if (found >= amount + fees)
            {
                break;
            }
        }

        if (found < (amount + fees))
        {
            Debug.Log("Not enough tokens");
            return "";
        }

        // create change
        uint change = found - (amount + fees);
        List<int> outputKeys = new List<int>();
        List<uint> outputAmounts = new List<uint>();
        if (change > 0)
        {
            outputKeys.Add(0);
            outputAmounts.Add(change);
        }

        // add total
        outputKeys.Add(1);
        outputAmounts.Add(amount);

        string input = JoinImplode(a2, b2, "");
        string output = "";
        if (change > 0)
        {
            // The signed output string runs the player's key with its change, then the target key
            // with its amount.
            output = output + playerPublicKey + change.ToString();
        }
        output = output + targetKey + amount.ToString();

        string signature = RCrypto.GetSignature(playerPublicKey + input + (amount + fees).ToString() + output, playerPrivateKey);

        // Amount plus fee forms the key, for example "SENDGOLD:310", which the gold transaction
        // handler rebuilds the same way.
        string pendingKey = "SENDGOLD:" + (amount + fees).ToString();

        if (!pendingUUIDs.Contains(pendingKey))
        {
            pendingUUIDs.Add(pendingKey);
        }

        List<string> uuids = new List<string>();
        uuids.Add(pendingKey);

        var data = new Dictionary<string, string>()
        {
            {"txVersion", TXVERSION},
            {"addresses", playerPublicKey + "," + targetKey},
            {"inputTransactions", string.Join(",", a2.ToArray())},
            {"inputIndexes", string.Join<int>(",", b2.ToArray())},
            {"signature", signature},
            {"outputKeys", string.Join<int>(",", outputKeys.ToArray())},
            {"outputAmounts", string.Join<uint>(",", outputAmounts.ToArray())},
            {"amount", amount.ToString()},
            {"fee", fees.ToString()},
        };

        gc.PendingWebServerMessage("GOLD", data, uuids, PendingCallback);

        return pendingKey;
    }

    /// <summary>
    /// Withdraw tokens to mainnet
    /// </summary>
    public string WithdrawGold(uint amount, uint fees)
    {
        if (playerPrivateKey == "")
        {
            return "";
        }

        // find utxos
        uint found = 0;
        List<string> a2 = new List<string>();
        List<int> b2 = new List<int>();
        for (int n = 0; n < checkpoint.myGold.Count; n++)
        {
            found += checkpoint.myGold[n].amount;
            a2.Add(checkpoint.myGold[n].txHash);
            b2.Add(checkpoint.myGold[n].txIndex);

            if (found >= amount + fees)
            {
                break;
            }
        }

        if (found < (amount + fees))
        {
            Debug.Log("Not enough tokens");
            return "";
        }

        // create change
        uint change = found - (amount + fees);
        List<int> outputKeys = new List<int>();
        List<uint> outputAmounts = new List<uint>();
        if (change > 0)
        {
            outputKeys.Add(0);
            outputAmounts.Add(change);
        }

        string input = JoinImplode(a2, b2, "");

        // The signature covers the inputs, the total, a literal "0", the change and the key, in
        // that order.
        string signature = RCrypto.GetSignature(input + (amount + fees).ToString() + "0" + change.ToString() + playerPublicKey, playerPrivateKey);

        string pendingKey = "WITHDRAWGOLD:" + (amount + fees).ToString();

        if (!pendingUUIDs.Contains(pendingKey))
        {
            pendingUUIDs.Add(pendingKey);
        }

        List<string> uuids = new List<string>();
        uuids.Add(pendingKey);

        var data = new Dictionary<string, string>()
        {
            {"txVersion", TXVERSION},
            {"addresses", playerPublicKey},
            {"withdrawID", "00001"},
            {"inputTransactions", string.Join(",", a2.ToArray())},
            {"inputIndexes", string.Join<int>(",", b2.ToArray())},
            {"signature", signature},
            {"outputKeys", string.Join<int>(",", outputKeys.ToArray())},
            {"outputAmounts", string.Join<uint>(",", outputAmounts.ToArray())},
            {"amount", amount.ToString()},
            {"fee", fees.ToString()},
        };

        gc.PendingWebServerMessage("WITHDRAW", data, uuids, PendingCallback);
        return pendingKey;
    }


    /// <summary>
    /// Purchase a pack on the network
    /// </summary>
    public void BuyPack(int multi)
    {
        if (playerPrivateKey == "")
        {
            return;
        }

        // The price is PACKPRICE times the count: 500 times 2 gives 1000, with no fee added.
        uint amount = Convert.ToUInt32(gc.settings["PACKPRICE"]) * Convert.ToUInt32(multi);


        // find utxos
        uint found = 0;
        List<string> a2 = new List<string>();
        List<int> b2 = new List<int>();
        for (int n = 0; n < checkpoint.myGold.Count; n++)
        {
            found += checkpoint.myGold[n].amount;
            a2.Add(checkpoint.myGold[n].txHash);
            b2.Add(checkpoint.myGold[n].txIndex);

            if (found >= amount)
            {
                break;
            }
        }

        if (found < (amount))
        {
            Debug.Log("Not enough tokens");
            return;
        }

        // create change
        uint change = found - amount;
        List<int> outputKeys = new List<int>();
        List<uint> outputAmounts = new List<uint>();
        if (change > 0)
        {
            outputKeys.Add(0);
            outputAmounts.Add(change);
        }

        string input = JoinImplode(a2, b2, "");

        string signature = RCrypto.GetSignature(input + amount.ToString() + playerPublicKey, playerPrivateKey);

        // Nothing is returned; the caller finds the request through this pending key.
        string pendingKey = "BUYPACK:" + amount.ToString();

        if (!pendingUUIDs.Contains(pendingKey))
        {
            pendingUUIDs.Add(pendingKey);
        }

        List<string> uuids = new List<string>();
        uuids.Add(pendingKey);

        var data = new Dictionary<string, string>()
        {
            {"txVersion", TXVERSION},
            {"addresses", playerPublicKey},
            {"inputTransactions", string.Join(",", a2.ToArray())},
            {"inputIndexes", string.Join<int>(",", b2.ToArray())},
            {"signature", signature},
            {"nft", ""},
            {"outputKeys", string.Join<int>(",", outputKeys.ToArray())},
            {"outputAmounts", string.Join<uint>(",", outputAmounts.ToArray())},
            {"amount", amount.ToString()},
        };

        gc.PendingWebServerMessage("BUYPACK", data, uuids, PendingCallback);

    }

    /// <summary>
    /// Claims the reward for a choice
    /// </summary>
    public string PickReward(RChoice c, int selection)
    {
        if (playerPrivateKey == "")
        {
            return "";
        }

        RNFT nft = null;

        uint xp = 0;
        // The chosen NFT is kept and every other entry's XP is summed: amounts [10, 20, 30] with
        // selection 1 give 40.
        for (int n = 0; n < c.nfts.Count; n++)
        {
            if (n == selection)
            {
                nft = c.nfts[n];
            }
            else
            {
                xp += c.amounts[n];
            }
        }

        // A selection outside the list returns an empty string with no request sent.
        if (nft == null)
        {
            return "";
        }

        string choiceKey = "CHOICE:" + c.txHash;

        if (!pendingUUIDs.Contains(choiceKey))
        {
            pendingUUIDs.Add(choiceKey);
        }

        // The signature covers the key, the choice's hash, the selection and the XP claimed.
        string signature = RCrypto.GetSignature(playerPublicKey + c.txHash + selection.ToString() + xp.ToString(), playerPrivateKey);

        List<string> uuids = new List<string>();
        uuids.Add(choiceKey);

        var data = new Dictionary<string, string>()
        {
            {"txVersion", TXVERSION},
            {"addresses", playerPublicKey},
            {"input", c.txHash},
            {"choice", selection.ToString()},
            {"nft", ""},
            {"xp", xp.ToString()},
            {"signature", signature},
        };

        gc.PendingWebServerMessage("CHOICE", data, uuids, PendingCallback);

        return choiceKey;
    }

    /// <summary>
    /// Checks if a text is digits only
    /// </summary>
    public bool IsDigitsOnly(string str)
    {
        // An empty string returns true, because no character fails the test.
        foreach (char c in str)
        {
            if (c < '0' || c > '9')
                return false;
        }

        return true;
    }

    public bool IsHex(string text)
    {
        // Case-insensitive test against the sixteen hex digits; an empty string returns true.
        string s = text.ToLower();
        string hex = "0123456789abcdef";

        for (int n = 0; n < s.Length; n++)
        {
            if (!hex.Contains(s[n].ToString()))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Remove a pending uuids once its been processed
    /// </summary>
    public void RemovePending(string uuid, bool removeCurrentAction)
    {
        var aas = gc.collectionScreen.GetComponent<CollectionScript>().actionScript;

        // Walks backward so RemoveAt does not skip entries, and compares the part before ';', so
        // both "uuid" and "uuid;txid" entries are removed.
        for (int n = pendingUUIDs.Count - 1; n >= 0; n--)
        {
            string[] uuidData = pendingUUIDs[n].Split(';');
            if (uuidData.Length >= 1 && uuidData[0] == uuid)
            {
                pendingUUIDs.RemoveAt(n);
                // With removeCurrentAction set, an action panel still showing this key is cleared
                // and moved on by ChangeUUID(1).
                if (aas.currentUUID == uuid && removeCurrentAction)
                {
                    aas.currentUUID = "";
                    aas.ChangeUUID(1);
                }
            }
        }
    }

    /// <summary>
    /// Because the tx is sent and assumed to be successful, if it wasn't we must clear the tx.
    /// </summary>
    public void RemovePendingTXID(string txid)
    {
        for (int n = pendingUUIDs.Count - 1; n >= 0; n--)
        {
            string[] uuidData = pendingUUIDs[n].Split(';');
            // Only entries that received an id from PendingCallback can match; the send screen is
            // flagged with a server error and the action panel is cleared.
            if (uuidData.Length >= 2 && uuidData[1] == txid)
            {
                pendingUUIDs.RemoveAt(n);

                SendGoldScript sgs = gc.sendScreen.GetComponent<SendGoldScript>();
                if (sgs.currentUuid == uuidData[0])
                {
                    sgs.currentUuid = "";
                    sgs.errorServer = true;
                }

                CollectionScript cs = gc.collectionScreen.GetComponent<CollectionScript>();
                ActionScript aas = cs.actionScript;

                if (aas.currentUUID == uuidData[0])
                {
                    aas.currentUUID = "";
                }
            }
        }
    }

    /// <summary>
    /// Find an choice reward transaction, once found delete it
    /// </summary>
    public bool DeleteChoice(string tx)
    {
        // Removes only the first choice with that hash and reports whether one was found.
        for (var n = 0; n < checkpoint.myChoices.Count; n++)
        {
            if (checkpoint.myChoices[n].txHash == tx)
            {
                checkpoint.myChoices.RemoveAt(n);
                return true;
            }
        }

        return false;
    }
}
