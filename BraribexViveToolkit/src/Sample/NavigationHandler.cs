using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Braribex.ViveToolkit.Sample
{
	/// <summary>
	/// Is navigation handler script to handle IMoveHandler, ISubmitHandler and ICancelHandler events.
	/// </summary>
	public class NavigationHandler : UIBehaviour, IMoveHandler, ISubmitHandler, ICancelHandler
	{
		/// <summary>
		/// The on up event.
		/// </summary>
		public UnityEvent onUp;

		/// <summary>
		/// The on down event.
		/// </summary>
		public UnityEvent onDown;

		/// <summary>
		/// The on left event.
		/// </summary>
		public UnityEvent onLeft;

		/// <summary>
		/// The on right event.
		/// </summary>
		public UnityEvent onRight;

		/// <summary>
		/// The on submit event.
		/// </summary>
		public UnityEvent onSubmit;

		/// <summary>
		/// The on cancel event.
		/// </summary>
		public UnityEvent onCancel;

		/// <summary>
		/// Raises the move event.
		/// </summary>
		/// <param name="eventData">Event data.</param>
		public void OnMove(AxisEventData eventData)
		{
			// MoveDirection.None matches no case, so it raises no event.
			switch (eventData.moveDir)
			{
				case MoveDirection.Up:
					// Only the direction reaches listeners; the axis event data is not passed on.
					onUp.Invoke();
					break;

				case MoveDirection.Down:
					onDown.Invoke();
					break;

				case MoveDirection.Left:
					onLeft.Invoke();
					break;

				case MoveDirection.Right:
					onRight.Invoke();
					break;
			}
		}

		/// <summary>
		/// Raises the submit event.
		/// </summary>
		/// <param name="eventData">Event data.</param>
		public void OnSubmit(BaseEventData eventData)
		{
			// Submit and cancel listeners take no arguments, so they learn only that the event
			// happened and not which input caused it.
			onSubmit.Invoke();
		}

		/// <summary>
		/// Raises the cancel event.
		/// </summary>
		/// <param name="eventData">Event data.</param>
		public void OnCancel(BaseEventData eventData)
		{
			onCancel.Invoke();
		}
	}
}
