// Stand-in for an Android device (not a device): the BI library that BiLogger wraps. Each sent log
// is kept in a list a test can read and written as a log line.
using System.Collections.Generic;
using System.Linq;

namespace AndroidDevice.com.braribex.vr.bilog
{
    /// <summary>The library's static calls, and the builder of one log.</summary>
    public sealed class BiLogger
    {
        /// <summary>Stand-in only: every log sent, in order.</summary>
        public static readonly List<BiLogger> sent = new List<BiLogger>();

        public string category { get; private set; }
        public string appId { get; private set; }
        public readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        public static void init(object context, int versionCode, bool accountLogin) { }
        public static void setEnvironment(string environment) { }
        public static void setAccountLogin(bool accountLogin) { }
        public static void flush() { }
        public static void flush_all() { }

        public static BiLogger log(string category) { return new BiLogger { category = category }; }

        public BiLogger setAppId(string appId) { this.appId = appId; return this; }

        /// <summary>Takes a string, int, bool, double or long value.</summary>
        public BiLogger addData(string key, object value) { fields[key] = value; return this; }

        public void send()
        {
            sent.Add(this);
            UnityEngine.Debug.Log("BI " + category + " " + appId + " " + string.Join(", ", fields.Select(f => f.Key + "=" + f.Value)));
        }
    }
}
