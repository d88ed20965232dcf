/*
 * Shows a reward choice as a row of pack, card or XP items. The player selects one, the pick is
 * sent through gc.checkpoint.PickReward, and fireball effects play on the items not picked. Init
 * builds the row. Update tracks the selection, controls the confirm button and calls
 * CheckCompleted, which waits for every effect to end and for the pick to leave the pending list
 * before clearing the row. It then opens the next choice or hides the reward popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RewardChoiceScript : MonoBehaviour {
	
	public GameControllerScript gc;
	public RChoice choice;
	
	public ScrollRect scrollrect;
	public GameObject container, unlockError, confirmButton, cardPrefab, packPrefab, xpPrefab;
	public List<GameObject> choiceList;
	/// <summary>
	/// -1 means nothing is selected.
	/// </summary>
	public int selectedIndex;
	
	public GameObject spinner, fireballFXPrefab;
	public List<FireballScript> fireballFXList;
	/// <summary>
	/// Empty while no pick is in flight; set to the UUID that PickReward returns.
	/// </summary>
	public string pendingUUID = "";

	public void Init (RChoice c){
		selectedIndex = -1;
		spinner.SetActive (false);
		confirmButton.SetActive (true);
		unlockError.SetActive (false);
		if (choiceList != null) {
			choiceList.Clear ();
		}
		choiceList = new List<GameObject>();
		if (fireballFXList != null) {
			fireballFXList.Clear();
		}
		fireballFXList = new List<FireballScript>();
		
		choice = c; 
		for (int i = container.transform.childCount - 1; i >= 0; i--) {
			// DestroyImmediate removes the old items before the new ones are added in this same
			// call.
			DestroyImmediate(container.transform.GetChild(i).gameObject); 
		}
		
		// Every entry goes into choiceList, so selectedIndex is the index of the picked NFT.
		for(int i = 0; i < choice.nfts.Count; i++) {
			RNFT nft = choice.nfts[i];

			if(nft.type == RTYPE.R_PACK) {
				GameObject item = Instantiate(packPrefab, container.transform);
				PackUIScript packUIScript = item.GetComponent<PackUIScript>();
				packUIScript.LoadPackInfo (gc, nft.ID, nft.level, null, null, null);
				packUIScript.module = MODULE.COLLECTION;
				FixScrollRect fixScrollRect = item.GetComponent<FixScrollRect>();
				fixScrollRect.parentScrollRect = scrollrect;
				fixScrollRect.parentPackUIItem = packUIScript;
				packUIScript.transform.localScale = Vector3.one;
				packUIScript.scaleGoal = Vector3.one;
				packUIScript.packScale.transform.localScale = packUIScript.scaleGoal;
				choiceList.Add(item);
			} else if(nft.type == RTYPE.R_CARD) {
				CardInfo cardInfo = gc.LoadCardID(nft.ID);
				GameObject item = Instantiate(cardPrefab, container.transform);
				MultiCardUIScript cardUIScript = item.GetComponent<MultiCardUIScript>();
				cardUIScript.scaleGoal = Vector3.one;
				cardUIScript.transform.localScale = cardUIScript.scaleGoal;
				cardUIScript.LoadCard(gc, MODULE.COLLECTION, cardInfo, nft.level, null, null, null, true);
				cardUIScript.faded = false;
				cardUIScript.fadeBG = false;
				cardUIScript.cards[0].cardShared.SetActive (false);
				choiceList.Add(item);
			} else if(nft.type == RTYPE.R_XP) {
				GameObject item = Instantiate(xpPrefab, container.transform);
				item.transform.localScale = Vector3.one;
				// For XP entries the ID is the XP amount that is shown.
				item.GetComponentInChildren<Text>().text = nft.ID.ToString()+" XP";
				choiceList.Add(item);
			}
		}
	}
	
	public void Update(){
		for (int i = 0; i < choiceList.Count; i++) {
			if(choiceList[i] == null) continue;
			// Selection comes only from items that have a MultiCardUIScript; if several have
			// opened set, the last one in the list wins.
			MultiCardUIScript cardUIScript = choiceList[i].GetComponent<MultiCardUIScript>();
			if(cardUIScript != null) {
				if(cardUIScript.opened) {
					selectedIndex = i;
				}

				if(selectedIndex == i) {
					cardUIScript.cards[0].selected.SetActive (true);
				} else {
					cardUIScript.cards[0].selected.SetActive (false);
				}
			}
		}

		// A pick needs a selection and a loaded private key; the unlock error shows while no key is loaded.
		if (selectedIndex == -1 || gc.checkpoint.playerPrivateKey == "") {
			confirmButton.SetActive (false);
		} else if(!spinner.activeSelf) {
			confirmButton.SetActive (true);
		}
		unlockError.SetActive (gc.checkpoint.playerPrivateKey == "");

		CheckCompleted();
	}

	
	public void OnConfirm(){
		if (selectedIndex != -1 && selectedIndex >= 0 && selectedIndex < choiceList.Count && gc.checkpoint.playerPrivateKey != "") {
			pendingUUID = gc.checkpoint.PickReward (choice, selectedIndex);
			// An empty UUID means the request was not created, so no spinner or effects start and
			// the choice can be confirmed again.
			if(pendingUUID == "") return;
			spinner.SetActive (true);
			confirmButton.SetActive (false);

			for(int i = 0; i < choiceList.Count; i++) {
				// Each item not picked gets a fireball labelled with the XP amount at the same
				// index in choice.amounts.
				if(i != selectedIndex) {
					GameObject newFireBallFXObject = Instantiate(fireballFXPrefab, choiceList[i].transform);
					newFireBallFXObject.transform.localScale = Vector3.one;
					newFireBallFXObject.transform.localPosition = Vector3.zero;
					newFireBallFXObject.GetComponentInChildren<FireballScript>().xpText.text = choice.amounts[i].ToString()+"XP";
					fireballFXList.Add(newFireBallFXObject.GetComponentInChildren<FireballScript>());
					gc.audioControl.AddSfx(SFX.FLARE, true, newFireBallFXObject.transform.position);
				}
			}
		}
	}

	public void CheckCompleted() {
		if(choice == null) return;
		// Waits until a fireball exists for every item not picked.
		if(fireballFXList.Count < choiceList.Count - 1) return;
		if(pendingUUID == "") return;

		bool allCompleted = true;
		for(int i = 0; i < fireballFXList.Count; i++) {
			if(!fireballFXList[i].ended) allCompleted = false;
		}

		if(allCompleted) {
			// Ended effects are not enough on their own; the pick's UUID must also have left
			// pendingUUIDs.
			if(!gc.checkpoint.pendingUUIDs.Contains(pendingUUID)) {
				for (int i = container.transform.childCount - 1; i >= 0; i--) {
					DestroyImmediate(container.transform.GetChild(i).gameObject); 
				}
				choice = null;
				choiceList.Clear();
				fireballFXList.Clear();
				spinner.SetActive (false);
				pendingUUID = "";
				selectedIndex = -1;
				// Moves on to the next open choice if one is left, and otherwise closes the reward
				// popup.
				if(gc.checkpoint.checkpoint.myChoices.Count != 0) {
					gc.lobbyScreen.GetComponent<LobbyScript>().OnClickOpenChoice();
				} else {
					gc.lobbyScreen.GetComponent<LobbyScript>().rewardPopUp.SetActive(false);
				}
			}
		}
	}
}
