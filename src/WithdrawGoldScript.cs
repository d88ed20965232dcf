using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System.Globalization;
using System;

/// <summary>
/// Amounts are held in thousandths of a token: typing 1.5 gives an amount of 1500.
/// </summary>
public class WithdrawGoldScript : MonoBehaviour
{

    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;

    public Button cryptoButton;
    public Button wireButton;
    public Button paypalButton;

    public InputField amountInput;
    public Text availableText;

    public Text totalFeeText;
    public Text errorText;

    //Stored data
    public uint minWithdraw;
    public float withdrawFee;
    public uint minWithdrawFee;

    public uint amount;
    public uint fees;
    public string currentUuid;
    // Use this for initialization
    public void Start()
    {
        wireButton.interactable = false;
        // The settings are read once in Start, so later changes to them are not picked up on this
        // screen.
        minWithdraw = Convert.ToUInt32(gc.settings["MINWITHDRAW"]);
        withdrawFee = gc.settings["WITHDRAWFEE"];
        minWithdrawFee = Convert.ToUInt32(gc.settings["MINWITHDRAWFEE"]);

        amountInput.text = "";
        amountInput.placeholder.GetComponent<Text>().text = "Minimum " + ((float)minWithdraw / 1000.0f).ToString();

        totalFeeText.text = "0.000G";

        errorText.text = "";
        errorText.gameObject.SetActive(false);
    }

    public void Update()
    {
        bool belowMinimum = false;
        bool notEnoughTokens = false;

        availableText.text = ((double)gc.checkpoint.tokensTotal / 1000.0f).ToString("#,0.000");

        // The amount field is parsed with the invariant culture, so the decimal separator is
        // always a dot; a partial entry such as "-" or "." counts as empty.
        float newAmount;
        if (amountInput.text != "" && float.TryParse(amountInput.text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out newAmount) && newAmount > 0)
        {
            newAmount = (float)Math.Round(newAmount * 1000.0f);
            // The fee is the rounded amount times the rate, raised to at least minWithdrawFee;
            // with rate 0.01 and 2000 units it is 20. It is rounded in double, as an amount
            // beyond any balance would overflow an int.
            uint newFees = Convert.ToUInt32(Math.Min(Math.Round(newAmount * withdrawFee), uint.MaxValue));

            if (newFees < minWithdrawFee)
            {
                newFees = minWithdrawFee;
            }

            // An amount below the minimum or above the balance shows just the minimum fee, as
            // an empty entry does.
            amount = 0;
            fees = minWithdrawFee;
            if (newAmount < minWithdraw) 
            {
                belowMinimum = true;
            }
            else if (gc.checkpoint.tokensTotal >= (double)newAmount + newFees)
            {
                amount = Convert.ToUInt32(newAmount);
                fees = newFees;
            }
            else
            {
                notEnoughTokens = true;
            }
        }
        else
        {
            // With an empty or non-positive entry the total shows just the minimum fee.
            amount = 0;
            fees = minWithdrawFee;
        }

        string errorString = "";
        if (belowMinimum || notEnoughTokens)
        {
            errorString += "Error:";
        }
        if (belowMinimum)
        {
            errorString += " Must be at least " + ((float)minWithdraw / 1000.0f).ToString("#,0.###") + ".";
        }
        if (notEnoughTokens)
        {
            errorString += " Not enough tokens.";
        }

        if (errorString != "")
        {
            errorText.text = errorString;
            errorText.gameObject.SetActive(true);
        }
        else
        {
            errorText.gameObject.SetActive(false);
        }

        totalFeeText.text = ((double)(amount + fees) / 1000.0f).ToString("#,0.000") + "T";

        if (amount > 0 && !notEnoughTokens && !belowMinimum)
        {
            wireButton.interactable = true;
        }
        else
        {
            wireButton.interactable = false;
        }


    }

    public void OnMax()
    {
        if (gc.checkpoint.tokensTotal == 0)
        {
            amountInput.text = "";
            return;
        }

        // Solves amount plus amount times rate for the whole balance; with balance 10100 and rate
        // 0.01 the amount is 10000.
        float totalAmount = (float)gc.checkpoint.tokensTotal / (1 + withdrawFee);

        if (totalAmount % 0.5f == 0)
        {
            totalAmount = Mathf.Floor(totalAmount);
        }

        uint totalAmountInt = Convert.ToUInt32(Mathf.RoundToInt(totalAmount));
        float totalAmountFloat = (float)totalAmountInt;

        uint newFees = Convert.ToUInt32(Mathf.RoundToInt(totalAmountFloat * withdrawFee));

        // An amount and a fee both rounded up can pass the balance by one; one less then fits.
        if (totalAmountInt + newFees > gc.checkpoint.tokensTotal)
        {
            totalAmountInt--;
            totalAmountFloat = (float)totalAmountInt;
        }

        // A raised minimum fee leaves the rest of the balance as the amount.
        if (newFees < minWithdrawFee)
        {
            newFees = minWithdrawFee;
            totalAmountInt = gc.checkpoint.tokensTotal > newFees ? gc.checkpoint.tokensTotal - newFees : 0;
            totalAmountFloat = (float)totalAmountInt;
        }

        amount = Convert.ToUInt32(totalAmountFloat);
        fees = newFees;

        amountInput.text = ((float)totalAmountInt / 1000.0f).ToString("#,0.000");
    }

    public void OnClick()
    {
        // Refuses when nothing is set, the key is locked or the balance does not cover amount plus
        // fees.
        if (amount == 0 || fees == 0 || gc.checkpoint.playerPrivateKey == "" || (amount + fees) > gc.checkpoint.tokensTotal)
        {
            return;
        }

        if (gc.STEAMBUILD) {
            Debug.Log("This is not allowed in Steam");
            return;
        }

        currentUuid = gc.checkpoint.WithdrawGold(amount, fees);
    }
}
