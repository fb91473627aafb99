using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Youtube_my.Tests
{
    /// <summary>
    /// Form1 as the program runs it: the YouTube stand-in behind YOUTUBE_URL, handlers called with
    /// the keys a user presses, the speech that the screen reader stand-in prints.
    /// </summary>
    public sealed class App : IDisposable
    {
        /// <summary>
        /// Trimmed so that later joins like Dir + "/Downloads" don't produce a double slash.
        /// </summary>
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
        static Process server;
        static string serverUrl;

        public readonly Form1 Form;
        readonly StringWriter speech = new StringWriter();
        readonly TextWriter console = Console.Out;
        readonly SynchronizationContext context = SynchronizationContext.Current;

        public App(bool youtube = true, bool clean = true)
        {
            Environment.SetEnvironmentVariable("YOUTUBE_URL", youtube ? StartServer() : "http://127.0.0.1:" + FreePort());
            foreach (string f in new[] { "history.txt", "bookmarks.txt", "last_play.txt", "yt-dlp.exe" })
                if (clean) File.Delete(Path.Combine(Dir, f));
            // The Downloads folder is removed even when clean is false.
            if (Directory.Exists(Dir + "/Downloads")) Directory.Delete(Dir + "/Downloads", true);
            // Installed before Form1 is created so that awaits inside the form resume on this
            // thread, through the message loop that Pump drives.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Console.SetOut(speech);
            Form = new Form1();
            Form.Show();
            Pump(300);
        }

        static string StartServer()
        {
            // Shared for the whole test run: the first App starts the process, later ones reuse
            // its URL.
            if (server != null) return serverUrl;
            int port = FreePort();
            string catalog = Path.GetFullPath(Path.Combine(Dir, "../../../../stubs/YoutubeServer/catalog.txt"));
            server = Process.Start(new ProcessStartInfo("mono", $"\"{Dir}/YoutubeServer.exe\" \"{catalog}\" {port} \"{Path.GetTempPath()}Youtube_my_media\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its start line, which it writes only after all media
            // files are made and the listener is running, so the first request can't arrive too
            // early.
            server.StandardOutput.ReadLine();
            AppDomain.CurrentDomain.DomainUnload += (s, e) => server.Kill();
            return serverUrl = "http://127.0.0.1:" + port;
        }

        /// <summary>
        /// Port 0 lets the system pick a free port; the listener is stopped at once so the server
        /// or nothing can take it.
        /// </summary>
        static int FreePort()
        {
            var socket = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            socket.Start();
            int port = ((System.Net.IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        public string Spoken => speech.ToString();

        public ListBox List => Get<ListBox>("listBox1");

        public string[] Items => List.Items.Cast<object>().Select(i => i.ToString()).ToArray();

        /// <summary>
        /// A field name that Form1 lacks makes GetField return null, and the call then throws
        /// NullReferenceException.
        /// </summary>
        public T Get<T>(string name) => (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);

        public void Set(string name, object value) => typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, value);

        public object Call(string method, params object[] args) =>
            typeof(Form1).GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, args);

        /// <summary>A key pressed in textBox1, listBox1, listBox2 or (KeyPreview) the form.</summary>
        public void Key(string control, Keys keys)
        {
            // Handlers are invoked directly with a null sender, so they must not rely on it.
            Call(control + "_KeyDown", null, new KeyEventArgs(keys));
            Pump(50);
        }

        public void Type(string text)
        {
            Get<TextBox>("textBox1").Text = text;
            Key("textBox1", Keys.Return);
        }

        public void Pump(int ms)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            // Application.DoEvents runs queued messages, timers and posted continuations; sleeping
            // between calls keeps the loop from spinning.
            while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(10); }
        }

        public bool Until(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end) Pump(50);
            // Checked once more after the loop so the result reflects the state at timeout, not
            // the last poll.
            return condition();
        }

        /// <summary>Answers the next modal dialog: what the test does to it, then its result.</summary>
        public static void Answer(DialogResult result, Action<Form> act = null)
        {
            // Polls every 300 ms for the newest modal form; must be called before the code that
            // opens the dialog, since ShowDialog blocks until the timer answers.
            var timer = new System.Windows.Forms.Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (dialog == null) return;
                timer.Stop();
                act?.Invoke(dialog);
                // A result that act already set is kept; otherwise the given one closes the
                // dialog.
                if (dialog.DialogResult == DialogResult.None) dialog.DialogResult = result;
            };
            timer.Start();
        }

        /// <summary>A tone of the given length made with ffmpeg.</summary>
        public static string Tone(string path, int seconds)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Process.Start(new ProcessStartInfo("ffmpeg", $"-y -v error -f lavfi -i sine=duration={seconds} -b:a 16k \"{path}\"") { UseShellExecute = false }).WaitForExit();
            return path;
        }

        public void Dispose()
        {
            // Playback is stopped before the form goes, so no playback is left running into the
            // next test.
            Call("stop_play");
            Form.Dispose();
            Console.SetOut(console);
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }
}
