/*
 * Presents the device's local videos as MediaItems and keeps a LocalMediaInfo for each video.
 * DoQuery first makes sure read access to external storage is granted, then handles the query: the
 * root URL lists every video known to Android's MediaStore, "video:<id>" fetches a single one, and
 * "primary:<dir>" or "<uuid>:<dir>" build one item for a folder on a storage volume. MediaStore
 * videos use their MediaStore id as the key, while GetInfo, GetInfoNow and FileToItem use an MD5
 * of the file's first 32 KiB, remembered per path in md5Dictionary. Both caches are static and
 * shared by every instance. Each LocalMediaInfo is loaded from "<key>.xml" under the
 * persistent-data MediaInfo folder, or created new, and SaveAll writes back the dirty ones, which
 * also happens in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using Braribex.ViveToolkit;

namespace Braribex.Luceo
{
    public class LocalMediaProvider : MediaProvider
    {
        #region Public Constants

        /// <summary>
        /// Used both as this provider's id and as the provider id stamped on every MediaItem it
        /// creates.
        /// </summary>
        public const string Id = "local";

        #endregion Public Constants

        #region Public Member Variables

        /// <summary>
        /// Copied into the shared TaskManager only by the first instance's Awake; later changes
        /// have no effect.
        /// </summary>
        [SerializeField]
        public int maxRunningInfoTasks;
        [SerializeField]
        public int maxInfoResultsPerFrame;

        /// <summary>
        /// FilterFile(FileInfo) uses the list only when this is on; FilterFile(string), used for
        /// MediaStore rows, checks the list regardless.
        /// </summary>
        [SerializeField]
        private bool useExtensionFilter;
        [SerializeField]
        private List<string> extensionFilter;

        #endregion Public Member Variables

        #region Private Constants

        private const string CurrentDirKey = "CurrentDir";
        private const string UseExtensionFilterKey = "UseExtensionFilter";
        /// <summary>
        /// Only this many leading bytes are hashed, so files whose first 32768 bytes are identical
        /// get the same key and share one LocalMediaInfo.
        /// </summary>
        private const int HashgenReadSize = 1024 * 32;
        private const string MediaInfoFolderName = "MediaInfo";

        #endregion Private Constants

        #region Private Static Variables

        /// <summary>
        /// Keys are MD5 hex strings for path-based lookups and MediaStore ids for query results;
        /// both kinds are saved under the same folder by SaveAll.
        /// </summary>
        private static Dictionary<string, LocalMediaInfo> mediaInfoDictionary = new Dictionary<string, LocalMediaInfo>();
        /// <summary>
        /// Path-to-hash memo; a failed hash is not stored, so the next request for that path hashes
        /// again.
        /// </summary>
        private static Dictionary<string, string> md5Dictionary = new Dictionary<string, string>();
        /// <summary>
        /// Static and created by the first Awake, so GetInfo must not be called before a provider
        /// has awakened.
        /// </summary>
        private static TaskManager<string, LocalMediaInfo> taskManager;
        /// <summary>
        /// DoQuery checks and reads results only at index 0, which matches this single entry.
        /// </summary>
        private static string[] permissionNames = new string[] { "android.permission.READ_EXTERNAL_STORAGE" };

        /// <summary>
        /// Per-instance cache filled lazily by the currentActivity accessor.
        /// </summary>
        private AndroidJavaObject _currentActivity;

        #endregion Private Static Variables

        #region Public Properties

        public static string RootName
        {
            get
            {
                #region PLEASE READ
                // On Android, the root directory will be something like "/storage/emulated/0" and the
                // folder name will be an empty string. If we use NameForDir here, won't be able to find
                // the folder by name.
                #endregion PLEASE READ

                return Locale.GetText("local_root_name_android", "Local");
            }
        }

        #endregion Public Properties

        #region Provider Overrides

        public override string id
        {
            get { return Id; }
        }

        public override string rootName
        {
            get { return RootName; }
        }

        #endregion Provider Overrides

        #region Public Static Accessors

        public static MediaItem Root
        {
            get { return GetRoot(Id); }
        }

        #endregion Public Static Accessors

        #region Public Delegates

        /// <summary>
        /// Shared between a thread-pool worker and the coroutine that polls it; the worker sets
        /// md5Hash and error before setting isDone.
        /// </summary>
        private class FileToMd5TaskInfo
        {
            public readonly string filepath;
            public string md5Hash;
            public string error;
            public bool isDone;

            public FileToMd5TaskInfo(string filepath)
            {
                this.filepath = filepath;
            }
        }

        /// <summary>
        /// Filled synchronously by ReadMediaInfoFile; isDone is set but nothing in this file waits
        /// on it.
        /// </summary>
        private class ReadMediaInfoFileTaskInfo
        {
            public string md5Hash;
            public LocalMediaInfo mediaInfo;
            public bool isDone;

            public ReadMediaInfoFileTaskInfo(string md5Hash)
            {
                this.md5Hash = md5Hash;
            }
        }

        #endregion Public Delegates

        #region Private Static Accessors

        /// <summary>
        /// The folder holding one "&lt;key&gt;.xml" file for each saved LocalMediaInfo.
        /// </summary>
        private static string AppDataDirPath
        {
            get { return Path.Combine(Application.persistentDataPath, MediaInfoFolderName); }
        }

        #endregion Private Static Accessors

        #region Public Static Methods

        /// <summary>
        /// Queues the path on the shared TaskManager, which runs GetMediaInfoTask and delivers the
        /// result or error through the callbacks; the returned int is whatever TaskManager.Add
        /// returns.
        /// </summary>
        public static int GetInfo(
            string filepath,
            Action<LocalMediaInfo> sendResult,
            Action<string> sendError)
        {
            return taskManager.Add(filepath, sendResult, sendError);
        }
        /// <summary>
        /// Synchronous counterpart of GetInfo: it hashes and reads on the calling thread and fills
        /// the same caches. It returns null when no hash can be produced, for example when the file
        /// does not exist, in which case the logged error text is empty.
        /// </summary>
        public static LocalMediaInfo GetInfoNow(string filepath)
        {
            string id;
            if (md5Dictionary.TryGetValue(filepath, out id) == false)
            {
                FileToMd5TaskInfo info = new FileToMd5TaskInfo(filepath);
                FileToMd5Hash(info);
                id = info.md5Hash;
                if (string.IsNullOrEmpty(id) == false)
                {
                    md5Dictionary.Add(filepath, id);
                }
                else
                {
                    UnityEngine.Debug.LogError("Invalid md5 hash: " + info.error);
                    return null;
                }
            }

            LocalMediaInfo mediaInfo;
            if (mediaInfoDictionary.TryGetValue(id, out mediaInfo) == false)
            {
                ReadMediaInfoFileTaskInfo task = new ReadMediaInfoFileTaskInfo(id);
                ReadMediaInfoFile(task);
                mediaInfo = task.mediaInfo;
                mediaInfoDictionary.Add(id, mediaInfo);
            }
            return mediaInfo;
        }

        /// <summary>
        /// Returns null for null, empty or nonexistent paths; for an existing path it returns
        /// Path.GetDirectoryName, which is itself null for a root.
        /// </summary>
        public static string GetParentDirPath(string path)
        {
            if (string.IsNullOrEmpty(path) == false)
            {
                if (Directory.Exists(path) || File.Exists(path))
                {
                    return Path.GetDirectoryName(path);
                }
            }

            return null;
        }

        #endregion Public Static Methods

        #region Private Static Methods

        /// <summary>
        /// Fetches UnityPlayer.currentActivity through JNI on first use and reuses the same object
        /// afterwards.
        /// </summary>
        private AndroidJavaObject currentActivity
        {
            get
            {
                if (_currentActivity == null)
                {
                    AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    _currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
                }
                return _currentActivity;
            }
        }

        /// <summary>
        /// Runs as a coroutine; every branch reports through exactly one call to sendResult or
        /// sendError, and only after permission has been settled.
        /// </summary>
        protected override IEnumerator DoQuery(
            string query,
            Action<MediaItem[]> sendResult,
            Action<string> sendError)
        {
            // The request dialog is shown only when permission is missing; its single result
            // decides the rest of the query.
            bool hasPermission = PermissionRequest.IsPermissionGranted(permissionNames[0]);
            if (!hasPermission)
            {
                PermissionRequest request = PermissionRequest.Create(permissionNames);
                yield return request.Send();
                hasPermission = request.results[0].granted;
            }

            if (hasPermission)
            {
                List<MediaItem> result = new List<MediaItem>();

                // The root query reads all rows; the column indices 0 to 3 used below follow the
                // order of columnNames.
                if (query == RootUrl)
                {
                    try
                    {
                        AndroidJavaClass mediaClass = new AndroidJavaClass("android.provider.MediaStore$Video$Media");
                        AndroidJavaObject externalContentUri = mediaClass.GetStatic<AndroidJavaObject>("EXTERNAL_CONTENT_URI");
                        AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
                        string[] columnNames = new string[] { "_id", "_data", "title", "duration" };
                        AndroidJavaObject cursor = contentResolver.Call<AndroidJavaObject>("query", externalContentUri, columnNames, null, null, null);

                        while (cursor.Call<bool>("moveToNext"))
                        {
                            string id = cursor.Call<Int64>("getLong", 0).ToString();
                            string filepath = cursor.Call<string>("getString", 1);
                            string title = cursor.Call<string>("getString", 2);
                            // MediaStore reports milliseconds; integer division gives whole
                            // seconds, for example 90500 becomes 90.
                            Int64 duration = cursor.Call<Int64>("getLong", 3) / 1000;

                            if (FilterFile(filepath) == false)
                                continue;

                            LocalMediaInfo info;
                            // Keyed by the MediaStore id rather than an MD5, so no file hashing
                            // happens while listing.
                            if (mediaInfoDictionary.TryGetValue(id, out info) == false)
                            {
                                // FromFile returns null both for a missing file and for a document
                                // from a newer version; both cases start from a fresh object.
                                info = LocalMediaInfo.FromFile(GetFilePath(id)) ?? LocalMediaInfo.Create(id);
                                mediaInfoDictionary.Add(id, info);
                            }

                            // The item id "video:"+id is exactly the query that the "video:"
                            // branch below resolves back to this row.
                            MediaItem item = new MediaItem(Id, "video:" + id, false, title, filepath, id);
                            item.duration = (int)duration;
                            item.allowFormatChange = true;
                            item.privateData = info;
                            AssignProjectionFormat(item);
                            result.Add(item);
                        }
                        cursor.Call("close");

                        sendResult(result.ToArray());
                    }
                    #region PLEASE READ
                    // need to catch general exception because JNIEnv->ExceptionCheck() returns 
                    // true in the child thread we launch, which fails the program
                    #endregion PLEASE READ
                    catch (Exception exception)
                    {
                        Debug.LogError(exception.Message);
                        sendError(exception.Message);
                    }
                }
                else if (query.StartsWith("video:"))
                {
                    try
                    {
                        AndroidJavaClass mediaClass = new AndroidJavaClass("android.provider.MediaStore$Video$Media");
                        AndroidJavaObject externalContentUri = mediaClass.GetStatic<AndroidJavaObject>("EXTERNAL_CONTENT_URI");
                        AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
                        string[] columnNames = new string[] { "_id", "_data", "title", "duration" };
                        string selection = "_id=?";
                        // Substring(6) drops the "video:" prefix, so "video:42" selects the row
                        // whose _id is 42.
                        string[] selectionArgs = new string[] { query.Substring(6) };
                        AndroidJavaObject cursor = contentResolver.Call<AndroidJavaObject>("query", externalContentUri, columnNames, selection, selectionArgs, null);
                        int count = cursor.Call<int>("getCount");

                        // The selection matches at most one _id, so only the first row is used; no
                        // row gives "Item not found".
                        if (count > 0 && cursor.Call<bool>("moveToNext"))
                        {
                            string id = cursor.Call<Int64>("getLong", 0).ToString();
                            string filepath = cursor.Call<string>("getString", 1);
                            string title = cursor.Call<string>("getString", 2);
                            Int64 duration = cursor.Call<Int64>("getLong", 3) / 1000;

                            LocalMediaInfo info;
                            if (mediaInfoDictionary.TryGetValue(id, out info) == false)
                            {
                                info = LocalMediaInfo.FromFile(GetFilePath(id)) ?? LocalMediaInfo.Create(id);
                                mediaInfoDictionary.Add(id, info);
                            }

                            MediaItem item = new MediaItem(Id, "video:" + id, false, title, filepath, id);
                            item.duration = (int)duration;
                            item.allowFormatChange = true;
                            item.privateData = info;
                            AssignProjectionFormat(item);
                            result.Add(item);

                            sendResult(result.ToArray());
                        }
                        else
                        {
                            sendError("Item not found");
                        }
                        // The cursor is closed after either outcome, though not when an exception
                        // jumps to the catch block.
                        cursor.Call("close");
                    }
                    #region PLEASE READ
                    // need to catch general exception because JNIEnv->ExceptionCheck() returns 
                    // true in the child thread we launch, which fails the program
                    #endregion PLEASE READ
                    catch (Exception exception)
                    {
                        Debug.LogError(exception.Message);
                        sendError(exception.Message);
                    }
                }
                else if (query.StartsWith("primary:"))
                {
                    // Builds the folder path from the external storage root plus the text after
                    // the first colon; for example, "primary:Movies" gives "<root>/Movies".
                    AndroidJavaObject environment = new AndroidJavaObject("android.os.Environment");
                    AndroidJavaObject storageDirectory = environment.CallStatic<AndroidJavaObject>("getExternalStorageDirectory");
                    string path = storageDirectory.Call<string>("getAbsolutePath") + "/" + query.Split(':')[1];
                    // Folder items get no LocalMediaInfo, unlike MediaStore videos.
                    MediaItem item = new MediaItem(Id, query, false, string.Empty, path, null);
                    AssignProjectionFormat(item);
                    item.allowFormatChange = true;
                    sendResult(new MediaItem[] { item });
                }
                else if (query.Contains(":"))
                {
                    string[] parts = query.Split(':');
                    // The query must have exactly one colon; a directory name that contains a
                    // colon is rejected here.
                    if (parts.Length != 2)
                    {
                        sendError("Invalid query: " + query);
                    }
                    else
                    {
                        // parts[0] = uuid
                        // parts[1] = directory name
                        string uuid = parts[0];
                        // https://developer.android.com/reference/android/content/Context.html
                        // https://developer.android.com/reference/android/os/storage/StorageManager.html
                        string service = new AndroidJavaClass("android.content.Context").GetStatic<string>("STORAGE_SERVICE");
                        AndroidJavaObject storageManager = currentActivity.Call<AndroidJavaObject>("getSystemService", service);
                        // https://developer.android.com/reference/android/os/storage/StorageVolume.html
                        AndroidJavaObject[] storageVolumes = storageManager.Call<AndroidJavaObject>("getStorageVolumes")
                                                                            .Call<AndroidJavaObject[]>("toArray");
                        bool found = false;
                        foreach (AndroidJavaObject storageVolume in storageVolumes)
                        {
                            string currentUuid = storageVolume.Call<string>("getUuid");
                            // Volumes with a null UUID are skipped; the first volume whose UUID
                            // equals the query prefix wins.
                            if (currentUuid != null && currentUuid.Equals(uuid))
                            {
                                string path = storageVolume.Call<string>("getPath") + "/" + query.Split(':')[1];
                                MediaItem item = new MediaItem(Id, query, false, string.Empty, path, null);
                                AssignProjectionFormat(item);
                                item.allowFormatChange = true;
                                sendResult(new MediaItem[] { item });
                                found = true;
                                break;
                            }
                        }
                        if (found == false)
                        {
                            sendError("Could not find volume specified in query: " + query);
                        }
                    }
                }
                else
                {
                    sendError("Invalid query: " + query);
                }
            }
            else
            {
                sendError("Permission denied");
            }

            // Ends the coroutine after one more frame, once the callbacks above have already been
            // called.
            yield return null;
        }

        /// <summary>
        /// Returns null for a null directory. A drive root is titled with its normalized upper-case
        /// path, since its Name alone may not read as a folder name; other folders use their name.
        /// </summary>
        private static MediaItem DirToItem(DirectoryInfo dir)
        {
            if (dir != null)
            {
                MediaItem item = new MediaItem(Id, dir.FullName, true, dir.FullName, "@" + dir.FullName, null);

                if (IsDrive(dir))
                {
                    item.title = NormalizePath(dir.FullName);
                }
                else
                {
                    item.title = dir.Name;
                }

                return item;
            }

            return null;
        }

        /// <summary>
        /// Returns null for null or filtered files. The LocalMediaInfo arrives later through the
        /// task manager, so privateData is still unset when AssignProjectionFormat runs and when
        /// the item is returned.
        /// </summary>
        private MediaItem FileToItem(FileInfo file)
        {
            if (file != null && FilterFile(file))
            {
                MediaItem item = new MediaItem(Id, file.FullName, false, file.Name, file.FullName, file.FullName);
                item.allowFormatChange = true;

                GetInfo(
                    file.FullName,
                    (LocalMediaInfo info) => 
                    {
                        item.privateData = info;
                    },
                    null);

                AssignProjectionFormat(item);
                return item;
            }

            return null;
        }

        /// <summary>
        /// Compares the normalized path with its normalized root: "C:\" and its root both become
        /// "C:", giving true, while "C:\Videos" becomes "C:\VIDEOS" and gives false.
        /// </summary>
        private static bool IsDrive(DirectoryInfo dir)
        {
            return dir != null &&
                   NormalizePath(dir.FullName) == NormalizePath(Path.GetPathRoot(dir.FullName));
        }

        public bool FilterDirectory(DirectoryInfo dir)
        {
            // Filter out hidden directory
            if ((dir.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                return false;

            // Filter out system directory
            if ((dir.Attributes & FileAttributes.System) == FileAttributes.System)
                return false;

            // Passed
            return true;
        }

        /// <summary>
        /// Hidden and system files are always rejected. When the extension filter is on and the
        /// list exists, an empty list accepts every file; otherwise the extension must match an
        /// entry case-insensitively, and the leading dot is added here.
        /// </summary>
        public bool FilterFile(FileInfo file)
        {
            // Filter out hidden files
            if ((file.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                return false;

            // Filter out system files
            if ((file.Attributes & FileAttributes.System) == FileAttributes.System)
                return false;

            // Filter out files that don't match any extension
            if (useExtensionFilter && extensionFilter != null)
            {
                if (extensionFilter.Count == 0)
                    return true;

                foreach (string extension in extensionFilter)
                {
                    if (file.Extension.Equals("." + extension, StringComparison.OrdinalIgnoreCase))
                        return true;
                }

                return false;
            }

            // Passed
            return true;
        }

        /// <summary>
        /// Checks only the extension: no attribute checks and no useExtensionFilter switch, and an
        /// empty list rejects every path. For example, "/sdcard/a.MP4" passes with the entry "mp4".
        /// </summary>
        public bool FilterFile(string filepath)
        {
            string ext = Path.GetExtension(filepath);
            foreach (string extension in extensionFilter)
            {
                if (ext.Equals("." + extension, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Produces a case-insensitive comparison form: the full path with trailing separators
        /// removed, in upper case; RootUrl and empty input are passed through unchanged.
        /// </summary>
        private static string NormalizePath(string path)
        {
            if (path == RootUrl)
            {
                return RootUrl;
            }
            else if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            else
            {
                return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).ToUpperInvariant();
            }
        }

        #region Media Info Helpers

        /// <summary>
        /// Coroutine run by TaskManager. Hashing runs on a thread-pool thread while this coroutine
        /// yields once per frame until isDone is set; the XML read and all dictionary updates then
        /// happen on the coroutine's side.
        /// </summary>
        private static IEnumerator GetMediaInfoTask(
            string filepath,
            Action<LocalMediaInfo> sendResult,
            Action<string> sendError)
        {
            string id = null;
            if (md5Dictionary.TryGetValue(filepath, out id) == false)
            {
                FileToMd5TaskInfo info = new FileToMd5TaskInfo(filepath);
                ThreadPool.QueueUserWorkItem(FileToMd5Hash, info);
                while (info.isDone == false)
                    yield return null;
                id = info.md5Hash;
                if (string.IsNullOrEmpty(id) == false)
                {
                    md5Dictionary.Add(filepath, id);
                }
            }

            // A failed hash reports "Invalid md5 hash" through sendError and leaves both caches
            // unchanged.
            if (string.IsNullOrEmpty(id) == false)
            {
                LocalMediaInfo mi;
                if (mediaInfoDictionary.TryGetValue(id, out mi) == false)
                {
                    ReadMediaInfoFileTaskInfo task = new ReadMediaInfoFileTaskInfo(id);
                    ReadMediaInfoFile(task);
                    mi = task.mediaInfo;
                    mediaInfoDictionary.Add(id, mi);
                }

                sendResult(mi);
            }
            else
            {
                sendError("Invalid md5 hash");
            }
        }

        /// <summary>
        /// Takes object so it can serve as a thread-pool callback. ReadBytes returns fewer bytes
        /// for short files, so an empty file hashes its empty buffer. A missing file leaves md5Hash
        /// null and error null; a read error stores the exception text. isDone is set last in every
        /// case.
        /// </summary>
        private static void FileToMd5Hash(object stateInfo)
        {
            FileToMd5TaskInfo info = stateInfo as FileToMd5TaskInfo;
            string hash = null;

            if (File.Exists(info.filepath))
            {
                try
                {
                    byte[] buffer;
                    using (BinaryReader reader =
                           new BinaryReader(File.Open(info.filepath, FileMode.Open, FileAccess.Read)))
                    {
                        buffer = reader.ReadBytes(HashgenReadSize);
                    }

                    using (MD5 md5 = MD5.Create())
                    {
                        byte[] hashBytes = md5.ComputeHash(buffer);
                        StringBuilder sb = new StringBuilder();
                        foreach (byte b in hashBytes)
                        {
                            // Two lower-case hex digits per byte give a 32-character key that is
                            // also used as the XML file name.
                            sb.Append(b.ToString("x2"));
                        }
                        hash = sb.ToString();
                    }
                }
                catch (Exception exc)
                {
                    hash = null;
                    info.error = exc.ToString();
                }
            }

            info.md5Hash = hash;
            info.isDone = true;
        }

        /// <summary>
        /// Has the same object-parameter shape as the hash worker but is called directly; it always
        /// produces a LocalMediaInfo, falling back to a new one when loading fails.
        /// </summary>
        private static void ReadMediaInfoFile(object stateInfo)
        {
            ReadMediaInfoFileTaskInfo info = stateInfo as ReadMediaInfoFileTaskInfo;
            info.mediaInfo = LocalMediaInfo.FromFile(GetFilePath(info.md5Hash));
            if (info.mediaInfo == null)
            {
                info.mediaInfo = LocalMediaInfo.Create(info.md5Hash);
            }

            info.isDone = true;
        }

        /// <summary>
        /// Writes only dirty entries, each to the file named after its dictionary key; clean
        /// entries and entries without a file are left untouched.
        /// </summary>
        public static void SaveAll()
        {
            // Create folder if it does not exist
            if (!Directory.Exists(AppDataDirPath))
            {
                Directory.CreateDirectory(AppDataDirPath);
            }

            foreach (var pair in mediaInfoDictionary)
            {
                LocalMediaInfo info = pair.Value;
                if (info.isDirty)
                {
                    info.ToFile(GetFilePath(pair.Key));
                    info.isDirty = false;
                }
            }
        }

        /// <summary>
        /// Clears the flags without restoring any field values, so in-memory edits stay visible but
        /// are not saved unless marked dirty again.
        /// </summary>
        public static void DiscardAll()
        {
            foreach (var pair in mediaInfoDictionary)
            {
                pair.Value.isDirty = false;
            }
        }

        /// <summary>
        /// Removes the whole MediaInfo folder recursively; the in-memory cache is kept, and a later
        /// SaveAll recreates only the dirty entries.
        /// </summary>
        public static void DeleteAllOnDisk()
        {
            if (Directory.Exists(AppDataDirPath))
            {
                // True, to delete all sub-directories and files
                Directory.Delete(AppDataDirPath, true);
            }
        }

        /// <summary>
        /// For example, the key "42" maps to "&lt;persistentDataPath&gt;/MediaInfo/42.xml".
        /// </summary>
        private static string GetFilePath(string fileId)
        {
            return Path.Combine(AppDataDirPath, fileId + ".xml");
        }
        /// <summary>
        /// Forwards to AssignProjectorType; every item built in this class goes through it.
        /// </summary>
        private void AssignProjectionFormat(MediaItem p_item)
        {
            AssignProjectorType(p_item);
        }
        #endregion Media Info Helpers

        #endregion Private Static Methods

        #region Unity Messages

        protected override void Awake()
        {
            base.Awake();

            // Only the first instance creates the shared TaskManager, bound to itself as host;
            // later instances log a warning and reuse it.
            if (taskManager == null)
            {
                taskManager = new TaskManager<string, LocalMediaInfo>(this, GetMediaInfoTask);
                taskManager.maxRunningTasks = maxRunningInfoTasks;
                taskManager.maxResultsPerFrame = maxInfoResultsPerFrame;
            }
            else
            {
                Debug.LogWarning("There should be only one MediaInfoManager in the scene", this);
            }

            // Deleting saved info when player prefs are cleared is hooked up only in the editor or
            // on non-Android platforms.
            if (Application.isEditor || Application.platform != RuntimePlatform.Android)
            { 
                ViveVideo.onPlayerPrefsCleared += DeleteAllOnDisk;
            }
        }

        /// <summary>
        /// Persists dirty entries from the shared cache when this provider is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            SaveAll();
        }

        #endregion Unity Messages
    }
}
