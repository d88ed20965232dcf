/*
 * Shows small equipment icons, one child object per distinct deck card ID, laid out on a grid
 * seven cells wide. cardSlots, cardSlotPos and cardDeckIDs are parallel lists, and AddSlot and
 * DelSlot change all three together. Refresh computes a target position for each slot, and Update
 * eases each slot toward its target every frame. AddSlot gives a new slot the target zero, so it
 * stays at the centre until Refresh runs.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class CardSlotScript : MonoBehaviour
{
    public CardScript cardScript;
    public GameObject cardSlotPrefab;
    public List<GameObject> cardSlots;
    public List<uint> cardDeckIDs;
    public float spacing = 0.35f;
    public List<Vector3> cardSlotPos;
    public CardSlotScript()
    {
        cardSlots = new List<GameObject>();
        cardDeckIDs = new List<uint>();
        cardSlotPos = new List<Vector3>();
    }

    public void Update()
    {
        for (int i = 0; i < cardSlots.Count; ++i)
        {
            // t = deltaTime*10: at 60 fps about 0.17, so each frame covers roughly a sixth of the
            // remaining distance. Above 0.1 s per frame t exceeds 1 and Lerp clamps it, snapping
            // to the target.
            cardSlots[i].transform.localPosition = Vector3.Lerp(cardSlots[i].transform.localPosition, cardSlotPos[i], Time.deltaTime*10.0f);
        }
    }

    public void Refresh()
    {
        if (cardSlots.Count > 0)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }

        if (cardSlots.Count == 0)
        {
            return;
        }

        int height = 1;

        if (cardSlots.Count > 6)
        {
            // Row 0 leaves its centre cell empty and holds 6 slots, and later rows hold 7, so the
            // +1 counts the skipped cell. Seven slots give ceil(8/7) = 2, and fourteen give 3.
            height = (int)Mathf.Ceil((cardSlots.Count+1) / 7.0f);
        }

        int l = 0;
        for (int j = 0; j <= height; j++)
        {
            for (int i = -3; i <= 3; i++)
            {
                // Skips the centre cell of row 0. For 8 slots, row 0 holds six at i = -3..-1 and
                // 1..3, and row 1 holds the last two at i = -3 and -2.
                if ((i != 0) || (j != 0))
                {
                    GameObject cs = cardSlots[l];
                    l++;
                    // A null slot still uses up a grid cell, but its position is left as it was.
                    if (cs == null)
                    {
                        continue;
                    }

                    float x = i * spacing;
                    float y = j * spacing;

                    // With spacing 0.35, i = -3 gives x = -1.05. Rows grow downward because y is
                    // negated.
                    cardSlotPos[l - 1] = new Vector3(x, -y, 0);

                    if (l >= cardSlots.Count)
                    {
                        return;
                    }
                }
            }
        }
    }

    public Sprite GetCardSprite(CardScript cs)
    {
        // Only Equipment cards get an icon. Types are checked in this fixed order, so a card that
        // is both Armor and Shield gets index 2.
        if (cs.info.categoryID == TYPE.Equipment)
        {
            if (cs.info.types.Contains(TYPE.Armor))
            {
                // Sprites come from the controller reached through cardScript, not through the
                // card passed in.
                return cardScript.game.gc.equipSprites[2];
            }

            if (cs.info.types.Contains(TYPE.Bodypart))
            {
                return cardScript.game.gc.equipSprites[3];
            }

            if (cs.info.types.Contains(TYPE.Book))
            {
                return cardScript.game.gc.equipSprites[4];
            }

            if (cs.info.types.Contains(TYPE.Explosives))
            {
                return cardScript.game.gc.equipSprites[5];
            }

            if (cs.info.types.Contains(TYPE.Gloves))
            {
                return cardScript.game.gc.equipSprites[7];
            }

            if (cs.info.types.Contains(TYPE.Headgear))
            {
                return cardScript.game.gc.equipSprites[8];
            }

            if (cs.info.types.Contains(TYPE.Footwear))
            {
                return cardScript.game.gc.equipSprites[6];
            }

            if (cs.info.types.Contains(TYPE.Pendant))
            {
                return cardScript.game.gc.equipSprites[9];
            }

            if (cs.info.types.Contains(TYPE.Ring))
            {
                return cardScript.game.gc.equipSprites[10];
            }

            if (cs.info.types.Contains(TYPE.Rune))
            {
                return cardScript.game.gc.equipSprites[11];
            }

            if (cs.info.types.Contains(TYPE.Shield))
            {
                return cardScript.game.gc.equipSprites[12];
            }

            if (cs.info.types.Contains(TYPE.Tool))
            {
                return cardScript.game.gc.equipSprites[13];
            }

            if (cs.info.types.Contains(TYPE.Weapon))
            {
                return cardScript.game.gc.equipSprites[14];
            }
        }

        // A null result makes AddSlot add nothing.
        return null;
    }

    public void AddSlot(CardScript cs)
    {
        // A deck card ID that is already shown is ignored.
        if (cardDeckIDs.Contains(cs.state.deckCardID))
        {
            return;
        }

        Sprite s = GetCardSprite(cs);
        if (s == null)
        {
            return;
        }
        cardDeckIDs.Add(cs.state.deckCardID);
        cardSlotPos.Add(Vector3.zero);
        // worldPositionStays false keeps the prefab's local transform under this object.
        GameObject go = Instantiate(cardSlotPrefab, gameObject.transform, false);
        cardSlots.Add(go);
        go.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().sprite = s;
    }

    public void DelSlot(uint deckId)
    {
        // Removes only the first match, at the same index in all three lists, so they stay
        // aligned. Destroy is deferred, but the object is already out of the list.
        for (int i=0;i<cardSlots.Count;i++)
        {
            if (cardDeckIDs[i] == deckId)
            {
                Destroy(cardSlots[i]);
                cardSlots.RemoveAt(i);
                cardSlotPos.RemoveAt(i);
                cardDeckIDs.RemoveAt(i);
                return;
            }
        }
    }
}
