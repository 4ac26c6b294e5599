using UnityEngine;

public class jwFPS : MonoBehaviour {
	
	void Update () {
	
	if(Time.frameCount %10 == 0){
		/*
		 * Refresh FPS counter only every 10 rendered frames
		 */
		guiText.text = (1.0f / Time.smoothDeltaTime).ToString("F2");
		}
	}
}
