/*
 * Removes its game object and itself as soon as Start runs. The FPS coroutine counts frames across
 * each frequency-second wait using real time and writes the rounded rate to the GUIText, e.g. 30
 * frames in 0.5 s gives "60 fps".
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(GUIText))]
public class FPSCounter : MonoBehaviour 
{
    public float frequency = 0.5F;
	
    public int FramesPerSec { get; protected set; }

	void Start()
	{
		Destroy(gameObject);
		Destroy(this);
	}
	
    private IEnumerator FPS()
	{
        for(;;){
            // Capture frame-per-second
            int lastFrameCount = Time.frameCount;
            float lastTime = Time.realtimeSinceStartup;
            yield return new WaitForSeconds(frequency);
            float timeSpan = Time.realtimeSinceStartup - lastTime;
            int frameCount = Time.frameCount - lastFrameCount;
 
            // Display it
            FramesPerSec = Mathf.RoundToInt(frameCount / timeSpan);
            gameObject.guiText.text = FramesPerSec.ToString() + " fps";
        }
    }
}
