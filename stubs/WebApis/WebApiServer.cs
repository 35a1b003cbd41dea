// Stands in for the web APIs the streaming providers call: a loopback HTTP server answering from a folder of MP4 files.
using System;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace WebApis
{
    /// <summary>
    /// Serves the Vimeo API, the YouTube Data API and watch page, the video files
    /// (<c>/media/{channel}/{file}</c>) and blank thumbnails (<c>/thumbnails/...</c>) on
    /// 127.0.0.1, whatever the Host header. All links it hands out start with <see cref="BaseUrl"/>.
    /// </summary>
    public sealed class WebApiServer : IDisposable
    {
        #region Fields and API

        private readonly WebApplication app;
        private readonly string folder;

        /// <summary>The loopback port it listens on.</summary>
        public int Port { get; private set; }

        /// <summary>"http://127.0.0.1:{Port}" (no trailing slash).</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port;

        /// <summary>The value of UNITY_HOST_MAP that points the API hosts at this server.</summary>
        public string HostMap => HostMapFor(Port);

        /// <summary>
        /// UNITY_HOST_MAP value for a server on <paramref name="port"/>: api.vimeo.com,
        /// www.googleapis.com, www.youtube.com and i.cloud.vimeo.com (badge thumbnails).
        /// </summary>
        public static string HostMapFor(int port)
        {
            string target = "=127.0.0.1:" + port;
            return "api.vimeo.com" + target + ";www.googleapis.com" + target + ";www.youtube.com" + target
                + ";i.cloud.vimeo.com" + target;
        }

        private WebApiServer(WebApplication app, string folder)
        {
            this.app = app;
            this.folder = folder;
        }

        /// <summary>Starts serving <paramref name="folder"/>; port 0 picks a free loopback port.</summary>
        public static WebApiServer Start(string folder, int port = 0)
        {
            var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
            builder.WebHost.UseKestrelCore().ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
            // Leaves Ctrl+C and SIGTERM to the process (the default lifetime would take them over).
            builder.Services.AddSingleton<IHostLifetime, NoSignalLifetime>();
            var server = new WebApiServer(builder.Build(), Path.GetFullPath(folder));
            server.app.Run(server.Handle);
            server.app.StartAsync().GetAwaiter().GetResult();
            server.Port = new Uri(server.app.Urls.First()).Port;
            return server;
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }

        private sealed class NoSignalLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

            public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }

        #endregion

        #region Dispatch

        private async Task Handle(HttpContext context)
        {
            Reply reply;
            try
            {
                reply = Answer(context.Request);
            }
            catch (Exception e)
            {
                reply = Reply.Error(500, e.Message);
            }
            var response = context.Response;
            response.StatusCode = reply.Status;
            response.ContentType = reply.ContentType;
            if (reply.FilePath != null)
            {
                response.ContentLength = new FileInfo(reply.FilePath).Length;
                // The whole file is sent with status 200 and a Range header is ignored, unlike the
                // real video hosts, which answer byte ranges with 206.
                await response.SendFileAsync(reply.FilePath);
            }
            else
            {
                response.ContentLength = reply.Body.Length;
                await response.Body.WriteAsync(reply.Body);
            }
        }

        private Reply Answer(HttpRequest request)
        {
            string[] path = request.Path.Value.Split('/', StringSplitOptions.RemoveEmptyEntries);
            var query = new NameValueCollection();
            foreach (var pair in request.Query)
                query[pair.Key] = pair.Value.ToString();

            if (path.Length >= 1 && (path[0] == "channels" || path[0] == "categories" || path[0] == "videos"))
            {
                string auth = request.Headers.Authorization.ToString();
                // Any Authorization value starting with "bearer " is accepted, whatever the token,
                // unlike the Vimeo API, which answers 401 to a token it does not recognise.
                return auth.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase)
                    ? VimeoApi.Answer(folder, BaseUrl, path)
                    : Reply.Error(401, "Authorization with a bearer token is required");
            }
            if (path.Length == 3 && path[0] == "youtube" && path[1] == "v3")
            {
                // Any non-empty key passes, unlike the YouTube Data API, which rejects a key it
                // does not know.
                return string.IsNullOrEmpty(query["key"])
                    ? Reply.Error(400, "The request is missing a valid API key")
                    : YoutubeApi.Answer(folder, BaseUrl, path[2], query);
            }
            if (path.Length == 1 && path[0] == "watch")
                return YoutubeApi.WatchPage(folder, BaseUrl, query["v"]);
            if (path.Length == 3 && path[0] == "media")
            {
                string file = Path.Combine(folder, path[1], path[2]);
                return !path[1].Contains("..") && !path[2].Contains("..") && File.Exists(file)
                    ? new Reply { ContentType = "video/mp4", FilePath = file }
                    : Reply.Error(404, "No such video file");
            }
            // Every thumbnail path gets the same 1x1 PNG whatever size its name asks for, unlike
            // the real thumbnail hosts, which serve images of that size.
            if ((path.Length >= 1 && path[0] == "thumbnails") || request.Path.Value == "/filter/graph")
                return new Reply { ContentType = "image/png", Body = BlankPng };
            return Reply.Error(404, "Not found");
        }

        #endregion

        #region Blank PNG

        /// <summary>A 1x1 grey PNG, the thumbnail of every video.</summary>
        internal static readonly byte[] BlankPng = MakePng();

        private static byte[] MakePng()
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            // 1x1, 8-bit greyscale
            Chunk(png, "IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 0, 0, 0, 0 });
            var data = new MemoryStream();
            using (var z = new ZLibStream(data, CompressionLevel.Optimal, true))
                z.Write(new byte[] { 0, 0x80 }); // filter byte, one grey pixel
            Chunk(png, "IDAT", data.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] typeAndData = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(BigEndian((uint)data.Length));
            s.Write(typeAndData);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typeAndData)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            s.Write(BigEndian(crc ^ 0xFFFFFFFF));
        }

        private static byte[] BigEndian(uint v)
        {
            return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        }

        #endregion
    }

    /// <summary>One HTTP answer: a body, or a file to stream.</summary>
    internal sealed class Reply
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public byte[] Body;
        public string FilePath;

        public static Reply Json(object value)
        {
            return new Reply { Body = JsonSerializer.SerializeToUtf8Bytes(value) };
        }

        public static Reply Error(int status, string message)
        {
            // Errors come as {"error": message} for every API, while the YouTube Data API nests an
            // object holding code and message under "error".
            var reply = Json(new { error = message });
            reply.Status = status;
            return reply;
        }
    }
}
