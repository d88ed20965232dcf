/*
 * Every frame, fills three labels from the checkpoint: the next block number, the time until it,
 * and whether the block qualifies.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class BlockchainInfoScript : MonoBehaviour
{
	[FormerlySerializedAs("gameController")]
	public GameControllerScript gc;
	public Text blockInfo;
    public Text nextBlockInfo;
    public Text blockQualifiedInfo;

	public void Init()
    {
        blockInfo.text = (gc.checkpoint.checkpoint.lastBlock + 1).ToString();

        // A negative time until the next block shows "Imminent" instead of a formatted time.
        if (gc.checkpoint.nextBlockTime < 0)
        {
            nextBlockInfo.text = "Imminent";
        }
        else
        {
            nextBlockInfo.text = gc.FormatTime(gc.checkpoint.nextBlockTime);
        }

		// Only a zero value shows "No".
		if (gc.checkpoint.blockQualif == 0)
        {
            blockQualifiedInfo.text = "No";
        }
		else
		{
			blockQualifiedInfo.text = "Yes";
		}
    }

	// Update is called once per frame
	public void Update()
    {
        Init();
	}
}
