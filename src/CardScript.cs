/*
 * Drives one card's 3D game object: it fills the card face from its CardInfo and CardState, runs
 * per-frame presentation in Update, turns pointer input into hover, drag, click and double-click
 * actions, and sends those choices to the game. GameScript (game) is shared state that Update
 * polls every frame: the current phase, arrows, the playable, attacking, defending and targetable
 * ID lists, the stack and the drag flag. Update picks where the card should be, in priority order
 * drag, stack, hover, attached-to-parent, then board, and eases toward it. Attached cards form a
 * tree through parentCard and childCards. ExpandChildren, CollapseChildren and
 * AutoPlacementAttachments open, close and lay out that tree. Static helpers merge and render
 * RESSOURCELIST lists as TextMeshPro sprite tags.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class CardScript : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerMoveHandler, IPointerUpHandler
{
    //Object links
    public GameScript game;

    public GameObject haloFX;
    public GameObject playableFX;

    public bool cardHidden = true;

    /// <summary>
    /// Set on pointer down over a hovered card; it arms the drag and the long-press timer, but the
    /// card only counts as dragged once dragging turns true.
    /// </summary>
    public bool aboutToDrag;
    /// <summary>
    /// True once the pointer has moved the card past the distance threshold in OnPointEvent;
    /// OnPointerClick clears it and swallows the click that ends a drag.
    /// </summary>
    public bool dragging;
    /// <summary>
    /// Set when the pointer leaves the card during its own drag and cleared when it comes back in;
    /// only read in Update.
    /// </summary>
    public bool lostMouse;
    /// <summary>
    /// When true, and the card is not being dragged, Update moves the card to stackPosition;
    /// PlayCard sets it for hand cards, and Update clears it when another card's ability tops the
    /// stack.
    /// </summary>
    public bool stack;
    public Vector3 draggingStartPos;
    /// <summary>
    /// Seconds the pointer has been held down without dragging; after more than one second Update
    /// opens the card popup.
    /// </summary>
    public float longPress;

    //Card description
    public bool hover;

    public GameObject cardFront, cardBack, cardHighlight, cardSelection;
    public TextMeshPro cardName, type, cost, harvest, power, abilities, abilityIcons;
    public SpriteRenderer rarity, iconFG, iconBG, line;
    public GameObject eyeIcon;

    public Transform cardDirection;
    public GameObject cardAttackIcon;
    public SpriteRenderer cardAttackIconSprite;
    public GameObject cardAttackCounter;
    public TextMeshPro cardAttackCounterText;
    public GameObject cardAttackCounterDead;
    public GameObject cardAttackCounterExhausted;
    /// <summary>
    /// Power arriving against this card in combat; Update subtracts it from the card's power for
    /// the attack counter and zeroes it in damage and end phases.
    /// </summary>
    public int tmpAttackPower;

    public CardState state;
    public CardInfo info;
    public RNFT nft;
    /// <summary>
    /// Card this one is attached to; null for top-level cards. GetNumberParents and
    /// CollapseChildren walk this chain up to the root.
    /// </summary>
    public CardScript parentCard;
    public List<CardScript> childCards;
    public GameObject collapseButton;
    /// <summary>
    /// True while this card's attachment row is fanned out; Update then lays out childCards through
    /// AutoPlacementAttachments.
    /// </summary>
    public bool browseChild;

    //Object properties
    private Vector3 offset;
    private Vector3 screenPoint;

    /// <summary>
    /// Target positions and rotations for each display mode; Update copies exactly one pair into
    /// finalPosition and finalRotation each frame and eases the transform toward them.
    /// </summary>
    public Vector3 boardPosition;
    public Vector3 hoverPosition;
    public Vector3 stackPosition;
    public Vector3 dragPosition;

    public Vector3 finalPosition;
    public Quaternion boardRotation;
    public Quaternion hoverRotation;
    public Quaternion stackRotation;
    public Quaternion dragRotation;

    public Quaternion finalRotation;

    public Vector3 payPosition;

    //Counters
    public GameObject counter;
    public TextMeshPro counterText;
    public int counterValue;

    public GameObject damageCounter;
    public TextMeshPro damageCounterText;
    /// <summary>
    /// Signed change to the card's power; the power shown on the battlefield is state.treePower
    /// plus this value.
    /// </summary>
    public int damageCounterValue;
    public int tmpPreviousTreeValue;

    public GameObject harvestCounter;
    public TextMeshPro harvestCounterText;

    /// <summary>
    /// Resource picked on the harvest counter, or INVALID when none is picked; ClickHarvestCounter
    /// cycles it, and GetHarvest substitutes it for entries whose type is above HARVESTSIZE.
    /// </summary>
    public RESSOURCE harvestCounterValue;

    /// <summary>
    /// Harvest added on top of info.harvest; ClickHarvestCounter and GetHarvest merge it in with
    /// AddTwoRessourceLists.
    /// </summary>
    public List<RESSOURCELIST> extraHarvest;

    /// <summary>
    /// Uniform scale that Update reapplies every frame; FlipCard sets it to 1.15 for Reapers and
    /// 1.0 otherwise.
    /// </summary>
    public float summonScale;

    public CardSlotScript slots;

    //Deployed single card stat
    public GameObject starGroup;
    public List<SpriteRenderer> stars;
    
    public GameObject cardFullBG, cardFullFG, cardFullFGTXTLVL0, cardFullFGTXTLVL1;
    public GameObject cardFullFGLVL0, cardFullFGLVL1, cardFullFGLVL2;
    public UnityEngine.Rendering.SortingGroup sortingGroup;

    /// <summary>
    /// Creates the per-card collections before any Start or Update runs, so that Update's info null
    /// check and the childCards counts never see null lists.
    /// </summary>
    public void Awake()
    {
        //Init Card state
        info = new CardInfo();
        childCards = new List<CardScript>();
        browseChild = false;
        extraHarvest = new List<RESSOURCELIST>();
        nft = null;

        GameObject GOGC = GameObject.FindGameObjectWithTag("GameController");
        GameControllerScript GC = GOGC.GetComponent<GameControllerScript>();
    }

    /// <summary>
    /// Shows the card back and turns off every counter overlay; cardHidden stays true until
    /// UpdateCardText or a hover clears it.
    /// </summary>
    public void HideCardText()
    {
        cardHidden = true;
        cardBack.SetActive(true);
        cardFront.SetActive(false);
        counter.SetActive(false);
        damageCounter.SetActive(false);
        harvestCounter.SetActive(false);
    }

    /// <summary>
    /// Starts with every overlay off, then works out where this card sits while it is on the stack.
    /// It projects the stack object to the screen, then replaces the depth with the distance from
    /// the camera to the world point (0, 0.1, 0), so the stack position is the point on that ray at
    /// that fixed distance, rotated to face the camera. This needs game, its camera and its stack
    /// to be assigned before Start runs.
    /// </summary>
    public void Start()
    {
        cardHighlight.SetActive(false);
        cardSelection.SetActive(false);
        eyeIcon.SetActive(false);
        counter.SetActive(false);
        damageCounter.SetActive(false);
        harvestCounter.SetActive(false);
        haloFX.SetActive(false);
        playableFX.SetActive(false);
        cardAttackIcon.SetActive(false);
        cardAttackCounter.SetActive(false);
        cardAttackCounterText.text = "";
        cardAttackCounterDead.SetActive(false);
        cardAttackCounterExhausted.SetActive(false);
        tmpAttackPower = 0;
        slots.gameObject.SetActive(false);
        starGroup.SetActive(false);

        //Create stack position and rotation
        Vector3 stackScreenPoint = game.gameCamera.WorldToScreenPoint(game.stack.transform.position);
        stackScreenPoint.z = Vector3.Distance(game.gameCamera.transform.position, Vector3.up * 0.1f);
        screenPoint = game.gameCamera.ScreenToWorldPoint(stackScreenPoint);
        stackPosition = screenPoint;
        stackRotation = game.gameCamera.transform.rotation;
    }

    /// <summary>
    /// Linear scan of info.abilities that returns the first entry whose hash matches, or null when
    /// none does; callers must handle null.
    /// </summary>
    public ABILITYLIST GetAbilityFromHash(String hash)
    {
        for (int i = 0; i < info.abilities.Count; i++)
        {
            if (info.abilities[i].hash == hash)
            {
                return info.abilities[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Builds the display text for one ability entry of this card. Worship is drawn as a single
    /// Worship sprite. Other abilities start from the localized ability string and have their
    /// placeholders replaced with this entry's data. An unknown hash logs a message and returns an
    /// empty string.
    /// </summary>
    public String GetAbilityHashText(String hash)
    {
        ABILITYLIST a = GetAbilityFromHash(hash);
        if (a==null)
        {
            Debug.Log("Could not find ability from Hash " + hash);
            return ("");
        }

        String returnStr = "";

        if (a.ability == ABILITY.BA_WORSHIP)
        {
            List<RESSOURCELIST> l = new List<RESSOURCELIST>();
            RESSOURCELIST r = new RESSOURCELIST();
            r.multiplier = 1;
            r.type = RESSOURCE.WORSHIP;
            l.Add(r);

            returnStr = GetListString(l, false);
        }
        else
        {
            returnStr = game.gc.cardStrings.GetAbilityString(a.ability);

            // Only abilities whose enum name starts with 'K' and that are incrementable get their
            // value appended, for example the base string followed by " 3" when value is 3.
            if (a.ability.ToString()[0] == 'K' && a.incrementable)
            {
                returnStr = returnStr + " " + a.value.ToString();
            }

            // An inherited ability replaces all text built so far with "%I " plus the inherited
            // ability's string, adding the value only when it is positive and that ability is
            // incrementable.
            if (a.inherit)
            {
                if (a.value > 0 && ABILITYLIST.IsAbilityIncrementable(a.inheritAbility))
                {
                    returnStr = "%I " + game.gc.cardStrings.GetAbilityString(a.inheritAbility) + " " + a.value.ToString();
                }
                else
                {
                    returnStr = "%I " + game.gc.cardStrings.GetAbilityString(a.inheritAbility);
                }
            }

            // %ADD becomes the added ability's name in quotes; the value is appended inside the
            // quotes under the same positive-and-incrementable rule as inherit.
            if (returnStr.Contains("%ADD"))
            {
                if (a.value > 0 && ABILITYLIST.IsAbilityIncrementable(a.addAbility))
                {
                    returnStr = returnStr.Replace("%ADD", "\"" + game.gc.cardStrings.GetAbilityString(a.addAbility) + " " + a.value.ToString() + "\"");
                }
                else
                {
                    returnStr = returnStr.Replace("%ADD", "\"" + game.gc.cardStrings.GetAbilityString(a.addAbility) + "\"");
                }
            }

            if (returnStr.Contains("%VALUE"))
            {
                returnStr = returnStr.Replace("%VALUE", a.value.ToString());
            }

            if (returnStr.Contains("%COST"))
            {
                returnStr = returnStr.Replace("%COST", GetListString(a.cost));
            }

            // %REWARD2 must be replaced before %REWARD: "%REWARD" is a prefix of "%REWARD2", so
            // replacing it first would leave a stray "2" after the reward1 sprites.
            if (returnStr.Contains("%REWARD2"))
            {
                returnStr = returnStr.Replace("%REWARD2", GetListString(a.reward2));
            }

            if (returnStr.Contains("%REWARD"))
            {
                returnStr = returnStr.Replace("%REWARD", GetListString(a.reward1));
            }

            // When the referenced card is not in the source set, %CARD is left in the text
            // unchanged.
            if (returnStr.Contains("%CARD"))
            {
                if (info.sourceSet.GetCard(a.cardRef) != null)
                {
                    returnStr = returnStr.Replace("%CARD", "\"" + info.sourceSet.GetCard(a.cardRef).cardInfo.name + "\"");
                }
            }

            if (returnStr.Contains("%NAME"))
            {
                returnStr = returnStr.Replace("%NAME", "\"" + info.name+ "\"");
            }

            // Symbol substitution runs last, so it also applies to any text brought in by the
            // placeholder replacements above.
            returnStr = Card.ReplaceSymbols(returnStr);

        }

        return (returnStr);
    }
    
    /// <summary>
    /// Card.GetAbilityText gives the default text. Harvest and Worship then override it with sprite
    /// strings built here: Harvest from the card's tree harvest without the wildcard X, and Worship
    /// as one Worship sprite.
    /// </summary>
    public String GetAbilityText(ABILITY a)
    {
        String returnStr = Card.GetAbilityText(game.gc, info, a);

        if (a == ABILITY.BA_HARVEST)
        {
            returnStr = GetListString(state.treeHarvest, false);
        }
        else
        if (a == ABILITY.BA_WORSHIP)
        {
            List<RESSOURCELIST> l = new List<RESSOURCELIST>();
            RESSOURCELIST r = new RESSOURCELIST();
            r.multiplier = 1;
            r.type = RESSOURCE.WORSHIP;
            l.Add(r);

            returnStr = GetListString(l, false);
        }

        return (returnStr);
    }

    /// <summary>
    /// Fills the card front from info and state, then reveals the front. Opponent cards that are
    /// neither revealed nor known leave early with cardHidden set, so the front keeps whatever text
    /// it had before.
    /// </summary>
    public void UpdateCardText()
    {
        if (game == null) return;

        //Do not display hidden cards not played by player
        if (state.currentOwner != game.gc.playerID && !state.revealed && !state.known)
        {
            cardHidden = true;
            return;
        }

        // Cards without nft data use the level 0 look.
        int level = 0;
        if (nft != null)
        {
            level = nft.level;
        }

        ChangeLevelLook(level);

        cardName.text = info.name;
        type.text = info.category;

        if (info.typeRawStr != "")
        {
            type.text = type.text + " - " + info.typeRawStr;
        }

        cost.text = GetListString(state.treeCost);
        // Only Reapers, Allies and Constructs show a 0 for zero power; every other category shows
        // a blank. A nonzero treePower always shows, and "*" raw power shows as "*".
        bool forceZeroPower = true;
        if (info.categoryID == TYPE.Reaper || info.categoryID == TYPE.Ally || info.categoryID == TYPE.Construct) forceZeroPower = false;

        if (state.treePower != 0)
        {
            power.text = state.treePower.ToString();
        }
        else
        {
            if (info.powerRawStr == "*")
            {
                power.text = "*";
            }
            else
            {
                if (state.treePower == 0 && forceZeroPower)
                {
                    power.text = "";
                }
                else
                {
                    power.text = "0";
                }
            }
        }

        harvest.text = GetListString(state.treeHarvest);

        // When both keywords and ability text are present, a taller line break separates them;
        // otherwise they are joined on one indented line.
        if (info.keywordsStr !="" && info.abilitiesStr!="")
        {
            abilities.text = info.keywordsStr + "<line-height=130%>\n<line-height=100%><line-indent=1>" + info.abilitiesStr;
        }
        else
        {
            abilities.text = info.keywordsStr + "<line-indent=1>" + info.abilitiesStr;
        }

        abilityIcons.text = info.keywordsStr;
        if (info.sourceSet != null)
        {
            // Both setID and rarity are used as 1-based indexes into the rarity sprite table, so a
            // value of 0 in either would index -1.
            rarity.sprite = game.gc.cardRaritySprites[(int)info.sourceSet.setID - 1].rarity[(int)info.rarity - 1];
        }

        // A missing foreground art sprite leaves the icon fully transparent; a missing
        // middle-ground sprite leaves a black panel.
        if (info.sourceSet != null && info.sourceSet.cardFgSprites != null && info.sourceSet.cardFgSprites.ContainsKey(info.sprite))
        {
            iconFG.sprite = info.sourceSet.cardFgSprites[info.sprite];
        }
        else
        {
            iconFG.sprite = null;
            iconFG.color = Color.clear;
        }

        if (info.sourceSet != null && info.sourceSet.cardMgSprites != null && info.sourceSet.cardMgSprites.ContainsKey(info.sprite))
        {
            iconBG.sprite = info.sourceSet.cardMgSprites[info.sprite];
        }
        else
        {
            iconBG.sprite = null;
            iconBG.color = Color.black;
        }

        // Each line type gets its own color; any line type not listed here keeps its current
        // color.
        if (info.lineType == CARDLINE.LINE_REAPER)
        {
            line.color = Color.grey;
        }
        else
        if (info.lineType == CARDLINE.LINE_ALLY)
        {
            line.color = Color.red;
        }
        else
        if (info.lineType == CARDLINE.LINE_CONSTRUCT)
        {
            line.color = Color.black;
        }
        else
        if (info.lineType == CARDLINE.LINE_EQUIPMENT)
        {
            line.color = new Color(0.9811f, 0.4057f, 0);
        }
        else
        if (info.lineType == CARDLINE.LINE_MODIFIER)
        {
            line.color = Color.blue;
        }
        else
        if (info.lineType == CARDLINE.LINE_ACTION)
        {
            line.color = Color.magenta;
        }
        else
        if (info.lineType == CARDLINE.LINE_ITEM)
        {
            line.color = Color.green;
        }

        RefreshCardSlots();
        cardHidden = false;

        cardBack.SetActive(false);
        cardFront.SetActive(true);

        // Reapers show a row of five stars, with the first nWorship filled; nWorship 2 gives two
        // filled stars and three empty ones.
        if (info.categoryID == TYPE.Reaper)
        {
            starGroup.SetActive(true);

            for (int i = 0; i < 5; i++)
            {
                if (i < state.nWorship)
                {
                    stars[i].sprite = game.gc.cardStarSprites[1];
                }
                else
                {
                    stars[i].sprite = game.gc.cardStarSprites[0];
                }
            }
        }
        else
        {
            starGroup.SetActive(false);
        }
    }

    /// <summary>
    /// Switches which background, foreground, text and frame layers are active for a level. Level 0
    /// and any unlisted level use the same base layout. Level 1 changes the text layer. Level 2
    /// uses the full foreground with the level 2 frame. Level 3 also hides the level frames and the
    /// type line.
    /// </summary>
    public void ChangeLevelLook(int level)
    {
        switch (level)
        {
            case 0:
                cardFullBG.SetActive(true);
                cardFullFG.SetActive(false);
                cardFullFGTXTLVL0.SetActive(true);
                cardFullFGTXTLVL1.SetActive(false);

                cardFullFGLVL0.SetActive(true);
                cardFullFGLVL1.SetActive(true);
                cardFullFGLVL2.SetActive(false);

                line.gameObject.SetActive(true);
                break;
            case 1:
                cardFullBG.SetActive(true);
                cardFullFG.SetActive(false);
                cardFullFGTXTLVL0.SetActive(false);
                cardFullFGTXTLVL1.SetActive(true);

                cardFullFGLVL0.SetActive(false);
                cardFullFGLVL1.SetActive(true);
                cardFullFGLVL2.SetActive(false);

                line.gameObject.SetActive(true);
                break;
            case 2:
                cardFullBG.SetActive(true);
                cardFullFG.SetActive(true);

                cardFullFGTXTLVL0.SetActive(false);
                cardFullFGTXTLVL1.SetActive(false);

                cardFullFGLVL0.SetActive(false);
                cardFullFGLVL1.SetActive(false);
                cardFullFGLVL2.SetActive(true);


                line.gameObject.SetActive(true);
                break;
            case 3:
                cardFullBG.SetActive(true);
                cardFullFG.SetActive(true);

                cardFullFGTXTLVL0.SetActive(false);
                cardFullFGTXTLVL1.SetActive(false);

                cardFullFGLVL0.SetActive(false);
                cardFullFGLVL1.SetActive(false);
                cardFullFGLVL2.SetActive(false);


                line.gameObject.SetActive(false);
                break;
            default:
                cardFullBG.SetActive(true);
                cardFullFG.SetActive(false);
                cardFullFGTXTLVL0.SetActive(true);
                cardFullFGTXTLVL1.SetActive(false);

                cardFullFGLVL0.SetActive(true);
                cardFullFGLVL1.SetActive(true);
                cardFullFGLVL2.SetActive(false);

                line.gameObject.SetActive(true);
                break;
        }
    }

    // Update is called once per frame
    public void Update()
    {
        if (!game) return;
        if (info == null) return;

        //Touchscreen long press
        if (dragging == false && aboutToDrag)
        {
            // longPress only grows while the card is armed but not yet dragged, so moving past the
            // drag threshold stops the timer.
            longPress = longPress + Time.deltaTime;

            if (longPress > 1)
            {
                // A long press opens the same popup as a right-click, then cancels the pending
                // drag and runs the exit logic to drop the hover state.
                game.originalToggle.isOn = false;
                game.ShowCardPopup(this, false);
                longPress = 0;
                aboutToDrag = false;
                game.dragging = false;
                OnPointerExit(null);
            }
        }

        //Check if card is still selected
        if (game.dragging && dragging && lostMouse)
        {
            PointerEventData pointerMove = new PointerEventData(null);
            OnPointerMove(pointerMove);
        }

        //Card opponent direction mini rotation
        if (state.currentOwner != game.gc.playerID)
        {
            // Opponent cards turn their direction marker 180 degrees around z.
            cardDirection.localEulerAngles = new Vector3(0, 0, 180);
        }
        else
        {
            cardDirection.localEulerAngles = new Vector3(0, 0, 0);
        }

        //Card attack counters
        if (state.isAttacking || state.isDefending)
        {
            if (tmpAttackPower == 0)
            {
                cardAttackCounter.SetActive(false);
            }
            else
            {
                cardAttackCounter.SetActive(true);
            }
            
            // Example: treePower 3, damageCounterValue -1 and tmpAttackPower 2 give 0. At 0 or
            // below, the dead marker shows unless the card is a Reaper or an Orb.
            int tmpPower = state.treePower + damageCounterValue - tmpAttackPower;
            cardAttackCounterText.text = tmpPower.ToString();

            if (tmpPower <= 0 && info.categoryID != TYPE.Reaper && info.categoryID != TYPE.Orb)
            {
                cardAttackCounterDead.SetActive(true);
                cardAttackCounterExhausted.SetActive(false);
            }
            else
            {
                cardAttackCounterDead.SetActive(false);
                cardAttackCounterExhausted.SetActive(false);
            }
        }
        else
        {
            cardAttackCounter.SetActive(false);
            cardAttackCounterText.text = "";
            cardAttackCounterDead.SetActive(false);
        }

        //Card attack/defend icons
        if (game.attackingCards.Contains(state.deckCardID))
        {
            cardAttackIconSprite.sprite = game.gc.cardAttackSprites[0];
            cardAttackIcon.SetActive(true);
        }
        else if (game.defendingCards.Contains(state.deckCardID))
        {
            cardAttackIconSprite.sprite = game.gc.cardAttackSprites[1];
            cardAttackIcon.SetActive(true);
        }
        else if (state.isAttacking == false && state.isDefending == false)
        {
            cardAttackIcon.SetActive(false);
        }

        // In damage and end phases the combat flags and the incoming power are cleared. In
        // attacker and blocker selection phases they are rebuilt from the arrows: the card is
        // attacking if a locked arrow starts here and defending if any arrow ends here. In all
        // other phases both flags are false.
        if (game.timeline.currentPhase == PHASEID.ATTACKDAMAGE || game.timeline.currentPhase == PHASEID.ATTACKEND || game.timeline.currentPhase == PHASEID.RIPOSTEDAMAGE || game.timeline.currentPhase == PHASEID.RIPOSTEEND)
        {
            state.isAttacking = false;
            state.isDefending = false;
            tmpAttackPower = 0;
        }
        else
        if (game.timeline.currentPhase == PHASEID.ATTACKATTACKERS || game.timeline.currentPhase == PHASEID.ATTACKBLOCKERS || game.timeline.currentPhase == PHASEID.RIPOSTEATTACKERS || game.timeline.currentPhase == PHASEID.RIPOSTEBLOCKERS)
        {
            bool tmpAttack = false;
            bool tmpDefend = false;
            for (int i = 0; i < game.currentArrows.Count; i++)
            {
                if (game.currentArrows[i].startCard == this && game.currentArrows[i].locked)
                {
                    tmpAttack = true;
                }
                if (game.currentArrows[i].endCard == this)
                {
                    tmpDefend = true;
                }
            }
            state.isAttacking = tmpAttack;
            state.isDefending = tmpDefend;
        }
        else
        {
            state.isAttacking = false;
            state.isDefending = false;
        }

        //Update the "larger" state given the current conditions (hovering or not) to the animator
        //Also update power zone if in battlefield and not hovering

        bool forceZeroPower = true;
        if (info.categoryID == TYPE.Reaper || info.categoryID == TYPE.Ally || info.categoryID == TYPE.Construct) forceZeroPower = false;

        Animator anim = this.GetComponent<Animator>();
        bool bigHarvest = false;
        // Precedence makes this true for a battlefield card that is neither hovered nor browsing
        // its row, or for a battlefield card being dragged. Those cards stay small and show their
        // effective power. Example: treePower 4 and damage -2 show "2" in orange, because the
        // damage is negative.
        if (state.zone == PLAYZONE.BATTLEFIELD && (hover == false && browseChild==false) || (state.zone == PLAYZONE.BATTLEFIELD && dragging))
        {
            anim.SetBool("larger", false);
            bigHarvest = true;
            int newPower = state.treePower + damageCounterValue;
            if (newPower == 0 && forceZeroPower)
            {
                power.text = "";
            }
            else
            {
                power.text = newPower.ToString();

                if (damageCounterValue < 0 || newPower <= 0)
                {
                    power.color = new Color(1, 0.5f, 0);
                }
                else
                {
                    power.color = Color.white;
                }
            }
        }
        else
        {
            // An enlarged battlefield card shows its base treePower, but still turns orange when
            // the effective power is 0 or below.
            anim.SetBool("larger", true);

            if (state.zone == PLAYZONE.BATTLEFIELD)
            {
                int newPower = state.treePower + damageCounterValue;
                if (state.treePower == 0 && forceZeroPower)
                {
                    power.text = "";
                }
                else
                {
                    power.text = state.treePower.ToString();
                }

                if (newPower <= 0)
                {
                    power.color = new Color(1, 0.5f, 0);
                }
                else
                {
                    power.color = Color.white;
                }
            }
            else
            {
                power.color = Color.white;
            }
            
        }

        if (childCards.Count > 0 && !collapseButton.activeSelf)
        {
            collapseButton.SetActive(true);
        }
        else if(childCards.Count == 0)
        {
            collapseButton.SetActive(false);
        }

        //Halo fx
        bool haloFXOn = false;
        Color haloColor = Color.white;
        // An Orb gets a white halo when its owner's reserve passes TempPayCost for its goal.
        // Failing that, it gets a black halo if the other side has a Reaper on the battlefield. A
        // Reaper glows when the other side has an Orb on the battlefield. Any other card glows
        // once nWorship reaches exactly 5.
        if (info.categoryID == TYPE.Orb && state.currentOwner == game.gc.playerID)
        {
            if (game.TempPayCost(game.playerReserve, info.goal, false) == true)
            {
                haloFXOn = true;
            }
            else
            {
                //Reaper score halo
                for (uint i = 0; i < game.opponentScript.battlefieldPileList.Count; i++)
                {
                    if (game.opponentScript.battlefieldPileList[(int)i].GetComponent<CardScript>().info.categoryID == TYPE.Reaper)
                    {
                        haloFXOn = true;
                        haloColor = Color.black;
                        break;
                    }
                }
            }
        }
        else if (info.categoryID == TYPE.Orb && state.currentOwner != game.gc.playerID)
        {
            if (game.TempPayCost(game.opponentReserve, info.goal, false) == true)
            {
                haloFXOn = true;
            }
            else
            {
                //Reaper score halo
                for (uint i = 0; i < game.playerScript.battlefieldPileList.Count; i++)
                {
                    if (game.playerScript.battlefieldPileList[(int)i].GetComponent<CardScript>().info.categoryID == TYPE.Reaper)
                    {
                        haloFXOn = true;
                        haloColor = Color.black;
                        break;
                    }
                }
            }
        }
        else if (info.categoryID == TYPE.Reaper)
        {
            if (state.currentOwner == game.gc.playerID)
            {
                for (uint i = 0; i < game.opponentScript.battlefieldPileList.Count; i++)
                {
                    if (game.opponentScript.battlefieldPileList[(int)i].GetComponent<CardScript>().info.categoryID == TYPE.Orb)
                    {
                        haloFXOn = true;
                        break;
                    }
                }
            }
            else
            {
                for (uint i = 0; i < game.playerScript.battlefieldPileList.Count; i++)
                {
                    if (game.playerScript.battlefieldPileList[(int)i].GetComponent<CardScript>().info.categoryID == TYPE.Orb)
                    {
                        haloFXOn = true;
                        break;
                    }
                }
            }
        }
        else if (state.nWorship == 5)
        {
            haloFXOn = true;
        }

        if (state.zone == PLAYZONE.BATTLEFIELD)
        {
            // The halo only shows on the battlefield, always at 35% opacity, whatever color was
            // chosen.
            haloColor.a = 0.35f;

            haloFX.GetComponent<SpriteRenderer>().color = haloColor;
            haloFX.SetActive(haloFXOn);
        }
        else
        {
            haloFX.SetActive(false);
        }
        
        //Playable fx: targetable or playable card, while not paying and not dragging
        bool potentialLock = (game.targetableCards.Contains(state.deckCardID) || CanPlayCard()) && !game.waitForPay && !game.dragging;
        playableFX.SetActive(potentialLock);

        //Card counters
        if (counterValue != 0 && state.zone == PLAYZONE.BATTLEFIELD)
        {
            counterText.text = counterValue.ToString();
            counter.SetActive(true);
        }
        else
        {
            counter.SetActive(false);
        }

        if (damageCounterValue != 0 && state.zone == PLAYZONE.BATTLEFIELD)
        {
            // The damage counter shows the resulting power rather than the damage amount:
            // treePower 5 with damage -2 shows 3.
            damageCounterText.text = (state.treePower + damageCounterValue).ToString();
            damageCounter.SetActive(true);
        }
        else
        {
            damageCounter.SetActive(false);
        }

        //Card Harvest
        if (harvestCounterValue != RESSOURCE.INVALID && state.zone == PLAYZONE.BATTLEFIELD)
        {
            if (bigHarvest)
            {
                harvestCounter.SetActive(false);
            }
            else
            {
                String cardHarvestRessourceSpriteString = "<sprite=" + ((int)harvestCounterValue).ToString() + ">";
                harvestCounterText.text = cardHarvestRessourceSpriteString;
                harvestCounter.SetActive(true);
            }
        }
        else
        {
            harvestCounterText.text = "?";

            if (state.zone == PLAYZONE.BATTLEFIELD)
            {
                harvestCounter.SetActive(false);
            }
            else
            {
                harvestCounter.SetActive(false);
            }
        }

        // While this card, or the parent it hangs from, is browsing an attachment row, the
        // highlight is left as it is.
        if (!browseChild)
        {
            if (!parentCard || !parentCard.browseChild)
            {
                cardHighlight.SetActive(state.highlighted);
            }
        }
        
        cardSelection.SetActive(state.selected);

        if (cardHidden)
        {
            cardBack.SetActive(true);
            cardFront.SetActive(false);
        }
        else
        {
            cardBack.SetActive(false);
            cardFront.SetActive(true);
        }

        // The eye marks the local player's own revealed cards that sit in hand, discard or draw.
        if (state.revealed && (state.zone == PLAYZONE.HAND || state.zone == PLAYZONE.DISCARD || state.zone == PLAYZONE.DRAW) && state.owner == game.gc.playerID)
        {
            eyeIcon.SetActive(true);
        }
        else
        {
            eyeIcon.SetActive(false);
        }

        //Leave the stack position unless this hand card is the one on top of the stack
        if (game.stack.stackAbilities.Count > 0)
        {
            if (!(game.stack.stackAbilities[0].fromCard == this && state.zone == PLAYZONE.HAND))
            {
                stack = false;
            }
        }

        transform.localScale = Vector3.one * summonScale;

        //Update card position depending on playzone location and special cases !
        if (dragging)
        {
            finalPosition = dragPosition;
            finalRotation = dragRotation;
        }
        else
        if (stack)
        {
            finalPosition = stackPosition;
            finalRotation = stackRotation;
        }
        else
        if (hover)
        {
            finalPosition = hoverPosition;
            finalRotation = hoverRotation;
        }
        else
        if (parentCard != null && state.zone == PLAYZONE.BATTLEFIELD)
        {
            if (!parentCard.browseChild)
            {
                finalPosition = parentCard.transform.position;
                finalRotation = parentCard.transform.rotation;

                //Hide the attachment once it has reached its parent card
                if (Vector3.SqrMagnitude(transform.position - parentCard.transform.position) < 0.1f)
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                finalPosition = boardPosition + Vector3.up;
                finalRotation = boardRotation;
            }
        }
        else
        {
            
            Vector3 zShift = Vector3.zero;

            // Engaged cards that are not being pressed step 0.2 along z, toward positive z for the
            // local player's cards and toward negative z for the opponent's.
            if (state.isAttacking || state.isDefending)
            {
                if (aboutToDrag == false)
                {
                    if (state.currentOwner == game.gc.playerID)
                    {
                        zShift.z = 0.2f;
                    }
                    else
                    {
                        zShift.z = -0.2f;
                    }
                }
            }
            
            finalPosition = boardPosition + zShift;
            finalRotation = boardRotation;
        }

        // Eases toward the target by deltaTime*20 of the remaining distance; at 60 fps that is
        // about a third per frame, and above 20 units per second it overshoots and snaps.
        transform.position = Vector3.Lerp(transform.position, finalPosition, Time.deltaTime * 20);
        transform.rotation = Quaternion.Lerp(transform.rotation, finalRotation, Time.deltaTime * 20);

        //Update attachment cards if attachment row is browsed
        if (childCards.Count > 0 && browseChild)
        {
            AutoPlacementAttachments();
        }
    } //MONOBEHAVIOR Update()

    /// <summary>
    /// Loads the card data for the given set card ID and marks it known, revealed and face up, then
    /// plays the spawn effect; the face text is not rebuilt here.
    /// </summary>
    public void TurnCard(uint setCardID)
    {
        CardInfo turningCardInfo = game.gc.LoadCardID(setCardID);

        info = turningCardInfo;
        state.known = true;
        state.revealed = true;
        cardHidden = false;

        game.SpawnFX(transform);
    }

    /// <summary>
    /// Replaces info with the given set card, unless the ID is 0, which leaves the card untouched.
    /// Reapers get the larger 1.15 scale, which Update keeps applying.
    /// </summary>
    public void FlipCard(uint cardSetID)
    {
        if (cardSetID == 0) return;

        CardInfo flippingCardInfo = game.gc.LoadCardID(cardSetID);

        info = flippingCardInfo;

        if (info.categoryID == TYPE.Reaper)
        {
            summonScale = 1.15f;
        }
        else
        {
            summonScale = 1.0f;
        }

        transform.localScale = Vector3.one * summonScale;

        game.SpawnFX(transform);
    }

    /// <summary>
    /// Every click resets the long-press and drag arming. A click that ends this card's own drag
    /// only clears dragging. Clicks are ignored while another drag is in progress. Right-click
    /// opens the popup, and any other button is passed to DoubleClickerScript.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        longPress = 0;
        aboutToDrag = false;

        if (dragging)
        {
            dragging = false;
            return;
        }

        if (game.dragging)
        {
            return;
        }

        if (eventData.button == PointerEventData.InputButton.Right)
        {
            game.originalToggle.isOn = false;
            game.ShowCardPopup(this, false);

            return;
        }

        GetComponent<DoubleClickerScript>().Clicker();
        dragging = false;
        aboutToDrag = false;
    } //MONOBEHAVIOR OnPointerClick()

    /// <summary>
    /// Only a hovered card can start a drag. game.dragging is set even for opponent hand, discard
    /// and junk cards, which then return without arming a drag.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        longPress = 0;
        if (hover == false) return;

        game.dragging = true;

        if (state.zone == PLAYZONE.DISCARDOP || state.zone == PLAYZONE.HANDOP || state.zone == PLAYZONE.JUNKOP)
        {
            return;
        }

        // Any open attachment rows are folded away before the drag starts.
        CollapseChildren();

        aboutToDrag = true;
        draggingStartPos = transform.position;
        dragPosition = draggingStartPos;
        dragRotation = game.gameCamera.transform.rotation;
        Vector2 mousePos = game.mouse.ReadValue<Vector2>();

        // offset is the card's position minus the pointer's world point at the card's screen
        // depth, so during the drag the card keeps the same grab point under the pointer.
        screenPoint = game.gameCamera.WorldToScreenPoint(transform.position);
        Vector3 tmp = new Vector3(mousePos.x, mousePos.y, screenPoint.z);
        offset = transform.position - game.gameCamera.ScreenToWorldPoint(tmp);
    }

    /// <summary>
    /// Input System callback. A started phase acts as pointer down and a canceled phase as pointer
    /// up. Other phases carry the pointer position and move an armed drag, except while the game
    /// waits for a target.
    /// </summary>
    public void OnPointEvent(InputAction.CallbackContext ctx)
    {
        if (ctx.started)
        {
            OnPointerDown(null);
            return;
        }

        if (ctx.canceled)
        {
            OnPointerUp(null);
            return;
        }
        if (aboutToDrag == false) return;
        if (game.waitForTarget) return;

        Vector2 p = ctx.ReadValue<Vector2>();
        Vector3 withMousePos = new Vector3(p.x, p.y, screenPoint.z);
        Vector3 mouseOnCard = game.gameCamera.ScreenToWorldPoint(withMousePos) + offset;
        Vector3 tmpDiff = mouseOnCard - dragPosition;

        // The threshold is checked against the position from before this update, so dragging turns
        // on one move after the card passes about 0.32 units (squared distance 0.1). The flick
        // sound plays only on that switch.
        if ((dragPosition - draggingStartPos).sqrMagnitude > 0.1f)
        {
            if (dragging == false)
            {
                game.gc.audioControl.AddSfx(SFX.CARDFLICK, true, mouseOnCard);
            }

            dragging = true;
        }

        // Adding the difference puts dragPosition exactly at mouseOnCard.
        dragPosition = dragPosition + tmpDiff;
        dragRotation = game.gameCamera.transform.rotation;

        // A hand card only reorders its row while the pointer ray hits the Hand zone; other zones
        // reorder on every move. After a reorder the hover target follows the drag.
        if (state.zone == PLAYZONE.HAND)
        {
            RaycastHit raycastHit;
            bool hit = Physics.Raycast(game.gameCamera.ScreenPointToRay(p), out raycastHit, float.PositiveInfinity, LayerMask.GetMask("Zones"));

            if (hit && raycastHit.transform.tag == "Hand")
            {
                if (DragCardRow())
                {
                    hoverPosition = dragPosition;
                }
            }
        }
        else
        {
            if (DragCardRow())
            {
                hoverPosition = dragPosition;
            }
        }
    }

    public void OnPointerMove(PointerEventData eventData)
    {
        return;
    }

    /// <summary>
    /// Ends a press. The global drag flag is always cleared, then the method returns without action
    /// while targeting, when nothing was armed, or when the card moved less than the squared
    /// distance 0.1. For a real drag it raycasts the Zones layer, triggers included, and maps the
    /// hit tag to a zone. Untagged hits and misses count as the battlefield.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        longPress = 0;
        game.dragging = false;

        if (game.waitForTarget) return;
        if (dragging == false && aboutToDrag == false) return;

        if ((dragPosition - draggingStartPos).sqrMagnitude < 0.1f)
        {
            //The card hasn't moved far enough to be considered dragged
            aboutToDrag = false;
            return;
        }

        //Check in which zone this card was dropped
        if (dragging)
        {
            Vector2 p = game.mouse.ReadValue<Vector2>();
            PLAYZONE releaseZone = PLAYZONE.INVALID;
            RaycastHit raycastHit;
            bool hit = Physics.Raycast(game.gameCamera.ScreenPointToRay(p), out raycastHit, float.PositiveInfinity, LayerMask.GetMask("Zones"), QueryTriggerInteraction.Collide);

            if (hit)
            {
                if (raycastHit.transform.tag == "Draw")
                {
                    releaseZone = PLAYZONE.DRAW;
                }
                else
                if (raycastHit.transform.tag == "DrawOp")
                {
                    releaseZone = PLAYZONE.DRAWOP;
                }
                else
                if (raycastHit.transform.tag == "Discard")
                {
                    releaseZone = PLAYZONE.DISCARD;
                }
                else
                if (raycastHit.transform.tag == "DiscardOp")
                {
                    releaseZone = PLAYZONE.DISCARDOP;
                }
                else
                if (raycastHit.transform.tag == "Junk")
                {
                    releaseZone = PLAYZONE.JUNK;
                }
                else
                if (raycastHit.transform.tag == "JunkOp")
                {
                    releaseZone = PLAYZONE.JUNKOP;
                }
                else
                if (raycastHit.transform.tag == "Hand")
                {
                    releaseZone = PLAYZONE.HAND;
                }
                else
                if (raycastHit.transform.tag == "HandOp")
                {
                    releaseZone = PLAYZONE.HANDOP;
                }
                else
                {
                    releaseZone = PLAYZONE.BATTLEFIELD;
                }
            }
            else
            {
                releaseZone = PLAYZONE.BATTLEFIELD;
            }
            
            // The only drop that takes effect is a hand card with a nonzero setCardID released on
            // the battlefield, and only when CanPlayCard allows it. Every other drop leaves the
            // card's zone unchanged.
            if (state.zone == PLAYZONE.HAND && releaseZone == PLAYZONE.BATTLEFIELD && info.setCardID != 0)
            {
                if (!CanPlayCard()) return;
                PlayCard();
            }
            else
            if (releaseZone == PLAYZONE.HAND && state.zone != PLAYZONE.BATTLEFIELD) return;
            else
            if (releaseZone != PLAYZONE.BATTLEFIELD && releaseZone != PLAYZONE.DISCARD && releaseZone != PLAYZONE.DISCARDOP && releaseZone != PLAYZONE.JUNK && releaseZone != PLAYZONE.JUNKOP && releaseZone != PLAYZONE.DRAW && releaseZone != PLAYZONE.DRAWOP)
            {
                Debug.Log("Manage when another card goes from " + state.zone.ToString() + " to " + releaseZone.ToString());
            }
        }
    }

        /// <summary>
        /// Ignored during replays and drags. While the game waits for a target, the click resolves
        /// the target arrow on this card. Otherwise it plays a playable card that is outside the
        /// hand, since hand cards are played by dragging or double-clicking.
        /// </summary>
        public void OnCardSingleClick()
        {
        if (game.replay || dragging) return;

        if (game.waitForTarget)
        {
            game.ResolveTargetArrow(this);
            return;
        }

        if (CanPlayCard())
        {
            if (state.zone != PLAYZONE.HAND)
            {
                PlayCard();
            }
        }
    }

    /// <summary>
    /// On the battlefield a double-click opens the attachment row and drops hover. In piles it
    /// shows every card under the same parent. In either hand it plays a real, playable card,
    /// unless a replay is running.
    /// </summary>
    public void OnCardDoubleClick()
    {
        if (state.zone == PLAYZONE.BATTLEFIELD)
        {
            ExpandChildren();
            hover = false;
        }
        else if (state.zone != PLAYZONE.BATTLEFIELD && state.zone != PLAYZONE.HAND && state.zone != PLAYZONE.HANDOP)
        {
            List<GameObject> list = game.GetCardList(transform.parent);
            game.ShowPilePopup(list);
        }
        else
        {
            if (game.replay) return;

            if (info.setCardID != 0)
            {
                if (CanPlayCard())
                {
                    PlayCard();
                }
            }
        }
    }

    /// <summary>
    /// Starts hover. During a drag it only marks that the dragged card has the pointer again. An
    /// attached card of a collapsed parent ignores the pointer. While a row is browsed, battlefield
    /// cards that are top level or are browsing themselves ignore it too, so only the opened
    /// attachments react.
    /// </summary>
    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        if (game.dragging)
        {
            if (dragging)
            {
                lostMouse = false;
            }

            return;
        }

        if (parentCard != null && !parentCard.browseChild)
        {
            return;
        }

        if (game.browseChild && state.zone == PLAYZONE.BATTLEFIELD)
        {
            if (parentCard == null || browseChild)
            {
                return;
            }
        }

        bool forceHover = false;
        if (game.timeline.currentPhase == PHASEID.ATTACKATTACKERS ||
            game.timeline.currentPhase == PHASEID.ATTACKBLOCKERS ||
            game.timeline.currentPhase == PHASEID.RIPOSTEATTACKERS ||
            game.timeline.currentPhase == PHASEID.RIPOSTEBLOCKERS)
        {
            forceHover = true;
        }

        bool hoverCard = true;
        //Remove hover for pile cards not in visible part of the pile
        if (state.zone != PLAYZONE.BATTLEFIELD && state.zone != PLAYZONE.HAND && state.zone != PLAYZONE.HANDOP)
        {
            if (state.pileIndex != transform.parent.childCount - 2)
            {
                hoverCard = false;
            }
            else
            {
                if (transform.parent.childCount > 2)
                {
                    if (state.zone == PLAYZONE.JUNK || state.zone == PLAYZONE.DISCARD)
                        game.tutorial.ShowPopUp(TUTORIAL.PILE);
                }
            }
        }

        if (!hoverCard)
        {
            hover = false;
        }
        else
        {
            hover = true;
        }

        // A known but unrevealed battlefield card shows its face only while hovered; OnPointerExit
        // hides it again.
        if (state.zone == PLAYZONE.BATTLEFIELD && state.revealed == false && state.known)
        {
            cardHidden = false;
        }

        // The hover spot is the midpoint between the camera and the board position, converted to
        // viewport coordinates and clamped: clampView.x to .z bounds the horizontal value and .y
        // to .w the vertical one.
        Vector3 middleViewTarget = game.gameCamera.WorldToViewportPoint((game.gameCamera.transform.position + boardPosition) / 2.0f);

        middleViewTarget.x = Mathf.Clamp(middleViewTarget.x, game.clampView.x, game.clampView.z);
        middleViewTarget.y = Mathf.Clamp(middleViewTarget.y, game.clampView.y, game.clampView.w);

        hoverPosition = game.gameCamera.ViewportToWorldPoint(middleViewTarget);

        hoverRotation = game.gameCamera.transform.rotation;

        state.highlighted = true;
        // Tells the server this card is hovered, as "deckCardID 1"; OnPointerExit sends
        // "deckCardID 0".
        string opponentCardHover = state.deckCardID.ToString() + " " + 1;
        game.SendServerMessage(MSGID.CARDHOVER, opponentCardHover); //CARD HOVER_1
        sortingGroup.sortingLayerName = "3DMG";
        sortingGroup.sortingOrder = 8;
    }

    /// <summary>
    /// Ends hover, unless a drag is in progress, in which case the dragged card only records that
    /// it lost the pointer. The card then returns to the background sorting layer.
    /// </summary>
    public void OnPointerExit(PointerEventData pointerEventData)
    {
        if (game.dragging)
        {
            if (dragging)
            {
                lostMouse = true;
            }
            
            return;
        }

        hover = false;

        if (state.zone == PLAYZONE.BATTLEFIELD && state.revealed == false && state.known)
        {
            cardHidden = true;
        }

        state.highlighted = false;
        string opponentCardHover = state.deckCardID.ToString() + " " + 0;
        game.SendServerMessage(MSGID.CARDHOVER, opponentCardHover); //CARD HOVER_0
        // Sorting depth rises by 100 for each parent level, plus the pile index: a card with one
        // parent at pileIndex 3 gets 203.
        int depth = (GetNumberParents() + 1) * 100 + state.pileIndex;
        
        sortingGroup.sortingLayerName = "3DBG";
        sortingGroup.sortingOrder = depth;
    } //MONOBEHAVIOR OnPointerExit()

    /// <summary>
    /// Counts ancestors by following parentCard up to the root: 0 for a top-level card, 2 for a
    /// card attached to an attachment.
    /// </summary>
    public int GetNumberParents()
    {
        int p = 0;

        CardScript tempCard = this;
        if (tempCard.parentCard == null) return p;

        while (tempCard.parentCard != null)
        {
            tempCard = tempCard.parentCard;
            p++;
        }

        return p;
    }

    /// <summary>
    /// Cycles the harvest counter through the resources this card can produce, for its owner only.
    /// The options come from info.harvest merged with extraHarvest. A wildcard harvest offers all
    /// five base resources, and each two-resource type or ANY adds its components once, in the
    /// order first met.
    /// </summary>
    public void ClickHarvestCounter()
    {
        if (state.currentOwner != game.gc.playerID) return;

        List<RESSOURCE> list = new List<RESSOURCE>();
        List<RESSOURCELIST> totalHarvest = AddTwoRessourceLists(info.harvest, extraHarvest);

        if (info.harvestWildcard)
        {
            list.Add(RESSOURCE.ABYSS);
            list.Add(RESSOURCE.MACHINES);
            list.Add(RESSOURCE.ENERGY);
            list.Add(RESSOURCE.BLOOD);
            list.Add(RESSOURCE.DREAM);
        }
        else
        {
            for (int i = 0; i < totalHarvest.Count; i++)
            {
                switch (totalHarvest[i].type)
                {
                    case RESSOURCE.BLOMAC:
                        if (list.Contains(RESSOURCE.BLOOD) == false)
                        {
                            list.Add(RESSOURCE.BLOOD);
                        }
                        if (list.Contains(RESSOURCE.MACHINES) == false)
                        {
                            list.Add(RESSOURCE.MACHINES);
                        }
                        break;
                    case RESSOURCE.BLOABY:
                        if (list.Contains(RESSOURCE.BLOOD) == false)
                        {
                            list.Add(RESSOURCE.BLOOD);
                        }
                        if (list.Contains(RESSOURCE.ABYSS) == false)
                        {
                            list.Add(RESSOURCE.ABYSS);
                        }
                        break;
                    case RESSOURCE.ENEBLO:
                        if (list.Contains(RESSOURCE.BLOOD) == false)
                        {
                            list.Add(RESSOURCE.BLOOD);
                        }
                        if (list.Contains(RESSOURCE.ENERGY) == false)
                        {
                            list.Add(RESSOURCE.ENERGY);
                        }
                        break;
                    case RESSOURCE.ENEMAC:
                        if (list.Contains(RESSOURCE.MACHINES) == false)
                        {
                            list.Add(RESSOURCE.MACHINES);
                        }
                        if (list.Contains(RESSOURCE.ENERGY) == false)
                        {
                            list.Add(RESSOURCE.ENERGY);
                        } 
                        break;
                    case RESSOURCE.ENEABY:
                        if (list.Contains(RESSOURCE.ABYSS) == false)
                        {
                            list.Add(RESSOURCE.ABYSS);
                        }
                        if (list.Contains(RESSOURCE.ENERGY) == false)
                        {
                            list.Add(RESSOURCE.ENERGY);
                        }
                        break;
                    case RESSOURCE.MACABY:
                        if (list.Contains(RESSOURCE.ABYSS) == false)
                        {
                            list.Add(RESSOURCE.ABYSS);
                        }
                        if (list.Contains(RESSOURCE.MACHINES) == false)
                        {
                            list.Add(RESSOURCE.MACHINES);
                        }
                        break;
                    case RESSOURCE.DREBLO:
                        if (list.Contains(RESSOURCE.DREAM) == false)
                        {
                            list.Add(RESSOURCE.DREAM);
                        }
                        if (list.Contains(RESSOURCE.BLOOD) == false)
                        {
                            list.Add(RESSOURCE.BLOOD);
                        }
                        break;
                    case RESSOURCE.DREENE:
                        if (list.Contains(RESSOURCE.DREAM) == false)
                        {
                            list.Add(RESSOURCE.DREAM);
                        }
                        if (list.Contains(RESSOURCE.ENERGY) == false)
                        {
                            list.Add(RESSOURCE.ENERGY);
                        }
                        break;
                    case RESSOURCE.DREMAC:
                        if (list.Contains(RESSOURCE.DREAM) == false)
                        {
                            list.Add(RESSOURCE.DREAM);
                        }
                        if (list.Contains(RESSOURCE.MACHINES) == false)
                        {
                            list.Add(RESSOURCE.MACHINES);
                        }
                        break;
                    case RESSOURCE.DREABY:
                        if (list.Contains(RESSOURCE.DREAM) == false)
                        {
                            list.Add(RESSOURCE.DREAM);
                        }
                        if (list.Contains(RESSOURCE.ABYSS) == false)
                        {
                            list.Add(RESSOURCE.ABYSS);
                        }
                        break;
                    case RESSOURCE.ANY:
                        if (list.Contains(RESSOURCE.ABYSS) == false)
                        {
                            list.Add(RESSOURCE.ABYSS);
                        }

                        if (list.Contains(RESSOURCE.MACHINES) == false)
                        {
                            list.Add(RESSOURCE.MACHINES);
                        }
                        
                        if (list.Contains(RESSOURCE.ENERGY) == false)
                        {
                            list.Add(RESSOURCE.ENERGY);
                        }
                        
                        if (list.Contains(RESSOURCE.BLOOD) == false)
                        {
                            list.Add(RESSOURCE.BLOOD);
                        }

                        if (list.Contains(RESSOURCE.DREAM) == false)
                        {
                            list.Add(RESSOURCE.DREAM);
                        }

                        break;
                }
            }   
        }

        // With no options the choice resets to INVALID. With no prior choice it takes the first
        // option. Otherwise it moves to the next option, wrapping around: with options [BLOOD,
        // MACHINES], the value goes BLOOD, then MACHINES, then BLOOD. A current value that is not
        // in the list stays unchanged.
        if (list.Count == 0)
        {
            Debug.Log("No harvest choice?");
            harvestCounterValue = RESSOURCE.INVALID;
        }
        else
        {
            if (harvestCounterValue == RESSOURCE.INVALID)
            {
                harvestCounterValue = list[0];
            }
            else
            {
                //Shift value
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (harvestCounterValue == list[i])
                    {
                        if (i == list.Count - 1)
                        {
                            harvestCounterValue = list[0];
                        }
                        else
                        {
                            harvestCounterValue = list[i + 1];
                        }

                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends the player's choice for this card to the server. Each entry in playableCards that
    /// matches this deckCardID is one possible action, paired with the hash at the same index. The
    /// options are gathered from the last entry back and formatted as "id:hash:1 ".
    /// </summary>
    public void PlayCard()
    {
        game.currentCard = this;
        List<int> similarCardIndex = new List<int>();
        String reqAction = "";
        for (int i = game.playableCards.Count - 1; i >= 0; i--)
        {
            if (game.playableCards[i] == state.deckCardID)
            {
                similarCardIndex.Add(i);
                reqAction = reqAction + game.playableCards[i].ToString() + ":" + game.playableCardAbilityHashes[i] + ":1" + " ";
            }
        }

        // With one option the action goes straight to the server as "id:hash", and a hand card
        // moves to the stack position.
        if (similarCardIndex.Count == 1)
        {
            if (state.zone == PLAYZONE.HAND)
            {
                stack = true;
            }

            game.SendServerMessage(MSGID.TAKEACTION, state.deckCardID.ToString() + ":" + game.playableCardAbilityHashes[similarCardIndex[0]]); //TAKE ACTION
            return;
        }
        else
        if (similarCardIndex.Count > 1)
        {
            // With several options the player picks one through SelectAction, given "1;0;"
            // followed by the space-separated options.
            if (state.zone == PLAYZONE.HAND)
            {
                stack = true;
            }

            //Several actions available for this card, let the player pick one
            game.SelectAction(MSGID.TAKEACTION, "1" + ";" + "0" + ";" + reqAction);
        }
        else
        {
            // Cards with no playable action can still be picked as attackers or defenders; both
            // cases send PICKATTACKERS, and only when the card's ID appears exactly once in that
            // list.
            similarCardIndex.Clear();
            for (int j = 0; j < game.attackingCards.Count; j++)
            {
                if (game.attackingCards[j] == state.deckCardID)
                {
                    similarCardIndex.Add(j);
                }
            }

            if (similarCardIndex.Count == 1)
            {
                game.SendServerMessage(MSGID.PICKATTACKERS, game.attackingCards[similarCardIndex[0]].ToString()); //ATTACK PICKED
                return;
            }

            similarCardIndex.Clear();
            for (int j = 0; j < game.defendingCards.Count; j++)
            {
                if (game.defendingCards[j] == state.deckCardID)
                {
                    similarCardIndex.Add(j);
                }
            }

            if (similarCardIndex.Count == 1)
            {
                game.SendServerMessage(MSGID.PICKATTACKERS, game.defendingCards[similarCardIndex[0]].ToString()); //DEFENCE PICKED
                return;
            }
        }
    }
    
    /// <summary>
    /// Opens this card's attachment row. It closes other open rows first, puts the card on the
    /// background sorting layer, and tilts a tapped card by -20 degrees. The children snap to this
    /// card's position, become active and sort 100 above it, and Update's AutoPlacementAttachments
    /// then spreads them out.
    /// </summary>
    public void ExpandChildren()
    {
        if (game.timeline.playerPriority)
        {
            // The no-equipment tutorial only shows when the player has priority and the stored
            // equip tutorial flag equals 1.
            if (PlayerPrefs.GetInt("tutorial" + (int)TUTORIAL.EQUIP) == 1)
            {
                game.tutorial.ShowPopUp(TUTORIAL.EQUIPNONE);
            }
        }

        CollapseChildren();

        browseChild = true;
        game.browseChild = true;
        int depth = (GetNumberParents() + 1) * 100 + state.pileIndex;

        sortingGroup.sortingLayerName = "3DBG";
        sortingGroup.sortingOrder = depth;
        transform.localScale = Vector3.one * summonScale;


        if (state.tap == false)
        {
            boardRotation = Quaternion.identity * Quaternion.Euler(90, 0, 0f);
        }
        else
        {
            boardRotation = Quaternion.identity * Quaternion.Euler(90, 0, -20f);
        }

        for (int i = 0; i < childCards.Count; i++)
        {
            childCards[i].transform.position = transform.position;
            childCards[i].gameObject.SetActive(true);
            childCards[i].sortingGroup.sortingLayerName = "3DBG";
            childCards[i].sortingGroup.sortingOrder = depth + 100;
            childCards[i].sortingGroup.sortingOrder = depth + 100;
        }
    }

    /// <summary>
    /// Closes browsing on this card, then walks the tree from its root. The chain from this card up
    /// to the root is recorded first. Each child of the root outside that chain has browseChild
    /// cleared and its own children queued; the list grows while it is being read, so queued
    /// children are handled the same way. Chain members other than this card keep their state.
    /// </summary>
    public void CollapseChildren()
    {
        if (browseChild && game.timeline.playerPriority)
        {
            game.tutorial.ShowPopUp(TUTORIAL.EQUIP);
        }

        browseChild = false;
        game.browseChild = false;

        List<CardScript> cardList = new List<CardScript>();
        CardScript rootParent = this;
        cardList.Add(rootParent);

        while (rootParent.parentCard != null)
        {
            rootParent = rootParent.parentCard;
            cardList.Add(rootParent);
        }

        List<CardScript> childList = new List<CardScript>(rootParent.childCards);
        for (int i = 0; i < childList.Count; i++)
        {
            CardScript tempRootChild = childList[i];

            //Collapse all the children except for those that are part of the collapsing card's parent chain.
            if (!cardList.Contains(tempRootChild))
            {
                childList.AddRange(tempRootChild.childCards);
                tempRootChild.browseChild = false;
                game.browseChild = false;
            }
        }
    }

    /// <summary>
    /// Returns a new list holding baseList's entries with addList merged in. An added entry with
    /// zero multiplier that is not a wildcard is skipped. An entry matching an existing one on both
    /// type and wildcard adds its multiplier to it; otherwise it is appended. Example: base [BLOOD
    /// x2] plus [BLOOD x1, ENERGY x0] gives [BLOOD x3]. Neither input list gains or loses entries.
    /// </summary>
    public static List<RESSOURCELIST> AddTwoRessourceLists(List<RESSOURCELIST> baseList, List<RESSOURCELIST> addList)
    {
        List<RESSOURCELIST> newList = new List<RESSOURCELIST>(baseList);
        for (int i = 0; i < addList.Count; i++)
        {
            if (addList[i].multiplier != 0 || addList[i].wildcard) //Another filter, there is no point in iterating these.
            {
                bool _isDuplicate = false;
                for (int j = 0; j < newList.Count; j++)
                {
                    if (newList[j].type == addList[i].type && newList[j].wildcard == addList[i].wildcard)
                    {
                        RESSOURCELIST merged = newList[j];
                        merged.wildcard = addList[i].wildcard;
                        merged.multiplier += addList[i].multiplier;
                        newList[j] = merged; //assign the struct copy back into the list
                        
                        _isDuplicate = true;
                        break; //stop looping...
                    }
                }
                if (!_isDuplicate)
                {
                    newList.Add(addList[i]); //add the non-duplicate one
                }
            }
        }
        return newList;
    }

    /// <summary>
    /// Renders resources as TextMeshPro sprite tags, using each type's integer value as the sprite
    /// index. The count is written only above 1, and "X" marks wildcards when includeWild is set.
    /// Entries with multiplier 0 or below are left out. Example: multiplier 3, wildcard, type value
    /// 2 gives "3X&lt;sprite=2&gt;".
    /// </summary>
    public static String GetListString(List<RESSOURCELIST> list, bool includeWild = true)
    {
        String returnStr = "";
        for (int i = 0; i < list.Count; i++)
        {
            String wildCardTXT = "";
            if (list[i].wildcard && includeWild)
            {
                wildCardTXT = "X";
            }

            String multiplierTXT = "";
            if (list[i].multiplier > 1)
            {
                multiplierTXT = list[i].multiplier.ToString();
            }
            
            if (list[i].multiplier > 0)
            {
                returnStr = returnStr + multiplierTXT + wildCardTXT + "<sprite=" + ((int)list[i].type).ToString() + ">";
            }
        }

        return returnStr;
    }

    /// <summary>
    /// Cards with wildcard power take their power from counterValue, negated for powerNegative
    /// cards: counter 4 gives 4 or -4. Other cards return their printed info.power.
    /// </summary>
    public int GetPower()
    {
        if (info.powerWildcard)
        {
            if (info.powerNegative)
            {
                return (-counterValue);
            }
            else
            {
                return (counterValue);
            }
        }
        else
        {
            return (info.power);
        }
    }

    /// <summary>
    /// Merges tree harvest, printed harvest and extra harvest into one list, then resolves each
    /// entry. Wildcard entries take their multiplier from counterValue, so a wildcard with counter
    /// 0 yields zero of that resource.
    /// </summary>
    public List<RESSOURCELIST> GetHarvest()
    {
        List<RESSOURCELIST> finalRessources =
            AddTwoRessourceLists(AddTwoRessourceLists(state.treeHarvest, info.harvest), extraHarvest);
        for (int i = 0; i < finalRessources.Count; i++) //copy each element in a temp variable to be able to modify it
        {
            RESSOURCELIST RL = finalRessources[i];
            // Types past DREAM are resolved to the resource chosen on the harvest counter. If no
            // choice has been made yet, the entry keeps its original type.
            if (RL.type > RESSOURCE.HARVESTSIZE)
            {
                if (harvestCounterValue == RESSOURCE.INVALID) continue;

                RL.type = harvestCounterValue;
            }

            //Wildcard multipliers with counters
            if (RL.wildcard)
            {
                RL.multiplier = counterValue;
            }

            finalRessources[i] = RL;
        }

        return finalRessources;
    }

    /// <summary>
    /// Gathers the ancestors from nearest to root, then expands them starting at the root, so each
    /// ExpandChildren call, which collapses other rows first, leaves the rows above it open.
    /// </summary>
    public void RevealPath()
    {
        List<CardScript> chain = new List<CardScript>();
        CardScript tempCard = this;

        while (tempCard.parentCard != null)
        {
            chain.Add(tempCard.parentCard);
            tempCard = tempCard.parentCard;
        }

        for (int i = chain.Count - 1; i >= 0; i--)
        {
            chain[i].ExpandChildren();
        }
    }

    /// <summary>
    /// A card counts as playable when its deck ID appears in any of the playable, attacking or
    /// defending lists that the game currently offers.
    /// </summary>
    public bool CanPlayCard()
    {
        if (game.playableCards.Contains(state.deckCardID))
        {
            return true;
        }

        if (game.attackingCards.Contains(state.deckCardID))
        {
            return true;
        }

        if (game.defendingCards.Contains(state.deckCardID))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Brings the slot display in line with childCards. AddSlot is called for every current child,
    /// then any slot whose deck ID no longer belongs to a child is deleted, and finally the slots
    /// redraw.
    /// </summary>
    public void RefreshCardSlots()
    {
        List<uint> cardSlotIDs = new List<uint>();

        for (int i = 0; i < childCards.Count; i++)
        {
            CardScript child = childCards[i];
            cardSlotIDs.Add(child.state.deckCardID);

            slots.AddSlot(child);
        }

        for (int i = slots.cardDeckIDs.Count - 1; i >= 0; i--)
        {
            if (!cardSlotIDs.Contains(slots.cardDeckIDs[i]))
            {
                slots.DelSlot(slots.cardDeckIDs[i]);
            }
        }

        slots.Refresh();
    }

    /// <summary>
    /// Removes the card, then appends it again only if it is on the battlefield, so a re-added
    /// attachment moves to the end of the row and one that has left the battlefield drops out.
    /// </summary>
    public void RefreshAttachmentRow(CardScript card)
    {
        if (childCards.Contains(card))
        {
            childCards.Remove(card);
        }

        if (card.state.zone != PLAYZONE.BATTLEFIELD) return;

        childCards.Add(card);
    }

    /// <summary>
    /// Spreads the attachments in a row centered on this card, half a unit higher and half a unit
    /// toward the owner's side along z. Spacing is 24 divided by the child count, capped at 2.6.
    /// Three children sit at x-2.6, x and x+2.6. Twelve children sit 2 apart, from x-11 to x+11, so
    /// the row stays within 12 units of the center.
    /// </summary>
    public void AutoPlacementAttachments()
    {
        if (browseChild == false) return;
        if (childCards.Count == 0) return;

        float mergeRange = 12;
        float inSpace = mergeRange * 2 / childCards.Count;
        if (inSpace > 2.6f)
        {
            inSpace = 2.6f;
        }

        float shift = inSpace * childCards.Count * 0.5f - inSpace * 0.5f;
        float shift2 = 0;

        if (shift > Mathf.Abs(mergeRange))
            shift2 = shift - mergeRange;
        if (shift > Mathf.Abs(mergeRange))
            shift2 = shift + mergeRange;

        float xPos = boardPosition.x - shift + shift2;

        for (int i = 0; i < childCards.Count; i++)
        {
            CardScript child = childCards[i];
            child.boardPosition.x = xPos;
            child.boardPosition.y = boardPosition.y + 0.5f;

            if (state.currentOwner == game.opponentID)
            {
                child.boardPosition.z = boardPosition.z - 0.5f;
            }
            else
            {
                child.boardPosition.z = boardPosition.z + 0.5f;
            }

            xPos = xPos + inSpace;
        }
    }

    /// <summary>
    /// Reorders the row the dragged card belongs to so that it follows the pointer's x position.
    /// Top-level battlefield cards use the owner's attack or defend row, hand cards use the hand
    /// row, and attached cards use their parent's children. Only list order changes: boardPosition
    /// values are left as they are. Returns true when at least one swap happened.
    /// </summary>
    public bool DragCardRow()
    {
        bool dragMove = false;
        List<CardScript> row = null;

        if (parentCard == null)
        {
            PlayerAppScript player = game.playerScript;

            if (state.currentOwner != game.gc.playerID)
            {
                player = game.opponentScript;
            }

            if (state.zone == PLAYZONE.BATTLEFIELD)
            {
                if (player.attackRow.Contains(this))
                {
                    row = player.attackRow;
                }
                else
                if (player.defendRow.Contains(this))
                {
                    row = player.defendRow;
                }
            }
            else if (state.zone == PLAYZONE.HAND)
            {
                row = player.handRow;
            }
        }
        else
        {
            
            row = parentCard.childCards;
        }

        if (row == null) return dragMove;

        //Mouse movement/position math
        Vector2 p = game.mouse.ReadValue<Vector2>();
        // The pointer is projected at the camera's distance from this card's board position, so
        // its x can be compared with the board positions of the other cards in the row.
        Vector3 withMousePos = new Vector3(p.x, p.y, Vector3.Distance(game.gameCamera.transform.position, boardPosition));
        float xPositionInSpace = game.gameCamera.ScreenToWorldPoint(withMousePos).x;

        int i = row.IndexOf(this);

        // The first pass walks from right to left and moves the card left past each card whose x
        // is to the right of the pointer. The second pass moves it right the same way. Example:
        // row A, B, C at x 0, 2, 4, dragging C with the pointer at x 1, gives A, C, B.
        for (int j = row.Count - 1; j >= 0; j--)
        {
            CardScript card = row[j];
            //Swap
            if (xPositionInSpace < card.boardPosition.x)
            {
                if (i > j)
                {
                    row[i] = card;
                    row[j] = this;
                    i = j;

                    dragMove = true;
                }
            }
        }

        for (int j = 0; j < row.Count; j++)
        {
            CardScript card = row[j];
            //Swap
            if (xPositionInSpace > card.boardPosition.x)
            {
                if (i < j)
                {
                    row[i] = card;
                    row[j] = this;
                    i = j;

                    dragMove = true;
                }
            }
        }

        return dragMove;
    }

    public void CardSelect()
    {
        return;
    }

    /// <summary>
    /// Puts a hand, discard or draw card back at the z depth of its owner's draw pile; cards in
    /// other zones keep their z.
    /// </summary>
    public void CardDeselect()
    {
        if (state.zone == PLAYZONE.HAND ||
            state.zone == PLAYZONE.DISCARD ||
            state.zone == PLAYZONE.DRAW)
        {
            boardPosition.z = game.playerScript.drawPos.position.z;
        }
        else if (state.zone == PLAYZONE.HANDOP ||
            state.zone == PLAYZONE.DISCARDOP ||
            state.zone == PLAYZONE.DRAWOP)
        {
            boardPosition.z = game.opponentScript.drawPos.position.z;
        }
    }

    public void CardEngage()
    {
    }

    /// <summary>
    /// Clears the combat flags only when no more than one arrow, across the player's and the
    /// opponent's target arrows, starts or ends on this card. A card linked by two or more arrows
    /// stays engaged.
    /// </summary>
    public void CardDisengage()
    {
        if (state.isAttacking || state.isDefending)
        {
            int tmpCount = 0;
            for (int i = 0; i < game.targetArrows.Count; i++)
            {
                if (game.targetArrows[i].startCard == this) tmpCount++;
                if (game.targetArrows[i].endCard == this) tmpCount++;
            }
            for (int i = 0; i < game.opponentTargetArrows.Count; i++)
            {
                if (game.opponentTargetArrows[i].startCard == this) tmpCount++;
                if (game.opponentTargetArrows[i].endCard == this) tmpCount++;
            }
            if (tmpCount > 1)
            {
                return;
            }

            state.isAttacking = false;
            state.isDefending = false;
        }
    }

    /// <summary>
    /// Returns the card to its resting state: untapped with a flat rotation, disengaged under
    /// CardDisengage's arrow rule, and with all counters and the harvest choice cleared.
    /// </summary>
    public void ResetCard()
    {
        state.tap = false;
        boardRotation = Quaternion.identity * Quaternion.Euler(90, 0, 0f);
        CardDisengage();
        
        counterValue = 0;
        damageCounterValue = 0;
        harvestCounterValue = RESSOURCE.INVALID;
    }

    public void WorshipStar()
    {
        return;
    }
}
