/*
 * Catapult that launches a pingu. Launch clears the ready flag, stores the object and plays the
 * launch animation. The private callbacks set the ready flag and notify GameController, or
 * activate, tilt and push the stored object. Reset destroys an object that was launched before the
 * catapult became ready again.
 */
using UnityEngine;

[RequireComponent(typeof(exSpriteAnimation))]
public class CatapultHandler : MonoBehaviour {

	public enum soundTags {Ready, Launch, Crash, ShortFlight,MediumFlight,LongFlight};
	public exSpriteAnimClip launchAnimation;
	public float catapultForce = 1.1f;
	public float launchRandom = 10.0f;
	public AudioClip[] sounds;
	bool _readyToLaunch = false;
	
	GameController gameCtrl;
	exSpriteAnimation spriteAnim;
	GameObject ammo;

	void Start() {
		gameCtrl = GameController.instance;
		spriteAnim = GetComponent<exSpriteAnimation>();
	}

	public bool readyToLaunch {
		get { return _readyToLaunch; }
	}
	
	private void OnCatapultReady () {
		_readyToLaunch = true;
		audio.PlayOneShot(sounds[(int)soundTags.Ready]);
		gameCtrl.OnPinguReady();
	}
	
	private void OnCatapultLaunched () {
		if (ammo) {
			ammo.active = true;
			// Rotates by a random angle between -launchRandom and -5 degrees about Z (by default
			// -10 to -5), turning the push direction transform.right downward.
			ammo.transform.Rotate(new Vector3(0,0,Random.Range(-launchRandom,-5.0f)), Space.World);
			ammo.rigidbody.AddForce(ammo.transform.right*catapultForce,ForceMode.Impulse);
			gameCtrl.OnCatapultLaunched(ammo);
		}
	}

	public void Launch(GameObject launchedObject) {
		_readyToLaunch = false;
		ammo = launchedObject;
		spriteAnim.Play(launchAnimation.name);
	}
	
	public void Reset() {
		// Only ammo launched since the last ready state is removed, and the camera stops following
		// it first.
		if (!_readyToLaunch && ammo != null) {
			gameCtrl.Follow(null);
			Destroy(ammo);
			ammo = null;
		}
		spriteAnim.Play(spriteAnim.defaultAnimation.name);		
	}
	
}
