/*
 * Holds card at cardPosition each frame while the effect exists, hides it with a camera shake,
 * plays the explosion sound, and on removal ends the game.
 */
using UnityEngine;

public class ExplosionScript : MonoBehaviour
{
	public GameScript game;
	public Vector3 cardPosition;
	public GameObject card;

	public void Update()
	{
		if (card != null)
		{
			card.transform.position = cardPosition;
		}
	}

	public void HideCard()
	{
		card.SetActive(false);
		game.CameraShake(true);
	}

	public void DestroyFX()
	{
		Destroy(this.gameObject);

		// showWinEnding 1 wins, 0 loses, and any other value is a draw.
		if (game.showWinEnding == 1)
			game.WinGame();
		else
		if (game.showWinEnding == 0)
			game.LooseGame();
		else
			game.DrawGame();

		card.SetActive(true);
	}

	public void PlaySound()
	{
		game.gc.audioControl.AddSfx(SFX.EXPLOSION, true, gameObject.transform.position);
	}
}
