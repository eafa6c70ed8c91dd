/*
 * Forwards each UI pointer-down on this object to the listeners of PointerDownEvent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class PointerEventReceiver : MonoBehaviour, IPointerDownHandler {
	public UnityEvent PointerDownEvent;

	public void OnPointerDown(PointerEventData pointerEventData) {
		PointerDownEvent.Invoke();
	}
}
