/*
 * Shows one card pack in the collection: its sprite and level overlay, a fade when unowned, and an
 * owned-count token. Clicking an unfocused pack focuses it, enlarging it to 1.3 and adding a
 * sorting Canvas and backdrop fade; clicking again while the backdrop is up hands the pack to
 * CollectionScript.SelectPack and defocuses it. Each frame Update eases the scale, refreshes the
 * token, and defocuses the pack once the collection's current pack is something else. LoadPackInfo
 * must come first because it sets gc.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using UnityEngine.Serialization;

public class PackUIScript : MonoBehaviour, IPointerClickHandler
{
    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;
    public GameObject packScale;
    public GameObject bgFade;
    /// <summary>
    /// Indexes gc.packSprites directly; zero skips the token and per-frame checks.
    /// </summary>
    public uint packSetId;
    public int level;
    public List<string> UUIDs;
    public List<string> sellingUUIDs;
    public List<string> buyingUUIDs;
    public MODULE module;
    public Image packFront;
    public GameObject packFade;
    /// <summary>
    /// Set when the pack is unowned outside showcase; opened overrides it while focused.
    /// </summary>
    public bool faded;
    public bool opened;
    public GameObject highlight;
    public GameObject selected;
    public GameObject ownTokenGroup;
    public Vector3 scaleGoal = new Vector3(1f, 1f, 1f);
    public bool hovering;
    public bool showcase;
    public Image packlevelFG;
    /// <summary>
    /// Sorting layer for the focus canvas.
    /// </summary>
    public string layerString = "3DMG";
    public Canvas canvasObject;
    public GraphicRaycaster raycaster;

    public void LoadPackInfo(GameControllerScript gcs, uint id, int l, List<string> u = null, List<string> s = null, List<string> b = null)
    {
        gc = gcs;
        packSetId = id;
        level = l;
        UUIDs = u;
        sellingUUIDs = s;
        buyingUUIDs = b;
        // Sprites are indexed directly by pack id and level, with no bounds check.
        packFront.sprite = gc.packSprites[(int)id];
        packlevelFG.sprite = gc.packLevels[level];

        hovering = false;
        uint ownedQty = 0;
        if (UUIDs != null)
            ownedQty = Convert.ToUInt32(UUIDs.Count);

        faded = false;
        if(ownedQty == 0 && !showcase)
        {
            faded = true;
        }
        bgFade.SetActive(false);
        packFade.SetActive(faded);

        UpdateTokens();
    }

    /// <summary>
    /// The owned count is also passed as deck and max quantity, so a pack with no UUIDs shows
    /// zeros; the group is shown for every nonzero id.
    /// </summary>
    public void UpdateTokens()
    {
        if (packSetId == 0)
            return;

        uint ownedQty = 0;
        if (UUIDs != null)
            ownedQty = Convert.ToUInt32(UUIDs.Count);

        uint deckQty = ownedQty;

        ownTokenGroup.GetComponent<CardTokenUseScript>().Modify(deckQty, ownedQty, ownedQty, false);
        ownTokenGroup.SetActive(true);
    }

    public void Update()
    {
        if (!showcase)
        {
            packScale.transform.localScale = Vector3.Lerp(packScale.transform.localScale, scaleGoal, Time.deltaTime * 10);
        }

        if (packSetId == 0)
            return;

        UpdateTokens();

        // When another pack, or none, becomes the collection's current pack while this one still
        // shows its backdrop, it shrinks back.
        if (module == MODULE.COLLECTION && 
            gc.collectionScreen.GetComponent<CollectionScript>().currentPackSelection != this && bgFade.activeSelf)
        {           
            DefocusPack();
        }

        // A focused pack is shown unfaded even when unowned.
        bool isFaded = faded;
        if (opened)
        {
            isFaded = false;
        }
        packFade.SetActive(isFaded);
    }

    /// <summary>
    /// Showcase packs never focus. Only the collection module records the selection, enlarges and
    /// shows the backdrop; elsewhere only the canvas is added, and never in the action module.
    /// </summary>
    public void FocusPack()
    {
        if (showcase)
        {
            return;
        }
        if (module == MODULE.COLLECTION)
        {
            scaleGoal = new Vector3(1.3f, 1.3f, 1.3f);
            gc.collectionScreen.GetComponent<CollectionScript>().currentPackSelection = this;
        }
        if (canvasObject == null && module != MODULE.ACTION)
        {
            canvasObject = gameObject.AddComponent<Canvas>();
            canvasObject.overrideSorting = true;
            
            canvasObject.sortingLayerName = layerString;
            // A fixed order of 8 on the layer in layerString puts the pack above its neighbours.
            canvasObject.sortingOrder = 8;
            
            raycaster = gameObject.AddComponent<GraphicRaycaster>();
        }
        if (module == MODULE.COLLECTION)
        {
            bgFade.SetActive(true);
            opened = true;
        }
    }

    public void DefocusPack()
    {
        // The resting scale follows the collection's size slider, so a slider value of 0.8 gives
        // 0.8 on each axis; this reads CollectionScript in every module.
        scaleGoal = new Vector3(1f, 1f, 1f)*gc.collectionScreen.GetComponent<CollectionScript>().scaleSlider.value;
        if (canvasObject != null)
        {
            Destroy(raycaster);
            raycaster = null;
            Destroy(canvasObject);
            canvasObject = null;
        }
        bgFade.SetActive(false);
        opened = false;
        hovering = false;
    }

    public void OnCancelEvent()
    {
        if (module == MODULE.COLLECTION)
        {
            // Clearing currentPackSelection first keeps it from pointing at a pack that is no
            // longer focused.
            gc.collectionScreen.GetComponent<CollectionScript>().currentPackSelection = null;
        }
        DefocusPack();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
	    if (!gc)
            return;

        if (!showcase)
        {
            if (module == MODULE.COLLECTION)
            {
                CollectionScript cs = gc.collectionScreen.GetComponent<CollectionScript>();
                // Any focused card is dropped first so a card and a pack are not open together.
                if(cs.currentCardSelection != null)
                {
                    cs.Defocus();
                }
                if (!bgFade.gameObject.activeSelf)
                {
                    FocusPack();
                    return;
                }

                cs.SelectPack(packSetId, level, UUIDs, sellingUUIDs, buyingUUIDs);
                DefocusPack();
            }
            else
            {
                DefocusPack();
            }
        }
    }
}
