/*
 * Builds a secp256k1 key pair for the lobby, either from random text that is repeatedly rehashed
 * with the cursor position or from a hex private key the player types, then copies it to the
 * clipboard and stores it. Init seeds the private field and turns on generate. Update then calls
 * GenerateNow whenever its timer condition holds, rewriting both fields until StopEnthropy turns
 * generation off. AllowManualPrivate switches to typed input, where PrivateChanged derives the
 * public key through GenerateEnthropy, and RestartEnthropy returns to automatic mode. GoToLobby
 * saves the pair to PlayerPrefs, encrypted if a password is set, and the server reply reaches
 * InitAccountBlockchain, which closes the screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using System.Text;
using Blockchain.ECDSA;
using System;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.EC;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X9;
using UnityEngine.InputSystem;
using System.Net.Mail;
using System.IO;

// The Generate Key Script (on the GenerateKeyGroup Object) handles the Key Generation in the Lobby Screen.

public class GenerateKeyScript : MonoBehaviour
{
    /// <summary>
    /// Game controller holding the checkpoint, player ID, library flags and lobby screens that this
    /// script reads and writes.
    /// </summary>
    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;

    /// <summary>
    /// The private field is read-only except in manual mode, and the public field shows the value
    /// GenerateEnthropy derives from it.
    /// </summary>
    public InputField privateInputField;
    public InputField publicInputField;
    public InputField passwordInputField;
    public Text privKeyMessageText;
    public Button enthropyButton;
    public Text enthropyButtonText;
    public Button continueButton;

    /// <summary>
    /// While this is true and manual is false, Update regenerates the key pair. StopEnthropy clears
    /// it, which also lets the continue button appear.
    /// </summary>
    public bool generate;
    public bool copy;

    /// <summary>
    /// Last cursor position. Its string form is mixed into every hash in GenerateNow, so moving the
    /// mouse changes the next key.
    /// </summary>
    public Vector3 lastPosition;
    /// <summary>
    /// Seconds accumulated by Update; it only grows in the branch that skips regeneration.
    /// </summary>
    public float timer;

    public string generateStr;
    public string privateStr;
    public string publicStr;
    public string passwordStr;

    /// <summary>
    /// True while the player types a private key. It blocks automatic regeneration in Update and
    /// enables the checks in PrivateChanged.
    /// </summary>
    public bool manual;
    /// <summary>
    /// Set once the pair has been written to the clipboard, and also by AllowManualPrivate.
    /// </summary>
    public bool clipboard;

    /// <summary>
    /// Returns a value in [min, max) by reducing four cryptographic random bytes modulo the span.
    /// For example, min 200 and max 400 give 200 plus a remainder of 0–199, so 200–399. max must
    /// exceed min, since a zero span divides by zero.
    /// </summary>
    private static int SecureRange(int min, int max)
    {
        using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
        {
            byte[] bytes = new byte[4];
            rng.GetBytes(bytes);
            uint value = BitConverter.ToUInt32(bytes, 0);
            return min + (int)(value % (uint)(max - min));
        }
    }

    public void Init()
    {
        privateInputField.readOnly = true;
        publicInputField.readOnly = true;
        passwordInputField.text = "";

        privKeyMessageText.text = "Move your cursor around to generate enthropy.";

        privateInputField.gameObject.SetActive(false);
        publicInputField.gameObject.SetActive(false);
        passwordInputField.gameObject.SetActive(false);
        enthropyButton.gameObject.SetActive(false);
        continueButton.gameObject.SetActive(false);

        generate = true;
        copy = false;

        string noise = "";
        string keys = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        // The seed text is 200–399 characters, each drawn with SecureRange(0, 62) from the 62
        // letters and digits.
        int randomSize = SecureRange(200, 400);
        for (int i = 0; i < randomSize; i++)
        {
            noise += keys[SecureRange(0, keys.Length)];
        }
        // The seed hash is only a starting value: GenerateNow rehashes it with the cursor position
        // before testing it as a key. The public field is filled later by Update.
        privateInputField.text = RCrypto.GenerateHash("Private Key..." + SecureRange(0, 2000000000).ToString() + noise);
        enthropyButton.GetComponent<Image>().color = Color.white;
        enthropyButtonText.text = "Stop";

        manual = false;
        clipboard = false;
    }

    /// <summary>
    /// Uses the same seeding as Init but returns the pair as "private public" without touching the
    /// input fields; only lastPosition changes.
    /// </summary>
    public string GenerateKeyPairNow()
    {
        string noise = "";
        string keys = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        int randomSize = SecureRange(200, 400);
        for (int i = 0; i < randomSize; i++)
        {
            noise += keys[SecureRange(0, keys.Length)];
        }
        // This local hides the privateStr field, which keeps its own value.
        string privateStr = RCrypto.GenerateHash("Private Key..." + SecureRange(0, 2000000000).ToString() + noise);
        return GenerateNow(privateStr);
    }

    public string GenerateNow(string privateKey)
    {
        Vector2 mousePosition = Mouse.current.position.ReadValue();
        lastPosition = mousePosition;

        string sum = RCrypto.GenerateHash(privateKey + lastPosition.ToString());
        // Runs up to 50 rounds. A candidate that passes TestValidPrivateKey ends the loop;
        // otherwise it is hashed again with the cursor text. After 50 rounds the latest hash is
        // kept either way.
        for (int i = 0; i < 50; i++)
        {
            if (TestValidPrivateKey(sum))
            {
                break;
            }
            sum = RCrypto.GenerateHash(sum + lastPosition.ToString());
        }

        privateKey = sum;

        string publicKey = GenerateEnthropy(privateKey);
        // A single space joins the two keys, so the Split(' ') in Update depends on neither key
        // containing a space.
        return privateKey + " " + publicKey;
    }

    // Update is called once per frame
    public void Update()
    {
        // Once timer passes 0.2 seconds it is not reset here, so from then on the pair is
        // regenerated every frame while generation is on. Each new private key is derived from the
        // previous one.
        if (generate && timer + Time.deltaTime > 0.2f && !manual)
        {
            string newKeysStr = GenerateNow(privateInputField.text);
            string[] newKeys = newKeysStr.Split(' ');

            privateInputField.text = newKeys[0];
            publicInputField.text = newKeys[1];
        }
        else
        {
            timer += Time.deltaTime;
        }
        

        // The continue button appears only after generation stops and both keys are present;
        // nothing in Update hides it again.
        if (!generate && privateInputField.text != "" && publicInputField.text != "")
        {
            continueButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Switches to typed input: it clears all three fields, makes the private field editable and
    /// shows only that field until PrivateChanged accepts a key.
    /// </summary>
    public void AllowManualPrivate()
    {
        manual = true;
        generate = false;

        privateInputField.text = "";
        publicInputField.text = "";
        passwordInputField.text = "";
        privateInputField.readOnly = false;
        clipboard = true;

        privKeyMessageText.text = "";
        enthropyButton.gameObject.SetActive(false);
        continueButton.gameObject.SetActive(false);

        privKeyMessageText.gameObject.SetActive(false);
        continueButton.gameObject.SetActive(false);

        privateInputField.gameObject.SetActive(true);
        publicInputField.gameObject.SetActive(false);
        passwordInputField.gameObject.SetActive(false);
    }

    public void PrivateChanged()
    {
        if (!generate && manual)
        {
            // The lowercased copy is used only for the hex and curve checks; the public key below
            // is derived from the field text as typed.
            string filtered = privateInputField.text.ToLower();
            if (gc.checkpoint.IsHex(filtered))
            {
                if (TestValidPrivateKey(filtered))
                {
                    string publicKey = GenerateEnthropy(privateInputField.text);
                    publicInputField.text = publicKey;

                    publicInputField.gameObject.SetActive(true);
                    passwordInputField.gameObject.SetActive(true);

                    privKeyMessageText.gameObject.SetActive(false);
                    enthropyButton.gameObject.SetActive(true);

                    // Stopping here also writes the new pair to the clipboard, because
                    // StopEnthropy ends in CopyToClipboard. The public field was just filled, so
                    // StopEnthropy's empty-field guard passes.
                    StopEnthropy();
                }
                else
                {
                    privKeyMessageText.gameObject.SetActive(true);
                    privKeyMessageText.text = "NOT A VALID PRIVATE KEY!";
                }
            }
            else
            {
                privKeyMessageText.gameObject.SetActive(true);
                privKeyMessageText.text = "NOT A VALID PRIVATE KEY!";
            }
        }
    }

    /// <summary>
    /// Returns the encoded public key for a hex private key, or an empty string for an empty one,
    /// so cleared fields stay blank.
    /// </summary>
    public string GenerateEnthropy(string privKey)
    {
        if (privKey == "")
        {
            return "";
        }
        // Reads inside out: hex text to bytes, bytes to public-key bytes, those to printed text,
        // then Encode. GoToLobby reverses the last step with Decode.
        return RCrypto.Encode(RCrypto.PrintByteArray(RCrypto.GetPublicKeyFromPrivateKeyEx(RCrypto.HexStringToByteArray(privKey))));
    }

    /// <summary>
    /// Returns to automatic mode. Clearing manual and setting generate lets Update resume rewriting
    /// the fields, starting from the current private text.
    /// </summary>
    public void RestartEnthropy()
    {
        passwordInputField.text = "";
        privateInputField.gameObject.SetActive(true);
        publicInputField.gameObject.SetActive(true);
        passwordInputField.gameObject.SetActive(true);
        privKeyMessageText.text = "Move your cursor around to generate enthropy.";
        privateInputField.readOnly = true;
        manual = false;

        generate = true;
        copy = false;
        clipboard = false;

        enthropyButton.gameObject.SetActive(true);
        continueButton.gameObject.SetActive(false);
        enthropyButton.GetComponent<Image>().color = Color.white;
        enthropyButtonText.text = "Stop";
        privKeyMessageText.gameObject.SetActive(true);
    }

    public void StopEnthropy()
    {
        // Does nothing until both keys exist, so generation keeps running if this is triggered too
        // early.
        if (publicInputField.text == "" || privateInputField.text == "")
        {
            return;
        }
        privateInputField.readOnly = true;
        generate = false;

        enthropyButton.GetComponent<Image>().color = Color.yellow;
        enthropyButtonText.text = "Copy to Clipboard";

        privKeyMessageText.gameObject.SetActive(false);

        CopyToClipboard();
    }

    /// <summary>
    /// Assembles a plain-text backup holding the password line (or a note that there is none), then
    /// the private key and the public key between marker lines. It then replaces the system
    /// clipboard contents with it.
    /// </summary>
    public void CopyToClipboard()
    {
        string tmp = "Reapers Key Pair\n\n";
        tmp += "Save this information somewhere safe. Without your key pair, you cannot access your library.\n";
        tmp += "Never share your Private Key!\n";
        tmp += "\n";
        if (passwordInputField.text == "")
        {
            tmp += "No Library Password!\n";
        }
        else
        {
            tmp += "Library password: " + passwordInputField.text + "\n";
        }
        tmp += "\n";
        tmp += "\n";
        tmp += "---Reapers Private Key---\n";
        tmp += privateInputField.text + "\n";
        tmp += "---End Private Key---\n";
        tmp += "\n";
        tmp += "---Reapers Public Key---\n";
        tmp += publicInputField.text + "\n";
        tmp += "---End Public Key---\n";
        GUIUtility.systemCopyBuffer = tmp;
        clipboard = true;
    }

    /// <summary>
    /// Needs both keys; otherwise it returns without saving or closing anything.
    /// </summary>
    public void GoToLobby()
    {
        if (publicInputField.text == "" || privateInputField.text == "")
        {
            return;
        }
        string keyToSave = privateInputField.text;
        if (passwordInputField.text != "")
        {
            string key = privateInputField.text;
            string password = passwordInputField.text;
            // The marker prefix distinguishes encrypted entries from raw keys stored under the
            // same preference name.
            keyToSave = "<ReapPrivEncr>" + RCrypto.SimpleEncryptWithPassword(key, password);
            gc.libraryIsSecure = true;
            gc.libraryKeyExists = true;
        }
        else
        {
            Debug.Log("Local key saved UNENCRYPTED!!!");
            gc.libraryIsSecure = false;
            gc.libraryKeyExists = true;
        }

        // Writes two entries: the public key under the player's ID, and the private key (raw or
        // encrypted) under the public key text, which is the name InsecureScript looks up.
        PlayerPrefs.SetString("PublicKey" + gc.playerID.ToString(), publicInputField.text);
        PlayerPrefs.SetString("PrivateKey" + publicInputField.text, keyToSave);
        PlayerPrefs.Save();

        gc.checkpoint.playerPrivateKey = privateInputField.text;
        gc.checkpoint.playerPublicKey = RCrypto.Decode(publicInputField.text);
        // With no password there is nothing to enter, so the unlock screen is tried with an empty
        // password straight away.
        if (passwordInputField.text == "") gc.unlockScreen.GetComponent<UnlockScreenScript>().TryUnlock("");

        gc.lobbyScreen.GetComponent<LobbyScript>().accountPublicKeyText.text = publicInputField.text;

        // The checkpoint call comes before lastNotificationHash is read into the request below.
        gc.checkpoint.BlockchainCheckPoint(true, false, "");

        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("pubKey", gc.checkpoint.playerPublicKey);
        parameters.Add("encPubKey", publicInputField.text);
        parameters.Add("lastTx", gc.checkpoint.checkpoint.lastNotificationHash);
        // The reply arrives later in InitAccountBlockchain, which finishes setup and closes this
        // screen.
        gc.SendWebServerMessage("SAVELASTTX", parameters, InitAccountBlockchain);

        gc.noPrivKeyNotif.SetActive(false);
        gc.lobbyScreen.GetComponent<LobbyScript>().settingsGroup.SetActive(false);
    }

    public void InitAccountBlockchain(string data)
    {
        // A reply made only of digits becomes the account's first block, so "1520" gives 1520. An
        // empty or non-numeric reply gives 0.
        if (data != "" && gc.checkpoint.IsDigitsOnly(data))
        {
            gc.checkpoint.accountFirstBlock = uint.Parse(data);
        }
        else
        {
            gc.checkpoint.accountFirstBlock = 0;
        }
        Debug.Log("First block as been updated to " + gc.checkpoint.accountFirstBlock.ToString());
        gc.lobbyScreen.GetComponent<LobbyScript>().ForceCloseNotif();
        // The blockchain is initialised from the last notification hash only after the first block
        // has been set.
        gc.checkpoint.InitBlockchain(true, gc.checkpoint.checkpoint.lastNotificationHash);

        OnCloseKeyScreen();
    }

    /// <summary>
    /// Clears the password so it does not stay in the hidden field, then hides the key screen.
    /// </summary>
    public void OnCloseKeyScreen()
    {
        passwordInputField.text = "";
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns false only when building the secp256k1 domain or private key parameters throws
    /// ArgumentException. The hex conversion runs outside the try, so its own errors reach the
    /// caller.
    /// </summary>
    public bool TestValidPrivateKey(string testKey)
    {
        byte[] privKeyBytes = RCrypto.HexStringToByteArray(testKey);
        bool valid = true;
        try
        {
            X9ECParameters ecParams = SecNamedCurves.GetByName("secp256k1");
            ECDomainParameters domainParams = new ECDomainParameters(ecParams.Curve, ecParams.G,
                ecParams.N, ecParams.H);
            // Passing sign 1 makes the bytes read as an unsigned big-endian integer.
            ECPrivateKeyParameters privateKeyParameters = new ECPrivateKeyParameters(new BigInteger(1, privKeyBytes), domainParams);
        }
        catch (ArgumentException)
        {
            valid = false;
        }
        return valid;
    }
}
