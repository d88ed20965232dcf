/*
 * Shows one chat line for ten seconds, then destroys its object; Init cuts the message to 250
 * characters and colors it yellow when src is true, white otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatTextScript : MonoBehaviour
{
    public float timer;
    public float maxTime;
    public bool source;
    public Text textLine;
    public int maxLength;

    public void Init(string msg, bool src)
    {
        timer = 0;
        // Limits are set here, so inspector values for maxTime and maxLength are replaced on each
        // Init.
        maxTime = 10;
        maxLength = 250;
        if (msg.Length > maxLength)
        {
            msg = msg.Substring(0, maxLength);
        }
        textLine.text = msg;
        if (src)
        {
            textLine.color = Color.yellow;
        }
        else
        {
            textLine.color = Color.white;
        }
    }

    public void Update()
    {
        timer += Time.deltaTime;
        if(timer > maxTime)
        {
            Destroy(gameObject);
        }
    }
}
