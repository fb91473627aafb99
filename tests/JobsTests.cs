/*
 * Drives the app through its key handlers and checks what it speaks and lists. StartTests presses
 * keys in the query field and compares every spoken line in order. YoutubeTests types queries and
 * links, waits on the selection, fx or the window title, then compares the listed titles. The test
 * built with false, the one named for having no network, expects no results at all.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Youtube_my.Tests
{
    public class StartTests
    {
        [Fact]
        public void KeysInTheQueryFieldSpeak()
        {
            using (var app = new App(false))
            {
                // Each press should add exactly one spoken line, in order: F1 names the field, the
                // two F12 presses switch sound off then on, the three F7 presses step through
                // three play modes, F5 speaks 150 and the form-level Ctrl+Shift+Alt+F12 speaks the
                // last line.
                app.Key("textBox1", Keys.F1);
                app.Key("textBox1", Keys.F12);
                app.Key("textBox1", Keys.F12);
                app.Key("textBox1", Keys.F7);
                app.Key("textBox1", Keys.F7);
                app.Key("textBox1", Keys.F7);
                app.Key("textBox1", Keys.F5);
                app.Key("Form1", Keys.Control | Keys.Shift | Keys.Alt | Keys.F12);
                // Spoken is split into lines, a trailing carriage return is cut so both line-end
                // styles compare alike, and blank lines are dropped before the sequence is
                // compared.
                Assert.Equal(new[] { "Поле ввода запроса, ", "без звуков", "звуки включены", "подряд", "случайно", "по одному", "150", "Отключено" },
                    app.Spoken.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l != "").ToArray());
            }
        }
    }

    public class YoutubeTests
    {
        [Fact]
        public void SearchListsTheMatchingTitles()
        {
            using (var app = new App())
            {
                app.Type("музыка");
                // The selection reaching index 0 is taken as the sign that results have been
                // listed, so Items is read only after that.
                Assert.True(app.Until(() => app.List.SelectedIndex == 0));
                Assert.Equal(new[] { "Летняя музыка у моря", "Зимняя музыка в лесу" }, app.Items);
                app.Type("xyzzy");
                // A query with no match is expected to be reported in speech.
                Assert.True(app.Until(() => app.Spoken.Contains("ничего не найдено")));
            }
        }

        [Fact]
        public void VideoLinkListsAndPlaysTheVideo()
        {
            using (var app = new App())
            {
                app.Type("https://www.youtube.com/watch?v=aaaaaaaaaa3");
                // A video link goes straight to playback: the test waits for fx to become nonzero
                // and then expects the single title.
                Assert.True(app.Until(() => app.Get<int>("fx") != 0));
                Assert.Equal(new[] { "Morning jazz" }, app.Items);
            }
        }

        [Fact]
        public void ChannelLinkListsItsUploads()
        {
            using (var app = new App())
            {
                app.Type("https://www.youtube.com/channel/UCbbbbbbbbbbbbbbbbbbbbb2");
                Assert.True(app.Until(() => app.List.SelectedIndex == 0));
                Assert.Equal(new[] { "Evening piano", "Лекция по истории", "Piano for sleep" }, app.Items);
                // Opening a channel also sets the window title to the channel's name.
                Assert.Equal("Second Channel", app.Form.Text);
            }
        }

        [Fact]
        public void PlaylistLinkListsItInOrder()
        {
            using (var app = new App())
            {
                app.Type("https://www.youtube.com/playlist?list=PLfirst0001");
                Assert.True(app.Until(() => app.List.SelectedIndex == 0));
                // The titles are compared as a sequence, unsorted, because a playlist must keep
                // its order.
                Assert.Equal(new[] { "Летняя музыка у моря", "Зимняя музыка в лесу" }, app.Items);
            }
        }

        [Fact]
        public void WithoutNetworkAtStartNothingIsFound()
        {
            using (var app = new App(false))
            {
                app.Type("музыка");
                // Nothing is waited on here: the not-found message and the empty list are checked
                // right after typing.
                Assert.Contains("ничего не найдено", app.Spoken);
                Assert.Empty(app.Items);
            }
        }
    }
}
