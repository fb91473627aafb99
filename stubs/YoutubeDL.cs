// Stand-in for the yt-dlp wrapper library (YoutubeDLSharp): only the version of the yt-dlp
// executable beside the program, asked with --version.
using System;
using System.Diagnostics;
using System.IO;

namespace YoutubeDLSharp
{
    public class YoutubeDL
    {
        public string Version
        {
            get
            {
                var info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "yt-dlp.exe"), "--version") { UseShellExecute = false, RedirectStandardOutput = true };
                using (var p = Process.Start(info))
                {
                    string v = p.StandardOutput.ReadToEnd().Trim();
                    p.WaitForExit();
                    return v;
                }
            }
        }
    }
}
