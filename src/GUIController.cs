using UnityEngine;

public class GUIController : MonoBehaviour {
	
	public const float BaseScreenAspect = 1.5f;
	const float baseOrthoGraphicSize = 160.0f;
	
	void Awake () {
		// adjust ortho graphic camera size to cover height with 320 units
		camera.orthographic = true;
		// Wider than 1.5 keeps 160; narrower screens grow the size, so aspect 1.333 gives 180 and
		// 1.5 gives 160.
		if (camera.aspect > BaseScreenAspect) {
			camera.orthographicSize = baseOrthoGraphicSize;
		} else {
			camera.orthographicSize = 240.0f / camera.aspect;
		}
	}
	
}
