/*
 * A form for sending tokens to another public key. Amounts are typed in whole tokens and kept
 * internally in thousandths. The fee is the WITHDRAWFEE rate applied to the amount, raised to at
 * least MINFEE. Update checks the form again on every frame: it decodes the target key, works out
 * amount and fee, builds the error text and turns the continue button on or off. It also shows the
 * spinner while a pending UUID starts with currentUuid. OnMax fills in the largest amount the
 * balance covers. OnClick checks the values once more and calls SendGold.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using System;
using Random = UnityEngine.Random;
using System.Runtime.Serialization.Formatters;
using Cirrus;
using UnityEngine.Serialization;

public class SendGoldScript : MonoBehaviour
{

    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc = null;

    public Button continueButton = null;
    public InputField amountInput = null;
    public InputField targetInput = null;
    public Text availableText, totalFeeText, errorText;

    public GameObject spinner;

    /// <summary>
    /// fee is a rate applied to the amount, and minFee is in thousandths, the same unit as amount
    /// and the balance.
    /// </summary>
    public float fee;
    public uint minFee;

    public uint amount = 0;
    public uint fees = 0;
    public string targetKey;

    public bool errorServer = false;
    public string currentUuid;

    public void Start()
    {
        continueButton.interactable = false;
        fee = gc.settings["WITHDRAWFEE"];
        minFee = Convert.ToUInt32(gc.settings["MINFEE"]);
        amountInput.text = "";
        targetInput.text = "";
		totalFeeText.text = "0.000";
        spinner.SetActive(false);
        errorText.text = "";
        errorText.gameObject.SetActive(false);
        errorServer = false;


    }

    public void Update()
    {
        bool invalidKey = false;
        bool notEnoughTokens = false;

        // Balances are in thousandths, so 12345 is shown as "12.345".
        availableText.text = ((double)gc.checkpoint.tokensTotal/1000f).ToString("#,0.000");

        if (targetInput.text != "")
        {
		    // The key must decode to 64-66 characters and differ from our own key; text that is not base32 does not decode.
		    string decoded = "";
		    try { decoded = RCrypto.Decode (targetInput.text); } catch (FormatException) { }
		    if (decoded.Length >= 64 && decoded.Length <= 66 && decoded != gc.checkpoint.playerPublicKey) {
			    targetKey = decoded;
		} else {
			    invalidKey = true;
		    }
        }

        // A leading "0" lets input such as ".5" parse; a partial entry such as "-" counts as empty.
        float newAmount;
        if (amountInput.text != "" && float.TryParse("0" + amountInput.text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out newAmount) && newAmount > 0)
        {
            // "1.5" becomes 1500. At a rate of 0.01 the fee is 15, and it is raised to minFee if
            // minFee is larger.
            newAmount *= 1000;
            uint newFees = Convert.ToUInt32(Mathf.RoundToInt(newAmount * fee));
            if (newFees < minFee)
                newFees = minFee;
            amount = Convert.ToUInt32(newAmount);
            fees = newFees;

            if (gc.checkpoint.tokensTotal < Convert.ToUInt32(newAmount + newFees))
            {
                notEnoughTokens = true;
            }
        }
        else
        {
            // An empty or unparsable entry gives amount 0, and the total shown is then just the
            // minimum fee.
            amount = 0;
            fees = minFee;
        }

        string error = "";
        if(errorServer || invalidKey || notEnoughTokens) {
            error += "Error: ";
        }

        if (invalidKey)
        {
            error += "Invalid receiver public Key ";
            // Clearing targetKey makes OnClick refuse to send.
            targetKey = "";
        }
        if (notEnoughTokens)
        {
            error += "Not enough tokens "; 
        }

        if(errorServer) {
            error += "Refused by server... ";  
        }
        if(error != "") {
            errorText.text = error;
            errorText.gameObject.SetActive(true);
        } else {
            errorText.gameObject.SetActive(false);
        }

		totalFeeText.text = ((double)(amount+fees)/1000f).ToString("#,0.000");

        if (amount > 0 && !notEnoughTokens && !invalidKey && targetInput.text != "")
        {
            continueButton.interactable = true;
        }
        else
        {
            continueButton.interactable = false;
        }

        bool pending = false;
        if(currentUuid != "") {
            for(int i = 0; i < gc.checkpoint.pendingUUIDs.Count; i++) {
                // A prefix match is used, so a pending entry counts when it begins with
                // currentUuid.
                if(gc.checkpoint.pendingUUIDs[i].StartsWith(currentUuid)) {
                    pending = true;
                    break;
                }
            }
        } 
        spinner.SetActive(pending);
    }

    /// <summary>
    /// Works out the amount so that amount plus fee fills the balance. With 10100 and a rate of
    /// 0.01 it gives 10000 plus a fee of 100.
    /// </summary>
    public void OnMax()
    {
        errorServer = false;
        if (gc.checkpoint.tokensTotal == 0)
        {
            amountInput.text = "";
            return;
        }

        float tmpamount = (float)gc.checkpoint.tokensTotal / (1f + fee);
        // A value exactly on a half is floored instead of being passed to RoundToInt.
        if (tmpamount % 0.5f == 0) tmpamount = Mathf.Floor(tmpamount);
        uint newAmount = Convert.ToUInt32(Mathf.RoundToInt(tmpamount));

        float newAmountFloat = (float)newAmount;

        uint newFees = Convert.ToUInt32(Mathf.RoundToInt(newAmountFloat * fee));
        // An amount and a fee both rounded up can pass the balance by one; one less then fits.
        if (newAmount + newFees > gc.checkpoint.tokensTotal)
        {
            newAmount--;
            newAmountFloat = (float)newAmount;
        }
        // A raised minimum fee leaves the rest of the balance as the amount.
        if (newFees < minFee) {
            newFees = minFee;
            newAmount = gc.checkpoint.tokensTotal > newFees ? gc.checkpoint.tokensTotal - newFees : 0;
            newAmountFloat = (float)newAmount;
        }

        amount = Convert.ToUInt32(newAmountFloat);
        fees = newFees;

        // The input is filled in whole tokens with three decimals, and Update parses it again on
        // the next frame.
        amountInput.text = ((float)newAmount / 1000f).ToString("#,0.000");

    }

    public void OnValueChange()
    {
        errorServer = false;
    }

    public void OnClick()
    {
        errorServer = false;
        // Everything is checked again here, because amount and targetKey hold whatever the last
        // Update left in them.
        if (amount == 0
            || fees == 0
            || targetKey == ""
            || gc.checkpoint.playerPrivateKey == ""
            || amount + fees > gc.checkpoint.tokensTotal)
        {
            return;
        }

        currentUuid = gc.checkpoint.SendGold(amount,fees,targetKey);

        // A non-empty UUID means the request was created, and Update's spinner follows it through
        // pendingUUIDs.
        if (currentUuid!="")
        {
            amount = 0;
            fees = 0;
            continueButton.interactable = false;
            return;
        }
        else
        {
            UnityEngine.Debug.Log("There was an error creating the request");
        }

    }
}
