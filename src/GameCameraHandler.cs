/*
 * Follows the transform given to target, returning to its home position when target is cleared.
 * LateUpdate eases height within minY..maxY, pulls depth toward minZ as the controlled bird's
 * speed rises, then lerps toward that point. isFollowing drops to false once the target is gone.
 */
using UnityEngine;

public class GameCameraHandler : MonoBehaviour {
	
	public float dampingX = 5.0f;
	public float dampingY = 5.0f;
	public float speedDampFactor = 1.0f;
	public float minY = 0.5f;
	public float maxY = 1.5f;
	public float minZ = -4.0f;
	public Vector3 targetOffset;

	Transform _target = null;
	bool _isFollowing = false;
	Vector3 homePosition;
	Vector3 offsetVector = Vector3.zero;
	float baseFOV;
	GameController gameCtrl;

	Vector3 tmpVec3;
	float tmpFloat;

	void Awake() {
		gameCtrl = GameController.instance;
		homePosition = transform.position + targetOffset;
		transform.position = homePosition;
		baseFOV = camera.fieldOfView;
	}
	
	void LateUpdate() {
		if (_target) { // if target is set
			// get target position
			tmpVec3 = _target.position + offsetVector;
			tmpVec3.y = Mathf.Clamp(Mathf.Lerp(transform.position.y,tmpVec3.y,Time.deltaTime*dampingY),minY,maxY);
			tmpFloat = 0;
			if (gameCtrl.controlledBird) {
				tmpFloat = gameCtrl.controlledBird.birdCtrl.speed / speedDampFactor;
			}
			// Speed 0.5 with factor 1 gives 0.5, and smoothstep 0.5, so the camera sits halfway
			// from home depth to minZ.
			tmpVec3.z = Mathf.Lerp(homePosition.z,minZ,tmpFloat*tmpFloat*(3-2*tmpFloat)); // smoothstep

			// camera tweens smoothly at target position
			transform.position = Vector3.Lerp(transform.position,tmpVec3,Time.deltaTime*dampingX);
		} else {
			_isFollowing = false;
		}
	}
	
	public bool isFollowing {
		get {
			return _isFollowing;
		}
	}

	public Transform target {
		get {
			return _target;
		}
		set {
			if (value) {
				// Keeps the camera's current depth distance to the new target on top of
				// targetOffset.
				offsetVector = targetOffset + new Vector3(0,0,transform.position.z-value.position.z);
				_target = value;
				_isFollowing = true;
			} else { // set to home position
				_isFollowing = false;
				_target = null;
				transform.position = homePosition;
			}
		}
	}
}
