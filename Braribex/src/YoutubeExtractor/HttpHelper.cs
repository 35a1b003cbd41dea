/*
 * Small static helpers for fetching a URL's text with Unity's WWW, splitting a query string into a
 * dictionary, and rewriting one parameter of a URL. ReplaceQueryStringParameter builds on
 * ParseQueryString, which decodes values through UrlDecode.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.Net;
using System.IO;
using System.Linq;
using UnityEngine;


namespace YoutubeExtractor
{
    internal static class HttpHelper
    {
        public static string DownloadString(string url)
        {
            using (WWW _www = new WWW(url))
            {
                // Spins on the calling thread until the request finishes, so the text is returned
                // synchronously.
                while (_www.isDone == false) { }
                return _www.text;
            }
        }

        public static IDictionary<string, string> ParseQueryString(string s)
        {
            // Only the part after the first '?' is parsed; a string without '?' is treated as a
            // bare query.
            if (s.Contains("?"))
                s = s.Substring(s.IndexOf('?') + 1);

            var dictionary = new Dictionary<string, string>();

            foreach (string vp in Regex.Split(s, "&"))
            {
                var strings = Regex.Split(vp, "=");
                // Dictionary.Add throws on a repeated key. A pair that does not split into exactly
                // two parts, such as "a" or "a=b=c", maps its key to an empty string.
                dictionary.Add(strings[0], strings.Length == 2 ? UrlDecode(strings[1]) : string.Empty);
            }

            return dictionary;
        }

        public static string ReplaceQueryStringParameter(string currentPageUrl, string paramToReplace, string newValue)
        {
            // The parameter is added if it is missing, and the rest of the query is rebuilt as
            // key=value pairs joined by '&'.
            var queryString = ParseQueryString(currentPageUrl);
            queryString[paramToReplace] = newValue;

            StringBuilder sb = new StringBuilder();
            bool isFirst = true;
            foreach (var entry in queryString)
            {
                if (!isFirst)
                    sb.Append("&");

                sb.Append(entry.Key);
                sb.Append("=");
                sb.Append(entry.Value);

                isFirst = false;
            }

            var uriBuilder = new UriBuilder(currentPageUrl);
            uriBuilder.Query = sb.ToString();

            return uriBuilder.ToString();
        }

        public static string UrlDecode(string url)
        {
            return WWW.UnEscapeURL(url);
        }

        private static string ReadStreamFromResponse(WebResponse response)
        {
            using (Stream responseStream = response.GetResponseStream())
            using (StreamReader sr = new StreamReader(responseStream))
                return sr.ReadToEnd();
        }
    }
}
