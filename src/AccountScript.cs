/*
 * Runs account sign-in on the splash screen. Init reads the saved session id and email from
 * PlayerPrefs, then either resumes the session or shows the guest or email form. Email login posts
 * to the login endpoint. A "Request" reply opens the code form, and the code is then posted to the
 * validate endpoint. Guest play logs in with a stored guest name or registers a new guest. Replies
 * are space-separated lines starting with "Success", an id and a name. DoLogin, or the
 * registration handler, stores the session and picks or creates the player's key pair.
 */
using System.Text;
using System;
using System.Net.Mail;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using TMPro;


internal class AcceptAllCertificatesSigned : CertificateHandler
{
  protected override bool ValidateCertificate(byte[] certificateData)
  {
    return true;
  }
}


public class AccountScript : MonoBehaviour
{
  [FormerlySerializedAs("gameController")]
  public GameControllerScript gc;
  /// <summary>
  /// Set while a login or registration request is pending. Update keeps the splash loading
  /// indicators on while this or waitForValidation is true.
  /// </summary>
  public bool waitForLogin;
  public bool waitForValidation;
  public GameObject guestForm;
  public GameObject loginForm;
  public TMP_InputField emailField;
  public GameObject emailFieldError;
  public GameObject verifyForm;
  public TMP_Text verifyDescription;
  public TMP_InputField verifyField;
  public GameObject verifyFieldError;


  /// <summary>
  /// Clears both wait flags and hides every form and error. It then reads the stored session. It
  /// runs again after logout and after connection failures during verification or registration.
  /// </summary>
  public void Init()
  {
    this.waitForLogin = false;
    this.waitForValidation = false;

    guestForm.SetActive( false );
    loginForm.SetActive( false );
    verifyForm.SetActive( false );
    emailFieldError.SetActive( false );
    verifyFieldError.SetActive( false );

    // PlayerPrefs.GetString returns an empty string for a missing key, so on first run both values
    // are "".
    gc.sessionId = PlayerPrefs.GetString( "sessionId" );
    gc.playerEmail = PlayerPrefs.GetString( "email" );
    emailField.text = gc.playerEmail;
    verifyField.text = "";

    // With no stored session, the email form appears if an email was remembered, and the guest
    // form otherwise. The loading indicators are hidden.
    if ( gc.sessionId == "" )
    {
      gc.splashText.text = "";
      guestForm.SetActive( false );
      loginForm.SetActive( false );
      verifyForm.SetActive( false );

      if ( gc.playerEmail != "" ) { loginForm.SetActive( true ); }
      else                        { guestForm.SetActive( true ); }

      gc.splashLoadingIcon.SetActive( false );
      gc.splashLoading.SetActive( false );
    }
    else
    {
      // A stored session is reused. The login request carries it as a cookie instead of an email.
      waitForLogin = true;
      LoginSession( gc.sessionId );
    }
  }


  public void ShowEmailForm()
  {
    guestForm.SetActive( false );
    loginForm.SetActive( true );
  }


  public void ShowGuestForm()
  {
    guestForm.SetActive( true );
    loginForm.SetActive( false );
  }


  /// <summary>
  /// Submit goes to whichever form is showing: login when only the email form is up, verify when
  /// the code form is up, and guest play otherwise.
  /// </summary>
  public void OnSubmitEvent()
  {
    if ( ( loginForm.activeSelf == true ) && ( verifyForm.activeSelf == false ) ) { ClickLogin(); }
    else if ( verifyForm.activeSelf == true )                                     { ClickVerify(); }
    else                                                                          { PlayAsGuest(); }
  }


  // Update is called once per frame
  public void Update()
  {
    // Update only switches the indicators on. The request handlers switch them off where needed.
    if ( ( waitForLogin == true ) || ( waitForValidation == true ) )
    {
      gc.splashLoadingIcon.SetActive( true );
      gc.splashLoading.SetActive( true );
    }
  }


  public bool IsValidEmail( string email )
  {
    string trimmedEmail = email.Trim();

    if ( trimmedEmail.EndsWith( "." ) ) { return false; }
    try          { return new System.Net.Mail.MailAddress( email ).Address == trimmedEmail; }
    catch ( Exception ) { return false; }
  }


  /// <summary>
  /// Does nothing unless the email form is visible. Invalid input shows the field error and sends
  /// no request.
  /// </summary>
  public void ClickLogin()
  {
    if ( loginForm.activeSelf == true )
    {
      if ( IsValidEmail( emailField.text ) )
      {
        this.waitForLogin = true;
        gc.splashText.text = "Logging in...";
        emailFieldError.SetActive( false );
        Login( emailField.text );
      }
      else
      {
        gc.splashText.text = "Invalid Email...";
        emailFieldError.SetActive( true );
      }
    }
  }


  /// <summary>
  /// Login and LoginSession start the same coroutine. Each passes only one of the email or the
  /// session id, and the other is empty.
  /// </summary>
  public void Login( string email )
  {
    this.waitForLogin = true;
    emailFieldError.SetActive( false );
    StartCoroutine( WebLoginCoroutine( email, "" ) );
  }


  public void LoginSession( string sessionId )
  {
    this.waitForLogin = true;
    emailFieldError.SetActive( false );
    StartCoroutine( WebLoginCoroutine( "", sessionId ) );
  }


  /// <summary>
  /// Posts to the login endpoint. An email is sent as field "e", and a session id as both a custom
  /// header and a cookie. A "Request" reply means a code was emailed. "Success id name [verify]
  /// [pubkey]" logs in, and any other reply is a failure.
  /// </summary>
  IEnumerator WebLoginCoroutine( string email, string sessionId )
  {
    List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
    if ( email != "" )
    {
      formData.Add( new MultipartFormDataSection( "e", email ) );
      // playerEmail is set before sending, so the verify form text and DoLogin can use it.
      gc.playerEmail = email;
    }

    using ( UnityWebRequest webRequest = UnityWebRequest.Post( "https://" + gc.webServer
                                                                          + "/app/reapersLogin.php", formData ) )
    {
      if ( sessionId != "" )
      {
        webRequest.SetRequestHeader( "ReapersCookie", sessionId );
        webRequest.SetRequestHeader( "Cookie", "ReapersCookie=" + sessionId );
      }
      yield return webRequest.SendWebRequest();

      // Only ConnectionError counts as a network failure. Other failed results fall through, and
      // their body is parsed as a reply.
      if ( webRequest.result == UnityWebRequest.Result.ConnectionError )
      {
        this.waitForLogin = false;
        Debug.Log( "Error: LOGIN " + webRequest.error );
        gc.splashText.text = "Connection failed...";
      }
      else
      {
        string result = webRequest.downloadHandler.text.Trim();
        string[] parsed = result.Split( ' ' );
        // The code form is shown together with the email form, so OnSubmitEvent sends the next
        // submit to ClickVerify.
        if ( result == "Request" )
        {
          this.waitForLogin = false;
          gc.splashText.text = "";
          verifyDescription.text = "An email was sent to <color=#0091FF>" + gc.playerEmail + "</color>\n" +
                                            "Please enter email login code below:";
          loginForm.SetActive( true );
          verifyForm.SetActive( true );
          guestForm.SetActive( false );
          gc.splashLoadingIcon.SetActive( false );
          gc.splashLoading.SetActive( true );
          // This reassigns the email argument. On a session-only login that argument is "", so
          // playerEmail becomes empty.
          gc.playerEmail = email;
        }
        else if ( ( parsed.Length >= 3 ) && ( parsed[0] == "Success" ) )
        {
          string resultSessionID = GetSessionCookie( webRequest );
          string verify = "";
          // The fourth and fifth fields are optional and default to "". For example, "Success 42
          // Bob" gives id 42, name "Bob", and empty verify and key.
          if ( parsed.Length >= 4 ) { verify = parsed[3]; }
          string lastPubkey = "";
          if ( parsed.Length >= 5 ) { lastPubkey = parsed[4]; }
          // UInt32.Parse throws if the id field is not an unsigned number, which stops the
          // coroutine before DoLogin.
          DoLogin( resultSessionID, parsed[0], UInt32.Parse( parsed[1] ), parsed[2], verify, lastPubkey );
        }
        else
        {
          this.waitForLogin = false;
          Debug.Log( "Login failed " + result );
          gc.splashText.text = "Login failed...";
          guestForm.SetActive( false );
          loginForm.SetActive( true );
          verifyForm.SetActive( false );
          gc.splashLoadingIcon.SetActive( false );
          gc.splashLoading.SetActive( true );
        }
      }
    }
  }


  /// <summary>
  /// Starts from the ReapersCookie request header, which LoginSession sets. It falls back to the
  /// raw Set-Cookie response header, then scans Set-Cookie for a PHPSESSID or ReapersCookie pair. A
  /// later match overwrites an earlier one.
  /// </summary>
  public string GetSessionCookie( UnityWebRequest webRequest )
  {
    string resultSessionID = webRequest.GetRequestHeader( "ReapersCookie" );
    if ( resultSessionID == "" ) { resultSessionID = webRequest.GetResponseHeader( "Set-Cookie" ); }

    var allHeaders = webRequest.GetResponseHeaders( );
    foreach ( var kvp in allHeaders )
    {
      if ( kvp.Key == "Set-Cookie" )
      {
        // Splitting on both commas and semicolons means "PHPSESSID=abc; path=/" yields "abc".
        // Segments after the first keep their leading space, so a name written after "; " does not
        // match.
        string[] cookieOptions = kvp.Value.Split( new char[] { ',', ';' } );
        for ( int i = 0; i < cookieOptions.Length; i++ )
        {
          if ( cookieOptions[i].Contains( '=' ) )
          {
            // pair[1] is only the text between the first and second '=', so a value that itself
            // contains '=' is cut short.
            string[] pair = cookieOptions[i].Split( '=' );
            if ( pair[0] == "PHPSESSID" || pair[0] == "ReapersCookie" ) { resultSessionID = pair[1]; }
          }
        }
      }
    }

    return resultSessionID;
  }


  /// <summary>
  /// Needs both a code and a remembered email. Otherwise it shows the field error and sends
  /// nothing.
  /// </summary>
  public void ClickVerify()
  {
    verifyFieldError.SetActive( false );
    if ( ( verifyField.text != "" ) && ( gc.playerEmail != "" ) )
    {
      this.waitForValidation = true;
      gc.splashText.text = "Validation...";
      StartCoroutine( WebVerifyCoroutine( gc.playerEmail, verifyField.text ) );
    }
    else
    {
      this.waitForValidation = false;
      verifyFieldError.SetActive( true );
      Debug.Log( "Error: Missing info" );
      gc.splashText.text = "Validation failed...";
    }
  }


  /// <summary>
  /// Returns false and shows "Session failed..." when no session id came back. Otherwise it saves
  /// the session and email, fills in the player fields and sets loggedIn. When resultWeb is
  /// "Success", it also picks the public key from four cases checked in order.
  /// </summary>
  public bool DoLogin( string resultSessionID, string resultWeb, uint resultID, string resultName, string verify,
                                                                                  string lastPubkey )
  {
    if ( resultSessionID != "" )
    {
      gc.sessionId = resultSessionID;
      PlayerPrefs.SetString( "sessionId", resultSessionID );

      if ( gc.playerEmail != "" ) { PlayerPrefs.SetString( "email", gc.playerEmail ); }
      PlayerPrefs.Save();

      gc.playerID = resultID;
      gc.playerName = resultName;
      gc.playerVerify = verify;
      this.waitForLogin = false;
      loginForm.SetActive( false );
      guestForm.SetActive( false );

      // Every call in this class passes parsed[0] only after checking that it equals "Success", so
      // the key selection always runs from these callers.
      if ( resultWeb == "Success" )
      {
        // Case one: the key stored on this device for this player id equals the server's last key,
        // so it is reused.
        if ( ( PlayerPrefs.HasKey( "PublicKey" + gc.playerID.ToString() ) == true ) &&
             ( PlayerPrefs.GetString( "PublicKey" + gc.playerID.ToString() ) == lastPubkey ) )
        {
          string keyBase32 = PlayerPrefs.GetString( "PublicKey" + gc.playerID.ToString() );
          gc.checkpoint.playerPublicKey = RCrypto.Decode( keyBase32 );
          // Private keys are stored under "PrivateKey" plus the base32 public key. A missing,
          // empty or "0" value counts as absent and shows the warning.
          if ( ( PlayerPrefs.HasKey( "PrivateKey" + keyBase32 ) == false ) ||
               ( PlayerPrefs.GetString( "PrivateKey" + keyBase32 ) == "" ) ||
               ( PlayerPrefs.GetString( "PrivateKey" + keyBase32 ) == "0" ) )
          {
            Debug.Log( "HAS LIBRARY PUBLIC KEY, BUT NO PRIVATE KEY!" );
            gc.noPrivKeyNotif.GetComponent<TextMeshProUGUI>().text = "WARNING: No private key found!";
            gc.noPrivKeyNotif.SetActive( true );
          }
        }
        else if ( lastPubkey != "" )
        {
          string keyBase32 = lastPubkey;
          gc.checkpoint.playerPublicKey = RCrypto.Decode( keyBase32 );
          PlayerPrefs.SetString( "PublicKey" + gc.playerID.ToString(), keyBase32 );
          PlayerPrefs.Save();

          if ( ( PlayerPrefs.HasKey( "PrivateKey" + keyBase32 ) == false ) ||
               ( PlayerPrefs.GetString( "PrivateKey" + keyBase32 ) == "" ) ||
               ( PlayerPrefs.GetString( "PrivateKey" + keyBase32 ) == "0" ) )
          {
            Debug.Log( "HAS LIBRARY PUBLIC KEY, BUT NO PRIVATE KEY!" );
            gc.noPrivKeyNotif.GetComponent<TextMeshProUGUI>().text = "WARNING: No private key found!";
            gc.noPrivKeyNotif.SetActive( true );
          }
        }
        else if ( ( PlayerPrefs.HasKey( "PublicKey" + gc.playerID.ToString() ) == true ) &&
                  ( PlayerPrefs.GetString( "PublicKey" + gc.playerID.ToString() ) != "" ) )
        {
          Debug.Log( "Using an existing public key which is not multi platform" );
          string keyBase32 = PlayerPrefs.GetString( "PublicKey" + gc.playerID.ToString() );
          gc.checkpoint.playerPublicKey = RCrypto.Decode( keyBase32 );
          if ( ( PlayerPrefs.HasKey( "PrivateKey" + keyBase32 ) == false ) ||
               ( PlayerPrefs.GetString( "PrivateKey" + keyBase32 ) == "" ) ||
               ( PlayerPrefs.GetString( "PrivateKey" + keyBase32 ) == "0" ) )
          {
            Debug.Log( "HAS LIBRARY PUBLIC KEY, BUT NO PRIVATE KEY!" );
            gc.noPrivKeyNotif.GetComponent<TextMeshProUGUI>().text = "WARNING: No private key found!";
            gc.noPrivKeyNotif.SetActive( true );
          }
          Dictionary<string, string> data = new Dictionary<string, string>();
          data.Add( "encPubKey", keyBase32 );
          gc.SendWebServerMessage( "SAVELASTTX", data, null );
        }
        else
        {
          string[] splitResult = gc.keyScreen.GenerateKeyPairNow().Split(' ');
          string privateKeyBase32 = splitResult[0];
          string publicKeyBase32 = splitResult[1];
          PlayerPrefs.SetString( "PublicKey" + gc.playerID.ToString(), publicKeyBase32 );
          // The private key is keyed by its public key, not by the player id, which is the lookup
          // the earlier cases use.
          PlayerPrefs.SetString( "PrivateKey" + publicKeyBase32, privateKeyBase32 );
          PlayerPrefs.Save();

          gc.checkpoint.playerPrivateKey = privateKeyBase32;
          gc.checkpoint.playerPublicKey = RCrypto.Decode( publicKeyBase32 );
          gc.lobbyScreen.GetComponent<LobbyScript>().accountPublicKeyText.text = RCrypto.Encode(gc.checkpoint.playerPublicKey);
          gc.checkpoint.BlockchainCheckPoint( true, false, "" );
          Dictionary<string, string> data = new Dictionary<string, string>();
          data.Add( "pubKey", gc.checkpoint.playerPublicKey );
          data.Add( "encPubKey", publicKeyBase32 );
          data.Add( "lastTx", gc.checkpoint.checkpoint.lastNotificationHash );
          gc.SendWebServerMessage( "SAVELASTTX", data, gc.keyScreen.InitAccountBlockchain );
        }
      }

      // loggedIn is set even when the key selection was skipped.
      gc.loggedIn = true;
      return true;
    }
    else
    {
      this.waitForLogin = false;
      gc.splashText.text = "Session failed...";
      return false;
    }
  }


  /// <summary>
  /// Posts the email as "e" and the code as "v". A successful reply has the same format as a login
  /// reply and goes through DoLogin.
  /// </summary>
  IEnumerator WebVerifyCoroutine( string email, string validation )
  {
    List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
    formData.Add( new MultipartFormDataSection( "e", email ) );
    formData.Add( new MultipartFormDataSection( "v", validation ) );

    using ( UnityWebRequest webRequest = UnityWebRequest.Post( "https://" + gc.webServer
                                                                          + "/app/reapersValidate.php", formData ) )
    {
      yield return webRequest.SendWebRequest();

      if ( webRequest.result == UnityWebRequest.Result.ConnectionError )
      {
        this.waitForValidation = false;
        Debug.Log( "Error: VERIFY " + webRequest.error );
        gc.splashText.text = "Connection failed...";
        // After a connection failure, Init rebuilds the forms from the stored session and email.
        Init();
      }
      else
      {
        string result = webRequest.downloadHandler.text.Trim();
        string[] parsed = result.Split( ' ' );
        if ( ( parsed.Length >= 3 ) && ( parsed[0] == "Success" ) )
        {
          this.waitForValidation = false;
          string resultSessionID = GetSessionCookie( webRequest );
          string verify = "";
          if ( parsed.Length >= 4 ) { verify = parsed[3]; }
          string lastPubkey = "";
          if ( parsed.Length >= 5 ) { lastPubkey = parsed[4]; }
          DoLogin( resultSessionID, parsed[0], UInt32.Parse( parsed[1] ), parsed[2], verify, lastPubkey );
        }
        else
        {
          this.waitForValidation = false;
          Debug.Log( "Error: " + result );
          gc.splashText.text = "Validation failed...";
        }
      }
    }
  }


  /// <summary>
  /// Leaves the code flow and returns to the guest form.
  /// </summary>
  public void CloseVerify()
  {
    this.waitForValidation = false;
    guestForm.SetActive( true );
    loginForm.SetActive( false );
    verifyForm.SetActive( false );
  }


  /// <summary>
  /// Lobby history is cleared in every case. The checkpoint and logout request only happen when a
  /// session exists.
  /// </summary>
  public void Logout()
  {
    gc.lobbyScreen.GetComponent<LobbyScript>().ClearHistory();
    if ( gc.sessionId != "" )
    {
      gc.checkpoint.BlockchainCheckPoint( false, false, "" );
      gc.splashLoadingIcon.SetActive( true );
      StartCoroutine( WebLogoutCoroutine( gc.sessionId ) );
    }
  }


  /// <summary>
  /// Whatever the server replies, the stored session is cleared, the controller is re-initialised,
  /// notifications are hidden, and Init shows the sign-in forms again.
  /// </summary>
  IEnumerator WebLogoutCoroutine( string sessionId )
  {
    List<IMultipartFormSection> formData = new List<IMultipartFormSection>();

    using ( UnityWebRequest webRequest = UnityWebRequest.Post( "https://" + gc.webServer
                                                                          + "/app/reapersLogout.php", formData ) )
    {
      yield return webRequest.SendWebRequest();
      string result = webRequest.downloadHandler.text.Trim();
      gc.sessionId = "";
      PlayerPrefs.SetString( "sessionId", "" );
      PlayerPrefs.Save();
      gc.Init();
      gc.noPrivKeyNotif.SetActive( false );
      gc.connectionNotif.SetActive( false );
      gc.oppDisconnectNotif.SetActive( false );
      gc.exceptionNotif.SetActive( false );
      Init();
    }
  }


  /// <summary>
  /// A stored guest name means that guest logs in again. Without one, a new guest is registered.
  /// </summary>
  public void PlayAsGuest()
  {
    string loginGuest = PlayerPrefs.GetString( "loginGuest" );
    if ( loginGuest != "" )
    {
      StartCoroutine( WebLoginGuestCoroutine( loginGuest ) );
      guestForm.SetActive( false );
      loginForm.SetActive( false );
      gc.splashText.text = "Loging in as Guest...";
      gc.splashLoadingIcon.SetActive( true );
      gc.splashLoading.SetActive( true );
    }
    else
    {
      StartCoroutine( WebRegisterGuestCoroutine() );
      guestForm.SetActive( false );
      loginForm.SetActive( false );
      gc.splashText.text = "Registering new Guest...";
      gc.splashLoadingIcon.SetActive( true );
      gc.splashLoading.SetActive( true );
    }
  }


  /// <summary>
  /// Posts the stored guest name as "g" to the same login endpoint used for email login.
  /// </summary>
  IEnumerator WebLoginGuestCoroutine( string guest )
  {
    List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
    formData.Add( new MultipartFormDataSection( "g", guest ) );

    using ( UnityWebRequest webRequest = UnityWebRequest.Post( "https://" + gc.webServer
                                                                          + "/app/reapersLogin.php", formData ) )
    {
      yield return webRequest.SendWebRequest();

      if ( webRequest.result == UnityWebRequest.Result.ConnectionError )
      {
        this.waitForLogin = false;
        Debug.Log( "Error: LOGIN " + webRequest.error );
        gc.splashText.text = "Connection failed...";
        guestForm.SetActive( true );
        loginForm.SetActive( false );
        verifyForm.SetActive( false );
      }
      else
      {
        string result = webRequest.downloadHandler.text.Trim();
        string[] parsed = result.Split( ' ' );
        if ( ( parsed.Length >= 3 ) && ( parsed[0] == "Success" ) )
        {
          string resultSessionID = GetSessionCookie( webRequest );
          // Guests have no email, so playerEmail is emptied before DoLogin, which then skips
          // saving an email.
          gc.playerEmail = "";
          string verify = "";
          if ( parsed.Length >= 4 ) { verify = parsed[3]; }
          string lastPubkey = "";
          if ( parsed.Length >= 5 ) { lastPubkey = parsed[4]; }
          DoLogin( resultSessionID, parsed[0], UInt32.Parse( parsed[1] ), parsed[2], verify, lastPubkey );
        }
        else
        {
          this.waitForLogin = false;
          Debug.Log( "Guest Login failed " + result );
          gc.splashText.text = "Login failed...";
          guestForm.SetActive( true );
          loginForm.SetActive( false );
          verifyForm.SetActive( false );
          gc.splashLoadingIcon.SetActive( false );
          gc.splashLoading.SetActive( true );
          // Clearing loginGuest makes the next PlayAsGuest register a new guest instead.
          PlayerPrefs.SetString( "loginGuest", "" );
          PlayerPrefs.Save();
        }
      }
    }
  }


  /// <summary>
  /// Posts guest=1 and the platform to the register endpoint. A success is handled here rather than
  /// in DoLogin: the session is stored if present, the name is stored as the guest login, and a new
  /// key pair is always made.
  /// </summary>
  IEnumerator WebRegisterGuestCoroutine()
  {
    List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
    formData.Add( new MultipartFormDataSection( "guest", "1" ) );
    formData.Add( new MultipartFormDataSection( "s", gc.checkpoint.GetPlatform() ) );

    using ( UnityWebRequest webRequest = UnityWebRequest.Post( "https://" + gc.webServer
                                                                          + "/app/reapersRegister.php", formData ) )
    {
      yield return webRequest.SendWebRequest();

      if ( webRequest.result == UnityWebRequest.Result.ConnectionError )
      {
        this.waitForLogin = false;
        Debug.Log( "Error: REGISTER " + webRequest.error );
        gc.splashText.text = "Connection failed...";
        gc.splashLoadingIcon.SetActive( false );
        gc.splashLoading.SetActive( true );
        Init();
      }
      else
      {
        string result = webRequest.downloadHandler.text.Trim();
        string[] parsed = result.Split( ' ' );
        if ( ( parsed.Length >= 3 ) && ( parsed[0] == "Success" ) )
        {
          string resultSessionID = GetSessionCookie( webRequest );

          if ( resultSessionID != "" )
          {
            gc.sessionId = resultSessionID;
            Debug.Log( "Session ID received" );
            PlayerPrefs.SetString( "sessionId", resultSessionID );
          }
          else { Debug.Log( "NO SESSION?" ); }

          // parsed[2], the returned name, becomes the guest login sent by later PlayAsGuest calls.
          PlayerPrefs.SetString( "loginGuest", parsed[2] );
          PlayerPrefs.Save();

          string[] splitResult = gc.keyScreen.GenerateKeyPairNow().Split(' ');
          string privateKeyBase32 = splitResult[0];
          string publicKeyBase32 = splitResult[1];
          // playerID must be set before the key entries, because the public key's PlayerPrefs name
          // includes it.
          gc.playerID = UInt32.Parse( parsed[1] );
          PlayerPrefs.SetString( "PublicKey" + gc.playerID.ToString(), publicKeyBase32 );
          PlayerPrefs.SetString( "PrivateKey" + publicKeyBase32, privateKeyBase32 );
          PlayerPrefs.Save();

          gc.playerEmail = "";
          gc.playerName = parsed[2];
          gc.checkpoint.playerPrivateKey = privateKeyBase32;
          gc.checkpoint.playerPublicKey = RCrypto.Decode( publicKeyBase32 );
          gc.playerVerify = ( parsed.Length >= 4 ) ? parsed[3] : "";
          gc.lobbyScreen.GetComponent<LobbyScript>().accountPublicKeyText.text = RCrypto.Encode(gc.checkpoint.playerPublicKey);
          gc.checkpoint.BlockchainCheckPoint( true, false, "" );
          Dictionary<string, string> data = new Dictionary<string, string>();
          data.Add( "pubKey", gc.checkpoint.playerPublicKey );
          data.Add( "encPubKey", publicKeyBase32 );
          data.Add( "lastTx", gc.checkpoint.checkpoint.lastNotificationHash );
          // InitAccountBlockchain runs as the callback once SAVELASTTX completes, as in the fourth
          // case of DoLogin.
          gc.SendWebServerMessage( "SAVELASTTX", data, gc.keyScreen.InitAccountBlockchain );
          gc.loggedIn = true;
        }
        else
        {
          Debug.Log( "Error: " + result );
          gc.splashText.text = "Guest account creation failed " + result;
          gc.splashLoadingIcon.SetActive( false );
          gc.splashLoading.SetActive( true );
          this.waitForLogin = false;
          guestForm.SetActive( true );
        }
      }
    }
  }
}
