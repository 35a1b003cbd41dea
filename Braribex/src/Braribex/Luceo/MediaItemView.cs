using UnityEngine;
using UnityEngine.UI;

namespace Braribex.Luceo
{
    /// <summary>
    /// Shows a MediaItem's title and duration (m:ss); either label may be left unassigned.
    /// </summary>
    public class MediaItemView : MonoBehaviour
    {
        [SerializeField]
        protected Text title;

        [SerializeField]
        protected Text duration;

        private MediaItem _item;

        /// <summary>Setting it fills the labels; null clears them.</summary>
        public MediaItem item
        {
            get { return _item; }
            set
            {
                _item = value;
                if (title != null)
                    title.text = value != null ? value.title : string.Empty;
                if (duration != null)
                    duration.text = value != null ? value.duration / 60 + ":" + (value.duration % 60).ToString("D2") : string.Empty;
            }
        }
    }
}
