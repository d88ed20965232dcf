/*
 * Places a showcase card for each card ID in the first set's range that has a non-zero setCardID,
 * then saves a screenshot.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class SetPlateScript : MonoBehaviour{

    [FormerlySerializedAs("gameController")]
    public GameControllerScript gc = null;

	public GameObject cardUIPrefab;

    public bool screenshot = false;

	public void TakeScreenShot(){
        // Writes ScreenShot.png to the data folder at twice the screen resolution.
        ScreenCapture.CaptureScreenshot (Application.dataPath+"/ScreenShot.png", 2);
		Debug.Log ("Screenshot Camera: "+Application.dataPath+"/ScreenShot.png");
	}

    public void Init(){

        // The controller is looked up by tag, which replaces any value set in the inspector.
        gc = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameControllerScript>();

        for (uint i = gc.allSets[0].setMinRange; i <= gc.allSets[0].setMaxRange; i++){

            CardInfo info = gc.LoadCardID(i);

            if (info.setCardID != 0){
                CardUIScript CardUIS = Instantiate(cardUIPrefab, transform).GetComponent<CardUIScript>();
                CardUIS.showcase = true;
                CardUIS.LoadCardInfo(gc, info);
            }
        }

        TakeScreenShot ();
    }
    

}
