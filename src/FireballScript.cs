/*
 * When fadeOut is set, Start gives every sibling of this object a CanvasGroup, and Update then
 * copies opacity into all of their alphas each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FireballScript : MonoBehaviour
{
	public RewardChoiceScript choiceScript;
	public bool fadeOut = true;
	public bool selfDestroy;
	public bool ended;
	public float opacity;
	private List<CanvasGroup> parentGroups;
	public Text xpText;

	private void Start()
	{
		parentGroups = new List<CanvasGroup>();

		if (fadeOut)
		{
			// Get all its parents
			GameObject parent = gameObject.transform.parent.gameObject;
			if (parent != null)
			{
				for (int i=0;i<parent.transform.childCount;i+=1)
				{
					GameObject child = parent.transform.GetChild(i).gameObject;
					// Only siblings are collected, so this object itself keeps full opacity.
					if (child != this.gameObject)
					{
						CanvasGroup canvasgroup = child.GetComponent<CanvasGroup>();
						if (canvasgroup == null)
						{
							canvasgroup = child.AddComponent<CanvasGroup>();
						}

						parentGroups.Add(canvasgroup);
					}
				}
			}
		}
	}

	public void Update()
	{
		for (int i=0;i<parentGroups.Count;i+=1)
		{
			parentGroups[i].alpha = opacity;
		}
	}

	public void Destroy()
	{
		// Removes the object only when selfDestroy is set.
		if (selfDestroy)
			Destroy(this.gameObject);
	}
}
