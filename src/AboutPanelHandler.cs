/*
 * Drives an about panel. On wake it caches its UIPanel and child UIPanelManager, removes the
 * optional history button group, checks the required references and fills in the header and body
 * text. It also points every child UIButton at itself, so button presses reach the On...Pressed
 * methods. Forward and back presses step the child panel manager, while quit sends a message to
 * masterCtrl's GameObject, which falls back to this handler when unset.
 */
using UnityEngine;

public class AboutPanelHandler : MonoBehaviour {
	
	UIPanel _panel;
	UIPanelManager subPanelCtrl = null;
	
	const string textHeader = "ABOUT US";
	const string textBody = @"A Northpeak Studio GmbH Production (c) 2012
All Rights Reserved

Game Idea, Grafix: Alex Sample
Code: Sam 'coder' Example
Menu Design: Jordan Placeholder
www.studio.example | www.game.example
";
	
	public MonoBehaviour masterCtrl = null; // use this to set button event listener target

	public SpriteText headerText;
	public SpriteText bodyText;
	
	public GameObject historyButtonGroup = null;
	public GameObject optionalPanel = null;

	void Awake() {
		_panel = gameObject.GetComponent<UIPanel>();
		subPanelCtrl = gameObject.GetComponentInChildren<UIPanelManager>();
		if (historyButtonGroup != null) {
			GameObject.Destroy(historyButtonGroup);
		}
		// Throwing here stops setup, because the text setters and the navigation handlers use
		// these references without null checks.
		if (headerText == null || bodyText == null || subPanelCtrl == null) {
			throw new System.Exception("PanelHandler: "+name+" setup contains errors");
		}
		if (masterCtrl == null) {
			Debug.Log("PanelHandler: "+name+"master controller not set, attaching to self");
			masterCtrl = this;
		}
		// find all internal button controls and make this the target
		UIButton[] buttons = gameObject.GetComponentsInChildren<UIButton>();
		foreach (UIButton button in buttons) {
			button.scriptWithMethodToInvoke = this;
		}
		// Runs after the reference check, since these setters write straight into the SpriteText
		// components.
		panelHeader = textHeader;
		panelBody = textBody;
	}

	public UIPanel panel {
		get { return _panel; }
	}

	public string panelHeader {
		get { return headerText.Text; }
		set { headerText.Text = value; }
	}

	public string panelBody {
		get { return bodyText.Text; }
		set { bodyText.Text = value; }
	}

	public void OnForwardPressed() {
		subPanelCtrl.MoveForward();
	}

	public void OnBackwardPressed() {
		subPanelCtrl.MoveBack();
	}

	public void OnQuitPressed() {
		masterCtrl.gameObject.SendMessage("OnAboutPanelQuitPressed");
	}

}
