/*
 * Drives one deck entry on the deck selection screen. Start looks up gc by the GameController tag.
 * A first click makes this deck gc's current deck, and a click on the already current deck opens
 * the deck builder and hides the play and selection screens. Update resyncs every frame: the
 * current deck is tinted cyan and shows a modify button with an override-sorting Canvas and
 * raycaster, other decks are grey without them. Update also toggles the invalid, colour and shared
 * markers from deckInfo.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using TMPro;
using UnityEngine.EventSystems;

public class DeckScript : MonoBehaviour
{
    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;
    public Text deckNameText;
    public DeckInfoClass deckInfo;
    public GameObject invalid;
    public TextMeshProUGUI colorText;
    public GameObject shared;
    public GameObject modifyButton;
    public void Start()
    {
        // This lookup replaces any reference assigned in the inspector.
        gc = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameControllerScript>();

        colorText.gameObject.SetActive(false);
        shared.SetActive(false);

        modifyButton.SetActive(false);
    }
    public void OnClick()
    {
        // Selection is decided by comparing deck ids, so a second click on the same entry counts
        // as a double click however much time has passed.
        if(gc.currentDeckId != deckInfo.account_deck_id)
        {
            OnDeckSingleClick();
            return;
        }
        OnDeckDoubleClick();
    }
    public void OnDeckSingleClick()
    {
        gc.currentDeckId = deckInfo.account_deck_id;
        gc.currentDeck = deckInfo;
        modifyButton.SetActive(true);

        if (canvasObject == null)
        {
            canvasObject = modifyButton.AddComponent<Canvas>();

            canvasObject.overrideSorting = true;
            canvasObject.sortingLayerName = "3DMG";
            canvasObject.sortingOrder = 9;
            raycaster = modifyButton.AddComponent<GraphicRaycaster>();
        }
    }
    public void OnDeckDoubleClick()
    {
        // When no deck is set, the entry falls back to whatever deck gc already holds.
        if (deckInfo == null)
        {
            deckInfo = gc.currentDeck;
        }
        gc.currentDeckId = deckInfo.account_deck_id;
        gc.currentDeck = deckInfo;

        // The builder screen is activated before its Init runs.
        gc.deckBuilderScreen.SetActive(true);
        gc.deckBuilderScreen.GetComponent<DeckBuilderScript>().Init();

        gc.playScreen.SetActive(false);
        gc.deckSelectScreen.SetActive(false);

        if (canvasObject != null)
        {
            UnityEngine.Object.Destroy(raycaster);
            raycaster = null;
            UnityEngine.Object.Destroy(canvasObject);
            canvasObject = null;
        }
    }
    public Canvas canvasObject;
    public GraphicRaycaster raycaster;
    public void Update()
    {
        deckNameText.text = deckInfo.account_deck_name;
        // Because selection is rechecked every frame, choosing another deck elsewhere greys out
        // this entry and removes its modify-button Canvas on the next frame.
        if (gc.currentDeckId != deckInfo.account_deck_id)
        {
            GetComponent<Image>().color = Color.gray;
            modifyButton.SetActive(false);
            if (canvasObject != null)
            {
                UnityEngine.Object.Destroy(raycaster);
                raycaster = null;
                UnityEngine.Object.Destroy(canvasObject);
                canvasObject = null;
            }
        }
        else
        {
            GetComponent<Image>().color = Color.cyan;
            modifyButton.SetActive(true);
            if (canvasObject == null)
            {
                canvasObject = modifyButton.AddComponent<Canvas>();
                
                canvasObject.overrideSorting = true;
                canvasObject.sortingLayerName = "3DMG";
                canvasObject.sortingOrder = 9;
                raycaster = modifyButton.AddComponent<GraphicRaycaster>();
            }
        }

        // Only the exact string "0" marks the deck as invalid; any other value hides the marker.
        if(deckInfo.account_deck_valid == "0")
        {
            invalid.SetActive(true);
        }
        else
        {
            invalid.SetActive(false);
        }

        if(deckInfo.account_deck_colors != "")
        {
            // There is a color

            List<RESSOURCELIST> ressourceList = new List<RESSOURCELIST>();
            RESSOURCELIST tempRessources = new RESSOURCELIST();
            // The colour string is parsed into a type, and the symbol for that type, with "%"
            // removed, is written back into deckInfo. Later frames therefore parse the stored form
            // again.
            tempRessources.type = Card.ConvertRessourceSymbol(deckInfo.account_deck_colors);
            deckInfo.account_deck_colors = Card.ConvertTypeToSymbol(tempRessources.type).Replace("%", "");
            // A single entry with multiplier 1 is all that is shown as the deck's colour.
            tempRessources.multiplier = 1;
            ressourceList.Add(tempRessources);

            colorText.text = Card.GetRessourceString(ressourceList);
            colorText.gameObject.SetActive(true);
        }
        else
        {
            colorText.gameObject.SetActive(false);
        }

        // Any positive shared value shows the shared marker.
        if(deckInfo.account_deck_shared > 0)
        {
            shared.SetActive(true);
        }
        else
        {
            shared.SetActive(false);
        }
    }
}
