/*
 * Draws an arrow from a start card toward either the pointer or an end card. OnPointEvent stores
 * the pointer's world position in endPos while the arrow is unlocked. Update then places this
 * object and lineEnd each frame, and shortens the line a quarter unit at both ends. It turns the
 * head sprite along the direction and colours the arrow: yellow while it follows the pointer, and
 * `color` once locked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

public class ArrowScript : MonoBehaviour
{
    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc;
    public GameScript game;
    public Camera cam;
    public GameObject lineEnd;
    public GameObject arrowHead;
    public LineRenderer line;
    public bool locked;
	public Color color;

    public CardScript startCard;
    public CardScript endCard;

	public Vector3 endPos;

	void Awake()
	{
		// Set here on every Awake, so any colour assigned in the Inspector is replaced by cyan.
		color = Color.cyan;
		line.SetPosition(0, transform.position);
		line.SetPosition(1, endPos);
		gc = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameControllerScript>();
	}

	public void OnPointEvent(InputAction.CallbackContext ctx)
	{
		if (!locked)
		{
			var data = ctx.ReadValue<Vector2>();
			// The z of 10 is the distance in front of the camera at which the screen point is
			// placed in world space.
			endPos = cam.ScreenToWorldPoint(new Vector3(data.x, data.y, 10));
		}
    }

	// Update is called once per frame
	public void Update()
    {
		if (cam == null)
		{
			gameObject.SetActive(value: false);
			return;
		}
		if (startCard != null && game != null)
		{
			// Takes the midpoint between the card and the camera and converts it to viewport
			// space. Setting z to 10 then puts the arrow's start 10 units in front of the camera,
			// over the card's screen position.
			Vector3 startViewport = cam.WorldToViewportPoint((startCard.transform.position + cam.transform.position) / 2f);
			startViewport.z = 10f;
			base.transform.position = cam.ViewportToWorldPoint(startViewport);
			base.transform.rotation = cam.transform.rotation;
		}
		if (!locked)
		{
			lineEnd.transform.position = endPos;
		}
		else if (endCard != null)
		{
			Vector3 endCardViewport = cam.WorldToViewportPoint((endCard.transform.position + cam.transform.position) / 2f);
			endCardViewport.z = 10f;
			lineEnd.transform.position = cam.ViewportToWorldPoint(endCardViewport);
		}
		else
		{
			Vector3 endPosViewport = cam.WorldToViewportPoint((endPos + cam.transform.position) / 2f);
			endPosViewport.z = 10f;
			lineEnd.transform.position = cam.ViewportToWorldPoint(endPosViewport);
		}
		// A quarter-unit step along the arrow, used to pull both ends of the line inward.
		Vector3 offset = (base.transform.position - lineEnd.transform.position).normalized;
		offset /= 4f;
		// The offset squared is 0.0625, so the line is hidden when the ends are closer than about
		// 0.354 units, because 0.125 is greater than the squared distance.
		if (offset.sqrMagnitude * 2f > (base.transform.position - lineEnd.transform.position).sqrMagnitude)
		{
			line.enabled = false;
		}
		else
		{
			line.enabled = true;
		}
		line.SetPosition(0, base.transform.position - offset);
		line.SetPosition(1, lineEnd.transform.position + offset);
		arrowHead.transform.position = lineEnd.transform.position + offset;
		Vector3 direction = lineEnd.transform.position - base.transform.position;
		// Minus 90 turns a sprite drawn pointing up to face along the x/z direction.
		float angle = Mathf.Atan2(direction.z, direction.x) * Mathf.Rad2Deg - 90f;
		// The head takes the UI camera's rotation when a GameScript is set, otherwise that of cam.
		arrowHead.transform.rotation = (game != null ? game.uiCamera : cam).transform.rotation * Quaternion.Euler(0f, 0f, angle);
		if (!locked)
		{
			arrowHead.GetComponent<SpriteRenderer>().color = Color.yellow;
			GetComponent<LineRenderer>().startColor = Color.yellow;
			GetComponent<LineRenderer>().endColor = Color.yellow;
		}
		else
		{
			arrowHead.GetComponent<SpriteRenderer>().color = color;
			GetComponent<LineRenderer>().startColor = color;
			GetComponent<LineRenderer>().endColor = color;
		}
	}
}
