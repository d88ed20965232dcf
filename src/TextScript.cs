/*
 * Copies the configured string into the TextMeshPro object once, at Start.
 */
using TMPro;
using UnityEngine;

public class TextScript : MonoBehaviour {
    public string textString;
    public TextMeshPro textObject;

    public void Start()
    {
        textObject.text = textString;
    }
}
