/*
 * Builds and shows a help card listing the info text of every distinct ability on the cards in
 * mcui. Init runs once until Reset, fills content with one keyword label per text, and hides the
 * card if there are none. Clicking sets a 1.3 scale goal, which Update eases toward, and gives the
 * card its own sorting Canvas. DefocusCard undoes both and is also called on the other cards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using UnityEngine.EventSystems;

// The Help Script (on the HelpCard Game Object) creates the Card Help Information TextMeshPro.

public class HelpScript : MonoBehaviour, IPointerClickHandler
{
    public MultiCardUIScript mcui;
    public GameObject infoButton;
    public GameObject helpView;

    public Transform content;
    public GameObject keywordPrefab;

    /// <summary>
    /// Labels created by Init; while the list is empty, Show does not activate the card.
    /// </summary>
    public List<TextMeshProUGUI> keywords;

    public bool initialized;

    public Canvas canvasObject;
    public GraphicRaycaster raycaster;

    /// <summary>
    /// Target scale that Update eases toward: 1 at rest and 1.3 when opened.
    /// </summary>
    public Vector3 scaleGoal = Vector3.one;

    private HelpScript()
    {
        initialized = false;
    }

    public void Awake()
    {
        scaleGoal = Vector3.one;
    }

    // Hide the help card and clear its content.
    public void Reset()
    {
        Hide();
        initialized = false;
        // Destroy is deferred to the end of the frame, so childCount stays fixed while this loop
        // runs.
        for (int i = 0; i < content.childCount; i++)
        {
            Destroy(content.GetChild(i).gameObject);
        }
        keywords.Clear();
    }

    // On First Instance create the HelpCard
    public void Init()
    {
        if (initialized)
        {
            return;
        }
        initialized = true;


        // Abilities works as a seen-set, so each ability contributes one text, taken from the
        // first card where it appears.
        List<string> Strings = new List<string>();
        List<ABILITY> Abilities = new List<ABILITY>();
        for (int i = 0; i < mcui.cards.Count; i++)
        {
            for (int o = 0; o < mcui.cards[i].cardInfo.abilities.Count; o++)
            {
                if (mcui.cards[i].cardInfo.abilities[o].infoStr != "" && !Abilities.Contains(mcui.cards[i].cardInfo.abilities[o].ability))
                {
                    Strings.Add(mcui.cards[i].cardInfo.abilities[o].infoStr);
                    Abilities.Add(mcui.cards[i].cardInfo.abilities[o].ability);
                }

                // An inherited ability is resolved by name and its info text added even when that
                // text is empty, unlike the direct check above.
                if (mcui.cards[i].cardInfo.abilities[o].inherit)
                {
                    ABILITY inherited = mcui.gc.cardStrings.AbilityFromString(mcui.cards[i].cardInfo.abilities[o].inheritAbilityStr);
                    if (!Abilities.Contains(inherited))
                    {
                        ABILITYLIST newInheritedAbility = new ABILITYLIST(inherited, mcui.gc.cardStrings.GetAbilityString(inherited), mcui.gc.cardStrings.GetAbilityInfo(inherited));

                        Strings.Add(newInheritedAbility.infoStr);
                        Abilities.Add(newInheritedAbility.ability);
                    }
                }
            }
        }

        for (int i = 0; i < Strings.Count; i++)
        {
            TextMeshProUGUI newKeyword = Instantiate(keywordPrefab, content).GetComponent<TextMeshProUGUI>();
            newKeyword.text = Strings[i];
            keywords.Add(newKeyword);
        }

        if (keywords.Count == 0)
        {
            Hide();
            return;
        }

        Show();
    }

    public void Show()
    {
        if (keywords.Count > 0)
        {
            gameObject.SetActive(true);
        }
    }

    public void Hide()
    {
        DefocusCard();
        gameObject.SetActive(false);
    }

    private IEnumerator RefreshUI()
    {
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)content.transform);
    }

    public void Update()
    {
        // Closes about a sixth of the remaining gap each frame at 60 fps (0.0167 × 10).
        transform.localScale = Vector3.Lerp(transform.localScale, scaleGoal, Time.deltaTime * 10f);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Acts only while the scale is under 1.2. An opened card eases toward 1.3, so further
        // clicks on it do nothing once it passes 1.2.
        if (transform.localScale.x < 1.2f)
        {
            for (int i = 0; i < mcui.cards.Count; i++)
            {
                if (mcui.cards[i] != this)
                {
                    mcui.cards[i].DefocusCard();
                }
            }

            OpenCard();
        }
    }

    public void OpenCard()
    {
        scaleGoal = Vector3.one * 1.3f;
        if (canvasObject == null)
        {
            canvasObject = gameObject.AddComponent<Canvas>();
            // The added Canvas overrides sorting so the card draws on the 3DMG layer, nine orders
            // above mcui. The GraphicRaycaster keeps the card clickable on that canvas. Both are
            // added once and removed in DefocusCard.
            canvasObject.overrideSorting = true;
            canvasObject.sortingLayerName = "3DMG";
            canvasObject.sortingOrder = mcui.sortingOrder + 9;
            raycaster = gameObject.AddComponent<GraphicRaycaster>();
        }
        mcui.FocusCard();
    }

    public void DefocusCard()
    {
        scaleGoal = Vector3.one;
        if (canvasObject != null)
        {
            Destroy(raycaster);
            raycaster = null;
            Destroy(canvasObject);
            canvasObject = null;
        }
        infoButton.SetActive(true);
        helpView.SetActive(false);
    }

    public void Toggle()
    {
        if (infoButton.activeSelf)
        {
            // OnPointerClick does not read its event data, so null is passed.
            OnPointerClick(null);
            infoButton.SetActive(false);
            helpView.SetActive(true);

            if (!initialized)
            {
                // The layout rebuild waits for the end of the frame, after the newly shown view
                // has been laid out.
                StartCoroutine(RefreshUI());
            }
        }
    }
}
