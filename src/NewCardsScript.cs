/*
 * Shows newly received NFTs as cards, one page at a time, over the fixed rewardOpenCardsScript
 * slots. Init copies the list and shows the first page, unless notifications are off or the
 * checkpoint is syncing. ShowNextBatch fills slots from showingBatchOffset, hides unused slots,
 * advances the offset and sets whether nextButton shows. AdjustSize rescales every slot each frame
 * and enlarges the hovered one.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class NewCardsScript : MonoBehaviour
{
	[FormerlySerializedAs("gameController")]
	public GameControllerScript gc;

	public List<CardUIScript> rewardOpenCardsScript;
	public List<RNFT> cardsToShow;
	public int showingBatchOffset;
	public GameObject hoverCard;

	public GameObject nextButton;
	
	public void Init(List<RNFT> nfts)
	{
		if (!gc.checkpoint.checkpoint.acceptNotifications || gc.checkpoint.syncing)
		{
			return;
		}
		hoverCard = null;
		cardsToShow = new List<RNFT>(nfts);
        showingBatchOffset = 0;
		ShowNextBatch();
		AdjustSize();
		gameObject.SetActive(true);
	}

	public void ShowNextBatch()
	{
		// Past the end, the offset and the list are reset and no slot is changed.
		if (showingBatchOffset >= cardsToShow.Count)
		{
			Debug.Log("No more to show");
			showingBatchOffset = 0;
			cardsToShow.Clear();
			return;
		}

		for (int i = 0; i < rewardOpenCardsScript.Count; i++)
		{
			if (showingBatchOffset + i >= cardsToShow.Count)
			{
				rewardOpenCardsScript[i].gameObject.SetActive(false);
				continue;
			}
			rewardOpenCardsScript[i].gameObject.SetActive(true);
			CardInfo info = gc.LoadCardID(cardsToShow[showingBatchOffset + i].ID);
			rewardOpenCardsScript[i].showcase = true;
			rewardOpenCardsScript[i].LoadCardInfo(gc, info, cardsToShow[showingBatchOffset + i].level, null, null, null);
			rewardOpenCardsScript[i].highlight.SetActive(true);
			rewardOpenCardsScript[i].transform.SetSiblingIndex(i);
		}
		// The offset always advances by 10, whatever the slot count.
		showingBatchOffset += 10;

		if (showingBatchOffset < cardsToShow.Count)
		{
			nextButton.SetActive(true);
		}
		else
		{
			nextButton.SetActive(false);
		}
	}

	#region Monobehavior Functions

	public void AdjustSize()
	{
		Rect rect = gameObject.transform.parent.GetComponent<RectTransform>().rect;
		Vector2 v = new Vector2(rect.width, rect.height);
		// Fits six 180-wide cards across the parent, e.g. a parent 1080 wide gives 1080 / 180 / 6
		// = 1.
		float scale = (v.x / 180) / 6f;

		for (int i = 0; i < rewardOpenCardsScript.Count; i++)
		{
			Vector3 s = Vector3.one * scale;
			if (hoverCard == rewardOpenCardsScript[i].gameObject)
			{
				// The hovered card is drawn 20% larger.
				s = s * 1.2f;
			}
			rewardOpenCardsScript[i].transform.localScale = s;
		}
	}
	
	public void Update()
	{
		AdjustSize();
    }

	#endregion
	#region Button Calls

	public void HoverCard(GameObject obj)
	{
		// Index 9 places the hovered card last among ten slots, so it draws on top; ExitCard
		// restores index i for each slot.
		obj.transform.SetSiblingIndex(9);
		hoverCard = obj;
	}

	public void ExitCard()
	{
		for (int i = 0; i < rewardOpenCardsScript.Count; i++)
		{
			rewardOpenCardsScript[i].transform.SetSiblingIndex(i);
		}
		hoverCard = null;
	}

	public void OnCancelEvent()
    {
        // The panel stays open while the unlock screen is showing.
        if (gc.unlockScreen.activeSelf)
        {
            return;
        }
        gameObject.SetActive(false);
    }
    #endregion
}
