/*
 * Logs a setup message on awake when the exit button reference is unassigned.
 */
using UnityEngine;

public class MainScreenPanelHandler : MonoBehaviour
{
	public UIButton exitButton;
	
	void Awake()
	{
		if (exitButton==null)
			Debug.Log("MainPanel setup: exit button not defined");
	}
}
