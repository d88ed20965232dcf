/*
 * Rebuilds the account warning text every frame from the player name, the stored private-key
 * preference and the library flags.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

// The Insuce Script (on the insucreText Game Object) handle the text displayed.

public class InsecureScript : MonoBehaviour
{
    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;

    public Text insecureText;

    // Start is called before the first frame update
    public void Start()
    {
        insecureText.text = "";
    }

    // Update is called once per frame
    public void Update()
    {
        string toPrint = "";

        if (gc.playerName.StartsWith("Guest"))
        {
            toPrint += "<b>You are using a Guest account</b>\n";
            toPrint += "Go in the Settings to upgrade the account with a custom username and email.\n";
            toPrint += "The email unlocks multi-device logins and allows me to contact you if needed.\n\n";
        }

        string playerPubKeyBase32 = RCrypto.Encode(gc.checkpoint.playerPublicKey);
        // Shows the read-only warning when no private key is stored under "PrivateKey" plus the
        // encoded public key (the name GenerateKeyScript writes), when that entry is empty or "0",
        // or when libraryKeyExists is false.
        if (!PlayerPrefs.HasKey("PrivateKey" + playerPubKeyBase32) || PlayerPrefs.GetString("PrivateKey" + playerPubKeyBase32) == "" || PlayerPrefs.GetString("PrivateKey" + playerPubKeyBase32) == "0" || !gc.libraryKeyExists)
        {
            toPrint += "<b>This is a read-only collection</b>\n";
            toPrint += "You could be playing for someone else or never have a full access to your items!\n";
            toPrint += "If you have a private key, add it in the Settings and unlock your collection.\n";
            toPrint += "Otherwise, consider generating a new collection key-pair.\n\n";
        }
        else if (!gc.libraryIsSecure)
        {
            toPrint += "<b>Your collection does not have a password</b>\n";
            toPrint += "Take a moment to backup your private key and add a collection password.\n";
            toPrint += "Go in the Settings under the Collection section for more options.\n\n";
        }

        // The closing notice is appended in every case.
        toPrint += "NOT RESPONSIBLE FOR LOST COLLECTIONS\nKEEP YOUR KEY PAIR AND PASSWORD IN A SAFE PLACE";

        insecureText.text = toPrint;
    }
}
