/*
 * Keeps an effect 0.1 units above follow; DestroyFX removes it.
 */
using UnityEngine;

public class SingleFXScript : MonoBehaviour{
    public Transform follow;
    public void Update(){
        if(follow){
            transform.position = follow.position + Vector3.up * 0.1f;
        }
    }
    public void DestroyFX(){
        Destroy(this.gameObject);
    }
}
