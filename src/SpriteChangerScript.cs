/*
 * Holds a sprite renderer reference; its Start and Update do nothing.
 */
using UnityEngine;

public class SpriteChangerScript : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public void Start()
    {
    }

    public void Update()
    {
    }
}
