/*
 * Plays generated tone files and checks seeking, pause, play modes, history and resuming a long
 * clip, reading the position straight from BASS. Listed builds the common fixture, a 20-second
 * one.mp3 and a 2-second two.mp3 listed by typing their folder; the caller owns and disposes the
 * returned app. Seconds turns the channel's byte position into seconds, and seeks are asserted
 * with half a second of slack.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Un4seen.Bass;
using Xunit;

namespace Youtube_my.Tests
{
    public class PlaybackTests
    {
        /// <summary>
        /// Each group of tones gets its own subfolder here, so listing one folder shows only that
        /// test's files.
        /// </summary>
        static readonly string Folder = Path.Combine(Path.GetTempPath(), "Youtube_my_tones");

        static App Listed(bool youtube = true)
        {
            App.Tone(Folder + "/main/one.mp3", 20);
            App.Tone(Folder + "/main/two.mp3", 2);
            var app = new App(youtube);
            app.Type(Folder + "/main");
            return app;
        }

        static double Seconds(App app)
        {
            // Reads fx from the form, asks BASS for its position in bytes and converts that to
            // seconds with the channel's format.
            int fx = app.Get<int>("fx");
            return Bass.BASS_ChannelBytes2Seconds(fx, Bass.BASS_ChannelGetPosition(fx));
        }

        [Fact]
        public void PlaysALocalFileAndSeeks()
        {
            using (var app = Listed())
            {
                Assert.Equal(new[] { "one.mp3", "two.mp3" }, app.Items.OrderBy(i => i));
                app.List.SelectedIndex = Array.IndexOf(app.Items, "one.mp3");
                app.Key("listBox1", Keys.Return);
                Assert.True(app.Until(() => app.Get<int>("fx") != 0));
                // On the 20-second file D5 lands at 10 s and Right adds 5 s to reach 15 s; Left
                // steps back, so F4 reports 0:10 of 0:20.
                app.Key("listBox1", Keys.D5);
                Assert.InRange(Seconds(app), 10, 10.5);
                app.Key("listBox1", Keys.Right);
                Assert.InRange(Seconds(app), 15, 15.5);
                app.Key("listBox1", Keys.Left);
                app.Key("listBox1", Keys.F4);
                Assert.Contains("0:10 из 0:20", app.Spoken);
                // Space must pause rather than stop, so the channel is still valid and reports
                // PAUSED.
                app.Key("listBox1", Keys.Space);
                Assert.Equal(BASSActive.BASS_ACTIVE_PAUSED, Bass.BASS_ChannelIsActive(app.Get<int>("fx")));
            }
        }

        [Fact]
        public void TimeDialogRefusesATimePastTheEnd()
        {
            using (var app = Listed())
            {
                app.List.SelectedIndex = Array.IndexOf(app.Items, "one.mp3");
                app.Key("listBox1", Keys.Return);
                Assert.True(app.Until(() => app.Get<int>("fx") != 0));
                bool refused = false;
                // The callback gets the dialog as a TimeEditForm: 100 s is past the 20 s clip, so
                // OK must leave DialogResult at None; 12 s is then accepted and playback must land
                // between 12 and 12.5 s.
                App.Answer(DialogResult.Cancel, dialog =>
                {
                    var form = (TimeEditForm)dialog;
                    form.SetTimeFromSeconds(100);
                    App.Answer(DialogResult.OK);
                    form.AcceptButton.PerformClick();
                    refused = form.DialogResult == DialogResult.None;
                    form.SetTimeFromSeconds(12);
                    form.AcceptButton.PerformClick();
                });
                app.Call("OpenTimeEditForm");
                Assert.True(refused);
                Assert.InRange(Seconds(app), 12, 12.5);
            }
        }

        [Fact]
        public void InOrderModePlaysTheNextItemAtTheEnd()
        {
            // Two one-second tones with one F7 press: after the first ends, PlayIndex must reach 1
            // with fx set, waited on with a limit of 10, and the selection must follow to item 1.
            App.Tone(Folder + "/short/a.mp3", 1);
            App.Tone(Folder + "/short/b.mp3", 1);
            using (var app = new App())
            {
                app.Type(Folder + "/short");
                app.Key("textBox1", Keys.F7);
                app.Key("listBox1", Keys.Return);
                Assert.True(app.Until(() => app.Get<int>("PlayIndex") == 1 && app.Get<int>("fx") != 0, 10));
                Assert.Equal(1, app.List.SelectedIndex);
            }
        }

        [Fact]
        public void PlaysAreWrittenToHistoryAndShown()
        {
            using (var app = Listed())
            {
                // Plays item 0 and then item 1; after history_read, Alt+H must list them newest
                // first, which is why played holds them reversed.
                app.Key("listBox1", Keys.Return);
                app.List.SelectedIndex = 1;
                app.Key("listBox1", Keys.Return);
                string[] played = { app.Items[1], app.Items[0] };
                app.Call("history_read");
                app.Key("textBox1", Keys.Alt | Keys.H);
                Assert.Equal(played, app.Items);
                // Yes is set before the first context menu item is clicked; that clears history,
                // so history.txt is gone and the clearing is spoken.
                App.Answer(DialogResult.Yes);
                app.List.ContextMenu.MenuItems[0].PerformClick();
                Assert.False(File.Exists(App.Dir + "/history.txt"));
                Assert.Contains("История просмотра очищена", app.Spoken);
            }
        }

        [Fact]
        public void LongClipClosedIsOfferedAgainAtStart()
        {
            // A 1900-second tone: D1 seeks to one tenth, 1900 / 10 = 190 s, the point the second
            // run must resume from.
            App.Tone(Folder + "/long/lecture.mp3", 1900);
            using (var app = new App())
            {
                app.Type(Folder + "/long");
                app.Key("listBox1", Keys.Return);
                Assert.True(app.Until(() => app.Get<int>("fx") != 0));
                app.Key("listBox1", Keys.D1);
                // Yes is answered to the prompt raised on closing, so the position is kept for the
                // next start.
                App.Answer(DialogResult.Yes);
                app.Form.Close();
            }
            // The next app starts with clean set to false; answering Yes plays lecture.mp3 again
            // from about 190 s and last_play.txt is removed.
            App.Answer(DialogResult.Yes);
            using (var app = new App(clean: false))
            {
                Assert.True(app.Until(() => app.Get<int>("fx") != 0));
                Assert.Equal(new[] { "lecture.mp3" }, app.Items);
                Assert.InRange(Seconds(app), 190, 191);
                Assert.False(File.Exists(App.Dir + "/last_play.txt"));
            }
        }
    }
}
