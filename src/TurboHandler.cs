/*
 * Runs a temporary turbo effect. StartEngine must come first because it stores the
 * BirdCatchedHandler; it starts smoke, sound and an AutoStop timer of activeDuration seconds.
 * Whether StopEngine ends the effect early or the timer runs out, the handler is notified and the
 * drop-off clip plays. The animation object and this component are then destroyed after the clip's
 * length.
 */
using System.Collections;
using UnityEngine;

public class TurboHandler : MonoBehaviour {
	
	public AudioSource engineAudio;
	public ParticleEmitter engineSmoke;

	public Animation engineAnimation;
	public AnimationClip engineDropOff;
	
	public float turboSpeedPush = 1;
	public float activeDuration = 5f;
	
	BirdCatchedHandler birdCatchedCtrl;
	
	public void StartEngine(BirdCatchedHandler bc) {
		birdCatchedCtrl = bc;
		
		engineSmoke.emit = true;
		engineAudio.Play();
		
		StartCoroutine("AutoStop");
	}
	
	public void StopEngine(){
		// Stopping the timer by name keeps AutoStop from notifying the handler a second time.
		StopCoroutine("AutoStop");

		birdCatchedCtrl.OnTurboStopped();
		engineAnimation.clip = engineDropOff;
		engineAnimation.Play();
		Destroy(engineAnimation.gameObject, engineDropOff.length);
		Destroy(this, engineDropOff.length);
	}
	
	IEnumerator AutoStop(){
		yield return new WaitForSeconds(activeDuration);
		
		birdCatchedCtrl.OnTurboStopped();
		engineAnimation.clip = engineDropOff;
		engineAnimation.Play();
		Destroy(engineAnimation.gameObject, engineDropOff.length);
		Destroy(this, engineDropOff.length);
	}
}
