using UnityEngine;

/// <summary>
/// Shows a header/body dialog with Ok and optionally Cancel. Button presses are recorded here and
/// forwarded to masterCtrl by message name.
/// </summary>
public class MessagePanelHandler : MonoBehaviour {
	private const int maxBodyTextLength = 200;
	
	public enum buttonId 
	{
		None,
		Cancel,
		Ok
	}
	
	public enum modeTag
	{
		OkCancel,
		Message
	}
	
	public MonoBehaviour	masterCtrl;
	
	public SpriteText		headerText;			// contains the Header string
	public SpriteText		bodyText;			// contains the Body string
	public UIButton			okButton;			// ok button contained in the panel prefab
	public UIButton			cancelButton;		// cancel button in the panel prefab
	public bool				destroyOnDismiss = true;

	private UIPanel			_panel;
	private buttonId		_lastButtonPressed;
	private Vector3			okButtonHome;

	void Awake () 
	{
		// setup default panelHandler 
		_panel = gameObject.GetComponent<UIPanel>();
		_lastButtonPressed = buttonId.None;
		
		// do basic sanity checks: all components required
		if ( (headerText == null) || (bodyText == null) || (okButton == null) || (cancelButton == null) )
			throw new System.Exception("PanelHandler: " + name + " setup contains errors");
		// all input related messages are sent to the masterController
		// master controller is set, if not just use self	
		if (masterCtrl == null) 
		{
			Debug.Log("PanelHandler: " + name + "master controller not set, attaching to self");
			// Falling back to self sends the forwarded messages to
			// OnMessagePanelOkPressed/OnMessagePanelCancelPressed below, which dismiss the panel.
			masterCtrl = this;
		}
		
		// plug message handler into buttons 
		
		UIButton[] buttons = gameObject.GetComponentsInChildren<UIButton>();
		// Every child button, not just okButton and cancelButton, now invokes its method on this
		// component.
		foreach ( UIButton btn  in buttons ) {btn.scriptWithMethodToInvoke = this;}
				
		// remember some positions
		
		okButtonHome = okButton.transform.position;
	}
	
	public UIPanel panel { get { return _panel; }}
		
	public modeTag mode 
	{
		set
		{
			switch(value) {
				case modeTag.Message :
					cancelButton.Hide(true);
					// Moves the Ok button only along x, onto the panel's x position.
					okButton.transform.Translate(this.transform.position.x - okButton.transform.position.x,0,0);
					break;					
				case modeTag.OkCancel :
					cancelButton.Hide(false);
					okButton.transform.position = okButtonHome;
					cancelButton.gameObject.active = true; // show cancel Button
					break;
				default:
					break;
			}
		}
	}
	
	public string panelHeader 
	{
		get { return headerText.Text; }
		set { headerText.Text = value; }
	}
	
	public string panelBody 
	{
		get { return bodyText.Text; }
		// Clips to the first 200 characters. A null value throws.
		set { bodyText.Text = value.Substring(0, Mathf.Min(value.Length,maxBodyTextLength)); }
	}
	
	public buttonId lastButtonPressed { get { return _lastButtonPressed; } }
	
	// handler for master controller to reset our state
	
	public void Reset() 
	{
		_lastButtonPressed = buttonId.None;
	}
		
	// Message Handler: Attached to the back Button to handle the Cancel-Button 	
	
	public void OnCancelPressed()
	{
		// Set before SendMessage so masterCtrl can read lastButtonPressed inside its callback.
		_lastButtonPressed = buttonId.Cancel;
		masterCtrl.SendMessage("OnMessagePanelCancelPressed");
		// we are doing this here instead of letting the masterCtrl do it, 
		// to allow other derived versions of this class to indicate why it
		// wants to be destroyed 
		if ( destroyOnDismiss ) Destroy(gameObject);  
	}
	
	// Message Handler: Attached to the Ok-Button for events on this UIButton
	
	public void OnOkPressed()
	{
		_lastButtonPressed = buttonId.Ok;
		masterCtrl.SendMessage("OnMessagePanelOkPressed");
		// we are doing this here instead of letting the masterCtrl do it, 
		// to allow other derived versions of this class to indicate why it
		// wants to be destroyed
		if ( destroyOnDismiss ) Destroy(gameObject);  
	}
		
	// callback methods that can be reused by the derived class
	
	public void OnMessagePanelOkPressed() 
	{
		panel.Dismiss();
	}
	
	public void OnMessagePanelCancelPressed() 
	{
		panel.Dismiss();
	}
	
}
