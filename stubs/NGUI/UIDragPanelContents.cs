// Stand-in for NGUI's UIDragPanelContents (Tasharen NGUI 2.x): passes presses and drags on an item to its draggable panel.
using UnityEngine;

public class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;

	protected virtual void Start() {
		if (draggablePanel == null) draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
	}

	protected virtual void OnPress(bool pressed) {
		if (enabled && draggablePanel != null) draggablePanel.Press(pressed);
	}

	protected virtual void OnDrag(Vector2 delta) {
		if (enabled && draggablePanel != null) draggablePanel.Drag(delta);
	}

	protected virtual void OnScroll(float delta) {
		if (enabled && draggablePanel != null) draggablePanel.Scroll(delta);
	}
}
