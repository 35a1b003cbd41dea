using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Braribex.ViveToolkit
{
	/// <summary>
	/// Loads textures from urls on coroutines of a host object made on first use.
	/// </summary>
	public static class TextureLoader
	{
		private class Host : MonoBehaviour { }

		private static Host _host;
		private static int lastId;
		private static readonly Dictionary<int, UnityWebRequest> requests = new Dictionary<int, UnityWebRequest>();

		private static Host host
		{
			get
			{
				if (_host == null)
				{
					var go = new GameObject("TextureLoader");
					UnityEngine.Object.DontDestroyOnLoad(go);
					_host = go.AddComponent<Host>();
				}
				return _host;
			}
		}

		/// <summary>
		/// Starts loading url and returns the load's id (from 1). callback gets the texture, or
		/// null on an error.
		/// </summary>
		public static int Get(string url, Action<Texture2D> callback)
		{
			int id = ++lastId;
			var request = UnityWebRequestTexture.GetTexture(url);
			requests[id] = request;
			host.StartCoroutine(Load(id, request, callback));
			return id;
		}

		/// <summary>
		/// Stops the load; its callback never runs.
		/// </summary>
		public static void Abort(int id)
		{
			UnityWebRequest request;
			if (requests.TryGetValue(id, out request))
			{
				requests.Remove(id);
				request.Abort();
			}
		}

		private static IEnumerator Load(int id, UnityWebRequest request, Action<Texture2D> callback)
		{
			using (request)
			{
				yield return request.SendWebRequest();
				if (requests.Remove(id))
				{
					bool failed = request.isNetworkError || request.isHttpError;
					callback(failed ? null : DownloadHandlerTexture.GetContent(request));
				}
			}
		}
	}
}
