/*
 * Closes the window containing this object by deactivating its parent, after firing targetEvent
 * and reactivating visibleObject. Awake attaches Close to a Button on the same object when there
 * is one, and OnCancelEvent closes only when none of blockingObjects is active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CloseWindowScript : MonoBehaviour
{
    public GameObject visibleObject;
    public List<GameObject> blockingObjects;
    public bool block;

    public UnityEngine.Events.UnityEvent targetEvent;

    public void Awake()
    {
        Button btn = GetComponent<Button>();
        if (btn)
        {
            btn.onClick.AddListener(Close);
        }
        block = false;
    }

    /// <summary>
    /// Activates every ancestor up to the root, since an object only shows when all its parents are
    /// active.
    /// </summary>
    public void MakeParentVisibleRecursive(GameObject obj)
    {
        if (obj.transform.parent != null)
        {
            obj.transform.parent.gameObject.SetActive(true);
            MakeParentVisibleRecursive(obj.transform.parent.gameObject);
        }
    }

    public void Close()
    {
        if (targetEvent != null)
            targetEvent.Invoke();

        if (visibleObject != null)
        {
            visibleObject.SetActive(true);

            MakeParentVisibleRecursive(visibleObject);
        }
        gameObject.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Any one active blocking object prevents the close.
    /// </summary>
    public void OnCancelEvent()
    {
        block = false;
        for (int i = 0; i < blockingObjects.Count; i++)
        {
            if (blockingObjects[i].activeSelf)
            {
                block = true;
                break;
            }
        }
        if (!block)
        {
            Close();
            block = false;
        }
    }
}
