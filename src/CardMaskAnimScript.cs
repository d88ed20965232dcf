/*
 * Swaps a SpriteMask's sprite each frame to sprites[index], also in the editor, starting from the
 * first sprite.
 */
using UnityEngine;
using System.Collections.Generic;


[ExecuteInEditMode]
public class CardMaskAnimScript:MonoBehaviour{
    public SpriteMask spriteMask;
    public int index;
    public List<Sprite> sprites;
    public CardScript cardScript;
    public int level;

    void Start(){
        spriteMask.sprite=sprites[0];
    }
    void Update(){
        // Index must lie within the sprites list.
        spriteMask.sprite = sprites[index];
    }
}
