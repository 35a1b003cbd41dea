/*
 * Stores per-video playback settings (stereo and projection format, and whether the format may be
 * changed) as an XML document with a "MediaInfo" root, carrying the video's key in an "id"
 * element. FromFile deserializes a document with DTD processing ignored and no XML resolver, then
 * ValidateVersion rejects documents newer than 3.0 and migrates older ones by moving their legacy
 * fields into stereoFormat and projectionFormat. ToFile writes the object back without namespace
 * declarations. The isDirty flag marks unsaved in-memory changes: SetDirty and migration set it,
 * and a successful ToFile clears it.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using Braribex.ViveToolkit;

namespace Braribex.Luceo
{
    [XmlRootAttribute("MediaInfo")]
    public sealed class LocalMediaInfo
    {
        #region PLEASE READ
        /// <summary>
        /// Kept so that legacy documents still deserialize into viewType and customViewType;
        /// ValidateVersion maps its values onto ProjectionFormat.
        /// </summary>
        [System.Obsolete("Use ProjectionFormat instead")]
        public enum ViewType
        {
            Unknown,
            Planar,
            Spherical,
            Dome,
            Jaunt
        }
        #endregion

        #region Constants

        /// <summary>
        /// Schema version expected by this code; together with Revision it decides whether a loaded
        /// document is current, migrated or rejected.
        /// </summary>
        private const int Version = 3;
        private const int Revision = 0;

        #endregion Constants

        #region Public Properties

        /// <summary>
        /// Because the initializer runs before XmlSerializer fills fields, a document without a
        /// version attribute reads as version 3 and skips migration.
        /// </summary>
        [XmlAttribute]
        public int version = Version;

        [XmlAttribute]
        public int revision;
        
        /// <summary>
        /// Written as the "id" element; holds the key passed to Create, and ValidateVersion
        /// includes it in its log message.
        /// </summary>
        [XmlElement("id")]
        public string md5Hash = string.Empty;

        public string title = string.Empty;

        //At Version 3(3.0)
        public StereoFormat stereoFormat;
        /// <summary>
        /// For documents older than version 3, these two fields are filled by migration from the
        /// custom* legacy fields.
        /// </summary>
        public ProjectionFormat projectionFormat;

        public bool allowFormatChange = true;

        [System.Obsolete]
        public float duration;
        /// <summary>
        /// XmlSerializer's Specified convention: this flag decides whether duration is written, and
        /// the serializer sets it when the element is present on read.
        /// </summary>
        [XmlIgnore]
        public bool durationSpecified;

        [System.Obsolete]
        public int width;
        [XmlIgnore]
        public bool widthSpecified;

        [System.Obsolete]
        public int height;
        [XmlIgnore]
        public bool heightSpecified;

        [System.Obsolete]
        public float sampleAspectRatio = 1.0f;
        [XmlIgnore]
        public bool sampleAspectRatioSpecified;

        [System.Obsolete]
        public StereoFormat stereoType;
        [XmlIgnore]
        public bool stereoTypeSpecified;

        [System.Obsolete]
        public ViewType viewType;
        [XmlIgnore]
        public bool viewTypeSpecified;

        [System.Obsolete]
        public Vector2 spanAngle;
        [XmlIgnore]
        public bool spanAngleSpecified;

        [System.Obsolete]
        public bool overwriteMetadata;
        [XmlIgnore]
        public bool overwriteMetadataSpecified;

        [System.Obsolete]
        public float customAspectRatio;
        [XmlIgnore]
        public bool customAspectRatioSpecified;

        [System.Obsolete]
        public StereoFormat customStereoType;
        [XmlIgnore]
        public bool customStereoTypeSpecified;

        [System.Obsolete]
        public ViewType customViewType;
        [XmlIgnore]
        public bool customViewTypeSpecified;

        [System.Obsolete]
        public Vector2 customSpanAngle;
        [XmlIgnore]
        public bool customSpanAngleSpecified;

        /// <summary>
        /// Not persisted; SaveAll writes an object only while this is true.
        /// </summary>
        [XmlIgnore]
        public bool isDirty { get; set; }

        #endregion Public Properties

        #region Private Constructors (For-XmlSerializer)
        /// <summary>
        /// Parameterless constructor needed by XmlSerializer; the field initializers give version
        /// 3, an empty id and title, and allowFormatChange true.
        /// </summary>
        public LocalMediaInfo()
        {}

        private LocalMediaInfo(string md5Hash)
        {
            this.md5Hash = md5Hash;
        }

        #endregion Private Constructors (For-XmlSerializer)

        #region Public Methods

        /// <summary>
        /// Returns a current-version object that is not dirty, so it is not saved until something
        /// calls SetDirty.
        /// </summary>
        public static LocalMediaInfo Create(string md5Hash)
        {
            return new LocalMediaInfo(md5Hash);
        }

        /// <summary>
        /// Returns null when the file does not exist, because info stays null and ValidateVersion
        /// rejects null, and also when the document's version is newer than Version;
        /// deserialization errors propagate to the caller.
        /// </summary>
        public static LocalMediaInfo FromFile(string path)
        {
            LocalMediaInfo info = null;

            if (File.Exists(path))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LocalMediaInfo));

                using (FileStream stream = new FileStream(path, FileMode.Open))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // External DTDs and entity references are not fetched while reading.
                    settings.DtdProcessing = DtdProcessing.Ignore;
                    settings.XmlResolver = null;
                    using (XmlReader reader = XmlReader.Create(stream, settings))
                    {
                        info = serializer.Deserialize(reader) as LocalMediaInfo;
                    }
                }
            }

            if (ValidateVersion(info))
            {
                return info;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Overwrites the file at path. The containing directory must already exist, which SaveAll
        /// ensures before calling this.
        /// </summary>
        public void ToFile(string path)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();    
            // An empty prefix mapped to the empty namespace keeps the serializer from adding xsi
            // and xsd declarations to the root element.
            ns.Add(string.Empty, string.Empty);
            XmlSerializer serializer = new XmlSerializer(typeof(LocalMediaInfo));
            TextWriter textWriter = new StreamWriter(path);
             
            serializer.Serialize(textWriter, this, ns);
            textWriter.Close();
            isDirty = false;
        } 
        public void SetDirty()
        {
            isDirty = true;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Migrates in place as a chain. For example, a version-1 document with viewType Spherical
        /// and spanAngle.x 360 first has these values moved into customViewType and
        /// customSpanAngle, then gets projectionFormat Sphere360, and is finally stamped 3.0 and
        /// marked dirty.
        /// </summary>
        private static bool ValidateVersion(LocalMediaInfo info)
        {
            if (info == null)
            {
                return false;
            }

            if (info.version > Version)
            {
                string msg = string.Format(
                    "Loading future versions of MediaInfo is not supported. This app expects v{0}.{1} but {2} is at v{3}.{4}",
                    Version, Revision, info.md5Hash, info.version, info.revision);
                Debug.LogWarning(msg);
                return false;
            }

            // A version-3 document with a revision other than 0 skips both legacy steps and is
            // only restamped and marked dirty.
            if (info.version == Version && info.revision == Revision)
            {
                // Up to date
                return true;
            }

            // Version 1 and earlier kept the user's choice in stereoType, viewType and spanAngle;
            // copying these into the custom* fields lets the version-2 step below handle both old
            // layouts.
            if (info.version <= 1) // Legacy
            {
                info.customStereoType = info.stereoType;
                info.customViewType = info.viewType;
                info.customSpanAngle = info.spanAngle;

                info.stereoType = StereoFormat.Unknown;
                info.viewType = ViewType.Unknown;
                info.spanAngle = Vector2.zero;
            }

            if (info.version <= 2) // Legacy
            {
                info.stereoFormat = info.customStereoType;

                switch (info.customViewType)
                {
                    case ViewType.Spherical:
                        // A spherical view wider than 270 degrees becomes a 360 sphere,
                        // anything narrower a 180 one. For example x = 360 gives Sphere360
                        // and x = 180 gives Sphere180.
                        info.projectionFormat = info.customSpanAngle.x > 270 ? ProjectionFormat.Sphere360 : ProjectionFormat.Sphere180;
                        break;
                    // Unknown, Planar, Dome and Jaunt all become Planar.
                    default:
                        info.projectionFormat = ProjectionFormat.Planar;
                        break;
                }

            }

            


            // Stamping the current version and marking the object dirty makes the next SaveAll
            // write the migrated form, so migration runs once per file.
            info.version = Version;
            info.revision = Revision;
            info.SetDirty();

            return true;
        }

        #endregion Private Methods
    }
}
