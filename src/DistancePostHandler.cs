/*
 * Marker that shows a distance. Setting distance colors the bubble along a red, yellow, green
 * scale, writes the value with one decimal and plays a low, mid or high sound.
 */
using UnityEngine;

public class DistancePostHandler : MonoBehaviour {
	
	public Color lowColor = Color.red;
	public Color midColor = Color.yellow;
	public Color highColor = Color.green;

	public float lowValue = 5;
	public float midValue = 400.0f;
	public float highValue = 800.0f;
	public float extendedMultiplier = 2.0f;
	
	public AudioClip lowSound;
	public AudioClip midSound;
	public AudioClip highSound;

	SpriteText label;
	SimpleSprite bubbleSprite;
	
	void Awake() {
		// Extended mode scales all three thresholds, doubling them by default.
		if (GameController.instance.extendedGameMode) {
			lowValue *= extendedMultiplier;
			midValue *= extendedMultiplier;
			highValue *= extendedMultiplier;
		}
		
		label = GetComponentInChildren<SpriteText>();
		label.Text = string.Empty;
		bubbleSprite = GetComponent<SimpleSprite>();
	}

	public float distance {
		set {
			// Color.Lerp clamps t. With the defaults a value of 200 gives (200-5)/395 ≈ 0.49,
			// about halfway from red to yellow.
			bubbleSprite.Color = (value < midValue) ? Color.Lerp(lowColor,midColor,(value - lowValue) / (midValue - lowValue)) :
					Color.Lerp(midColor,highColor,(value - midValue) / (highValue - midValue));
			label.Text = value.ToString("F1");

			// Sound bands split halfway between thresholds: below 202.5 low, above 600 high,
			// otherwise mid.
			if (value < (midValue + lowValue)/2.0f) {
				audio.PlayOneShot(lowSound);
			} else if (value > (highValue + midValue)/2.0f) {
				audio.PlayOneShot(highSound);
			} else {
				audio.PlayOneShot(midSound);
			}
		}
	}
}
