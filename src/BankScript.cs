/*
 * Shows the player's totals from the game controller's checkpoint in UI text fields: gold split
 * into whole and fractional parts, XP, and counts of cards, packs and pending choices. Update
 * rewrites every field each frame from checkpoint state, while Init and Reset both set the same
 * zeroed defaults.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class BankScript : MonoBehaviour
{
    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;
    public Text goldText;
    public Text goldFractionText;
    public Text xpText;
    public Text cardsText;
    public Text packsText;
    public Text choicesText;

    public void Init(){
        this.goldText.text = "0";
        this.goldFractionText.text = "";
        this.xpText.text = "0";
        this.cardsText.text = "0";
        this.packsText.text = "0";
        this.choicesText.text = "0";
    }

    public void Reset()
    {
        this.goldText.text = "0";
        this.goldFractionText.text = "";
        this.xpText.text = "0";
        this.cardsText.text = "0";
        this.packsText.text = "0";
        this.choicesText.text = "0";
    }

    public void Update()
    {
        // Divides tokensTotal by 1000, formats it with three decimals and en-US grouping, then
        // splits it at the decimal point, so 1234567 becomes "1,234.567", giving "1,234" and
        // "567".
        string[] tokensSplit = ((double)this.gc.checkpoint.tokensTotal / 1000.0).ToString("N03", new System.Globalization.CultureInfo("en-us")).Split('.');
        string tokenString = "";
        if (tokensSplit.Length > 0){
            tokenString = tokensSplit[0];
        }
        if (tokenString == "")
        {
            this.goldText.text = "0";
        }
        else
        {
            this.goldText.text = tokenString;
        }
        tokenString = ".000";
        if (tokensSplit.Length > 1)
        {
            tokenString = "." + tokensSplit[1];
        }
        // An exact .000 fraction shows nothing, so 5000 tokens display as just "5".
        if (tokenString == ".000")
        {
            this.goldFractionText.text = "";
        }
        else
        {
            this.goldFractionText.text = tokenString;
        }
        // "#,0" groups thousands using the current culture, unlike the fixed en-US gold format, so
        // 12345 shows as "12,345" in English cultures.
        string xpString = this.gc.checkpoint.xpTotal.ToString("#,0");
        if (xpString == "")
        {
            this.xpText.text = "0";
        }
        else
        {
            this.xpText.text = xpString;
        }
        string cardString = this.gc.checkpoint.checkpoint.myCards.Count.ToString("#,0");
        if (cardString == "")
        {
            this.cardsText.text = "0";
        }
        else
        {
            this.cardsText.text = cardString;
        }
        string packString = this.gc.checkpoint.checkpoint.myPacks.Count.ToString("#,0");
        if (packString == "")
        {
            this.packsText.text = "0";
        }
        else
        {
            this.packsText.text = packString;
        }
        string myChoicesCount = this.gc.checkpoint.checkpoint.myChoices.Count.ToString("#,0");
        // Hides the badge when there are no choices, or while the checkpoint is syncing, has
        // pending notification transactions, or the lobby reward pop-up is open.
        if (myChoicesCount == "" || myChoicesCount == "0" || this.gc.checkpoint.syncing || this.gc.checkpoint.notifTxs.Count > 0 || gc.lobbyScreen.GetComponent<LobbyScript>().rewardPopUp.gameObject.activeSelf)
        {
            this.choicesText.text = "0";
            this.choicesText.gameObject.SetActive(false);
        }
        else
        {
            this.choicesText.text = myChoicesCount;
            this.choicesText.gameObject.SetActive(true);
            // Called on every frame in which the badge is visible.
            gc.game.tutorial.ShowPopUp(TUTORIAL.MISSEDCHOICE);
        }
    }
}
