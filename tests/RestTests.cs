/*
 * Checks the shutdown timer, the speed-up tool's modes, a failing yt-dlp download and media
 * downloads by quality. The shutdown test puts a shell script named shutdown first on PATH, so
 * every call the app makes is logged as one line of its arguments. The tool test copies a stub
 * into App.Dir/dpi and reads the started process's arguments.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Youtube_my.Tests
{
    public class RestTests
    {
        [Fact]
        public void NumbersScheduleAndCancelTheShutdown()
        {
            // The script appends its arguments to shutdown.log; the log is deleted first so only
            // this run's three lines count, and chmod makes the script executable.
            string bin = Path.Combine(Path.GetTempPath(), "Youtube_my_bin"), log = bin + "/shutdown.log";
            Directory.CreateDirectory(bin);
            File.WriteAllText(bin + "/shutdown", "#!/bin/sh\necho \"$*\" >> " + log + "\n");
            File.Delete(log);
            System.Diagnostics.Process.Start("chmod", "+x " + bin + "/shutdown").WaitForExit();
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
            using (var app = new App())
            {
                // Typing 10 schedules shutdown in 10 × 60 = 600 seconds, and typing 0 cancels it
                // with /a.
                app.Type("10");
                app.Type("0");
                App.Answer(DialogResult.OK);
                // With @1 the app instead starts timer1 at 60000 ms, one minute, and the log stays
                // unchanged until the tick.
                app.Type("@1");
                var timer = app.Get<Timer>("timer1");
                Assert.True(timer.Enabled);
                Assert.Equal(60000, timer.Interval);
                // One tick fired by hand must issue an immediate shutdown, /t 0, as the third log
                // line.
                app.Call("timer1_Tick", null, EventArgs.Empty);
                Assert.True(app.Until(() => File.Exists(log) && File.ReadAllLines(log).Length == 3, 5));
                Assert.Equal(new[] { "/s /f /t 600", "/a", "/s /f /t 0" }, File.ReadAllLines(log));
            }
        }

        [Fact]
        public void SpeedUpModeStartsTheToolWithItsMode()
        {
            Directory.CreateDirectory(App.Dir + "/dpi");
            File.Copy(App.Dir + "/../../../../stubs/dpi", App.Dir + "/dpi/dpi.exe", true);
            using (var app = new App())
            {
                // Ctrl+Shift+F12 turns the tool on; with Alt added the modes are stepped through,
                // spoken as mode one, mode two and mode 2 on, and the process arguments become 2.
                app.Key("Form1", Keys.Control | Keys.Shift | Keys.F12);
                Assert.True(app.Get<bool>("is_dpi"));
                app.Key("Form1", Keys.Control | Keys.Shift | Keys.F12);
                app.Key("Form1", Keys.Control | Keys.Shift | Keys.Alt | Keys.F12);
                Assert.Equal("2", app.Get<System.Diagnostics.Process>("dpi").StartInfo.Arguments);
                Assert.Contains("Режим один\nРежим два\nВключен режим 2", app.Spoken.Replace("\r", ""));
                // StopAllServices must end the tool, after which is_dpi turns false.
                app.Call("StopAllServices");
                Assert.True(app.Until(() => !app.Get<bool>("is_dpi"), 5));
            }
        }

        [Fact]
        public void FailedYtDlpDownloadLeavesSearchUsable()
        {
            using (var app = new App())
            {
                // Splitting Spoken on the error prefix gives n pieces for n - 1 errors.
                Func<int> errors = () => app.Spoken.Split(new[] { "Ошибка: " }, StringSplitOptions.None).Length - 1;
                // Each Ctrl+Shift+Y attempt must add exactly one error and never report the
                // download as not needed, and a search afterwards must still list both music
                // titles.
                app.Key("Form1", Keys.Control | Keys.Shift | Keys.Y);
                Assert.Contains("Загружаю Yt-dlp.exe", app.Spoken);
                Assert.True(app.Until(() => errors() == 1, 10));
                app.Key("Form1", Keys.Control | Keys.Shift | Keys.Y);
                Assert.True(app.Until(() => errors() == 2, 10));
                Assert.DoesNotContain("не требуется", app.Spoken);
                app.Type("музыка");
                Assert.True(app.Until(() => app.Items.Length == 2));
            }
        }

        [Fact]
        public void DownloadsLandInTheirFoldersAtTheChosenQuality()
        {
            using (var app = new App())
            {
                app.Type("Morning jazz");
                Assert.True(app.Until(() => app.List.SelectedIndex == 0));
                // Ctrl+D downloads audio, then F10 on the form and Ctrl+Shift+D download video;
                // three pieces after the split mean two completion messages.
                app.Key("listBox1", Keys.Control | Keys.D);
                app.Key("Form1", Keys.F10);
                app.Key("listBox1", Keys.Control | Keys.Shift | Keys.D);
                Assert.True(app.Until(() => app.Spoken.Split(new[] { "Загрузка завершена" }, StringSplitOptions.None).Length == 3));
                string media = Path.GetTempPath() + "Youtube_my_media/aaaaaaaaaa3";
                // The saved files must match their temp sources in length, the .webm as audio and
                // the .360.mp4 as video, and ListMP4Loads must be empty once both are done.
                Assert.Equal(new FileInfo(media + ".webm").Length, new FileInfo(App.Dir + "/Downloads/Audio/Morning jazz.webm").Length);
                Assert.Equal(new FileInfo(media + ".360.mp4").Length, new FileInfo(App.Dir + "/Downloads/Video/Morning jazz.mp4").Length);
                Assert.Empty(app.Get<System.Collections.Generic.List<string>>("ListMP4Loads"));
            }
        }
    }
}
