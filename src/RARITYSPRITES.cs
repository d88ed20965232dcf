/*
 * Serializable wrapper for a sprite list, so it can be held and edited as a field in the Unity
 * inspector.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RARITYSPRITES
{
    public List<Sprite> rarity;
}
