/*
 * Bridges Unity to an Android Java BI logging class through JNI: the static log method starts an
 * event for a category, the addData overloads attach key/value pairs, and send submits it. All
 * instances share one static Java handle, mThis, because the constructor overwrites it, so only
 * one event can be built at a time. Each addData result replaces that handle with the object Java
 * returned. If the Java class cannot be loaded, bNoLib is set and every guarded call becomes a
 * no-op.
 */
using UnityEngine;

public class BiLogger
{
    public static string PACKAGENAME = "com.vive.video";
    /// <summary>
    /// Holds debug only until init runs, which sets it to release.
    /// </summary>
    public static string mBuildType = BiLogger.DEBUG;
    public static int mVersionCode;
    private const string DEBUG = "debug";
    private const string RELEASE = "release";
    /// <summary>
    /// Set when the Java class fails to load; guarded methods check it first so the failing lookup
    /// is not repeated.
    /// </summary>
    private static bool bNoLib;
    private static AndroidJavaObject initActivity;
    private static AndroidJavaClass mUnityPlayer;
    private static AndroidJavaClass mLoggerJava;
    private static AndroidJavaObject mThis;
    private static bool mHasAccountLogin;

    private BiLogger(AndroidJavaObject javaLog)
    {
        BiLogger.mThis = javaLog;
    }

    public static AndroidJavaClass UnityPlayer
    {
        get
        {
            if (BiLogger.mUnityPlayer == null)
                BiLogger.mUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            return BiLogger.mUnityPlayer;
        }
    }

    /// <summary>
    /// Reads the static Java field named currentActivity from UnityPlayer on each access; the
    /// result is not cached.
    /// </summary>
    public static AndroidJavaObject currentActivity => BiLogger.UnityPlayer.GetStatic<AndroidJavaObject>(nameof(currentActivity));

    /// <summary>
    /// Loads the Java class lazily, once; on failure it logs, leaves the field null and sets
    /// bNoLib.
    /// </summary>
    public static AndroidJavaClass LoggerJava
    {
        get
        {
            if (BiLogger.mLoggerJava == null)
            {
                try
                {
                    BiLogger.mLoggerJava = new AndroidJavaClass("com.braribex.vr.bilog.BiLogger");
                }
                catch (System.Exception ex)
                {
                    UnityEngine.Debug.LogWarning("Failed to create BiLogger! Disable BI Data.");
                    UnityEngine.Debug.LogWarning(ex);
                    BiLogger.mLoggerJava = null;
                    BiLogger.bNoLib = true;
                }
            }
            return BiLogger.mLoggerJava;
        }
    }

    /// <summary>
    /// Called from log before every event, so it sends the activity, version code 1 and a false
    /// login flag to Java again each time.
    /// </summary>
    public static void init()
    {
        if (BiLogger.bNoLib || BiLogger.LoggerJava == null)
            return;
        BiLogger.mBuildType = BiLogger.RELEASE;
        BiLogger.mVersionCode = 1;
        BiLogger.mHasAccountLogin = false;
        UnityEngine.Debug.Log("[BI] init, BuildType=" + BiLogger.mBuildType + ", Version Code=" + BiLogger.mVersionCode + ", PACKAGENAME=" + BiLogger.PACKAGENAME + ", Account Login=" + BiLogger.mHasAccountLogin);
        BiLogger.LoggerJava.CallStatic(nameof(init), BiLogger.currentActivity, BiLogger.mVersionCode, BiLogger.mHasAccountLogin);
        // Compared after lowercasing, so any casing of debug selects the stage environment.
        if (BiLogger.mBuildType.ToLower() == BiLogger.DEBUG)
            BiLogger.LoggerJava.CallStatic("setEnvironment", "stage");
    }

    public static void setAccountLogin(bool accountLogin)
    {
        BiLogger.LoggerJava.CallStatic(nameof(setAccountLogin), accountLogin);
    }

    public static void flush()
    {
        if (BiLogger.bNoLib || BiLogger.LoggerJava == null)
            return;
        BiLogger.LoggerJava.CallStatic("flush");
    }

    public static void flush_all()
    {
        if (BiLogger.bNoLib || BiLogger.LoggerJava == null)
            return;
        BiLogger.LoggerJava.CallStatic("flush_all");
    }

    /// <summary>
    /// When the Java class is missing, returns an instance with a null handle, so the chained
    /// addData and send calls fall through as no-ops.
    /// </summary>
    public static BiLogger log(string sCategory)
    {
        if (BiLogger.bNoLib || BiLogger.LoggerJava == null)
            return new BiLogger(null);
        BiLogger.init();
        // The Java log call and setAppId both return Java objects; the one from setAppId becomes
        // the shared handle.
        AndroidJavaObject javaLog = BiLogger.LoggerJava.CallStatic<AndroidJavaObject>(nameof(log), sCategory).Call<AndroidJavaObject>("setAppId", BiLogger.PACKAGENAME);
        if (BiLogger.mBuildType.Equals(BiLogger.DEBUG))
            UnityEngine.Debug.Log("[BI] log, category = " + sCategory);
        return new BiLogger(javaLog);
    }

    public BiLogger addData(string key, string value)
    {
        if (BiLogger.mThis == null)
            return this;
        // Wraps the Java return value in a new instance, which also replaces the shared static
        // handle; the int, bool, double and long overloads do the same.
        return new BiLogger(BiLogger.mThis.Call<AndroidJavaObject>("addData", key, value));
    }

    public BiLogger addData(string key, int value)
    {
        if (BiLogger.mThis == null)
            return this;
        return new BiLogger(BiLogger.mThis.Call<AndroidJavaObject>("addData", key, value));
    }

    public BiLogger addData(string key, bool value)
    {
        if (BiLogger.mThis == null)
            return this;
        return new BiLogger(BiLogger.mThis.Call<AndroidJavaObject>("addData", key, value));
    }

    public BiLogger addData(string key, double value)
    {
        if (BiLogger.mThis == null)
            return this;
        return new BiLogger(BiLogger.mThis.Call<AndroidJavaObject>("addData", key, value));
    }

    public BiLogger addData(string key, long value)
    {
        if (BiLogger.mThis == null)
            return this;
        return new BiLogger(BiLogger.mThis.Call<AndroidJavaObject>("addData", key, value));
    }

    public void send()
    {
        if (BiLogger.mThis == null)
            return;
        // If the login flag is set, it is cleared and pushed to Java before this event is sent.
        if (BiLogger.mHasAccountLogin)
        {
            BiLogger.mHasAccountLogin = false;
            BiLogger.setAccountLogin(BiLogger.mHasAccountLogin);
            UnityEngine.Debug.LogWarning("[BI] send, mHasAccountLogin is changed to" + BiLogger.mHasAccountLogin);
        }
        BiLogger.mThis.Call(nameof(send));
        // The debug line is logged only when the build type is exactly "debug".
        if (!BiLogger.mBuildType.Equals(BiLogger.DEBUG))
            return;
        UnityEngine.Debug.Log("[BI] send");
    }
}
