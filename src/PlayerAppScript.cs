/*
 * Manages one side of the board, either the local player or the opponent, as
 * GameScript.playerScript or opponentScript. It keeps the card lists for each pile and the hand,
 * attack, defend and effect rows, and each frame updates the pile counters, lays out the
 * battlefield rows and the hand, and runs the turn timer display. RefreshBattlefieldRows and
 * RefreshHandRow must be called when a card changes zone, so the card is placed into the right
 * sorted row; the AutoPlacement methods then only assign boardPosition values from those row
 * orders. Layout pauses while the game waits for a payment or a target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayerAppScript : MonoBehaviour
{
    public GameScript game;

    public Transform drawPos;
    public Transform junkPos;
    public Transform discardPos;
    public Transform battlefieldOffensePos;
    public Transform battlefieldDefensePos;
    public Transform handPos; // Hand is sorted naturally as [index*spacing]

    public Transform exilePos;

    public float maxDepth = 90; // Maximum height of an active pile

    public float cardWidth = 2.5f;
    public float cardHeight = 3.5f;
    public float cardWidthOffset = 0.5f; // Maximum distance between cards on the battlefield
    public float cardHeightOffset = 0.5f;

    public Text playerNameText;

    public List<GameObject> sidePileList;
    public List<GameObject> drawPileList;
    public List<GameObject> handPileList;
    public List<GameObject> battlefieldPileList;
    public List<GameObject> junkPileList;
    public List<GameObject> discardPileList;
    public List<GameObject> exilePileList;

    /// <summary>
    /// Every card of this side, used by ClearAllCards to destroy the card objects.
    /// </summary>
    public List<CardScript> allCards;
    /// <summary>
    /// The row lists are kept sorted by boardPosition.x at insert time and decide the left-to-right
    /// order used by AutoPlacementBattlefield and AutoPlacementHand.
    /// </summary>
    public List<CardScript> attackRow;
    public List<CardScript> defendRow;
    public List<CardScript> effectRow;
    public List<CardScript> handRow;

    public GameObject draggingMarker;

    public GameObject handZoneObj;
    public GameObject junkZone;
    public GameObject drawZone;
    public GameObject discardZone;
    public GameObject reserveZone;

    public float multFix;

    public ReserveScript reserve;
    public Text reserveText;
    public TMP_Text junkyardText;
    public TMP_Text libraryText;
    public TMP_Text discardText;

    public Transform handInPos;
    public Transform handOutPos;

    public GameObject timerObj;
    public RawImage timerBG;
    /// <summary>
    /// Counter shown on the timer; at 0 the timer is drawn in red.
    /// </summary>
    public int timerChance;
    public Text timerText;
    /// <summary>
    /// Seconds left on the timer; the countdown only becomes visible once it falls below 20.
    /// </summary>
    public float timerLeft;
    public RectMask2D timerMask;

    /// <summary>
    /// When true, the timer stays visible even while it is not counting down or is above 20
    /// seconds.
    /// </summary>
    public bool hover;

    /// <summary>
    /// Creates empty lists and sets the timer to 3 chances and 30 seconds.
    /// </summary>
    public void Awake()
    {
        drawPileList = new List<GameObject>();
        handPileList = new List<GameObject>();
        battlefieldPileList = new List<GameObject>();
        junkPileList = new List<GameObject>();
        discardPileList = new List<GameObject>();
        exilePileList = new List<GameObject>();

        allCards = new List<CardScript>();
        attackRow = new List<CardScript>();
        defendRow = new List<CardScript>();
        effectRow = new List<CardScript>();
        handRow = new List<CardScript>();
        timerChance = 3;
        timerLeft = 30;
        hover = false;
    }

    public void Start()
    {
        if(draggingMarker){
            draggingMarker.SetActive(false);
        }
    }

    // Update is called once per frame
    public void Update()
    {
        // The reserve label shows the sum of all resource amounts rather than a count of entries.
        int total = 0;
        for(int i = 0; i < reserve.ressources.Count; i++){
            total += reserve.ressources[i];
        }
        reserveText.text = "Reserve (" + total + ")";
        junkyardText.text = "Junk (" + junkPileList.Count + ")";
        libraryText.text = "Library (" + drawPileList.Count + ")";
        discardText.text = "Discard (" + discardPileList.Count + ")";
        
        // Layout is skipped while waiting for a payment or a target, so cards stay put during
        // those choices.
        if(!game.waitForPay && !game.waitForTarget){
            AutoPlacementBattlefield();
            AutoPlacementHand();
        }
        timerText.text = timerChance.ToString();
        if(timerChance == 0){
            timerBG.color = Color.red;
            timerText.color = Color.red;
        }else{
            timerBG.color = Color.black;
            timerText.color = new Color(1f, 0.66279550f, 0f);
        }
        // The local player's timer runs while the current message expects a response, and the
        // opponent's timer runs while the message expects none.
        if((this == game.playerScript && game.currentMsg.expected != null && game.currentMsg.expected.Count > 0) || (this == game.opponentScript && game.currentMsg.expected != null && game.currentMsg.expected.Count == 0)){
            timerLeft -= Time.deltaTime;
            if(timerLeft < 20){
                Vector4 tmpPadding = timerMask.padding;
                // The fourth padding value grows from 0 to 40 as the time left drops from 20 to 0,
                // e.g. 10 seconds left gives 40 - 0.5 * 40 = 20.
                tmpPadding.w = (40 - ((timerLeft / 20) * 40));
                timerMask.padding = tmpPadding;
                timerObj.SetActive(true);
            }else{
                timerMask.padding = Vector4.zero;
                timerObj.SetActive(hover);
            }
        }else{
            timerMask.padding = Vector4.zero;
            timerObj.SetActive(hover);
        }
    }

    public void UpdatePlayerName(string playerName){
        playerNameText.text = playerName;
    }

    /// <summary>
    /// Destroys each card object that still exists, skipping null entries, then empties every pile
    /// and row list.
    /// </summary>
    public void ClearAllCards(){
        for (int i = 0; i < allCards.Count; i++)
        {
            if(allCards[i] != null){
                Destroy(allCards[i].gameObject);
            }
        }

        allCards.Clear();
        sidePileList.Clear();
        drawPileList.Clear();
        handPileList.Clear();
        junkPileList.Clear();
        discardPileList.Clear();
        battlefieldPileList.Clear();
        exilePileList.Clear();
        attackRow.Clear();
        defendRow.Clear();
        effectRow.Clear();
        handRow.Clear();
    }

    /// <summary>
    /// Both lists are read at the same index i, so they must be in the same order; each entry
    /// writes its amount into the reserve slot indexed by its resource type, and INVALID entries
    /// are skipped. Receiving the reserve also closes the pay popup and ends the wait for payment.
    /// </summary>
    public void UpdatePlayerReserve(List<RESSOURCELIST> playerReserve, List<RESSOURCELIST> playerReserveAfterCost){
        for(int i = 0; i < playerReserve.Count; i++){
            if(playerReserve[i].type != RESSOURCE.INVALID){
                reserve.ressources[(int)playerReserve[i].type] = playerReserve[i].multiplier;
                reserve.tmpRessources[(int)playerReserve[i].type] = playerReserveAfterCost[i].multiplier;
            }
        }
        game.payPopUp.SetActive(false);
        game.waitForPay = false;
    }

    /// <summary>
    /// Rebuilds both reserves with one zero entry for each resource type from 0 through GENERIC,
    /// zeroes the displayed amounts, and closes any pending payment.
    /// </summary>
    public void ResetPlayerReserve(){
        game.playerReserve = new List<RESSOURCELIST>();
        game.opponentReserve = new List<RESSOURCELIST>();
        for (int i = 0; i <= (int)RESSOURCE.GENERIC; i++)
        {
            RESSOURCELIST tmpReserveCost = new RESSOURCELIST();
            tmpReserveCost.wildcard = false;
            tmpReserveCost.type = (RESSOURCE)i;
            tmpReserveCost.multiplier = 0;
            game.playerReserve.Add(tmpReserveCost);
            game.opponentReserve.Add(tmpReserveCost);
        }
        for (int i = 0; i < reserve.ressources.Count; i++){
            reserve.ressources[i] = 0;
            reserve.tmpRessources[i] = 0;
        }
        game.payPopUp.SetActive(false);
        game.waitForPay = false;
    }

    /// <summary>
    /// Takes the card out of every battlefield row and out of the hand row, then puts it back into
    /// one row only if it is on the battlefield, not attached to another card, and belongs to this
    /// side.
    /// </summary>
    public void RefreshBattlefieldRows(CardScript card){
        if(attackRow.Contains(card)){
            attackRow.Remove(card);
        }
        if(defendRow.Contains(card)){
            defendRow.Remove(card);
        }
        if(effectRow.Contains(card)){
            effectRow.Remove(card);
        }

        RefreshHandRow(card);

        // Only refresh if its on this player's battlefield
        if(card.state.zone != PLAYZONE.BATTLEFIELD){
            return;
        }
        if(card.parentCard != null){
            // Attached cards get added to the row of its parent card instead.
            return;
        }
        // The local player's side accepts only cards owned by gc.playerID, and the opponent's side
        // accepts only cards not owned by it.
        if(card.state.currentOwner != game.gc.playerID && this == game.playerScript){
            return;	
        }
        if(card.state.currentOwner == game.gc.playerID && this == game.opponentScript){
            return;	
        }

        // Battlefield modifiers go to the effect row; actions, allies and reapers go to the attack
        // row; every other card goes to the defend row.
        List<CardScript> insertRow = defendRow;
        if(card.info.categoryID == TYPE.Modifier && card.info.types.Contains(TYPE.Battlefield)){
            insertRow = effectRow;
        }else if(card.info.categoryID == TYPE.Action || card.info.categoryID == TYPE.Ally || card.info.categoryID == TYPE.Reaper){
            insertRow = attackRow;
        }
        float targetXPos = card.boardPosition.x;
        int insertIdx = insertRow.Count;
        // Scanning from the end keeps overwriting insertIdx, so it ends on the lowest index whose
        // x is greater than the card's x, e.g. row x values [-1, 1, 3] and target 2 give index 2;
        // if none is greater the card is appended.
        for (int i = insertRow.Count-1; i >= 0; i--)
        {
            CardScript tmp = insertRow[i];
            if(targetXPos < tmp.boardPosition.x){
                insertIdx = i;
            }
        }
        insertRow.Insert(insertIdx, card);
    }

    /// <summary>
    /// Spreads each row over a 24 unit wide battlefield at equal spacing, capped at 2.5 units per
    /// card. Attack and defend rows are centered on x = 0, and the effect row starts at the
    /// battlefield zone's x and grows to the right.
    /// </summary>
    public void AutoPlacementBattlefield(){
        if(draggingMarker){
            draggingMarker.SetActive(false);
        }
        // Set positions of all cards in the battlefield such that the middle is at 0 at all times and the spacing is equal with a max spacing equal to card width
        float maxBattlefieldWidth = 12 * 2; // from -12 to 12
        // A count of 0 is treated as 1 so the width division below always has a nonzero divisor.
        float attackCount = attackRow.Count;
        if(attackCount == 0){
            attackCount = 1;
        }
        float defendCount = defendRow.Count;
        if(defendCount == 0){
            defendCount = 1;
        }
        float effectCount = effectRow.Count;
        if(effectCount == 0){
            effectCount = 1;
        }
        float attackCellWidth = maxBattlefieldWidth/attackCount;
        if(attackCellWidth > 2.5f){
            attackCellWidth = 2.5f;
        }
        float defendCellWidth = maxBattlefieldWidth/defendCount;
        if(defendCellWidth > 2.5f){
            defendCellWidth = 2.5f;
        }
        float effectCellWidth = maxBattlefieldWidth/effectCount;
        if(effectCellWidth > 2.5f){
            effectCellWidth = 2.5f;
        }

        // Example: 4 attack cards give 24 / 4 = 6, capped to 2.5, so the start is -5 and the cards
        // land at -3.75, -1.25, 1.25 and 3.75.
        float attackStartPos = attackCellWidth * attackCount * -0.5f;
        float defendStartPos = defendCellWidth * defendCount * -0.5f;
        float effectStartPos = game.battlefieldZone.transform.position.x;
        Vector3 lastDraggedPos = Vector3.zero;
        float lastPos = 0;

        lastPos = lastDraggedPos.x;

        int draggedIndex = -1;

        for(int i = 0; i < attackRow.Count; i++){
            CardScript tmpCard = attackRow[i];
            tmpCard.boardPosition.x = attackStartPos + (i * attackCellWidth) + (attackCellWidth * 0.5f);
            tmpCard.boardPosition.z = battlefieldOffensePos.position.z;
            if(tmpCard.boardPosition.z == lastDraggedPos.z && lastPos > tmpCard.boardPosition.x){
                draggedIndex = i;
            }
        }
        for(int i = 0; i < defendRow.Count; i++){
            CardScript tmpCard = defendRow[i];
            tmpCard.boardPosition.x = defendStartPos + (i * defendCellWidth) + (defendCellWidth * 0.5f);
            tmpCard.boardPosition.z = battlefieldDefensePos.position.z;
            if(tmpCard.boardPosition.z == lastDraggedPos.z && lastPos > tmpCard.boardPosition.x){
                draggedIndex = i;
            }
        }
        for(int i = 0; i < effectRow.Count; i++){
            CardScript tmpCard = effectRow[i];
            tmpCard.boardPosition.x = effectStartPos + (i * effectCellWidth);
            tmpCard.boardPosition.z = game.battlefieldZone.transform.position.z;
            if(tmpCard.boardPosition.z == lastDraggedPos.z && lastPos > tmpCard.boardPosition.x){
                draggedIndex = i;
            }
        }
        
        if(lastDraggedPos.z == battlefieldDefensePos.position.z){
            if(defendRow.Count == 0){
                lastDraggedPos.x = 0;
            }else{
                lastDraggedPos.x = defendStartPos + (draggedIndex * defendCellWidth) + defendCellWidth;
            }
        }else if(lastDraggedPos.z == battlefieldOffensePos.position.z){
            if(attackRow.Count == 0){
                lastDraggedPos.x = 0;
            }else{
                lastDraggedPos.x = attackStartPos + (draggedIndex * attackCellWidth) + attackCellWidth;
            }
        }else{
            if(effectRow.Count == 0){
                lastDraggedPos.x = 0;
            }else{
                lastDraggedPos.x = effectStartPos + (draggedIndex * effectCellWidth) + effectCellWidth;
            }
        }
        if(draggingMarker){
            lastDraggedPos.y = -1.5f;
            draggingMarker.transform.position = lastDraggedPos;
        }
    }

    /// <summary>
    /// Removes the card from the hand row and re-inserts it in x order only if it is in a hand zone
    /// and belongs to this side, using the same ownership rule and insertion scan as
    /// RefreshBattlefieldRows.
    /// </summary>
    public void RefreshHandRow(CardScript card){
        if(handRow.Contains(card)){
            handRow.Remove(card);
        }

        if(card.state.zone != PLAYZONE.HAND && card.state.zone != PLAYZONE.HANDOP){
            return;
        }
        if(card.state.currentOwner != game.gc.playerID && this == game.playerScript){
            return;	
        }
        if(card.state.currentOwner == game.gc.playerID && this == game.opponentScript){
            return;	
        }

        List<CardScript> insertRow = handRow;

        float targetXPos = card.boardPosition.x;
        int insertIdx = insertRow.Count;
        for (int i = insertRow.Count-1; i >= 0; i--)
        {
            CardScript tmp = insertRow[i];
            if(targetXPos < tmp.boardPosition.x){
                insertIdx = i;
            }
        }
        insertRow.Insert(insertIdx, card);
    }

    /// <summary>
    /// Spaces the hand row around handPos.x over the distance between handInPos and handOutPos
    /// minus one scaled card width. For the opponent the two ends are swapped, so the width stays
    /// positive on the right-hand side.
    /// </summary>
    public void AutoPlacementHand(){
        if(handRow.Count == 0){
            return;
        }
        float w = handOutPos.position.x - handInPos.position.x - game.sceneScale * 2.5f;
        if(this == game.opponentScript){
            // Mirror the handling operation because its being placed from the right side.
            w = handInPos.position.x - handOutPos.position.x - game.sceneScale * 2.5f;
        }
        float handWidth = w / handRow.Count;
        // Example with sceneScale 1, the two ends 20 apart and 5 cards: w = 17.5, 17.5 / 5 = 3.5
        // is capped to 2.6, and the first card sits at handPos.x - 6.5 + 1.3.
        if(handWidth > 2.6f * game.sceneScale){
            handWidth = 2.6f * game.sceneScale;
        }
        float startPos = handPos.position.x - handWidth * handRow.Count * 0.5f + handWidth * 0.5f;
        // While mouseBlockPlacement is set, only the local player's hand is held in place; the
        // opponent's hand is still laid out.
        if(!game.mouseBlockPlacement || this != game.playerScript){
            for(int i = 0; i < handRow.Count; i++){
                CardScript tmpCard = handRow[i];
                tmpCard.boardPosition = handPos.position;
                tmpCard.boardPosition.x = startPos;
                startPos += handWidth;
            }
        }
    }
}
