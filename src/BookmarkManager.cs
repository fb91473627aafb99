namespace Youtube_my
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class Bookmark
    {
        public string VideoTitle { get; set; }
        public string VideoUrl { get; set; }
        public int Seconds { get; set; }
    }

    /// <summary>
    /// закладки в bookmarks.txt рядом с программой: название, ссылка, секунда через табуляцию
    /// </summary>
    public class BookmarkManager
    {
        private readonly string file = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + "\\bookmarks.txt";

        public List<Bookmark> GetAllBookmarks()
        {
            if (!File.Exists(file)) return new List<Bookmark>();
            return File.ReadAllLines(file).Select(l => l.Split('\t')).Where(p => p.Length == 3)
                .Select(p => new Bookmark { VideoTitle = p[0], VideoUrl = p[1], Seconds = Convert.ToInt32(p[2]) }).ToList();
        }

        public List<Bookmark> GetBookmarksForVideo(string url)
        {
            return GetAllBookmarks().Where(b => b.VideoUrl == url).ToList();
        }

        public void AddBookmark(string title, string url, int seconds)
        {
            File.AppendAllText(file, title + "\t" + url + "\t" + seconds + Environment.NewLine);
        }
    }
}
