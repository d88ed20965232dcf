/*
 * Shows one friend in the play screen's list: it draws the name and online state, lets only online
 * friends be clicked, highlights the clicked tag as the selected opponent, and shows a remove
 * button on hover that asks the play screen to delete the friend.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerTagScript : MonoBehaviour
{
    public PlayGameScript playScreen;
    public Button playerButton;

    public uint playerId;
    public string playerName;
    public bool playerOnline;
    public Text playerNameText;
    public Image playerOnlineImage;

    public GameObject removeButton;

    public void Start(){
        playerNameText.text = playerName;
        // Offline friends get a button that cannot be clicked, plus a black marker and grey text.
        playerButton.interactable = playerOnline;
        if(playerOnline){
            playerOnlineImage.color = Color.green;
            playerNameText.color = Color.white;
        }else{
            playerOnlineImage.color = Color.black;
            playerNameText.color = Color.grey;
        }
        removeButton.SetActive(false);
    }

    /// <summary>
    /// Clears the highlight on the previously selected opponent, highlights this tag in blue, and
    /// registers it with the play screen; offline friends are ignored.
    /// </summary>
    public void OnClick()
    {
        if(!playerOnline){
            return;
        }
        ColorBlock cb;
        if(playScreen.opponent != null){
            cb = playScreen.opponent.GetComponent<Button>().colors;
            cb.normalColor = Color.clear;
            playScreen.opponent.GetComponent<Button>().colors = cb;
        }
        cb = gameObject.GetComponent<Button>().colors;
        cb.normalColor = Color.blue;
        gameObject.GetComponent<Button>().colors = cb;
        playScreen.SelectPlayer(this);
    }

    public void OnHoverEnter()
    {
        removeButton.SetActive(true);
    }

    public void OnHoverExit()
    {
        removeButton.SetActive(false);
    }

    public void OnRemove(){
        playScreen.RemoveFriend(gameObject, playerId);
    }

    
}
