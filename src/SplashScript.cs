/*
 * Passes the splash animation event to the game controller, or stops the music instead when it is
 * quitting. Without a controller it does nothing.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class SplashScript : MonoBehaviour
{
    [FormerlySerializedAs("gameController")] public GameControllerScript gc;
    
    public void SplashStartAnim()
    {
        if (gc)
        {
            if (!gc.wantsToQuit)
                gc.SplashStartAnim();
            else
                gc.audioControl.ChangeSong(SONG.NONE,false);
        }
    }
}
