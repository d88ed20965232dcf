/*
 * Copies another SpriteRenderer's sprite, color, sorting layer, sorting order and material onto
 * this object's own renderer every frame, once Start has found it.
 */
using UnityEngine;

public class CopySpriteScript : MonoBehaviour
{
	public SpriteRenderer sourceSprite;
	private SpriteRenderer targetSprite;

	private void Start()
	{
		targetSprite = GetComponent<SpriteRenderer>();
	}

	private void Update()
	{
		if(sourceSprite != null && targetSprite != null)
		{
			targetSprite.sprite = sourceSprite.sprite;
			targetSprite.color = sourceSprite.color;
			targetSprite.sortingLayerID = sourceSprite.sortingLayerID;
			targetSprite.sortingOrder = sourceSprite.sortingOrder;
			targetSprite.material = sourceSprite.material;
		}
	}
}
