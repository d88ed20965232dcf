/*
 * Rebuilds a row of at most three token images for a card. The first inDeck tokens are followed by
 * tokens up to allowed, and each one takes one of four sprites depending on ownership. A count
 * label shows when owned exceeds 3.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class CardTokenUseScript : MonoBehaviour
{
    public uint inDeck;
    public uint allowed;
    public uint owned;
    public bool shared;
    public List<Sprite> sprites;
    public GameObject tokenPrefab;
    public List<Image> tokens;
    public TextMeshProUGUI cardCount;

    public void Modify(uint i, uint a, uint o, bool s)
    {
        inDeck = i;
        allowed = a;
        owned = o;
        shared = s;

        if (inDeck > 3)
        {
            inDeck = 3;
        } 
        if (allowed > 3)
        {
            allowed = 3;
        }

        //destroy all previous tokens
        for (int j = transform.childCount - 1; j >= 0; --j)
        {
            GameObject go = transform.GetChild(j).gameObject;

            if (go == cardCount.gameObject) continue;

            // DestroyImmediate removes the old tokens at once, so they are gone before the new
            // ones take their sibling indices.
            DestroyImmediate(go);
        }

        for (uint j = 0; j < inDeck; j++)
        {
            GameObject go = Instantiate(tokenPrefab, transform);
            Image im = go.GetComponent<Image>();
            
            // If inDeck is 2 and owned is 1, token 0 gets sprites[1] and token 1 gets sprites[0].
            // A single shared copy always gets sprites[1].
            if (j < owned || ((inDeck==1) && (shared)))
            {
                im.sprite = sprites[1];
            }
            else
            {
                im.sprite = sprites[0];
            }
            // Each token moves to index j ahead of the label, so the label ends up last.
            go.transform.SetSiblingIndex((int)j);
        }

        // Runs only when allowed exceeds inDeck. With inDeck 1, allowed 3 and owned 2, j=1 gets
        // sprites[2] and j=2 gets sprites[3].
        for (uint j = inDeck; j < allowed; j++)
        {
            GameObject go = Instantiate(tokenPrefab, transform);
            Image im = go.GetComponent<Image>();
            if (owned > j)
            {
                im.sprite = sprites[2];
            }
            else
            {
                im.sprite = sprites[3];
            }
            go.transform.SetSiblingIndex((int)j);
        }

        if (owned > 3)
        {
            cardCount.text = "x" + owned;
            cardCount.gameObject.SetActive(true);
        }
        else
        {
            cardCount.gameObject.SetActive(false);
        }
    }
}
