using UnityEngine;
using UnityEngine.UI;

namespace Braribex.ViveToolkit.UI
{
    /// <summary>
    /// Reads and writes the text of a label, the one set in the inspector or else the one on this
    /// object.
    /// </summary>
    public class TextAdapter : BaseBehaviour
    {
        #region Properties

        [SerializeField]
        private Text _textComponent = null;
        private Text textComponent
        {
            get
            {
                if (_textComponent == null)
                {
                    _textComponent = GetComponent<Text>();
                }
                return _textComponent;
            }
        }

        public string text
        {
            get { return textComponent.text; }
            set { textComponent.text = value; }
        }

        #endregion
    }
}
