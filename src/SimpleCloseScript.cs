/*
 * Handles cancel by closing this object unless one of the blocking objects is active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SimpleCloseScript : MonoBehaviour {

    public GameObject visibleObject;
    public List<GameObject> blockingObjects;
    public UnityEvent targetEvent;

    public void OnCancelEvent(){
        for(int i = 0; i < blockingObjects.Count; i++){
            if (blockingObjects[i].activeSelf)
                return;
        }

        // Runs targetEvent, shows visibleObject if one is set, and then hides itself.
        if(targetEvent != null){
            targetEvent.Invoke();
        }

        if(visibleObject != null){
            visibleObject.SetActive(true);
        }
        gameObject.SetActive(false);
    }

}
