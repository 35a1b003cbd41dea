/*
 * Passes the EventSystem's pointer enter and exit callbacks on this object to two serializable
 * events, with the PointerEventData. Listeners can be wired in the inspector or added through the
 * read-only properties.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Braribex.ViveToolkit
{
	public class HoverTrigger : BaseBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		/// <summary>
		/// Concrete subclass so the inspector can serialize an event that carries PointerEventData.
		/// </summary>
		[Serializable]
		public class UnityPointerEvent : UnityEvent<PointerEventData> { }

		[Space]
		[SerializeField]
		private UnityPointerEvent _pointerEnter = new UnityPointerEvent();
		public UnityPointerEvent pointerEnter
		{
			get
			{
				return _pointerEnter;
			}
		}

		[Space]
		[SerializeField]
		private UnityPointerEvent _pointerExit = new UnityPointerEvent();
		public UnityPointerEvent pointerExit
		{
			get
			{
				return _pointerExit;
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			pointerEnter.Invoke(eventData);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			pointerExit.Invoke(eventData);
		}
	}
}
