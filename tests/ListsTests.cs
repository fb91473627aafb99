/*
 * Covers the local lists: the Downloads tree and its subfolders, typed folder paths, find within
 * results, bookmarks, own .m3u playlists and the second list used for help and sound devices. Each
 * test makes files with App.Tone under App.Dir or the temp folder, lists them by typing a path or
 * an empty query, and drives them with keys sent to listBox1, textBox1 or Form1.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace Youtube_my.Tests
{
    public class ListsTests
    {
        [Fact]
        public void DownloadsFolderOpensSubfoldersAndGoesBack()
        {
            using (var app = new App())
            {
                // An empty query lists Downloads/Audio and Downloads/Video together, subfolders
                // shown by name; the items are sorted before comparing because their order is not
                // part of the rule.
                string audio = App.Dir + "/Downloads/Audio";
                App.Tone(audio + "/a.mp3", 1);
                App.Tone(audio + "/sub1/b.mp3", 1);
                App.Tone(audio + "/sub2/c.mp3", 1);
                App.Tone(App.Dir + "/Downloads/Video/v.mp4", 1);
                app.Type("");
                Assert.Equal(new[] { "a.mp3", "sub1", "sub2", "v.mp4" }, app.Items.OrderBy(i => i));
                // Return on a folder opens it, and Back must put the selection back on the folder
                // just left, the index kept in sub2.
                app.List.SelectedIndex = Array.IndexOf(app.Items, "sub2");
                int sub2 = app.List.SelectedIndex;
                app.Key("listBox1", Keys.Return);
                Assert.Equal(new[] { "c.mp3" }, app.Items);
                app.Key("listBox1", Keys.Back);
                Assert.Equal(sub2, app.List.SelectedIndex);
                app.List.SelectedIndex = Array.IndexOf(app.Items, "a.mp3");
                app.Key("listBox1", Keys.Return);
                // Return on a file starts playback.
                Assert.True(app.Until(() => app.Get<int>("fx") != 0));
            }
        }

        [Fact]
        public void WheelMovesTheSelectionOneItem()
        {
            using (var app = new App())
            {
                App.Tone(App.Dir + "/Downloads/Audio/a.mp3", 1);
                App.Tone(App.Dir + "/Downloads/Audio/b.mp3", 1);
                App.Tone(App.Dir + "/Downloads/Audio/c.mp3", 1);
                app.Type("");
                // A delta of -120, one wheel notch down, moves the selection from 0 to 1, and +120
                // moves it back to 0.
                app.Call("wheel", null, new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
                Assert.Equal(1, app.List.SelectedIndex);
                app.Call("wheel", null, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
                Assert.Equal(0, app.List.SelectedIndex);
            }
        }

        [Fact]
        public void TypedPathShowsMisdecodedNamesRepaired()
        {
            // The file is created with a misdecoded name and must be listed as Привет.mp3, while a
            // plain ASCII name passed to RepairString comes back unchanged.
            string folder = Path.Combine(Path.GetTempPath(), "Youtube_my_names");
            App.Tone(folder + "/Ïðèâåò.mp3", 1);
            using (var app = new App())
            {
                app.Type(folder);
                Assert.Equal(new[] { "Привет.mp3" }, app.Items);
                Assert.Equal("song.mp3", app.Call("RepairString", "song.mp3"));
            }
        }

        [Fact]
        public void FindsInTheResults()
        {
            using (var app = new App())
            {
                app.Type("piano");
                Assert.True(app.Until(() => app.List.SelectedIndex == 0));
                // F3 is pressed twice with a pump of 100 between; with is_find then true, typing
                // sleep selects the matching result and a KeyPress of e moves the selection to
                // Evening piano.
                app.Key("listBox1", Keys.F3);
                app.Pump(100);
                app.Key("listBox1", Keys.F3);
                Assert.True(app.Get<bool>("is_find"));
                app.Type("sleep");
                Assert.Equal("Piano for sleep", app.List.SelectedItem);
                app.Call("listBox1_KeyPress", null, new KeyPressEventArgs('e'));
                Assert.Equal("Evening piano", app.List.SelectedItem);
            }
        }

        [Fact]
        public void BookmarksAreAddedListedAndPlayedFromTheirSecond()
        {
            // The clip lasts 20 seconds: D5 puts playback at 0:10, Ctrl+B saves a bookmark there
            // and Ctrl+Alt+B on the form lists bookmarks as name, minutes:seconds.
            string file = App.Tone(Path.GetTempPath() + "Youtube_my_marks/mark.mp3", 20);
            using (var app = new App())
            {
                app.Type(Path.GetDirectoryName(file));
                app.Key("listBox1", Keys.Return);
                app.Key("listBox1", Keys.D5);
                app.Key("listBox1", Keys.Control | Keys.B);
                app.Key("Form1", Keys.Control | Keys.Alt | Keys.B);
                Assert.Equal(new[] { "mark.mp3, 0:10" }, app.Items);
                // Return on the bookmark plays the file again, and F4 must speak 0:10 of 0:20, so
                // playback resumes from the saved second.
                app.Key("listBox1", Keys.Return);
                Assert.True(app.Until(() => app.Get<int>("fx") != 0));
                app.Key("listBox1", Keys.F4);
                Assert.Contains("0:10 из 0:20", app.Spoken);
            }
        }

        [Fact]
        public void OwnPlaylistIsReadInItsEncoding()
        {
            using (var app = new App())
            {
                // The content is written in code page 1251, so the titles match only if the file
                // is read with that encoding; the first entry takes its title from the #EXTINF
                // line, the second, with none, shows its file name.
                Directory.CreateDirectory(App.Dir + "/Downloads/Playlists");
                File.WriteAllText(App.Dir + "/Downloads/Playlists/Любимое.m3u",
                    "#EXTM3U\r\n#EXTINF:20,Песня про лето\r\n/music/first.mp3\r\n/music/Вторая песня.mp3\r\n", Encoding.GetEncoding(1251));
                // Ctrl+P in the query field lists the playlists folder by file name without the
                // .m3u extension.
                app.Key("textBox1", Keys.Control | Keys.P);
                Assert.Equal(new[] { "Любимое" }, app.Items);
                app.Key("listBox1", Keys.Return);
                Assert.Equal(new[] { "Песня про лето", "Вторая песня.mp3" }, app.Items);
            }
        }

        [Fact]
        public void HelpAndDevicesUseTheSecondList()
        {
            using (var app = new App())
            {
                // Ctrl+H fills listBox2 with the help and shows it, Escape hides it; F9 reuses the
                // same list for sound devices, and Return on a device must speak its name as the
                // last line.
                var list2 = app.Get<ListBox>("listBox2");
                app.Key("textBox1", Keys.Control | Keys.H);
                Assert.True(list2.Visible);
                Assert.Contains("Ctrl+H - эта справка", list2.Items.Cast<string>());
                app.Key("listBox2", Keys.Escape);
                Assert.False(list2.Visible);
                app.Key("textBox1", Keys.F9);
                Assert.Equal(new[] { "No sound", "Default" }, list2.Items.Cast<string>());
                list2.SelectedIndex = 1;
                app.Key("listBox2", Keys.Return);
                Assert.EndsWith("Default\n", app.Spoken.Replace("\r", ""));
            }
        }
    }
}
