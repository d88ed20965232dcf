/*
 * Moves a sprite toward target, starting with a push vector that decays each frame, and destroys
 * it once close.
 */
using UnityEngine;

public class RessourceScript : MonoBehaviour{
	public SpriteRenderer spriteRenderer;
	public Vector2 target;
	public Vector2 vector;
	public float minDist = 0.1f;
	public float decel = 5;
	public void Update () {
		vector = Vector2.Lerp (vector, Vector2.zero, Time.deltaTime * decel);
		Vector2 delta = target - (Vector2)transform.position;
		// As vector shrinks, more of delta is covered: with magnitude 0.3, 70% of the remaining
		// distance is added.
		transform.position += (Vector3)vector + (Vector3)(delta * (1 - vector.magnitude));
		if (Vector2.SqrMagnitude ((Vector2)transform.position - target) < minDist) {
			Destroy (gameObject);
		}
	}
}
