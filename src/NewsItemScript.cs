/*
 * Holds a news entry's ID and its date and message labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewsItemScript : MonoBehaviour
{
    public uint id;
    public Text date;
    public Text msg;
}
