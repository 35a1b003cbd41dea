using UnityEngine;
using UnityEngine.UI;

namespace Braribex.ViveToolkit.UI
{
    /// <summary>
    /// Exposes the Selectable set in the inspector; code can only read it.
    /// </summary>
    public class ControlAdapter : TextAdapter
    {
        #region Properties

        [SerializeField]
        private Selectable _selectable = null;
        public Selectable selectable
        {
            get
            {
                return _selectable;
            }
        }

        #endregion



        #region Functions

        /// <summary>
        /// The selectable set in the inspector as T, or null when it is not a T.
        /// </summary>
        public T GetControl<T>() where T : Selectable
        {
            return _selectable as T;
        }

        #endregion
    }
}
