// Stand-in for the YouTube server, which can't be reached here: a small local HTTP server that answers
// the requests of the program's YouTube library (search, video, streams, playlists, channels). Every
// answer is computed from catalog.txt and the media files, which are made with ffmpeg at start.
// Usage: mono YoutubeServer.exe catalog.txt port media-folder
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace YoutubeServer
{
    class Video
    {
        public string Id, Title, ChannelId, ChannelTitle, PlaylistId, PlaylistTitle;
        public int Seconds;
    }

    static class Program
    {
        const int PageSize = 5;
        static readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        static List<Video> catalog;
        static string media;

        static void Main(string[] args)
        {
            catalog = File.ReadAllLines(args[0]).Where(l => l.Trim() != "").Select(l => l.Split('\t')).Select(p => new Video
            {
                Id = p[0], Title = p[1], ChannelId = p[2], ChannelTitle = p[3], PlaylistId = p[4], PlaylistTitle = p[5], Seconds = int.Parse(p[6])
            }).ToList();
            media = args[2];
            Directory.CreateDirectory(media);
            foreach (Video v in catalog) MakeMedia(v);

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[1] + "/");
            listener.Start();
            Console.WriteLine("YouTube stand-in on http://127.0.0.1:" + args[1]);
            while (true)
            {
                var context = listener.GetContext();
                System.Threading.Tasks.Task.Run(() => Serve(context));
            }
        }

        static void FFmpeg(string args)
        {
            var p = Process.Start(new ProcessStartInfo("ffmpeg", "-y -v error " + args) { UseShellExecute = false });
            p.WaitForExit();
        }

        static void MakeMedia(Video v)
        {
            // The media are a 440 Hz sine tone and, for the mp4 files, a test pattern at one frame
            // per second, in place of real video content.
            string tone = $"-f lavfi -i sine=frequency=440:duration={v.Seconds}";
            if (!File.Exists(Path.Combine(media, v.Id + ".webm")))
                FFmpeg($"{tone} -c:a libopus -b:a 16k \"{Path.Combine(media, v.Id + ".webm")}\"");
            foreach (int height in new[] { 144, 360 })
                if (!File.Exists(Path.Combine(media, $"{v.Id}.{height}.mp4")))
                    FFmpeg($"-f lavfi -i testsrc=size={height * 16 / 9}x{height}:rate=1:duration={v.Seconds} {tone} -c:v libx264 -preset ultrafast -c:a aac -b:a 32k -shortest \"{Path.Combine(media, $"{v.Id}.{height}.mp4")}\"");
        }

        static void Serve(HttpListenerContext context)
        {
            try
            {
                var request = context.Request;
                string path = request.Url.AbsolutePath;
                Dictionary<string, object> body = null;
                if (request.HttpMethod == "POST")
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        body = json.DeserializeObject(reader.ReadToEnd()) as Dictionary<string, object>;
                string baseUrl = "http://" + request.Url.Authority;

                if (path == "/youtubei/v1/search") Json(context, Search(body));
                else if (path == "/watch") WatchPage(context, request.QueryString["v"], baseUrl);
                else if (path == "/sw.js_data") Text(context, "[[null,null,[[[null,null,null,null,null,null,null,null,null,null,null,null,null,\"VISITORDATA\"]]]]]", "application/json");
                else if (path == "/youtubei/v1/player") Json(context, Player(Find(Get(body, "videoId")), baseUrl, true));
                else if (path == "/videoplayback") Stream(context, request.QueryString["file"], request.QueryString["range"]);
                else if (path == "/youtubei/v1/browse") Json(context, Browse(Get(body, "browseId")));
                else if (path == "/youtubei/v1/next") Json(context, Next(Get(body, "playlistId"), Get(body, "videoId"), body.ContainsKey("playlistIndex") ? Convert.ToInt32(body["playlistIndex"]) : 0));
                else if (path == "/playlist") Text(context, "<html><body></body></html>", "text/html");
                else if (path.StartsWith("/channel/")) ChannelPage(context, path.Substring("/channel/".Length));
                else NotFound(context);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { NotFound(context); } catch (Exception) { }
            }
        }

        static string Get(Dictionary<string, object> body, string key)
        {
            return body != null && body.TryGetValue(key, out object value) ? value as string : null;
        }

        static Video Find(string id) { return catalog.FirstOrDefault(v => v.Id == id); }

        static void Text(HttpListenerContext context, string text, string type, int status = 200)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = type + "; charset=utf-8";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        static void Json(HttpListenerContext context, object value) { Text(context, json.Serialize(value), "application/json"); }

        static void NotFound(HttpListenerContext context) { Text(context, "not found", "text/plain", 404); }

        static Dictionary<string, object> Obj(params object[] pairs)
        {
            var d = new Dictionary<string, object>();
            for (int i = 0; i < pairs.Length; i += 2) d[(string)pairs[i]] = pairs[i + 1];
            return d;
        }

        static string Length(int seconds)
        {
            return TimeSpan.FromSeconds(seconds).ToString(seconds >= 3600 ? @"h\:mm\:ss" : @"m\:ss");
        }

        static object Byline(Video v)
        {
            return Obj("runs", new[] { Obj("text", v.ChannelTitle, "navigationEndpoint", Obj("browseEndpoint", Obj("browseId", v.ChannelId))) });
        }

        /// <summary>Every word of the query in the title; the continuation token is the offset of the next page.</summary>
        static object Search(Dictionary<string, object> body)
        {
            string[] words = (Get(body, "query") ?? "").ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int offset = int.TryParse(Get(body, "continuation"), out int o) ? o : 0;
            var found = catalog.Where(v => words.All(w => v.Title.ToLowerInvariant().Contains(w))).ToList();
            var contents = found.Skip(offset).Take(PageSize).Select(v => (object)Obj("videoRenderer", Obj(
                "videoId", v.Id, "title", Obj("simpleText", v.Title), "shortBylineText", Byline(v),
                "lengthText", Obj("simpleText", Length(v.Seconds)), "thumbnail", Obj("thumbnails", new object[0])))).ToList();
            if (offset + PageSize < found.Count)
                contents.Add(Obj("continuationCommand", Obj("token", (offset + PageSize).ToString())));
            return Obj("contents", contents);
        }

        static object Player(Video v, string baseUrl, bool streams)
        {
            if (v == null) return Obj("playabilityStatus", Obj("status", "ERROR", "reason", "Video unavailable"));
            // Upload date, view count, description, keywords and thumbnails are fixed or empty for
            // every video, unlike YouTube, where they come from the video.
            var player = Obj(
                "playabilityStatus", Obj("status", "OK"),
                "videoDetails", Obj("videoId", v.Id, "title", v.Title, "author", v.ChannelTitle, "channelId", v.ChannelId,
                    "lengthSeconds", v.Seconds.ToString(), "shortDescription", "", "viewCount", "0", "keywords", new string[0],
                    "thumbnail", Obj("thumbnails", new object[0])),
                "microformat", Obj("playerMicroformatRenderer", Obj("uploadDate", "2024-05-01T00:00:00+00:00")));
            if (streams)
                player["streamingData"] = Obj(
                    "formats", new[] { 144, 360 }.Select(h => Format(v, $"{v.Id}.{h}.mp4", baseUrl, h == 144 ? 160 : 18, "video/mp4; codecs=\"avc1.42001E, mp4a.40.2\"", h)).ToArray(),
                    "adaptiveFormats", new[] { Format(v, v.Id + ".webm", baseUrl, 251, "audio/webm; codecs=\"opus\"", 0) });
            return player;
        }

        static object Format(Video v, string file, string baseUrl, int itag, string mime, int height)
        {
            long size = new FileInfo(Path.Combine(media, file)).Length;
            var format = Obj("itag", itag, "url", baseUrl + "/videoplayback?id=" + v.Id + "&file=" + file, "mimeType", mime,
                "bitrate", size * 8 / Math.Max(v.Seconds, 1), "contentLength", size.ToString());
            if (height > 0)
            {
                format["qualityLabel"] = height + "p";
                format["width"] = height * 16 / 9;
                format["height"] = height;
                format["fps"] = 1;
            }
            else
            {
                format["audioSampleRate"] = "48000";
                format["audioChannels"] = 1;
            }
            return format;
        }

        static void WatchPage(HttpListenerContext context, string id, string baseUrl)
        {
            Video v = Find(id);
            string html = v == null
                ? "<html><body><div id=\"player\"></div></body></html>"
                : "<html><head><meta property=\"og:url\" content=\"https://www.youtube.com/watch?v=" + v.Id + "\"></head><body><div id=\"player\"></div>\n<script>var ytInitialPlayerResponse = "
                  + json.Serialize(Player(v, baseUrl, false)).Replace("</", "<\\/") + ";</script>\n</body></html>";
            Text(context, html, "text/html");
        }

        /// <summary>The stream file's bytes, the range (from-to) clamped to its end.</summary>
        static void Stream(HttpListenerContext context, string file, string range)
        {
            string full = Path.Combine(media, Path.GetFileName(file ?? ""));
            if (!File.Exists(full)) { NotFound(context); return; }
            byte[] data = File.ReadAllBytes(full);
            long from = 0, to = data.Length - 1;
            if (range != null)
            {
                string[] r = range.Split('-');
                from = long.Parse(r[0]);
                if (r.Length > 1 && r[1] != "") to = Math.Min(long.Parse(r[1]), to);
            }
            int count = (int)Math.Max(0, to - from + 1);
            context.Response.StatusCode = 200;
            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength64 = count;
            if (count > 0) context.Response.OutputStream.Write(data, (int)from, count);
            context.Response.Close();
        }

        static List<Video> PlaylistVideos(string id, out string title)
        {
            title = null;
            if (id == null) return new List<Video>();
            if (id.StartsWith("UU"))
            {
                var uploads = catalog.Where(v => v.ChannelId == "UC" + id.Substring(2)).ToList();
                if (uploads.Count > 0) title = "Uploads from " + uploads[0].ChannelTitle;
                return uploads;
            }
            var list = catalog.Where(v => v.PlaylistId == id).ToList();
            if (list.Count > 0) title = list[0].PlaylistTitle;
            return list;
        }

        static object Browse(string browseId)
        {
            // Only VL-prefixed playlist ids are browsed, and only for their title; channel ids,
            // the VLUU uploads lists and unknown playlists give an empty object, where YouTube
            // returns full channel and playlist pages.
            if (browseId == null || !browseId.StartsWith("VL") || browseId.StartsWith("VLUU")) return Obj();
            PlaylistVideos(browseId.Substring(2), out string title);
            if (title == null) return Obj();
            return Obj("sidebar", Obj("playlistSidebarRenderer", Obj("items", new[] {
                Obj("playlistSidebarPrimaryInfoRenderer", Obj("title", Obj("simpleText", title))) })));
        }

        /// <summary>The playlist's videos, all of them first, then those after playlistIndex.</summary>
        static object Next(string playlistId, string videoId, int playlistIndex)
        {
            var list = PlaylistVideos(playlistId, out string title);
            if (title == null) return Obj();
            // With a video id the list starts right after playlistIndex: index 2 of five videos
            // gives those at 3 and 4.
            int start = videoId == null ? 0 : playlistIndex + 1;
            var contents = list.Select((v, i) => new { v, i }).Where(x => x.i >= start).Select(x => Obj("playlistPanelVideoRenderer", Obj(
                "videoId", x.v.Id, "title", Obj("simpleText", x.v.Title), "shortBylineText", Byline(x.v),
                "lengthSeconds", x.v.Seconds.ToString(), "lengthText", Obj("simpleText", Length(x.v.Seconds)),
                "thumbnail", Obj("thumbnails", new object[0]),
                "navigationEndpoint", Obj("watchEndpoint", Obj("index", x.i))))).ToArray();
            return Obj("contents", Obj("twoColumnWatchNextResults", Obj("playlist", Obj("playlist", Obj("title", title, "contents", contents)))));
        }

        static void ChannelPage(HttpListenerContext context, string id)
        {
            Video v = catalog.FirstOrDefault(x => x.ChannelId == id);
            if (v == null) { NotFound(context); return; }
            Text(context, "<html><head><meta property=\"og:url\" content=\"https://www.youtube.com/channel/" + id + "\">"
                + "<meta property=\"og:title\" content=\"" + WebUtility.HtmlEncode(v.ChannelTitle) + "\">"
                + "<meta property=\"og:image\" content=\"" + "http://" + context.Request.Url.Authority + "/logo.png\"></head><body></body></html>", "text/html");
        }
    }
}
