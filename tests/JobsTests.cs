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
                app.Key("textBox1", Keys.F1);
                app.Key("textBox1", Keys.F12);
                app.Key("textBox1", Keys.F12);
                app.Key("textBox1", Keys.F7);
                app.Key("textBox1", Keys.F7);
                app.Key("textBox1", Keys.F7);
                app.Key("textBox1", Keys.F5);
                app.Key("Form1", Keys.Control | Keys.Shift | Keys.Alt | Keys.F12);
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
                Assert.True(app.Until(() => app.List.SelectedIndex == 0));
                Assert.Equal(new[] { "Летняя музыка у моря", "Зимняя музыка в лесу" }, app.Items);
            }
        }
    }
}
