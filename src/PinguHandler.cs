using UnityEngine;

public class PinguHandler : MonoBehaviour
{
	/// <summary>
	/// Default and Fly share clip 0, so Land is 1 and Crash is 2. The animation list order must
	/// match.
	/// </summary>
	public enum animTag { Default = 0, Fly = 0, Land, Crash } 
	public enum soundTags {Ready, Launch, Land, Crash}
	
	public AudioClip[] sounds;
	
	public Quaternion startRotation;
	
	private GameController gameCtrl;
 	private float startPosX;
 	private float rigidbodyMass;
 	private float rigidbodyDrag;
	private exSpriteAnimation spriteAnim;
	
	
	void Awake() {
		gameCtrl = GameController.instance;
		spriteAnim = GetComponent<exSpriteAnimation>();
		startPosX = transform.position.x;
		startRotation = transform.rotation;		
		// Cached because a crash destroys the rigidbody and Launch rebuilds it with these values.
		rigidbodyMass = rigidbody.mass;
		rigidbodyDrag = rigidbody.drag;
		PlayAnimationClip(animTag.Default);  // set first image in sprite stripe
	}

	void Update () {
		// show orientation of pingu in flight
		if (rigidbody) transform.right = rigidbody.velocity;
	}
		
	// Getter, returns the distance between currate location and starting point
	
	public float distanceTravelled {
		// For example, 12 units right of the start with distanceScale 0.5 gives 6. Moving left
		// also counts as positive.
		get {return Mathf.Abs((transform.position.x - startPosX) * gameCtrl.distanceScale); }
	}

	// flight & crash handlers to play animations

	public void PlayAnimationClip(int idx) {
		spriteAnim.Play(spriteAnim.animations[idx].name);
	}

	public void PlayAnimationClip(animTag tag) {
		spriteAnim.Play(spriteAnim.animations[(int)tag].name);
	}
	
	// physics handlers
	
	public void Launch(float startSpeed) {
		// attach new rigidBody, if necessary (crashes remove the body again)
		if (rigidbody == null) {
			gameObject.AddComponent<Rigidbody>();
			rigidbody.mass = rigidbodyMass;
			rigidbody.drag = rigidbodyDrag;
			collider.enabled = true;  // in case it was disabled after a crash
		}	
		transform.parent = null;   // detach from catapult
		// Reset first so the random tilt does not add up across launches. The integer Range yields
		// 15 to 34 degrees.
		transform.rotation = startRotation;  // standing upright
		transform.Rotate(Vector3.forward,-Random.Range(15,35)); // add some fun to it
		transform.Translate(0,0.1f,0,Space.World);		// lightly pop him off the arm		
		rigidbody.AddForce(transform.right * (2f + startSpeed), ForceMode.Impulse);
		gameCtrl.OnCatapultLaunched(gameObject);
	}
	
	public void OnLaunched() 
	{ 
		audio.PlayOneShot(sounds[(int)soundTags.Launch]);
	}

	// landing sets the landing animation and reactivates gravity and 
	// sets the speed to nearly nil
	
	public void OnLanded(float speed) 
	{ 
		audio.PlayOneShot(sounds[(int)soundTags.Land]);
		PlayAnimationClip(animTag.Land);
		gameObject.AddComponent<Rigidbody>();
		rigidbody.useGravity = false;  // need to sink in a bit
		rigidbody.drag = 3;           // slow down on landing
		rigidbody.AddForce(Vector3.right * speed, ForceMode.Impulse);
	
		gameCtrl.OnPinguLanded();
	}

	// trigger against beach for end of life
	
	public void OnTriggerEnter(Collider otherCol) 
	{ 
		// Launch re-enables the collider, so only one crash per flight is reported.
		if (collider.enabled) {            // prevent multiple crashes (shouldn't happen but better be save)
			if (otherCol.gameObject.layer == gameCtrl.beachLayer) {
				collider.enabled = false;  // avoid any more triggers
				Destroy(rigidbody);  // pingu will be kept still where it lands
				audio.PlayOneShot(sounds[(int)soundTags.Crash]);
				gameCtrl.OnPinguCrashed();
			}
		}
	}
}
