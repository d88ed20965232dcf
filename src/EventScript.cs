/*
 * Shows gc.eventScoreLerp or gc.oppScoreLerp, chosen by playerScore, as a rounded, grouped number.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EventScript : MonoBehaviour
{
    public GameControllerScript gc;
    public TMP_Text scoreText;
    public bool playerScore;

    private void Update()
    {
        float score = (playerScore) ? gc.eventScoreLerp : gc.oppScoreLerp;

        // The "#,#" format prints zero as empty, so scores under 1 are written as "0" directly.
        if (score < 1)
        {
            scoreText.text = "0";
            return;
        }

        scoreText.text = Mathf.RoundToInt(score).ToString("#,#");
    }
}
