/*
 * Reads an Android system setting through JNI. The getter name is chosen from T, and unsupported
 * types return the default with no Java calls. Otherwise it gets the current Unity activity, its
 * content resolver and the Settings.System class, then calls the static getter with resolver, key
 * and default.
 */
using UnityEngine;
using UnityEngine.UI;

public class UtilityAndroidProtocal{
    public static T GetSystemValue<T> (string p_key, T p_default) where T : struct
    {
        string l_funcName = string.Empty;
        if (typeof(T) == typeof (string))
        {
            l_funcName = "getString";
        }
        if (typeof(T) == typeof(float))
        {
            l_funcName = "getFloat";
        }
        if (typeof(T) == typeof(int))
        {
            l_funcName = "getInt";
        }
        if (typeof(T) == typeof(long))
        {
            l_funcName = "getLong";
        }
        if (string.IsNullOrEmpty(l_funcName)) { return p_default; }
        using (AndroidJavaClass l_unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using AndroidJavaObject l_activity = l_unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            using AndroidJavaClass l_system = new AndroidJavaClass("android.provider.Settings$System");
            using AndroidJavaObject l_resolver = l_activity.Call<AndroidJavaObject>("getContentResolver");
            // The three-argument Settings.System getters return the given default when the key is
            // absent; the using blocks release each Java reference afterward.
            return l_system.CallStatic<T>( l_funcName, new object[3]{ l_resolver, p_key, p_default });
        }
    }
}
