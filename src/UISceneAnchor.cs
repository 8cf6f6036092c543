/*
 * Anchors the widget to the scene manager's object, then disables it; without a manager, nothing
 * changes.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]

public class UISceneAnchor : MonoBehaviour {
    private UIWidget widget;
	
	public UISceneAnchor() {
	}

	private void Awake() {
		widget = GetComponent<UIWidget>();
	}
	
	private void Start() {
		if (UISceneManager.instance != null) {
			// Zero offsets make each widget edge match the target's.
			widget.SetAnchor(UISceneManager.instance.gameObject, 0, 0, 0, 0);
			widget.enabled = false;
		}
	}
}
