/*
 * Spawns resource effects that fly from a position toward the player's reserve icon for that
 * resource, and tracks them. CreateHarvestFX makes h.multiplier instances, each with the sprite
 * and target indexed by the resource type and a random unit direction scaled by initSpeed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ParticleAttractorScript : MonoBehaviour
{
    public GameObject ressourcePrefab;
    public float initSpeed = 1f;
    public List<RessourceScript> harvests;
    public List<Sprite> sprites;

    public void CreateHarvestFX(PlayerAppScript player, RESSOURCELIST h, Vector3 pos)
    {
        for (int i = 0; i < h.multiplier; i++)
        {
            RessourceScript ressourceFx = Instantiate(ressourcePrefab).GetComponent<RessourceScript>();
            ressourceFx.transform.position = pos;
            ressourceFx.spriteRenderer.sprite = sprites[(int)h.type];
            ressourceFx.target = player.reserve.ressourcesObj[(int)h.type].transform.position;
            ressourceFx.vector = UnityEngine.Random.insideUnitCircle.normalized * initSpeed;

            harvests.Add(ressourceFx);
        }
    }

    public void Update()
    {
        // Unity reports destroyed objects as null; walking backward keeps RemoveAt from skipping
        // the next entry.
        for (int i = harvests.Count - 1; i >= 0; i--)
        {
            if (harvests[i] == null)
            {
                harvests.RemoveAt(i);
            }
        }
    }
}
