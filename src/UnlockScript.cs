/*
 * Switches the library lock buttons each frame according to whether a private key is loaded.
 * Locking clears only the in-memory key. Unlocking opens the key screen when there is no public
 * key, and otherwise the unlock screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class UnlockScript : MonoBehaviour
{
    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;

    public GameObject lockedLibraryButton; //our private key should not be here
    public GameObject unlockedLibraryButton; //our private key should be here

    /// <summary>
    /// An empty password loads a plain stored key; an encrypted one stays locked.
    /// </summary>
    private void Init()
    {
        gc.unlockScreen.GetComponent<UnlockScreenScript>().TryUnlock("");
    }

    public void LockLibrary()
    {
        // The PlayerPrefs copy is untouched, so the unlock screen can load the key again.
        gc.checkpoint.playerPrivateKey = "";
    }

    public void UnlockLibrary()
    {
        if (gc.checkpoint.playerPublicKey == "")
        {
            //show key screen
            gc.keyScreen.Init();
            gc.keyScreen.gameObject.SetActive(true);
        }
        else
        {
            //show the unlock screen
            gc.unlockScreen.GetComponent<UnlockScreenScript>().Init();
            gc.unlockScreen.SetActive(true);
        }
    }

    public void Update()
    {
        if (gc.checkpoint.playerPrivateKey == "")
        {
            this.lockedLibraryButton.SetActive(true);
            this.unlockedLibraryButton.SetActive(false);
        }
        else
        {
            this.lockedLibraryButton.SetActive(false);
            this.unlockedLibraryButton.SetActive(true);
        }
    }

}
