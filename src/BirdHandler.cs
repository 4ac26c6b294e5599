/*
 * Ambient bird that flies sideways at speed and is respawned beyond a camera edge when it strays
 * too far, unless it carries a pingu. When a launched pingu enters its trigger, or another bird
 * hands one over through DoCatchPingu, it parents the pingu, adds a BirdCatchedHandler, registers
 * it as the game's controlled bird and raises its speed. Reset repositions it and removes any such
 * handler.
 */
using UnityEngine;

public class BirdHandler : MonoBehaviour {

	/// <summary>
	/// Default and Fly share 0, so the values index spriteAnim.animations directly: Catch 1, Land
	/// 2, Glide 3, Flap 4.
	/// </summary>
	public enum animTag {Default=0,Fly=0,Catch,Land,Glide,Flap};
	
	public float baseSpeed = 0.75f;
	public float speedRandom = 0.2f;
	public float catchSpeedUp = 2.0f;
	public float baseWeight = 5.0f;
	[HideInInspector]public float speed = 0;
	public float maxY = 5.2f;
	public float minY = 0.8f;
	public float floorPosY = 0.082f;
	
	// reference to game controller
	[HideInInspector]public GameController gameCtrl;
	
	[HideInInspector]public PinguHandler catchedPinguCtrl = null;
	[HideInInspector]public bool carryPingu = false;
	private BirdCatchedHandler birdCatchedCtrl = null;

	private exSpriteAnimation spriteAnim;
	private Vector3 tmpVec3;
	private bool collisionActive;

	void Start() {
		gameCtrl = GameController.instance;
		spriteAnim = GetComponent<exSpriteAnimation>();
		Reset();
	}

	void Update () {	
		transform.Translate(Vector3.right*Time.deltaTime*speed, Space.World);
		// Checked only every tenth frame to limit the bounds test.
		if (!carryPingu && Time.frameCount % 10 == 0) { // check for resetting every 10 frames

			// reset if out of bounds
			if (Mathf.Abs(Camera.main.transform.position.x-transform.position.x) > gameCtrl.camViewWidth) {
				Reposition();
			}
		}
	}
	
	public void Reposition() {
		tmpVec3 = transform.position;
		// Picks a side at random and places the bird up to three sprite widths beyond that camera
		// edge.
		tmpVec3.x = Random.value > 0.5 
					? gameCtrl.camLeftEdge - renderer.bounds.size.x*Random.value*3.0f 
					: gameCtrl.camRightEdge + renderer.bounds.size.x*Random.value*3.0f;
		tmpVec3.y = Random.Range(minY,maxY);
		// A small depth jitter of ±0.015.
		tmpVec3.z = gameCtrl.worldZPos + (Random.value-0.5f)*0.03f;
		transform.position = tmpVec3;
		transform.rotation = Quaternion.identity;

		// With the defaults speed lands between 0.65 and 0.85.
		speed = baseSpeed + speedRandom * (Random.value-0.5f);		
	}
	
	public void Reset() {
		Reposition();
		PlayAnimationClip(animTag.Default);
		if (birdCatchedCtrl) { // reset catched pingu if existing
			birdCatchedCtrl.CleanUpAndRemove();
			birdCatchedCtrl = null;
		}
		carryPingu = false;
	}
	
	public void PlayAnimationClip(int idx) {
		spriteAnim.Play(spriteAnim.animations[idx].name);
	}
	
	public void PlayAnimationClip(animTag tag) {
		spriteAnim.Play(spriteAnim.animations[(int)tag].name);		
	}
	
	public void OnAnimClipCompleted(int nextClip) {
		PlayAnimationClip(nextClip);
	}
	
	public bool DoCatchPingu(PinguHandler pingu) {
		if (pingu != null) {
			carryPingu = true;
			catchedPinguCtrl = pingu;
			PlayAnimationClip(animTag.Catch);
			pingu.transform.position = transform.position + new Vector3(0.0f, -0.06f, 0.02f);
			pingu.transform.rotation = transform.rotation;
			pingu.transform.parent = transform;
			
			// now make story-ending controlled bird
			birdCatchedCtrl = gameObject.AddComponent<BirdCatchedHandler>();
			birdCatchedCtrl.rigidbody.mass = birdCatchedCtrl.weight = baseWeight;
			// The pingu's velocity, tripled, becomes an impulse on the bird; zero when the pingu
			// has no rigidbody.
			tmpVec3 = pingu.rigidbody ? pingu.rigidbody.velocity : Vector3.zero;
			birdCatchedCtrl.rigidbody.AddForce(tmpVec3*3, ForceMode.Impulse);

			gameCtrl.controlledBird = birdCatchedCtrl;
			// With the default catchSpeedUp of 2 this doubles the speed.
			speed *= catchSpeedUp;
			return true;
		}
		return false;
	}

	public void OnTriggerEnter (Collider otherCol) {
		// Catches count only in the PinguLaunched state.
		if (otherCol.gameObject.layer == gameCtrl.pinguLayer 
				&& gameCtrl.gameState == GameController.stateTag.PinguLaunched) {
			if (otherCol.attachedRigidbody != null) {
				tmpVec3 = otherCol.attachedRigidbody.velocity;
				Destroy(otherCol.attachedRigidbody);
			}
			otherCol.enabled = false;
			catchedPinguCtrl = otherCol.GetComponent<PinguHandler>();
			DoCatchPingu(catchedPinguCtrl);
		}
	}
	
}
