// Stand-in for the Unity engine (not the engine): the Java bridge, the analytics service and the XR
// settings. The bridge dispatches a Java class to the C# class of the same name under the
// namespace AndroidDevice (nested classes for '$'), the stand-in of a device in stubs/AndroidDevice;
// any other class throws AndroidJavaException, as the engine does off-device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal readonly Type type;
        internal readonly object instance;

        internal AndroidJavaObject(object instance) { this.instance = instance; type = instance.GetType(); }

        protected AndroidJavaObject(string className, bool isClass) { type = Resolve(className); }

        public AndroidJavaObject(string className, params object[] args)
        {
            type = Resolve(className);
            instance = Activator.CreateInstance(type, args.Select(Unwrap).ToArray());
        }

        static Type Resolve(string className)
        {
            var t = typeof(AndroidJavaObject).Assembly.GetType("AndroidDevice." + className.Replace('$', '+'));
            if (t == null) throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            return t;
        }

        static object Unwrap(object a) { return a is AndroidJavaObject o ? o.instance : a; }

        static T Wrap<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return value == null ? default(T) : (T)(object)new AndroidJavaObject(value);
            if (typeof(T) == typeof(AndroidJavaObject[]))
                return (T)(object)((System.Collections.IEnumerable)value).Cast<object>().Select(v => new AndroidJavaObject(v)).ToArray();
            return value == null ? default(T) : (T)Convert.ChangeType(value, typeof(T));
        }

        object Invoke(string name, object target, BindingFlags flags, object[] args)
        {
            var raw = (args ?? new object[0]).Select(Unwrap).ToArray();
            // Takes the first public method with this name and argument count, without looking at
            // argument types, whereas the engine picks the Java method by a signature built from
            // the argument types.
            var m = type.GetMethods(flags | BindingFlags.Public).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == raw.Length);
            if (m == null) throw new AndroidJavaException("java.lang.NoSuchMethodError: " + name);
            try { return m.Invoke(target, raw); }
            catch (TargetInvocationException e) { throw new AndroidJavaException(e.InnerException.Message); }
        }

        public void Call(string methodName, params object[] args) { Invoke(methodName, instance, BindingFlags.Instance, args); }
        public T Call<T>(string methodName, params object[] args) { return Wrap<T>(Invoke(methodName, instance, BindingFlags.Instance, args)); }
        public void CallStatic(string methodName, params object[] args) { Invoke(methodName, null, BindingFlags.Static, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return Wrap<T>(Invoke(methodName, null, BindingFlags.Static, args)); }

        public T GetStatic<T>(string fieldName)
        {
            var f = type.GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
            var p = type.GetProperty(fieldName, BindingFlags.Public | BindingFlags.Static);
            if (f == null && p == null) throw new AndroidJavaException("java.lang.NoSuchFieldError: " + fieldName);
            return Wrap<T>(f != null ? f.GetValue(null) : p.GetValue(null));
        }

        /// <summary>
        /// Releases nothing in this stub; the engine's Dispose frees the reference it holds to the
        /// Java object.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true) { }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled }

    public static class Analytics
    {
        /// <summary>Stand-in only: every event sent, in order.</summary>
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> events = new List<KeyValuePair<string, IDictionary<string, object>>>();

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var data = eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData);
            events.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, data));
            Debug.Log("Analytics " + customEventName + " " + string.Join(", ", data.Select(d => d.Key + "=" + d.Value)));
            // Always Ok in this stub, whereas the engine can return other results, for example
            // when analytics is disabled.
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName) { return CustomEvent(customEventName, null); }
    }
}

namespace UnityEngine.XR
{
    public static class InputTracking
    {
        public static bool disablePositionalTracking { get; set; }
    }

    public static class XRSettings
    {
        /// <summary>Stand-in only: settable; empty when no VR device is loaded.</summary>
        public static string loadedDeviceName { get; set; } = string.Empty;
        /// <summary>
        /// Read-only here and true whenever a device name is set, while the engine lets scripts set
        /// enabled themselves.
        /// </summary>
        public static bool enabled { get { return loadedDeviceName.Length > 0; } }
    }

    public static class XRDevice
    {
        public static string model { get; set; } = string.Empty;
        public static bool isPresent { get { return model.Length > 0; } }
    }
}
