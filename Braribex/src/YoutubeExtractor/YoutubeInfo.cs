using System;

namespace YoutubeExtractor
{
	/// <summary>
	/// Serializable data holder grouping a title and two stream-format strings under args and a js
	/// string under assets.
	/// </summary>
	[Serializable]
	public class YoutubeInfo
	{
		[Serializable]
		public class Args
		{
			public string title;
			public string adaptive_fmts;
			public string url_encoded_fmt_stream_map;
		}

		[Serializable]
		public class Assets
		{
			public string js;
		}

		public Args args;
		public Assets assets;
	}
}
