using UnityEngine;
using UnityEngine.UI;

namespace Braribex.ViveToolkit.UI
{
    /// <summary>
    /// Shows the current language's text for an id on the Text of its object, falling back to the
    /// text the label had, and follows language changes while enabled.
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class LocalizedText : BaseBehaviour
    {
        #region Properties

        private string textId;
        private string fallback;

        private Text _text;
        private Text text
        {
            get
            {
                if (_text == null)
                {
                    _text = GetComponent<Text>();
                }
                return _text;
            }
        }

        #endregion



        #region Functions

        /// <summary>
        /// Takes the label's current text as the fallback for id and shows the text for id.
        /// </summary>
        public void changeTextId(string id)
        {
            textId = id;
            fallback = text.text;
            Refresh();
        }

        private void Refresh()
        {
            if (textId != null)
            {
                text.text = Locale.GetText(textId, fallback);
            }
        }

        #endregion



        #region MonoBehaviour's callbacks

        private void OnEnable()
        {
            Locale.languageChanged += Refresh;
            Refresh();
        }

        private void OnDisable()
        {
            Locale.languageChanged -= Refresh;
        }

        #endregion
    }
}
