/*
 * Deactivates its game object and all children on start unless the game controller reports
 * level-design testing.
 */
using UnityEngine;

public class LevelEditHandler : MonoBehaviour
{
	void Start()
	{
		if (!GameController.instance.levelDesignTest)
			gameObject.SetActiveRecursively(false);
	}
}
