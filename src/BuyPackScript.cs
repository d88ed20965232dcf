/*
 * Screen for buying season packs with tokens. Init resets the count to 1, loads the pack preview
 * and reads the price from settings. Update then refreshes, every frame, the balance, price,
 * labels, spinner and button states. Token amounts are stored in thousandths and divided by 1000
 * for display. Buying is blocked while the library is locked, while the balance is too low, or
 * while a purchase is still pending.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class BuyPackScript : MonoBehaviour
{
    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;
    public GameObject libraryLock;
    public PackUIScript packScript;
	public Button buyButton;
	public Text buyButtonText;
	public Text packPriceText;
	public Text availableText;
	public Text errorText;
    public int nPacks = 0;
	public uint packPrice = 0;
	public Button lessButton;
    public Button moreButton;
	public Text nPacksText;
	public GameObject pendingBuySpinner;
	public GameObject buyNotifScreen;
    public GameObject marketPopup;

    public void Init()
    {
		ShowBuyScreen();

		nPacks = 1;
        packScript.LoadPackInfo(gc, gc.currentSetID, 0, null, null, null);
		// The price comes from the "PACKPRICE" settings entry, in thousandths of a token.
		packPrice = System.Convert.ToUInt32(gc.settings["PACKPRICE"]);

		// For example, a packPrice of 5000 with 3 packs shows "Price: 15 Tokens".
		packPriceText.text =  "Price: " + ((float)packPrice/1000 * nPacks).ToString("#,#") + " Tokens";
		errorText.text = "";
        errorText.gameObject.SetActive(true);
        buyButton.interactable = false;
        pendingBuySpinner.SetActive(true);
        libraryLock.SetActive(false);
    }

	public void Update()
    {
        // A balance of 12345 shows as "12.345".
        availableText.text = ((double)gc.checkpoint.tokensTotal / 1000).ToString("#,0.000");
        nPacksText.text = nPacks.ToString();
        if (nPacks <= 1)
        {
            lessButton.interactable = false;
        }
        else
        {
            lessButton.interactable = true;
        }

        // The up and down buttons keep the count between 1 and 1000.
        if (nPacks >= 1000)
        {
            moreButton.interactable = false;
        }
        else
        {
            moreButton.interactable = true;
        }

        packPriceText.text = "Price: " + ((float)packPrice / 1000 * nPacks).ToString("#,#") + " Tokens";

        buyButtonText.text = "Buy " + nPacks.ToString() + " Season Pack";
        if (nPacks > 1)
        {
            buyButtonText.text = "Buy " + nPacks.ToString() + " Season Packs";
        }
        else
        {
            buyButtonText.text = "Buy " + nPacks.ToString() + " Season Pack";
        }

        // Check if there is a pending command to buy a pack (to get the spinner)
        bool pendingBuy = false;
        // A pending command whose ID starts with "BUYPACK:" means a purchase is still in progress.
        for (int i = 0; i < gc.checkpoint.pendingUUIDs.Count; i++)
        {
            if (gc.checkpoint.pendingUUIDs[i].StartsWith("BUYPACK:"))
            {
                pendingBuy = true;
                break;
            }
        }
        pendingBuySpinner.SetActive(pendingBuy);

        // An empty private key means the library is locked. The method returns early, so the
        // balance check below is skipped.
        if (gc.checkpoint.playerPrivateKey == "")
        {
            errorText.text = "Please, unlock your library to authorise purchases.";
            libraryLock.SetActive(true);
            buyButton.interactable = false;
            return;
        }
        else
        {
            libraryLock.SetActive(false);
        }

        // Compares the balance with the price of all the chosen packs.
        if (gc.checkpoint.tokensTotal >= packPrice * (uint)nPacks)
        {
            if (pendingBuy)
            {
                buyButton.interactable = false;
            }
            else
            {
                buyButton.interactable = true;
            }
            errorText.text = "";
        }
        else
        {
            buyButton.interactable = false;
            errorText.text = "Not enough Tokens";
        }
    }

    /// <summary>
    /// amount is expected to be +1 or -1. The interactable state of the buttons, set in Update,
    /// enforces the range of 1 to 1000.
    /// </summary>
    public void AddPack(int amount)
    {
        if (nPacks == 0 && amount == -1)
        { 
            return; 
        }
        if (nPacks > 1000 && amount == 1) 
        {
            return; 
        }
        nPacks += amount;
    }

    public void BuyPack()
    {
        gc.checkpoint.BuyPack(nPacks);
    }

    public void ShowBuyScreen()
    {
        // The notice appears until CloseBuyScreen stores "buy" = 1 in PlayerPrefs.
        if (!PlayerPrefs.HasKey("buy") || PlayerPrefs.GetInt("buy") != 1)
        {
            buyNotifScreen.SetActive(true);
        }
        else
        { 
            buyNotifScreen.SetActive(false);
        }
    }

    public void CloseBuyScreen()
    {
        buyNotifScreen.SetActive(false);
        PlayerPrefs.SetInt("buy", 1);
        PlayerPrefs.Save();
    }

    public void BuyPreviousPack()
    {
        marketPopup.SetActive(true);
    }

    public void ClosePreviousPack()
    {
        marketPopup.SetActive(false);
    }
}
