using UnityEngine;

namespace Braribex.ViveToolkit.UI
{
    /// <summary>
    /// Shows and hides its own game object: Active is the object switched on.
    /// </summary>
    public class CanvasStateSelfController : BaseBehaviour
    {
        public enum State
        {
            Inactive,
            Active,
        }

        #region Properties

        public State state
        {
            get { return gameObject.activeSelf ? State.Active : State.Inactive; }
            set { gameObject.SetActive(value == State.Active); }
        }

        public bool shown
        {
            get { return state == State.Active; }
            set { state = value ? State.Active : State.Inactive; }
        }

        #endregion
    }
}
