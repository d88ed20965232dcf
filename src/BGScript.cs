/*
 * Holds a GameScript reference; the class defines no behaviour of its own.
 */
using UnityEngine;

public class BGScript : MonoBehaviour
{
    public GameScript gameController;
}
