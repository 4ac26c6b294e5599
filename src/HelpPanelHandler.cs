/*
 * Fills a help panel's four text sprites with fixed classic and extended instructions and routes
 * its buttons to sub-panel navigation. Awake caches the panel and the child sub-panel manager and
 * throws if a text sprite is missing. It then points each child button at this handler and writes
 * the texts; Start shows the first sub-panel. Quit is forwarded by message to the master
 * controller, which falls back to this component when unset.
 */
using System;
using UnityEngine;

public class HelpPanelHandler : MonoBehaviour
{
	/// <summary>
	/// Receives OnHelpPanelQuitPressed; defaults to this component when left unset.
	/// </summary>
	public MonoBehaviour masterCtrl;
	private UIPanel _panel;

	UIPanelManager subPanelCtrl;

	public SpriteText headerText;
	public SpriteText bodyText;

	public SpriteText headerTextExtended;
	public SpriteText bodyTextExtended;

	const string textHeader = "HOW TO PLAY";
	
	const string textBody =
		"Tap on screen to throw Pingu.\n"+
		"Tap again to flap Albatross's wings.\n"+
		"Flapping spends energy.\n"+
		"Energy slowly recharges when gliding\n\n\n"+
		"Transport Pingu as far as possible.\n\n\n"+
		"Flapping near ground is more efficient\n"+
		"than flapping wings up in the sky.\n"+
		"Avoid flying too high.\n"+
		"There are strong winds up there.\n";
	
	const string textHeaderExtended = "HOW TO PLAY: EXTENDED";
	const string textBodyExtended =
		"Try to catch rocket birds.\n"+
		"You will gain an extra speed boost.\n"+
		"Beware: controlling them is difficult.\n\n"+
		"Use the slippery jumping fishes to get\n"+
		"free wingflaps without costing energy.\n\n"+
		"Make use of the snapping seashells.\n"+
		"They give you another chance to catch\n"+
		"a bird.\n\n"+
		"And finally:\n"+
		"beware of obstacles blocking your path.\n";
	
	void Awake()
	{
		_panel = gameObject.GetComponent<UIPanel>();
		subPanelCtrl = gameObject.GetComponentInChildren<UIPanelManager>();

		// Check if everything is set up
		if (headerText == null || bodyText == null || headerTextExtended == null || bodyTextExtended == null)
		{
			// Throws rather than logs, because the text setters at the end of Awake dereference
			// these sprites.
			throw new System.Exception("PanelHandler: "+name+" setup contains errors");
		}
		
		if (masterCtrl == null)
		{
			Debug.Log("PanelHandler: "+name+"master controller not set, attaching to self");
			this.masterCtrl = this;
		}

		UIButton[] buttons = gameObject.GetComponentsInChildren<UIButton>();
		foreach (UIButton button in buttons)
		{
			// Makes the On...Pressed methods here the targets of every child button.
			button.scriptWithMethodToInvoke = this;
		}

		panelHeader = textHeader;
		panelBody = textBody;
		panelHeaderExtended = textHeaderExtended;
		panelBodyExtended = textBodyExtended;
	}

	void Start()
	{
		// Relies on Awake having found a UIPanelManager child; index 0 is the first help page.
		subPanelCtrl.BringIn(0);
	}
	
	public UIPanel panel
	{
		get { return _panel; }
	}
	
	public string panelHeader
	{
		get { return headerText.Text; }
		set { headerText.Text = value; }
	}
	
	public string panelBody
	{
		get { return bodyText.Text; }
		set { bodyText.Text = value; }
	}

	public string panelHeaderExtended
	{
		get { return headerTextExtended.Text; }
		set { headerTextExtended.Text = value; }
	}
	
	public string panelBodyExtended
	{
		get { return bodyTextExtended.Text; }
		set { bodyTextExtended.Text = value; }
	}
	
	public void OnForwardPressed()
	{
		subPanelCtrl.MoveForward();
	}
	
	public void OnBackwardPressed()
	{
		subPanelCtrl.MoveBack();
	}
	
	public void OnQuitPressed()
	{
		// SendMessage dispatches by name to the components on the master's object, so the master
		// needs a method with this name.
		masterCtrl.gameObject.SendMessage("OnHelpPanelQuitPressed");
	}
	
}
