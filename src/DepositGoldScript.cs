/*
 * TxNotification is a serializable record of one transaction: its id and hash plus optional pack,
 * card, xp, choice and opened-card payloads. DepositGoldScript checks the typed amount every
 * frame, allowing 5 to 1000 inclusive, and on click opens the web server's payment page in the
 * browser. The page address is built from gc.webServer, the amount and the encoded player public
 * key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

[System.Serializable]
public class TxNotification
{
    public TXID txId;
    public string txHash;

	public RTYPE type;
	public RPack pack;
	public RCard card;
	public RXp xp;
	public RChoice choice;
	public List<RNFT> openCards;
	public bool fetchInfo;

    /// <summary>
    /// Starts with invalid id and type, an empty hash, null payloads and fetchInfo false.
    /// </summary>
    public TxNotification()
    {
        txId = TXID.TX_INVALID;
        txHash = "";

        type = RTYPE.R_INVALID;
        pack = null;
        card = null;
		xp = null;
		choice= null;
		openCards = null;
		fetchInfo = false;
    }
}

public class DepositGoldScript : MonoBehaviour
{
    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;
    public InputField amountInput;
    public GameObject warning;
    public Button buyButton;

    public void OnClick()
    {
        // Deposits are refused in builds where gc.STEAMBUILD is set.
        if (gc.STEAMBUILD)
        {
            Debug.Log("This is not allowed in Steam");
            return;
        }

        int deposit = 0;
        // TryParse leaves 0 for text that is not a number, which then fails the range check.
        int.TryParse(amountInput.text, out deposit);
        
        string publk = RCrypto.Encode(gc.checkpoint.playerPublicKey);
        // Also stops when the encoded key comes back empty.
        if (publk == "" || deposit < 5 || deposit > 1000)
            return;

        Application.OpenURL("https://" + gc.webServer + "/payments/index.php?amount=" + deposit.ToString() + "&target=" + publk);
    }

    public void Update()
    {
        int deposit = 0;
        int.TryParse(amountInput.text, out deposit);

        // Same bounds as OnClick, so the button is enabled only for amounts OnClick will accept.
        if (deposit < 5 || deposit > 1000)
        {
            warning.SetActive(true);
            buyButton.interactable = false;
        }
        else
        {
            warning.SetActive(false);
            buyButton.interactable = true;
        }
    }
}
