/*
 * Wraps a background tile around the game camera on the x axis. Every tenth frame, a tile more
 * than one tile width behind the camera jumps forward by twice its width minus overlap, and one
 * that far ahead jumps back by the same amount. Reset returns it to its start position.
 */
using UnityEngine;

public class TileHandler : MonoBehaviour {
	
	public float overlap = 0;
	
	float tileWidth;
	GameController gameCtrl;
	Transform gameCamTransform;
	Vector3 homePos;
	float dir;

	void Start(){
		gameCtrl = GameController.instance;
		gameCamTransform = gameCtrl.gameCam.transform;
		Mesh mesh = GetComponent<MeshFilter>().mesh;
			// World width is the mesh's x extent times the local x scale.
			tileWidth = mesh.bounds.size.x * transform.localScale.x;
		homePos = transform.position;
	}
	
	void Update () {
		
		if(Time.frameCount % 10 == 0){
			// With width 10 and overlap 0, a tile at x 14 and a camera at x 25 differ by 11, so
			// the tile moves to 34.
			if(gameCamTransform.position.x - transform.position.x > tileWidth){
				transform.Translate(new Vector3(tileWidth*2 - overlap, 0, 0));
				
			}else if(transform.position.x - gameCamTransform.position.x > tileWidth){
				transform.Translate(new Vector3(-tileWidth*2 + overlap, 0, 0));
				
			}
		}
	}
	
	public void Reset(){
		transform.position = homePos;
	}
	
}
