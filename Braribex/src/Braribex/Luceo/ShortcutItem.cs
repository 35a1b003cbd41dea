/*
 * A list entry that shows a caption in a Text component and exposes its two buttons' click events,
 * so the owner wires the open and remove actions; uri is plain data the owner compares against.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Braribex.Luceo
{
    public class ShortcutItem : MonoBehaviour
    {
        [SerializeField]
        private Text _text;

        [SerializeField]
        private Button button;

        [SerializeField]
        private Button removeButton;

        public string uri { get; set; }

        public string text
        {
            get { return _text.text; }
            set { _text.text = value; }
        }

        public Button.ButtonClickedEvent onClick { get { return button.onClick; } }

        public Button.ButtonClickedEvent onRemove { get { return removeButton.onClick; } }
    }
}
