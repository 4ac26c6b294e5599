/*
 * Places its object so that, seen through cameraToUse (Camera.main if unset), it sits
 * relativeOffset pixels in from the chosen horizontal and vertical screen edges, either at Start
 * or after snapDelay seconds. Resnap keeps the screen depth returned by WorldToScreenPoint, so the
 * object keeps its distance from the camera. With autoRemove, the component removes itself after
 * snapping once.
 */
using UnityEngine;

public class SnapToScreenEdge : MonoBehaviour {
	public enum snapHTag: int { None = 0, Left = 1, Right = 2};
	public enum snapVTag: int { None = 0, Top = 1, Bottom = 2};
	public snapHTag snapHorizontal;
	public snapVTag snapVertical;

	public bool autoRemove = false;
	public Camera cameraToUse;
	public Vector2 relativeOffset = Vector2.zero;
	public float snapDelay = 0;
	
	Vector3 tmpVec3;
	
	public void Start () {
		if(cameraToUse == null){
			cameraToUse = Camera.main;
		}
		if(snapDelay != 0){
			StartCoroutine(DelayedResnap(snapDelay));
		}else{
			Resnap();
		}
	}
	
	public System.Collections.IEnumerator DelayedResnap(float delay){
		yield return new WaitForSeconds(delay);
		Resnap();
	}
	
	public void Resnap(){
		tmpVec3 = cameraToUse.WorldToScreenPoint(transform.position);
		switch(snapHorizontal){
		case snapHTag.Left:
			tmpVec3.x = relativeOffset.x;
			break;
		case snapHTag.Right:
			// Offsets count inward from the edge: a screen width of 800 and offset.x of 20 put x
			// at 780.
			tmpVec3.x = Screen.width - relativeOffset.x;
			break;
		case snapHTag.None:
		default:
			break;
		}
		
		switch(snapVertical){
		case snapVTag.Top:
			// Screen y grows upward from the bottom, so Top measures the offset down from
			// Screen.height.
			tmpVec3.y = Screen.height - relativeOffset.y;
			break;
		case snapVTag.Bottom:
			tmpVec3.y = relativeOffset.y;
			break;
		case snapVTag.None:
		default:
			break;
		}
		transform.position = cameraToUse.ScreenToWorldPoint(tmpVec3);
		if(autoRemove)
			DestroyImmediate(this);
	}
	
}
