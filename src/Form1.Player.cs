namespace Youtube_my
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using DavyKager;
    using Ude;
    using Un4seen.Bass;
    using Un4seen.Bass.AddOn.Fx;
    using YoutubeExplode;
    using YoutubeExplode.Videos;
    using YoutubeExplode.Videos.Streams;

    public partial class Form1 : Form
    {
        private YoutubeClient youtube;
        private List<Vid> vids = new List<Vid>();
        private List<Vid> vids_temp = new List<Vid>();
        private List<history> his = new List<history>();
        private List<string> last_titles = new List<string>();
        private List<string> ListMP4Loads = new List<string>();
        private Dictionary<string, double> downloadProgressDict = new Dictionary<string, double>();
        private CancellationTokenSource cancelTokenSource, cancelTokenSource1, cancelTokenSource2;
        private ContextMenu history_menu;
        private SYNCPROC end_sync;
        private Process dpi;
        private Size form_size;

        private string start_path, down_path, last_play;
        private string temp_audio_file = Path.Combine(Path.GetTempPath(), "Youtube_my_audio");
        private string find_text = "", search_text = "", temp_item = "", _searchString = "";
        private DateTime _lastKeyPress;

        private int fx, norm_fx, curIndex, LIndex, CIndex = -1, PlayIndex, index_Show_Folder, find_index;
        private int nn, one_info_count, isRandom, ParamDPI;
        private int sound = 1, volume = 100, quality = 1;
        private long pos, file_size;
        private bool is_find, is_back, favorite, is_history, is_bookmarks, is_Show_Folder, is_AllBookmarks;
        private bool is_search, is_playlist, is_norm, is_new_yt_dlp, is_load_utils, playlist_on, no_search;
        private bool is_textBox, is_file, F3Control, F4Control, is_play, is_dpi, h_load, in_sub_folder;

        public Form1()
        {
            InitializeComponent();
            form_size = Size;
            // Trailing separators are trimmed so the "\\..." concatenations below do not produce
            // doubled separators.
            start_path = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
            down_path = start_path + "\\Downloads";
            last_play = start_path + "\\last_play.txt";
            Tolk.Load();
            Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_DEFAULT, Handle);
            // BASS calls the sync from its own thread, so BeginInvoke moves play_end onto the UI
            // thread. The delegate is kept in a field so it stays alive while BASS holds it.
            end_sync = (handle, channel, data, user) => BeginInvoke(new Action(play_end));

            string url = NetworkChecker.YoutubeUrl;
            if (url == null)
                youtube = new YoutubeClient();
            else
            {
                HttpClient http = new HttpClient(new YoutubeHandler(url));
                http.DefaultRequestHeaders.Add("Accept-Language", GetSystemLanguage());
                youtube = new YoutubeClient(http);
            }

            history_read();
            h_load = File.Exists(start_path + "\\help.txt");
            no_search = !inet_status();
            // true when yt-dlp.exe is not beside the program.
            is_new_yt_dlp = !File.Exists(start_path + "\\yt-dlp.exe");
            history_menu = new ContextMenu(new[] { new MenuItem("Очистить историю", clear_history_Click) });
        }

        public void SayString(string s)
        {
            // An empty string stops current speech instead of speaking.
            if (s == "") Tolk.Silence();
            else Tolk.Output(s);
        }

        /// <summary>
        /// возвращает полю ввода его имя после режима поиска по роликам
        /// </summary>
        private void reset_textBox_name()
        {
            textBox1.AccessibleName = "Поле ввода запроса";
        }

        /// <summary>
        /// расширяет форму до самого широкого элемента списка
        /// </summary>
        private void size_form()
        {
            // The form is never narrower than its design width. Each item gets 40 px of padding,
            // and the result is capped at the screen's working width.
            int w = form_size.Width;
            foreach (var item in listBox1.Items)
                w = Math.Max(w, TextRenderer.MeasureText(item.ToString(), listBox1.Font).Width + 40);
            Width = Math.Min(w, Screen.FromControl(this).WorkingArea.Width);
        }

        private void size_form_old()
        {
            Size = form_size;
        }

        private void clear_search()
        {
            try
            {
                // The source is null before the first fill_list; the empty catch also covers that
                // case.
                cancelTokenSource2.Cancel();
            }
            catch (Exception) { }
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            curIndex = listBox1.SelectedIndex;
        }

        private void listBox1_Enter(object sender, EventArgs e)
        {
            // Restores the saved row only when nothing is selected and the row still exists.
            if (listBox1.SelectedIndex == -1 && LIndex >= 0 && LIndex < listBox1.Items.Count)
                listBox1.SelectedIndex = LIndex;
        }

        /// <summary>
        /// показывает список, выбирает элемент index, звук готовности
        /// </summary>
        private void select_item(int index)
        {
            listBox1.Show();
            listBox1.Focus();
            listBox1.SelectedIndex = index;
            listBox1.SetSelected(index, true);
            listBox1.TopIndex = index;
            size_form();
            if (sound == 1) Console.Beep(1000, 200);
        }

        /// <summary>
        /// заменяет список роликов; items - то, что видно в списке, иначе названия
        /// </summary>
        private void show_vids(List<Vid> list, string name, int index, IEnumerable<string> items = null)
        {
            // Playback is stopped before vids is replaced. Freeing the stream means its end sync
            // cannot fire play_end with a PlayIndex that points into the new list.
            stop_play();
            cancelTokens();
            vids = list;
            listBox1.Items.Clear();
            // Items must match list one-to-one, because curIndex and PlayIndex index vids, not the
            // list box.
            listBox1.Items.AddRange((items ?? list.Select(v => v.Title)).ToArray());
            listBox1.AccessibleName = name;
            select_item(index);
        }

        //------------------------------ YouTube ------------------------------

        /// <summary>
        /// заполняет список роликами по мере их получения
        /// </summary>
        private async Task fill_list(IAsyncEnumerable<IVideo> videos)
        {
            cancelTokenSource2 = new CancellationTokenSource();
            CancellationToken token = cancelTokenSource2.Token;
            vids = new List<Vid>();
            listBox1.Items.Clear();
            bool show = false;
            try
            {
                await foreach (var v in videos.WithCancellation(token))
                {
                    vids.Add(new Vid { Title = v.Title, Url = v.Url, Id = v.Id.Value });
                    listBox1.Items.Add(v.Title);
                    // Once 20 titles have arrived, the list is shown so the user can start while
                    // loading continues. Shorter results are shown after the loop, and an empty
                    // result is spoken instead.
                    if (listBox1.Items.Count == 20 & !show)
                    {
                        select_item(0);
                        show = true;
                    }
                }
                if (vids.Count == 0)
                    SayString("ничего не найдено");
                else if (!show)
                    select_item(0);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                SayString("Ошибка: " + ex.Message);
            }
        }

        private async void Search(string query)
        {
            is_search = true;
            await fill_list(youtube.Search.GetVideosAsync(query));
        }

        private async void my_link()
        {
            try
            {
                Video v = await youtube.Videos.GetAsync(textBox1.Text, cancelTokenSource.Token);
                show_vids(new List<Vid> { new Vid { Title = v.Title, Url = v.Url, Id = v.Id.Value } }, "Результат поиска", 0);
                PlayUrl(0, 0);
            }
            catch (Exception)
            {
                SayString("ничего не найдено");
            }
        }

        private async void my_channel(string url)
        {
            try
            {
                var channel = await youtube.Channels.GetAsync(url.Trim(), cancelTokenSource.Token);
                Text = listBox1.AccessibleName = channel.Title;
                await fill_list(youtube.Channels.GetUploadsAsync(channel.Id));
            }
            catch (Exception)
            {
                SayString("ничего не найдено");
            }
        }

        private async void my_playlist(string url)
        {
            try
            {
                var playlist = await youtube.Playlists.GetAsync(url.Trim(), cancelTokenSource.Token);
                Text = listBox1.AccessibleName = playlist.Title;
                is_playlist = true;
                await fill_list(youtube.Playlists.GetVideosAsync(playlist.Id));
            }
            catch (Exception)
            {
                SayString("ничего не найдено");
            }
        }

        //------------------------------ воспроизведение ------------------------------

        /// <summary>
        /// воспроизводит ролик index с секунды seconds: файл с диска, ролик YouTube - через temp_audio_file
        /// </summary>
        public async void PlayUrl(int index, int seconds)
        {
            try
            {
                stop_play();
                PlayIndex = index;
                Vid vd = vids[index];
                string file = vd.Url;
                // is_file is true when Url is not an existing local path. Such an entry is treated
                // as a YouTube link and streamed through temp_audio_file.
                is_file = !File.Exists(file);
                if (is_file)
                {
                    cancelTokenSource1 = new CancellationTokenSource();
                    CancellationToken token = cancelTokenSource1.Token;
                    var manifest = await youtube.Videos.Streams.GetManifestAsync(vd.Url, token);
                    IStreamInfo info = manifest.GetAudioOnlyStreams().GetWithHighestBitrate();
                    file_size = info.Size.Bytes;
                    file = temp_audio_file;
                    // FileShare.Read lets BASS open the file for reading while this stream is
                    // still writing to it.
                    FileStream output = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.Read);
                    // The continuation disposes the file stream after the copy ends, whether it
                    // completed, failed or was cancelled.
                    Task copy = youtube.Videos.Streams.CopyToAsync(info, output, null, token).AsTask().ContinueWith(t => output.Dispose());
                    // воспроизведение начинается, как только на диске есть начало файла
                    while (!copy.IsCompleted && new FileInfo(file).Length < Math.Min(file_size, 65536))
                        await Task.Delay(100);
                    // A stop_play or a new PlayUrl during the wait cancels this token. Returning
                    // here keeps a stale track from creating a stream over the newer one.
                    if (token.IsCancellationRequested) return;
                }
                fx = Bass.BASS_StreamCreateFile(file, 0, 0, BASSFlag.BASS_DEFAULT);
                if (fx == 0)
                {
                    SayString("не могу воспроизвести");
                    return;
                }
                // volume 0–100 maps to 0.0–1.0; 75 gives 0.75.
                Bass.BASS_ChannelSetAttribute(fx, BASSAttribute.BASS_ATTRIB_VOL, volume / 100f);
                if (is_norm) normFX();
                // The start second is converted to a byte offset using the stream's own format.
                Bass.BASS_ChannelSetPosition(fx, Bass.BASS_ChannelSeconds2Bytes(fx, seconds));
                Bass.BASS_ChannelSetSync(fx, BASSSync.BASS_SYNC_END, 0, end_sync, IntPtr.Zero);
                Bass.BASS_ChannelPlay(fx, false);
                add_history(vd);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                SayString("Ошибка: " + ex.Message);
            }
        }

        /// <summary>
        /// конец ролика: по одному - стоп, подряд - следующий, случайно - любой
        /// </summary>
        private void play_end()
        {
            int next = -1;
            // isRandom 1 plays the next entry and stops at the end of the list. 2 picks any index,
            // including the one just played. Any other value stops.
            if (isRandom == 1 && PlayIndex + 1 < vids.Count) next = PlayIndex + 1;
            if (isRandom == 2) next = new Random().Next(vids.Count);
            if (next == -1) return;
            // The list box may hold fewer rows than vids, so selection moves only if the row
            // exists.
            if (next < listBox1.Items.Count) listBox1.SelectedIndex = next;
            PlayUrl(next, 0);
        }

        private void add_history(Vid vd)
        {
            history h = new history { Title = vd.Title, Url = vd.Url, Date = DateTime.Now };
            his.Insert(0, h);
            // Each record in history.txt is four lines: title, URL, date, and the "- - -"
            // separator. his keeps the newest record first.
            File.AppendAllText(start_path + "\\history.txt", h.Title + "\r\n" + h.Url + "\r\n" + h.Date.ToString() + "\r\n- - -\r\n");
        }

        private void stop_play()
        {
            try
            {
                // Null before the first YouTube track; the empty catch covers that.
                cancelTokenSource1.Cancel();
            }
            catch (Exception) { }
            Bass.BASS_ChannelStop(fx);
            Bass.BASS_StreamFree(fx);
            // fx == 0 means no stream. The F4, Ctrl+B and device-change code check it.
            fx = 0;
        }

        /// <summary>
        /// нормализация громкости компрессором
        /// </summary>
        private void normFX()
        {
            norm_fx = Bass.BASS_ChannelSetFX(fx, BASSFXType.BASS_FX_BFX_COMPRESSOR2, 0);
            // Gain 5 dB, threshold -20 dB, ratio 4:1, attack 10 ms, release 300 ms. A peak 8 dB
            // above the threshold is cut to 2 dB above it before the gain.
            Bass.BASS_FXSetParameters(norm_fx, new BASS_BFX_COMPRESSOR2 { fGain = 5, fThreshold = -20, fRatio = 4, fAttack = 10, fRelease = 300 });
        }

        private string time_string(int seconds)
        {
            // 75 gives "1:15"; 3725 gives "1:02:05".
            return TimeSpan.FromSeconds(seconds).ToString(seconds >= 3600 ? @"h\:mm\:ss" : @"m\:ss");
        }

        private int play_seconds(long bytes)
        {
            // Fractions are dropped, so 59.9 s reads as 59.
            return (int)Bass.BASS_ChannelBytes2Seconds(fx, bytes);
        }

        private async void listBox1_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.Return)
                {
                    SayString("");
                    e.SuppressKeyPress = true;
                    open_item();
                    return;
                }
                if (e.KeyCode == Keys.Space)
                {
                    e.SuppressKeyPress = true;
                    if (Bass.BASS_ChannelIsActive(fx) == BASSActive.BASS_ACTIVE_PLAYING)
                        Bass.BASS_ChannelPause(fx);
                    else
                        Bass.BASS_ChannelPlay(fx, false);
                    return;
                }
                if (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9 && e.Modifiers == Keys.None)
                {
                    e.SuppressKeyPress = true;
                    await SetPlaybackPosition(e.KeyCode - Keys.D0);
                    return;
                }
                if (e.KeyCode == Keys.Right) { e.Handled = true; PlusPos(5); return; }
                if (e.KeyCode == Keys.Left) { e.Handled = true; MinusPos(5); return; }
                if (e.KeyCode == Keys.F3)
                {
                    // второе нажатие F3 подряд - режим поиска по роликам
                    if (F3Control)
                    {
                        is_find = true;
                        textBox1.AccessibleName = "Поиск по роликам";
                        textBox1.Focus();
                        return;
                    }
                    F3_Control_clear();
                    if (find_text != "") Search_in_result(find_text);
                    return;
                }
                if (e.KeyCode == Keys.F4)
                {
                    if (F4Control) { OpenTimeEditForm(); return; }
                    F4_Control_clear();
                    if (fx != 0)
                        SayString(time_string(play_seconds(Bass.BASS_ChannelGetPosition(fx))) + " из " + time_string(play_seconds(Bass.BASS_ChannelGetLength(fx))));
                    return;
                }
                // Back works only inside a subfolder. It returns to the Audio root with the
                // folder's row selected again.
                if (e.KeyCode == Keys.Back && in_sub_folder)
                {
                    in_sub_folder = false;
                    is_back = true;
                    Show_Folder_MP3(down_path + "\\Audio", index_Show_Folder);
                    return;
                }
                if (e.KeyCode == Keys.Escape)
                {
                    e.SuppressKeyPress = true;
                    textBox1.Focus();
                    return;
                }
                if (e.KeyCode == Keys.B && e.Control && !e.Alt && fx != 0)
                {
                    e.SuppressKeyPress = true;
                    // The bookmark uses PlayIndex, the track that is playing, not the selected
                    // row.
                    new BookmarkManager().AddBookmark(vids[PlayIndex].Title, vids[PlayIndex].Url, play_seconds(Bass.BASS_ChannelGetPosition(fx)));
                    SayString("Закладка добавлена");
                    return;
                }
                if (e.KeyCode == Keys.D && e.Control)
                {
                    e.SuppressKeyPress = true;
                    // The download uses the selected row, not the playing track.
                    Download(vids[curIndex], e.Shift);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Enter в списке: папка, свой плейлист, закладка или ролик
        /// </summary>
        private void open_item()
        {
            Vid vd = vids[curIndex];
            if (is_Show_Folder && Directory.Exists(vd.Url))
            {
                index_Show_Folder = curIndex;
                in_sub_folder = true;
                // ролики из папки Video показываются только в корне
                is_back = true;
                Show_Folder_MP3(vd.Url, 0);
            }
            else if (playlist_on && vd.Url.EndsWith(".m3u", StringComparison.OrdinalIgnoreCase))
                playlist_open(vd);
            else if (is_AllBookmarks)
                PlayUrl(curIndex, new BookmarkManager().GetAllBookmarks()[curIndex].Seconds);
            else
                PlayUrl(curIndex, 0);
        }

        //------------------------------ списки ------------------------------

        /// <summary>
        /// кодировка, найденная Ude, или null
        /// </summary>
        private Encoding detect_encoding(byte[] b)
        {
            CharsetDetector detector = new CharsetDetector();
            detector.Feed(b, 0, b.Length);
            detector.DataEnd();
            // Below 50% confidence no guess is made; callers use their own fallback.
            if (detector.Charset == null || detector.Confidence < 0.5f) return null;
            return Encoding.GetEncoding(detector.Charset);
        }

        /// <summary>
        /// исправляет имя, прочитанное не в той кодировке ("Ïðèâåò" - "Привет")
        /// </summary>
        public string RepairString(string s)
        {
            try
            {
                // Only text that round-trips through Windows-1252 is re-decoded. A properly read
                // Cyrillic name turns into '?' here, fails the comparison at the next line and is
                // returned unchanged.
                Encoding latin = Encoding.GetEncoding(1252);
                byte[] b = latin.GetBytes(s);
                if (latin.GetString(b) != s) return s;
                Encoding enc = detect_encoding(b);
                if (enc != null) return enc.GetString(b);
            }
            catch (Exception) { }
            return s;
        }

        public void playlist_show(int index)
        {
            try
            {
                string dir = down_path + "\\Playlists";
                List<string> files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.m3u").OrderBy(f => f).ToList() : new List<string>();
                if (files.Count == 0)
                {
                    SayString("Нет плейлистов");
                    return;
                }
                set_list_mode();
                playlist_on = true;
                // index is 1-based; 1 selects the first playlist.
                show_vids(files.Select(f => new Vid { Title = Path.GetFileNameWithoutExtension(f), Url = f }).ToList(), "Свои плейлисты", index - 1);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// записи плейлиста m3u: название из #EXTINF, иначе имя файла
        /// </summary>
        private void playlist_open(Vid playlist)
        {
            byte[] b = File.ReadAllBytes(playlist.Url);
            // UTF-8 is used when detection fails. Blank lines are dropped.
            string[] lines = (detect_encoding(b) ?? Encoding.UTF8).GetString(b).Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            List<Vid> list = new List<Vid>();
            string title = null;
            foreach (string line in lines.Select(l => l.Trim()))
            {
                // "#EXTINF:123,Name" gives "Name". Without a comma, IndexOf returns -1, so the
                // whole line becomes the title. The title applies only to the next non-comment
                // line.
                if (line.StartsWith("#EXTINF")) title = line.Substring(line.IndexOf(',') + 1);
                if (line.StartsWith("#")) continue;
                list.Add(new Vid { Title = title ?? Path.GetFileName(line), Url = line });
                title = null;
            }
            if (list.Count == 0)
            {
                SayString("Плейлист пуст");
                return;
            }
            Text = playlist.Title;
            show_vids(list, playlist.Title, 0);
        }

        private void set_list_mode()
        {
            favorite = false;
            is_search = false;
            is_history = false;
            is_back = false;
            is_bookmarks = false;
            is_AllBookmarks = false;
            is_Show_Folder = false;
            is_playlist = false;
            playlist_on = false;
            in_sub_folder = false;
        }

        private void GetAllBookmarks()
        {
            try
            {
                var bb = new BookmarkManager().GetAllBookmarks();
                if (bb.Count == 0)
                {
                    SayString("Нет закладок");
                    return;
                }
                set_list_mode();
                is_bookmarks = is_AllBookmarks = true;
                show_vids(bb.Select(b => new Vid { Title = b.VideoTitle, Url = b.VideoUrl }).ToList(), "Закладки", 0,
                    bb.Select(b => b.VideoTitle + ", " + time_string(b.Seconds)));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// второй список: справка, устройства
        /// </summary>
        private void show_list2(string name, IEnumerable<string> items, int index)
        {
            listBox2.Items.Clear();
            listBox2.Items.AddRange(items.ToArray());
            listBox2.AccessibleName = name;
            // The selection is saved so Escape in listBox2 and listBox1_Enter can restore it.
            LIndex = curIndex;
            listBox1.Hide();
            listBox2.Show();
            listBox2.SelectedIndex = index;
            listBox2.Focus();
        }

        public void Help(int index)
        {
            try
            {
                // Blank lines are removed, so index counts only non-empty lines. It is 1-based.
                show_list2("Справка", File.ReadAllLines(start_path + "\\help.txt").Where(l => l.Trim() != ""), index - 1);
            }
            catch (Exception)
            {
            }
        }

        private void SelectDev()
        {
            show_list2("Устройства вывода", Bass.BASS_GetDeviceInfos().Select(d => d.name), 0);
        }

        private void SelectRecDev()
        {
            show_list2("Устройства записи", Bass.BASS_RecordGetDeviceInfos().Select(d => d.name), 0);
        }

        private void listBox2_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.Escape)
                {
                    e.Handled = true;
                    listBox2.Hide();
                    listBox1.Show();
                    listBox1.Focus();
                    if (LIndex >= 0 && LIndex < listBox1.Items.Count) listBox1.SelectedIndex = LIndex;
                    return;
                }
                if (e.KeyCode != Keys.Return) return;
                e.SuppressKeyPress = true;
                int dev = listBox2.SelectedIndex;
                if (listBox2.AccessibleName == "Устройства вывода")
                {
                    // The list index is the BASS device number, since the list was built from
                    // BASS_GetDeviceInfos in order. BASS_Init on an already initialised device
                    // fails and is ignored. SetDevice makes the device current for new streams,
                    // and the current channel is moved separately.
                    Bass.BASS_Init(dev, 44100, BASSInit.BASS_DEVICE_DEFAULT, Handle);
                    Bass.BASS_SetDevice(dev);
                    if (fx != 0) Bass.BASS_ChannelSetDevice(fx, dev);
                    SayString(listBox2.SelectedItem.ToString());
                }
                if (listBox2.AccessibleName == "Устройства записи")
                {
                    Bass.BASS_RecordInit(dev);
                    SayString(listBox2.SelectedItem.ToString());
                }
            }
            catch (Exception)
            {
            }
        }

        //------------------------------ таймер, ускорение, загрузки ------------------------------

        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Stop();
            // Forced shutdown with no delay: /f closes running applications without asking.
            Process.Start("shutdown", "/s /f /t 0");
        }

        private void StartDPI(int mode, string say)
        {
            // This blocks until the old process is killed. The work runs in Task.Run, so waiting
            // here does not need the UI thread. Mode 0 only stops it.
            StopAllServices().Wait();
            if (mode > 0)
            {
                dpi = Process.Start(start_path + "\\dpi\\dpi.exe", mode.ToString());
                is_dpi = true;
            }
            SayString(say);
        }

        private Task StopAllServices()
        {
            return Task.Run(() =>
            {
                try
                {
                    if (dpi != null && !dpi.HasExited) dpi.Kill();
                }
                catch (Exception) { }
                dpi = null;
                is_dpi = false;
            });
        }

        /// <summary>
        /// Ctrl+D - звук в Downloads\Audio, Ctrl+Shift+D - видео mp4 в Downloads\Video
        /// </summary>
        private async void Download(Vid vd, bool video)
        {
            try
            {
                var manifest = await youtube.Videos.Streams.GetManifestAsync(vd.Url);
                // Sorted by ascending VideoQuality. With quality 2 the highest muxed stream is
                // taken, otherwise the lowest. No muxed streams makes First/Last throw into the
                // catch below.
                var muxed = manifest.GetMuxedStreams().OrderBy(s => s.VideoQuality).ToList();
                IStreamInfo info = !video ? manifest.GetAudioOnlyStreams().GetWithHighestBitrate() : quality == 2 ? muxed.Last() : muxed.First();
                string dir = down_path + (video ? "\\Video" : "\\Audio");
                Directory.CreateDirectory(dir);
                // Characters not allowed in file names are removed. The extension comes from the
                // container, e.g. "Title.mp4" or "Title.webm".
                string name = string.Join("", vd.Title.Split(Path.GetInvalidFileNameChars())) + "." + info.Container.Name;
                // Progress is keyed by title, so two downloads with the same title share one
                // entry.
                downloadProgressDict[vd.Title] = 0;
                if (video) ListMP4Loads.Add(vd.Title);
                if (sound == 1) Console.Beep(1000, 50);
                // A Progress created on the UI thread reports on it, with values from 0 to 1.
                await youtube.Videos.Streams.DownloadAsync(info, dir + "\\" + name, new Progress<double>(p => downloadProgressDict[vd.Title] = p));
                SayString("Загрузка завершена");
            }
            catch (Exception ex)
            {
                SayString("Ошибка: " + ex.Message);
            }
            finally
            {
                // The entries are removed on success and on failure alike.
                downloadProgressDict.Remove(vd.Title);
                ListMP4Loads.Remove(vd.Title);
            }
        }
    }
}
