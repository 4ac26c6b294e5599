// EZGUI replacement: a small working stand-in for the EZGUI plug-in's members that the game calls (UIManager,
// panels and panel managers, buttons, radio and toggle buttons, text fields, texts, sprites, progress bars and
// scroll lists). Written for this project from its callers; controls are pressed by the host, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public struct POINTER_INFO {
	public enum INPUT_EVENT { PRESS }
	public INPUT_EVENT evt;
	public UIControl targetObj;
}

public delegate void PointerListener(POINTER_INFO ptr);

public class UICamera {
	public Camera camera;
}

public class UIManager : MonoBehaviour {
	public UICamera[] uiCameras = new UICamera[0];
	[NonSerialized] List<PointerListener> listeners = new List<PointerListener>();
	[NonSerialized] UITextField focus;
	static UIManager _instance;

	public static UIManager instance {
		get {
			if (_instance == null) _instance = FindObjectOfType(typeof(UIManager)) as UIManager;
			return _instance;
		}
	}

	public void AddMouseTouchPtrListener(PointerListener listener) { listeners.Add(listener); }

	public UITextField FocusObject {
		get { return focus; }
		set { focus = value; }
	}

	// host: a press on a control, or on no control (null)
	public void Press(UIControl control) {
		POINTER_INFO ptr = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.PRESS, targetObj = control };
		foreach (PointerListener l in listeners.ToArray()) l(ptr);
		if (control != null && control.controlIsEnabled && !control.hidden) control.Pressed();
	}

	// host: typed text goes into the focused field
	public bool Type(string text) {
		if (focus == null) return false;
		focus.Text = text;
		return true;
	}
}

public class SpriteRoot : MonoBehaviour {
	public bool hidden;
	public Color Color { get; set; } = Color.white;
	public void Hide(bool hide) { hidden = hide; }
}

public class SimpleSprite : SpriteRoot {}

public class SpriteText : SpriteRoot {
	string text = "";
	public string Text {
		get { return text; }
		set { text = value ?? ""; }
	}
}

public class UIProgressBar : SpriteRoot {
	public float Value { get; set; }
}

// a control that the host can press: it does its own work, plays its sound and calls its method
public class UIControl : SpriteRoot {
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public AudioSource soundOnClick;
	public bool controlIsEnabled = true;

	protected virtual void OnPress() {}

	internal void Pressed() {
		OnPress();
		if (soundOnClick != null) soundOnClick.PlayOneShot(soundOnClick.clip);
		if (scriptWithMethodToInvoke != null && !string.IsNullOrEmpty(methodToInvoke)) {
			Engine.Call(scriptWithMethodToInvoke, methodToInvoke, null, false);
		}
	}
}

public class UIButton : UIControl {}

// the radio buttons under one parent form a group
public class UIRadioBtn : UIControl {
	public bool Value { get; set; }

	protected override void OnPress() {
		if (transform.parent != null) {
			foreach (Transform t in transform.parent) {
				UIRadioBtn other = t.gameObject.GetComponent<UIRadioBtn>();
				if (other != null) other.Value = false;
			}
		}
		Value = true;
	}
}

public class UIStateToggleBtn : UIControl {
	public int stateCount = 2;
	int state;
	public int StateNum { get { return state; } }
	public void SetToggleState(int s) { state = s; }
	protected override void OnPress() { state = (state + 1) % stateCount; }
}

public class UITextField : UIControl {
	string text = "";
	public bool customKeyboard;
	public string Text {
		get { return text; }
		set { text = value ?? ""; }
	}
	protected override void OnPress() { UIManager.instance.FocusObject = this; }
}

public class UIListItemContainer : UIControl {
	public object data;
}

public class UIScrollList : MonoBehaviour {
	public bool controlIsEnabled = true;
	public float ScrollPosition;
	[NonSerialized] List<UIListItemContainer> items = new List<UIListItemContainer>();
	[NonSerialized] UIListItemContainer selected;

	public int Count { get { return items.Count; } }
	public UIListItemContainer SelectedItem { get { return selected; } }

	public UIListItemContainer CreateItem(GameObject prefab, int position) {
		UIListItemContainer item = ((GameObject)Instantiate(prefab)).GetComponent<UIListItemContainer>();
		item.transform.parent = transform;
		items.Insert(Math.Max(0, Math.Min(position, items.Count)), item);
		return item;
	}
	public void ClearList(bool destroy) {
		foreach (UIListItemContainer item in items) {
			if (destroy) Destroy(item.gameObject);
			else item.transform.parent = null;
		}
		items.Clear();
		selected = null;
	}
	public void SetSelectedItem(int index) {
		selected = index >= 0 && index < items.Count ? items[index] : null;
	}
}

public class EZTransition {}

public delegate void TransitionCompleteDelegate(UIPanelBase panel, EZTransition transition);

// BringIn shows the panel, Dismiss hides it
public class UIPanelBase : MonoBehaviour {
	public virtual void BringIn() { gameObject.SetActive(true); }
	public virtual void Dismiss() { gameObject.SetActive(false); }
}

public class UIPanel : UIPanelBase {}

// a panel whose transitions end at once; a temporary delegate hears the next one end
public class UIInteractivePanel : UIPanelBase {
	[NonSerialized] List<TransitionCompleteDelegate> temp = new List<TransitionCompleteDelegate>();

	public void AddTempTransitionDelegate(TransitionCompleteDelegate del) { temp.Add(del); }
	public void Reveal() { Transition(); }
	public void Hide() { Transition(); }
	void Transition() {
		TransitionCompleteDelegate[] due = temp.ToArray();
		temp.Clear();
		foreach (TransitionCompleteDelegate d in due) d(this, new EZTransition());
	}
}

// holds the panels of its child objects, in order, and shows one of them at a time
public class UIPanelManager : MonoBehaviour {
	[NonSerialized] int current = -1;

	List<UIPanelBase> Panels() {
		List<UIPanelBase> list = new List<UIPanelBase>();
		foreach (Transform child in transform) {
			UIPanelBase p = child.gameObject.GetComponent<UIPanelBase>();
			if (p != null) list.Add(p);
		}
		return list;
	}

	void Start() {
		if (current < 0) BringIn(0);
	}

	public void BringIn(UIPanelBase panel) {
		List<UIPanelBase> panels = Panels();
		foreach (UIPanelBase p in panels) if (p != panel) p.Dismiss();
		current = panels.IndexOf(panel);
		panel.BringIn();
	}
	public void BringIn(int index) {
		List<UIPanelBase> panels = Panels();
		if (index >= 0 && index < panels.Count) BringIn(panels[index]);
	}
	public void BringInImmediate(string panelName) {
		foreach (UIPanelBase p in Panels()) if (p.name == panelName) BringIn(p);
	}
	public void MoveForward() { BringIn(Math.Min(current + 1, Panels().Count - 1)); }
	public void MoveBack() { BringIn(Math.Max(current - 1, 0)); }
}
