using UnityEngine;

public class BusyCursorHandler : MonoBehaviour {

	private Rect drawRect;
	private float rotValue;
	Vector3 circlePos = new Vector3(0.5f,0.5f,30f);
	
	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
		rotValue += Time.deltaTime * 1000f;
		// Moves on a circle of radius 1/15 around (0.5, 0.5), turning at 10 radians per second.
		circlePos.x = Mathf.Sin(Time.time*10.0f)/15 + 0.5f;
		circlePos.y = Mathf.Cos(Time.time*10.0f)/15 + 0.5f;
		gameObject.transform.position = circlePos;
	}
}
