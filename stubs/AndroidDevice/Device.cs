// Stand-in for an Android device (not a device) behind the engine stand-in's Java bridge: the
// settings a host or test sets, and the activity, storage, system property and system setting
// classes that the scripts call, named after the Java ones.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AndroidDevice
{
    /// <summary>Stand-in only: the device's settings.</summary>
    public static class Device
    {
        /// <summary>The primary storage folder; defaults from ANDROID_STORAGE_PATH.</summary>
        public static string storagePath { get; set; } = Environment.GetEnvironmentVariable("ANDROID_STORAGE_PATH") ?? "/storage/emulated/0";

        /// <summary>Other mounted volumes: uuid to folder.</summary>
        public static readonly Dictionary<string, string> removableVolumes = new Dictionary<string, string>();

        /// <summary>android.os.SystemProperties, key to value.</summary>
        public static readonly Dictionary<string, string> systemProperties = new Dictionary<string, string>();

        /// <summary>Settings.System, key to value as text (as Android keeps them).</summary>
        public static readonly Dictionary<string, string> systemSettings = new Dictionary<string, string>();
    }
}

namespace AndroidDevice.com.unity3d.player
{
    public static class UnityPlayer
    {
        public static readonly android.app.Activity currentActivity = new android.app.Activity();
    }
}

namespace AndroidDevice.android.content
{
    public class Context
    {
        public const string STORAGE_SERVICE = "storage";
    }
}

namespace AndroidDevice.android.app
{
    public sealed class Activity : content.Context
    {
        readonly content.ContentResolver _contentResolver = new content.ContentResolver();

        public content.ContentResolver getContentResolver() { return _contentResolver; }

        /// <summary>The storage manager for STORAGE_SERVICE, null for other services.</summary>
        public object getSystemService(string name) { return name == STORAGE_SERVICE ? new os.storage.StorageManager() : null; }
    }
}

namespace AndroidDevice.java.io
{
    public sealed class File
    {
        readonly string _path;
        public File(string path) { _path = path; }
        public string getAbsolutePath() { return System.IO.Path.GetFullPath(_path); }
    }
}

namespace AndroidDevice.java.util
{
    public sealed class ArrayList
    {
        readonly object[] _items;
        public ArrayList(IEnumerable<object> items) { _items = items.ToArray(); }
        public object[] toArray() { return (object[])_items.Clone(); }
    }
}

namespace AndroidDevice.android.os
{
    public sealed class Environment
    {
        public static java.io.File getExternalStorageDirectory() { return new java.io.File(Device.storagePath); }
    }

    public static class SystemProperties
    {
        public static string get(string key, string def) { return Device.systemProperties.TryGetValue(key, out var v) ? v : def; }
    }
}

namespace AndroidDevice.android.os.storage
{
    public sealed class StorageVolume
    {
        readonly string _uuid, _path;
        public StorageVolume(string uuid, string path) { _uuid = uuid; _path = path; }
        /// <summary>Null for the primary volume.</summary>
        public string getUuid() { return _uuid; }
        public string getPath() { return _path; }
    }

    public sealed class StorageManager
    {
        /// <summary>The primary volume, then the removable ones.</summary>
        public java.util.ArrayList getStorageVolumes()
        {
            var volumes = new[] { new StorageVolume(null, Device.storagePath) }
                .Concat(Device.removableVolumes.Select(v => new StorageVolume(v.Key, v.Value)));
            return new java.util.ArrayList(volumes);
        }
    }
}

namespace AndroidDevice.android.provider
{
    public static class Settings
    {
        /// <summary>Each getter returns the default when the key is absent or not a number.</summary>
        public static class System
        {
            public static int getInt(content.ContentResolver cr, string name, int def) { return int.TryParse(Value(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : def; }
            public static long getLong(content.ContentResolver cr, string name, long def) { return long.TryParse(Value(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : def; }
            public static float getFloat(content.ContentResolver cr, string name, float def) { return float.TryParse(Value(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : def; }

            static string Value(string name) { return Device.systemSettings.TryGetValue(name, out var v) ? v : null; }
        }
    }
}
