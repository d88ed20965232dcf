/*
 * Shows whose turn it is by drawing that side's phase image fully opaque and the other at 20%
 * alpha, reapplied every frame from playerTurn.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PhaseScript : MonoBehaviour
{
    public Image playerPhase;
    public Image opponentPhase;

    public bool playerTurn;

    #region Monobehaviour Functions

    public void Start()
    {
    }

    public void Update()
    {
        if (playerTurn)
        {
            playerPhase.color = new Color(1f, 1f, 1f, 1f);
            opponentPhase.color = new Color(1f, 1f, 1f, 0.2f);
        }
        else
        {
            playerPhase.color = new Color(1f, 1f, 1f, 0.2f);
            opponentPhase.color = new Color(1f, 1f, 1f, 1f);
        }
    }

    #endregion
}
