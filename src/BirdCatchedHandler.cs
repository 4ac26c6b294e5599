/*
 * Player-controlled flight added to a bird that carries a pingu. Awake adds an AudioSource and a
 * Rigidbody locked to vertical movement, and starts a TurboHandler on the same object if there is
 * one. Update decays BirdHandler.speed and the uplift and adds any turbo push. FixedUpdate turns
 * speed and uplift into vertical forces and tilts the sprite by vertical velocity. FlapWings gives
 * upward impulses and extra speed, and tagged trigger contacts end the flight by passing the pingu
 * on, throwing it or crashing, each followed by CleanUpAndRemove.
 */
using UnityEngine;


public class BirdCatchedHandler : MonoBehaviour {

	public float weight = 4.75f;
	public float flapForce = 5.0f;
	public float flapSpeedPush = 0.1f;
	public float constantUplift = 8.0f;
	public float lastFlapTime = 0;
	public float drag = 0.6f;
	
	public BirdHandler birdCtrl;

	// private stuff
	GameController gameCtrl;
	TurboHandler turboCtrl;
	float heightFactor;
	/// <summary>
	/// Used two ways in FixedUpdate: as a small continuous force above maxY and as a per-step
	/// velocity change once speed is nearly zero.
	/// </summary>
	Vector3 downForce = Vector3.up*(-2.5f);
	float currentUplift;
	float currentSpeedPush;

	float tmpFloat;
	Vector3 tmpVec3;
	Quaternion tmpQuat;
	
	void Awake() {

		// get necessary game controllers
		gameCtrl = GameController.instance;

		// get relevant controllers
		birdCtrl = GetComponent<BirdHandler>();
		turboCtrl = GetComponent<TurboHandler>();
		
		// setup sounds
		gameObject.AddComponent<AudioSource>();
		// This looping-capable clip is the one played by FixedUpdate while the bird is above maxY,
		// separate from the one-shot sounds.
		audio.clip = gameCtrl.birdSounds[(int)GameController.soundTag.MultipleBirds];
		audio.playOnAwake = audio.loop = false;
		audio.PlayOneShot(gameCtrl.birdSounds[(int)GameController.soundTag.OneBird]);

		// add rigidbody for physical forces
		gameObject.AddComponent<Rigidbody>();
		rigidbody.mass = weight;
		rigidbody.drag = drag;
		// With X and Z frozen the rigidbody moves only vertically; horizontal travel comes from
		// BirdHandler.Update translating by speed.
		rigidbody.constraints = RigidbodyConstraints.FreezeRotation
											| RigidbodyConstraints.FreezePositionX
											| RigidbodyConstraints.FreezePositionZ; // use some physics
		rigidbody.interpolation = RigidbodyInterpolation.Extrapolate;

		// Starts the flap timer so the first FlapWings timing check measures from this moment.
		lastFlapTime = Time.time;
		
		if (turboCtrl != null) {
			// A nonzero push makes Update keep adding speed every frame until OnTurboStopped sets
			// it to zero.
			currentSpeedPush = turboCtrl.turboSpeedPush;
			turboCtrl.StartEngine(this);
			gameObject.layer = gameCtrl.birdLayer;
		}
	}

	public void Update() {
		
		// gradually decelerate bird
		if (rigidbody) {
			// Frame-rate independent decay: repeated over one second the factor approaches
			// e^-0.17, so speed and uplift lose roughly 16% per second.
			tmpFloat = 1.0f-0.17f*Time.deltaTime;
			birdCtrl.speed *= tmpFloat;
			currentUplift *= tmpFloat;
			birdCtrl.speed += currentSpeedPush*Time.deltaTime;
			
		}
	}
	
	public void FixedUpdate() {
		if (rigidbody) {

			// if bird is "airborne" slowdown faster
			if (transform.position.y > birdCtrl.maxY) {
				if (!audio.isPlaying) {
					audio.Play();
				}
				rigidbody.AddForce(downForce*Time.fixedDeltaTime, ForceMode.Force);
				birdCtrl.speed *= 1.0f - Time.fixedDeltaTime;
			}
			
			// reduce current speed if velocity y is unequal 0
			birdCtrl.speed -= 2.8f*rigidbody.velocity.y*Time.fixedDeltaTime;
			
			// Below 0.05 the uplift stops, and each step subtracts downForce*fixedDeltaTime from
			// the velocity (0.05 per 0.02 s step).
			if (birdCtrl.speed < 0.05) {
				rigidbody.AddForce(downForce*Time.fixedDeltaTime, ForceMode.VelocityChange);
			} else {
				rigidbody.AddForce(Vector3.up*(currentUplift+1.5f*currentSpeedPush), ForceMode.Force);
			}
			// Nose-up tilt is 15 degrees per unit of upward velocity and nose-down only 8, eased
			// in by Slerp because rigidbody rotation is frozen.
			if (rigidbody.velocity.y > 0) {
				tmpQuat = Quaternion.Euler(0,0,rigidbody.velocity.y*15);
			} else {
				tmpQuat = Quaternion.Euler(0,0,rigidbody.velocity.y*8);
			}
			transform.rotation = Quaternion.Slerp(transform.rotation,tmpQuat,Time.deltaTime*4);
		}
	}

	public void FlapWings() {
		FlapWings(1.0f);
	}

	/// <summary>
	/// Flap without the timing check: smoothstep of y/maxY scales the impulse from full at y = 0 to
	/// none at maxY.
	/// </summary>
	public void OLD_FlapWings(float power) {

		// set animation
		birdCtrl.PlayAnimationClip(BirdHandler.animTag.Flap);
		audio.PlayOneShot(gameCtrl.birdSounds[(int)GameController.soundTag.Flap],power);	
		
		// check if y in [0,maxY], calc quotient ->
		// decrease impulse if near upper edge
		if (rigidbody) {
			tmpFloat = transform.position.y/birdCtrl.maxY;
			heightFactor = Mathf.Lerp(1.0f,0.0f,tmpFloat*tmpFloat*(3-2*tmpFloat)); // smoothstep
			rigidbody.AddForce(Vector3.up*heightFactor*flapForce*power,ForceMode.Impulse);

			// increase speed
			if (turboCtrl == null) {
				birdCtrl.speed += flapForce * flapSpeedPush * power;
			} else {
				birdCtrl.speed += flapForce * flapSpeedPush * power/2.0f;
			}
		
			// apply uplift ... it should be damped gradually
			currentUplift = constantUplift;
		}

		lastFlapTime = Time.time;
	}	
	
	public void FlapWings(float power) {
		
		// set animation
		birdCtrl.PlayAnimationClip(BirdHandler.animTag.Flap);
		audio.PlayOneShot(gameCtrl.birdSounds[(int)GameController.soundTag.Flap],power);	
		
		// check if y in [0,maxY], calc quotient ->
		// decrease impulse if near upper edge
		if (rigidbody) {
			// Ratio of height to ceiling, fed into smoothstep t*t*(3-2t); at half of maxY it gives
			// 0.5.
			tmpFloat = transform.position.y/birdCtrl.maxY;
			
			// Compares the time since the last flap with half the current speed. For speed 2 and a
			// flap 1.5 s earlier, |1.5 - 1| = 0.5, which falls in (0.25, 1.0) and selects the
			// weaker curve.
			float timeDiff = Mathf.Abs(Time.time - lastFlapTime - birdCtrl.speed/2.0f);
			if (timeDiff > 0.25f && timeDiff < 1.0f) {
				// At half height the weaker curve gives 0.45, while the stronger one below gives
				// 0.55.
				heightFactor = Mathf.Lerp(0.65f,0.25f,tmpFloat*tmpFloat*(3-2*tmpFloat)); // smoothstep
			} else {
				heightFactor = Mathf.Lerp(1.0f,0.1f,tmpFloat*tmpFloat*(3-2*tmpFloat)); // smoothstep
			}
			rigidbody.AddForce(Vector3.up*heightFactor*flapForce*power,ForceMode.Impulse);

			// increase speed
			if (turboCtrl == null) {
				// With the defaults and power 1 this adds 0.5 plus heightFactor/8; a turbo bird
				// gets half the flap part and no height bonus.
				birdCtrl.speed += flapForce * flapSpeedPush * power + heightFactor/8.0f;
			} else {
				birdCtrl.speed += flapForce * flapSpeedPush * power/2.0f;
			}
		
			// apply uplift ... it should be damped gradually
			currentUplift = constantUplift;
		}
		
		lastFlapTime = Time.time;
	}	
	
	/// <summary>
	/// Tears down in stages: the collider and turbo stop at once, the rigidbody is removed now,
	/// audio after 2 s so a playing sound can end, and this component after 5 s.
	/// </summary>
	public void CleanUpAndRemove() {
		if(collider) {
			collider.enabled = false;
		}
		if (turboCtrl != null) {
			turboCtrl.StopEngine();
		}
		if (rigidbody) {
			Destroy(rigidbody);
		}
		if (audio) {
			Destroy(audio,2.0f);
		}
		Destroy(this,5);
	}

	/// <summary>
	/// With turboCtrl cleared, later flaps use the non-turbo speed gain and CleanUpAndRemove skips
	/// StopEngine.
	/// </summary>
	public void OnTurboStopped() {
		currentSpeedPush = 0;
		turboCtrl = null;
	}
	
	/// <summary>
	/// Only with a pingu does it launch, at four times the bird's speed; in every case the bird
	/// stops and is put upright at floorPosY.
	/// </summary>
	public void DoThrowPingu(PinguHandler pingu) {
		if (pingu) {
			audio.PlayOneShot(gameCtrl.birdSounds[(int)GameController.soundTag.OneBird]);
			birdCtrl.PlayAnimationClip(BirdHandler.animTag.Land);
			gameCtrl.controlledBird = null;
			birdCtrl.catchedPinguCtrl.Launch(birdCtrl.speed*4);
		}
		birdCtrl.speed = 0;
		tmpVec3 = transform.position;
		tmpVec3.y = birdCtrl.floorPosY;
		transform.position = tmpVec3;
		transform.rotation = Quaternion.identity;
	}
	
	/// <summary>
	/// The bird's speed at impact is handed to the pingu's OnLanded before the bird is stopped and
	/// grounded.
	/// </summary>
	public void DoBirdCrashed(PinguHandler pingu) {
		if (pingu) {
			pingu.OnLanded(birdCtrl.speed);
		}
		birdCtrl.speed = 0;
		birdCtrl.PlayAnimationClip(BirdHandler.animTag.Land);
		audio.PlayOneShot(gameCtrl.birdSounds[(int)GameController.soundTag.Land]);
		tmpVec3 = transform.position;
		tmpVec3.y = birdCtrl.floorPosY;
		transform.position = tmpVec3;
		transform.rotation = Quaternion.identity;	
	}
	
	public void OnTriggerEnter (Collider otherCol) {
		if (collider.enabled) {
			switch (otherCol.tag) {
			case "Bird": // test for speedbird, then try to pass pingu on
				// Only birds on speedBirdLayer take the pingu; DoCatchPingu returns false for a
				// null pingu, leaving this bird unchanged.
				if (otherCol.gameObject.layer == gameCtrl.speedBirdLayer) {
					BirdHandler otherBird = otherCol.GetComponent<BirdHandler>();
					if (otherBird.DoCatchPingu(birdCtrl.catchedPinguCtrl)) {
						collider.enabled = true; // if pingu is successfully transferred
						birdCtrl.catchedPinguCtrl = null;
						birdCtrl.carryPingu = false;
						birdCtrl.PlayAnimationClip(BirdHandler.animTag.Default);
						CleanUpAndRemove();
					}
				}
				break;
			case "Energizer":
				// Resetting the timer makes timeDiff equal speed/2, so at speed 1 (0.5) the boost
				// flap of power 1.4 uses the weaker height curve.
				lastFlapTime = Time.time;
				FlapWings(1.4f);
				enabled = true;
				break;
			case "Thrower":
				// The collider goes off first, so no further trigger runs this ending again;
				// removing birdCtrl stops its horizontal translation.
				collider.enabled = false;
				DoThrowPingu(birdCtrl.catchedPinguCtrl);
				gameCtrl.controlledBird = null;
				if (otherCol.audio != null) {
					otherCol.audio.Play();
				}
				Destroy(birdCtrl);
				CleanUpAndRemove();
				break;
			case "Blocker":
				collider.enabled = false;
				DoBirdCrashed(birdCtrl.catchedPinguCtrl);
				gameCtrl.controlledBird = null;
				if (otherCol.audio != null) {
					otherCol.audio.Play();
				}
				Destroy(birdCtrl);
				CleanUpAndRemove();
				break;
			default:
				break;
			}
		}
	}
	
}
