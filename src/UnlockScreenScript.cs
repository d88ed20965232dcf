/*
 * Drives the library unlock dialog, which shows one of three forms. The key-entry form appears
 * when the game controller reports no private key, the no-password form when the stored key is not
 * encrypted, and otherwise the password form. Submitting runs TryUnlock, which reads the private
 * key saved in PlayerPrefs under the player's public key. It decrypts the key when needed and
 * writes the result, or an empty string, into the checkpoint. Callers judge success only by
 * whether the checkpoint's private key ends up non-empty.
 */
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using TMPro;
using System.Linq;

public class UnlockScreenScript : MonoBehaviour
{
    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;
    public GameObject unlockForm;
    public GameObject keyForm;
    public GameObject noPassForm;
    public GameObject passwordError;
    public TMP_InputField passwordField;
    public InputField publicKeyField;
    public Button iHaveAKeyButton;
    public Button justUnlockButton;

    public void Init()
    {
        unlockForm.SetActive(false);
        keyForm.SetActive(false);
        noPassForm.SetActive(false);

        // The checks are ordered: a missing private key wins even when the library is also
        // password protected.
        if (gc.noPrivKeyNotif.activeSelf)
        {
            //show key entry screen
            publicKeyField.text = RCrypto.Encode(gc.checkpoint.playerPublicKey);
            keyForm.SetActive(true);
        }
        else if(!gc.libraryIsSecure) //library is not protected by password
        {
            noPassForm.SetActive(true);
        }
        else
        {
            passwordError.SetActive(false);
            unlockForm.SetActive(true);
            passwordField.text = "";
            passwordField.Select();
            passwordField.ActivateInputField();
        }
    }

    public void OnSubmitEvent()
    {
        // Whichever form Init activated decides what Enter does, because only one of the three is
        // active at a time.
        if(noPassForm.activeSelf) //no password secured form
        {
            this.TryUnlock("");
            this.gameObject.SetActive(false);
        }
        else if(keyForm.activeSelf) //no private key is available
        {
            iHaveAKeyButton.onClick.Invoke();
        }
        else //unlock with password screen
        {
            string pass = passwordField.text;
            TryUnlock(pass);

            // TryUnlock reports failure only by leaving the checkpoint key empty, so a wrong
            // password keeps the dialog open with the error shown and the field cleared.
            if (gc.checkpoint.playerPrivateKey == "")
            {
                passwordError.SetActive(true);
                passwordField.text = "";
                passwordField.Select();
                passwordField.ActivateInputField();
            }
            else
            {
                passwordField.text = "";
                this.gameObject.SetActive(false);
            }
        }
    }

    public void OnCancelEvent()
    {
        //"ESC" doesn't close if we have no private key and are trying to add a secret
        if(gc.keyScreen.gameObject.activeSelf == false && gc.cardsScreen.activeSelf == false) {
            this.gameObject.SetActive(false);
        }
    }

    public void IHaveAKey()
    {
        gc.keyScreen.Init ();
        gc.keyScreen.AllowManualPrivate();
        gc.keyScreen.gameObject.SetActive (true);
        this.gameObject.SetActive (false);
    }

    /// <summary>
    /// Sets libraryKeyExists and libraryIsSecure from what is stored and loads the checkpoint
    /// private key. With no stored entry, both flags become false and the checkpoint key is left as
    /// it was.
    /// </summary>
    public void TryUnlock(string password)
    {
        try
        {
            string privateKey = "";

            // The PlayerPrefs entry name is "PrivateKey" followed by the encoded public key, so
            // each public key has its own stored private key.
            if (PlayerPrefs.HasKey("PrivateKey" + RCrypto.Encode(gc.checkpoint.playerPublicKey)))
            {
                gc.libraryKeyExists = true;
                privateKey = PlayerPrefs.GetString("PrivateKey" + RCrypto.Encode(gc.checkpoint.playerPublicKey));
                // The marker prefix flags an encrypted key; it is removed before the text is
                // passed to the decryptor.
                if (privateKey.StartsWith("<ReapPrivEncr>"))
                {
                    //need to unlock this key
                    gc.libraryIsSecure = true;
                    // A wrong or empty password yields null or an empty string, and either one
                    // clears the checkpoint key.
                    string privKey = RCrypto.SimpleDecryptWithPassword(privateKey.Replace("<ReapPrivEncr>", ""), password, 0);
                    if (privKey != null && privKey != "")
                    {
                        gc.checkpoint.playerPrivateKey = privKey;
                    }
                    else
                    {
                        gc.checkpoint.playerPrivateKey = "";
                    }
                }
                else
                {
                    //no need to unlock
                    gc.libraryIsSecure = false;
                    // A plain stored value is accepted only if it is non-empty hex; anything else
                    // clears the checkpoint key.
                    if (privateKey != null && privateKey != "" && gc.checkpoint.IsHex(privateKey))
                    {
                        gc.checkpoint.playerPrivateKey = privateKey;
                    }
                    else
                    {
                        gc.checkpoint.playerPrivateKey = "";
                    }
                }
            }
            else
            {
                gc.libraryIsSecure = false;
                gc.libraryKeyExists = false;
            }
        }
        catch (System.ArgumentException)
        {
            // Bad input that makes decryption throw an ArgumentException counts as a failed
            // unlock.
            gc.checkpoint.playerPrivateKey = "";
            return;
        }
    }
}
