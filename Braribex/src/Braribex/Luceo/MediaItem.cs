using System.Collections.Generic;
using Braribex.ViveToolkit;

namespace Braribex.Luceo
{
    /// <summary>
    /// One entry of a provider: a video or a collection, addressed by its uri "provider:id".
    /// </summary>
    public class MediaItem
    {
        #region Nested Types

        /// <summary>
        /// A content or thumbnail location and its size in pixels (0 when unknown).
        /// </summary>
        public class Path
        {
            public string url;
            public int width;
            public int height;

            public Path(string url, int width, int height)
            {
                this.url = url;
                this.width = width;
                this.height = height;
            }
        }

        #endregion Nested Types

        #region Constructors

        /// <summary>
        /// One content path and at most one thumbnail path, both of unknown size.
        /// </summary>
        public MediaItem(string provider, string id, bool isCollection, string title, string contentUrl, string thumbnailUrl = null)
            : this(provider, id, isCollection, title, ToPaths(contentUrl), ToPaths(thumbnailUrl))
        {
        }

        public MediaItem(string provider, string id, bool isCollection, string title, List<Path> contents, List<Path> thumbnails)
        {
            this.provider = provider;
            this.id = id;
            this.isCollection = isCollection;
            this.title = title;
            this.contents = contents;
            _thumbnails = thumbnails;
        }

        #endregion Constructors

        #region Public Properties

        public string provider { get; private set; }
        public string id { get; private set; }
        public bool isCollection { get; private set; }
        public string title { get; set; }
        public string author { get; set; }
        /// <summary>Length in seconds.</summary>
        public int duration { get; set; }
        public List<Path> contents { get; private set; }
        /// <summary>A listed item whose contents are resolved by querying it again.</summary>
        public bool isReference { get; set; }
        public bool allowFormatChange { get; set; }
        /// <summary>Provider-specific data, e.g. the LocalMediaInfo of a local file.</summary>
        public object privateData { get; set; }
        public StereoFormat stereoFormat { get; set; }
        public ProjectionFormat projectionFormat { get; set; }

        /// <summary>The first content's url, null when there is none.</summary>
        public string contentUrl
        {
            get { return contents.Count > 0 ? contents[0].url : null; }
        }

        public string uri
        {
            get { return provider + ":" + id; }
        }

        #endregion Public Properties

        #region Private Variables

        private List<Path> _thumbnails;

        #endregion Private Variables

        #region Public Methods

        /// <summary>
        /// The thumbnail with the smallest height at or above size (a height of 0 is unknown and
        /// taken), else the largest one; null when there is none.
        /// </summary>
        public Path GetThumbnailPath(int size)
        {
            Path above = null, largest = null;
            foreach (Path path in _thumbnails)
            {
                if ((path.height >= size || path.height == 0) && (above == null || path.height < above.height))
                    above = path;
                if (largest == null || path.height > largest.height)
                    largest = path;
            }
            return above ?? largest;
        }

        /// <summary>The text before the first ':' of a uri.</summary>
        public static string GetProviderFromUri(string uri)
        {
            int index = uri.IndexOf(':');
            return index < 0 ? uri : uri.Substring(0, index);
        }

        public override string ToString()
        {
            return title;
        }

        #endregion Public Methods

        #region Private Methods

        private static List<Path> ToPaths(string url)
        {
            var paths = new List<Path>();
            if (url != null)
                paths.Add(new Path(url, 0, 0));
            return paths;
        }

        #endregion Private Methods
    }
}
