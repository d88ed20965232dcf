/*
 * Tracks a player's six resource counts and lets the player set aside a payment by clicking units
 * out of a working copy. ressources holds the owned amounts and tmpRessources the amounts left
 * after those clicks, so each slot's difference is the payment set aside. Update rebuilds the
 * counters, serverCostString and payingCost from these differences on every frame. It turns on the
 * pay button only when the set-aside units pass game.TempPayCost and equal the non-POWER total of
 * game.costToPay. It also rebuilds the clickable cost popup whenever the set-aside units change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ReserveScript : MonoBehaviour{

    public GameScript game;

    public List<GameObject> ressourcesObj;
    public List<Text> ressourcesText;
    /// <summary>
    /// Owned amount per slot; tmpRessources is the same list minus the units set aside, and each is
    /// kept between 0 and the owned amount by the click handlers.
    /// </summary>
    public List<int> ressources;
    public List<int> tmpRessources;

    public GameObject tmpCostPopup;
    public GameObject tmpCostPrefab;
    public GameObject payFXPos;

    public string tmpCostString;

    public string serverCostString;

    /// <summary>
    /// One entry per slot holding how many units of that slot's type are set aside; Update reads
    /// and writes it by slot index.
    /// </summary>
    private List<RESSOURCELIST> payingCost;

    public string buttonString;

	public void Awake(){
		ressources = new List<int>(6);
		tmpRessources = new List<int>(6);
		for(int i = 0; i < 6; i++) {
			ressources.Add(0);
			tmpRessources.Add(0);
		}

		payingCost = new List<RESSOURCELIST>();
		// The entries are added in slot order (GOLD, ABYSS, MACHINES, BLOOD, ENERGY, DREAM), so
		// index i matches index i of ressources.
		RESSOURCELIST tmp = new RESSOURCELIST();
		tmp.multiplier = 0;
		tmp.type = RESSOURCE.GOLD;
		payingCost.Add(tmp);
		tmp.type = RESSOURCE.ABYSS;
		payingCost.Add(tmp);
		tmp.type = RESSOURCE.MACHINES;
		payingCost.Add(tmp);
		tmp.type = RESSOURCE.BLOOD;
		payingCost.Add(tmp);
		tmp.type = RESSOURCE.ENERGY;
		payingCost.Add(tmp);
		tmp.type = RESSOURCE.DREAM;
		payingCost.Add(tmp);
	}

    public void Start(){
        for (int i = 0; i < ressources.Count; i++){
            ressourcesObj[i].SetActive(false);
            ressourcesText[i].text = "x0";
        }
    }

    /// <summary>
    /// Builds "amount slot " pairs for the slots with units set aside; owning 3 in slot 0 with 1
    /// left gives "2 0 ".
    /// </summary>
    public void UpdateReservePayString()
    {
        serverCostString = "";
        for (int j = 0; j < ressources.Count; j++)
        {
            if (tmpRessources[j] != ressources[j])
            {
                serverCostString += (ressources[j] - tmpRessources[j]).ToString()+" "+j.ToString()+" ";
            }
        }
    }
    
    public void Update(){

        if (!game.connected)
            return;

        string tmpString = "";
        serverCostString = "";
        
        int diffCount = 0;
        
        int total = 0;
        // POWER entries are left out of the total that the set-aside unit count must match.
        for (int i = 0; i < game.costToPay.Count; i++)
        {
            if (game.costToPay[i].type != RESSOURCE.POWER)
                total += game.costToPay[i].multiplier;
        }
        
        
        for (int i = 0; i < ressources.Count; i++){
            ressourcesText[i].text = "x" + tmpRessources[i].ToString();
            if(tmpRessources[i] != ressources[i]){
                ressourcesText[i].color = Color.yellow;
                ressourcesObj[i].SetActive(true);
                // The popup string is "slot amount<sprite=slot> ", with the two numbers in the
                // reverse order of the server string; 1 unit from slot 2 gives "2 1<sprite=2> ".
                tmpString += i.ToString() + " " + (ressources[i] - tmpRessources[i]).ToString() + "<sprite="+i.ToString()+"> ";
                serverCostString += (ressources[i] - tmpRessources[i]).ToString() + " " + i.ToString() + " ";
                RESSOURCELIST tmpR = payingCost[i];
                tmpR.multiplier = ressources[i] - tmpRessources[i];
                payingCost[i] = tmpR;
                diffCount += tmpR.multiplier;
            }else{
                ressourcesText[i].color = Color.white;
                // Slots with nothing set aside are hidden when none are owned.
                if (tmpRessources[i] == 0)
                {
                    ressourcesObj[i].SetActive(false);
                }
                else
                {
                    ressourcesObj[i].SetActive(true);
                }
                RESSOURCELIST tmpR = payingCost[i];
                tmpR.multiplier = 0;
                payingCost[i] = tmpR;
            }
        }

        // The pay popup is driven only for the local player's own reserve and not during a replay.
        if(game.costToPay.Count > 0 && game.playerScript.reserve == this && !game.replay){
            game.payPopUp.SetActive (true);
            game.waitForPay = true;

            // Both checks are needed. With a cost of 2 GOLD plus POWER the total is 2, so 3 GOLD
            // set aside fails even if TempPayCost accepts it.
            if(game.TempPayCost(payingCost, game.costToPay, false) && diffCount == total){
                game.payButtonText.GetComponentInParent<Button>().interactable = true;
            }else{
                game.payButtonText.GetComponentInParent<Button>().interactable = false;
            }
        }

        // The popup children are rebuilt only when the string changes, not on every frame.
        if(tmpCostString != tmpString){
            for(int i = tmpCostPopup.transform.childCount-1; i >= 0; i--) {
                Destroy(tmpCostPopup.transform.GetChild(i).gameObject);
            }

            string[] ressourcesStri = tmpString.Split(' ');
            // Splitting on spaces gives slot/amount pairs plus an empty last element from the
            // trailing space; "2 1<sprite=2> " gives three parts and one pass.
            for(int i = 0; i < ressourcesStri.Length-1; i += 2) {
                int resId = int.Parse(ressourcesStri[i]);
                string amount = ressourcesStri[i+1];

                GameObject prefab = Instantiate(tmpCostPrefab, tmpCostPopup.transform);
                prefab.name = "Symbol"+resId.ToString();
                prefab.GetComponent<TMPro.TextMeshProUGUI>().text = amount;

                EventTrigger eventTrigger = prefab.GetComponent<EventTrigger>();
                EventTrigger.Entry entryTrigger = new EventTrigger.Entry();
                entryTrigger.eventID = EventTriggerType.PointerClick;
                // resId is declared inside the loop, so each listener captures its own slot and a
                // click gives back one unit of that slot.
                entryTrigger.callback.AddListener((eventData) => { ClickRemoveRessource(resId); });
                eventTrigger.triggers.Add(entryTrigger);
            }

            if(tmpString != "") {
                tmpCostPopup.SetActive(true);
            } else {
                tmpCostPopup.SetActive(false);
            }

            tmpCostString = tmpString;

        }
    }

    /// <summary>
    /// Sets aside one unit from a slot, only while a payment is awaited and no confirm popup is
    /// open, and not for the opponent's reserve or in a replay.
    /// </summary>
    public void ClickPayRessource(int ressourceIndex){

        if (game.replay)
            return;

        if (game.confirmPopUp.activeSelf)
            return;
        
        if (game.opponentScript.reserve == this)
            return;
        
        if (!game.waitForPay)
            return;

        tmpRessources[ressourceIndex] -= 1;

        if(tmpRessources[ressourceIndex] < 0){
            tmpRessources[ressourceIndex] = 0;
        }
    }

    /// <summary>
    /// Gives back one set-aside unit, capped at the owned amount; unlike ClickPayRessource it does
    /// not check waitForPay.
    /// </summary>
    public void ClickRemoveRessource(int ressourceIndex){

        if (game.replay)
            return;
        
        if (game.confirmPopUp.activeSelf)
            return;

        if (game.opponentScript.reserve == this)
            return;

        tmpRessources[ressourceIndex] += 1;

        if(tmpRessources[ressourceIndex] > ressources[ressourceIndex]){
            tmpRessources[ressourceIndex] = ressources[ressourceIndex];
        }
    }

    /// <summary>
    /// Lists "amount slot " for all six slots of tmpRessources, zeros included.
    /// </summary>
    public string ConvertReserveToString(){
        string res = "";
        for(int i = 0; i < tmpRessources.Count; i++){
            int amount = tmpRessources[i];
            res += amount.ToString() + " " + i.ToString() + " ";
        }
        return res;
    }

}
