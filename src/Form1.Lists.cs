/*
 * Fills the single list box with different sets of items and handles keys and form events for it.
 * Each list builder resets vids and listBox1.Items together, so list index i and vids[i] describe
 * the same entry. These builders cover the downloaded folder, history, opened files and resumed
 * playback. Each builder then sets mode flags such as is_history or is_Show_Folder, which other
 * handlers read. Search_in_result and listBox1_KeyPress move the selection by matching titles and
 * speak only when the selection did not change. On closing, the position in a long video can be
 * saved to last_play, and LoadAndContinuePlayback reads and deletes that file when the form is
 * shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Ude;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Fx;
using TextBox = System.Windows.Forms.TextBox;

namespace Youtube_my
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Lists audio content under path. Subfolders that directly hold .mp3, .opus, .webm or .m4a
        /// files come first, then those audio files, then every .mp4 in down_path\Video unless
        /// is_back is set. Each Vid gets the file or folder name as Title and the full path as Url.
        /// index is the item to select afterwards. An index beyond the new list throws at
        /// SelectedIndex, and the empty catch then leaves the list filled but nothing selected.
        /// </summary>
        async void Show_Folder_MP3(string path, int index)
        {
            try
            {
                // The test ignores case, so a path such as "D:\Downloads\Video\Clips" is replaced
                // by down_path + "\Audio" before anything is read.
                if (path.ToLower().Contains("video"))
                    path = down_path + "\\Audio";
                // Playback stops before any listing is attempted, even when nothing is found and
                // the method returns early below.
                stop_play();

                List<string> mp3 = new List<string>();
                List<string> mp4 = new List<string>();
                List<string> Dir = new List<string>();

                // Only immediate subfolders are checked, each with up to four GetFiles calls. A
                // folder holding only .mp4 or other types is not listed.
                if (Directory.Exists(path))
                    Dir = Directory.GetDirectories(path).Where(directory => Directory.GetFiles(directory, "*.mp3").Length != 0
                                                        || Directory.GetFiles(directory, "*.opus").Length != 0
                                                        || Directory.GetFiles(directory, "*.webm").Length != 0
                                                        || Directory.GetFiles(directory, "*.m4a").Length != 0).ToList();

                // Union keeps the first occurrence of each path in order, so all .mp3 files come
                // first, then .opus, .webm and .m4a files.
                if (Directory.Exists(path))
                    mp3 = Directory.GetFiles(path, "*.mp3").Union(Directory.GetFiles(path, "*.opus"))
                            .Union(Directory.GetFiles(path, "*.webm")).Union(Directory.GetFiles(path, "*.m4a")).ToList();

                // Videos are always taken from down_path\Video, whatever path is. While is_back is
                // true they are left out of this listing.
                if (Directory.Exists(down_path + "\\Video\\") & !is_back)
                    mp4 = Directory.GetFiles(down_path + "\\Video\\", "*.mp4").ToList();

                // Folders come first, then audio files, then videos; this joined order is the
                // order shown in listBox1 and stored in vids.
                Dir.AddRange(mp3);
                Dir.AddRange(mp4);

                // An empty result hides the list and returns focus to textBox1 without touching
                // vids or any mode flag.
                if (Dir.Count == 0)
                {
                    SayString("Нет скачанных роликов");
                    listBox1.AccessibleName = "";
                    Text = "Youtube_my";
                    listBox1.Hide();
                    textBox1.Focus();
                    return;
                }

                // Every other mode flag is cleared, so handlers that test them treat the list as a
                // plain folder view. is_Show_Folder is set only once the items are rebuilt.
                clear_search();
                favorite = false;
                is_AllBookmarks = false;
                is_back = false;
                is_bookmarks = false;
                is_search = false;
                is_history = false;
                playlist_on = false;
                listBox1.AccessibleName = "Скачанные ролики";
                Text = "Youtube_my";
                listBox1.Items.Clear();
                // Pending work tied to the three cancellation sources is cancelled before vids is
                // replaced.
                cancelTokens();
                
                vids = new List<Vid>();
                is_Show_Folder = true;
                // vids and listBox1.Items are filled in the same loop, so index i of one always
                // matches index i of the other.
                foreach (var list in Dir)
                {
                    string ss = Path.GetFileName(list);
                    vids.Add(new Vid() { Title = ss, Url = list });
                    listBox1.Items.Add(ss);
                }
                listBox1.Show();
                listBox1.Focus();

                // SelectedIndex, SetSelected and TopIndex together select index and scroll it to
                // the top of the visible area.
                listBox1.SelectedIndex = index;
                listBox1.SetSelected(index, true);
                listBox1.TopIndex = index;
                size_form();
            }
            catch (Exception)
            {
            }
        }

        //Отмена токенов
        private void cancelTokens()
        {
            // Each Cancel has its own try. A source that is null or already disposed throws only
            // inside its own block and does not keep the later sources from being cancelled.
            try
            {
                cancelTokenSource.Cancel();
            }
            catch (Exception) { }
            try
            {
                cancelTokenSource1.Cancel();
            }
            catch (Exception) { }
            try
            {
                cancelTokenSource2.Cancel();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Прокрутка колёсиком мыши на элемент ниже или выше
        /// </summary>
        private void wheel(object sender, MouseEventArgs e)
        {
            try
            {
                // Scrolling down moves the selection one item; TopIndex set to the old curIndex
                // keeps the new item second from the top.
                // i keeps the index from before the move: setting SelectedIndex already moves
                // curIndex through the selection handler.
                int i = curIndex;
                // Moving down needs a selection and a current item that is not the last. For
                // example, with 10 items and curIndex 9, nothing happens.
                if (listBox1.SelectedIndex > -1 & e.Delta < 0 & curIndex < listBox1.Items.Count - 1)
                {
                    listBox1.SelectedIndex = i + 1;
                    listBox1.SetSelected(i + 1, true);
                    listBox1.TopIndex = i;
                }
                // A downward wheel has a negative Delta and an upward one a positive Delta, so at
                // most one of the two branches acts per event. Moving up needs SelectedIndex above
                // 0, and TopIndex then puts the new item at the top.
                if (listBox1.SelectedIndex > 0 & e.Delta > 0)
                {
                    listBox1.SelectedIndex = i - 1;
                    listBox1.SetSelected(i - 1, true);
                    listBox1.TopIndex = i - 1;

                }
            }
            catch (Exception) { }
        }

        private void MAINFORM_UNFOCUSED(object sender, EventArgs e)
        {
        }

        private void MAINFORM_FOCUSED(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Asks before closing only while entries remain in ListMP4Loads or downloadProgressDict.
        /// Answering No sets e.Cancel, which keeps the form open.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (ListMP4Loads.Count != 0 | downloadProgressDict.Count != 0)
            {
                DialogResult res = MessageBox.Show("Внимание!\r\nИдет закачка файлов.\r\n" +
                    "Закачка будет прервана.\r\n" +
                    "Точно выйти?", ""
            , MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (res == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the result of SimpleInternetCheck on a new NetworkChecker created for each call.
        /// </summary>
        public bool inet_status()
        {
            return new NetworkChecker().SimpleInternetCheck();
        }

        /// <summary>
        /// Finds the next title that contains s, ignoring case, and wraps to the top. The first
        /// pass covers curIndex+1 to the end, and the second pass covers 0 to the end. For example,
        /// with 5 items, curIndex 3 and a match only at 1, the first loop checks item 4 and the
        /// second finds item 1. A match clears is_find and pauses the fx channel.
        /// </summary>
        public async void Search_in_result(string s)
        {
            // index records the selection before the search, so the title is spoken only when the
            // selection did not change; a changed selection is read out by the screen reader itself.
            int index = curIndex;
            s = s.ToLower();
            string ss = "";
            // Titles come from vids while the bounds come from listBox1.Items, so both must have
            // the same length or vids[i] throws.
            for (int i = curIndex + 1; i <= listBox1.Items.Count - 1; i++)
            {
                ss = vids[i].Title.ToLower();
                if (ss.Contains(s))
                {
                    is_find = false;
                    listBox1.Focus();
                    listBox1.Select();
                    listBox1.SelectedIndex = i;
                    listBox1.SetSelected(i, true);

                    // Playback is paused, not stopped, after the new item has been selected.
                    Bass.BASS_ChannelPause(fx);
                    if (curIndex == index)
                        SayString(ss);
                    return;
                }
            }

            // This pass can reach the current item itself, so a lone match at curIndex is selected
            // again and its title is spoken.
            for (int i = 0; i <= listBox1.Items.Count - 1; i++)
            {
                ss = vids[i].Title.ToLower();
                if (ss.Contains(s))
                {
                    is_find = false;
                    listBox1.Focus();
                    listBox1.Select();
                    listBox1.SelectedIndex = i;
                    listBox1.SetSelected(i, true);
                    Bass.BASS_ChannelPause(fx);
                    if (curIndex == index)
                        SayString(ss);
                    return;
                }
            }
            SayString("ничего не найдено");
        }


        /// <summary>
        /// is_textBox is cleared on every leave. While is_find is set, leaving the text box cancels
        /// the search in results. A short beep sounds when sound is 1, the text box name is reset,
        /// a notice is spoken and focus goes back to the list.
        /// </summary>
        private void textBox1_Leave(object sender, EventArgs e)
        {
            is_textBox = false;
            if (is_find)
            {
                if (sound == 1)
                    Console.Beep(3000, 50);
                is_find = false;
                reset_textBox_name();
                SayString("поиск по роликам отменен");
                listBox1.Select();
                listBox1.Focus();
            }
        }

        /// <summary>
        /// Builds the list from his, which history_read sorts newest first. A YouTube video id is
        /// parsed from each Url, and TryParse gives a null Id for a Url that is not a video link.
        /// The first item is selected and a beep sounds when the 20th title is added; with fewer
        /// titles this happens after the loop. An empty his makes SelectedIndex 0 throw, so the
        /// empty catch leaves an empty list.
        /// </summary>
        public async void History_show()
        {
            try
            {

                Text = "Youtube_my";
                listBox1.AccessibleName = "История просмотренного";
                is_history = true;
                favorite = false;
                is_back = false;
                is_bookmarks = false;
                is_AllBookmarks = false;
                is_Show_Folder = false;
                is_playlist = false;
                bool show = false;
                vids = new List<Vid>();
                listBox1.Items.Clear();

                for (int i = 0; i < his.Count; i++)
                {
                    Vid vd = new Vid();
                    vd.Title = his[i].Title;
                    vd.Url = his[i].Url;
                    vd.Id = YoutubeExplode.Videos.VideoId.TryParse(vd.Url)?.Value;
                    vids.Add(vd);
                    listBox1.Items.Add(vd.Title);
                    // With 35 entries this block runs once, when the list reaches 20 items; show
                    // then keeps it from running again for items 21 to 35.
                    if (listBox1.Items.Count == 20 & !show)
                    {
                        listBox1.SelectedIndex = 0;
                        listBox1.SetSelected(0, true);
                        size_form();
                        listBox1.ContextMenu = history_menu;
                        if (sound == 1)
                            Console.Beep(1000, 200);
                        show = true;
                    }
                }

                // Covers histories of 1 to 19 entries, where the count never reached 20 inside the
                // loop.
                if (!show)
                {
                    listBox1.SelectedIndex = 0;
                    listBox1.SetSelected(0, true);
                    size_form();
                    if (sound == 1)
                        Console.Beep(1000, 200);
                }
                size_form();

                // vids_temp and temp_item are reset once the history list is in place.
                vids_temp = new List<Vid>();
                is_back = false;
                temp_item = "";
                listBox1.ContextMenu = history_menu;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads start_path\history.txt into his, sorted newest first. Records are separated by "-
        /// - -", and each holds a title, URL and date on its first three non-blank lines. A missing
        /// file returns before his is touched, so any earlier list stays. A malformed record
        /// throws, and the empty catch leaves his holding only the records read before it,
        /// unsorted.
        /// </summary>
        public async void history_read()
        {
            try
            {
                string dir = start_path + "\\history.txt";
                if (!File.Exists(dir)) { return; }
                his = new List<history>();
                List<string> ll = new List<string>();
                // For example, "A\r\nu1\r\nd1\r\n- - -\r\nB\r\nu2\r\nd2\r\n- - -\r\n" splits into
                // three pieces. The last piece holds only a line break, which is why the loop
                // stops one short of ll.Count and reads two records.
                ll.AddRange(Regex.Split(File.ReadAllText(dir), "- - -"));
                for (int i = 0; i < ll.Count - 1; i++)
                {
                    Vid vd = new Vid();
                    // RemoveEmptyEntries drops the empty pieces left by line breaks around each
                    // separator, so l[0], l[1] and l[2] are the first three non-blank lines.
                    string[] l = ll[i].Split(new string[] { "\n", "\r", "\n\r", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    history h = new history();
                    h.Title = l[0];
                    h.Url = l[1];
                    // Convert.ToDateTime parses with the current culture, so a date written under
                    // a different culture can throw here.
                    h.Date =Convert.ToDateTime(l[2]);
                    his.Add(h);
                }
                // OrderBy is stable, so after Reverse the dates run newest first and entries with
                // equal dates appear in the reverse of their file order.
                his = his.OrderBy(x=>x.Date).Reverse().ToList();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// After a Yes, his is emptied in memory at once. The file deletion, spoken notice and
        /// hiding of the list happen only when history.txt exists.
        /// </summary>
        public async void clear_history_Click(object sender, EventArgs e)
        {
            try
            {
                DialogResult res = MessageBox.Show("Внимание!\r\nТочно очистить историю?", ""
                        , MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (res == DialogResult.No) { return; }
                his = new List<history>();
                string dir = start_path + "\\history.txt";
                if (File.Exists(dir))
                {
                    File.Delete(dir);
                    SayString("История просмотра очищена");
                    vids.Clear();
                    listBox1.Items.Clear();
                    listBox1.AccessibleName = "";
                    listBox1.Hide();
                    textBox1.Focus();
                    Text = "Youtube_my";
                    size_form();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles type-ahead search. Keys typed less than a second apart build _searchString, and
        /// the first item whose text starts with it is selected. After a pause of a second or more,
        /// the search restarts from the item after curIndex, so the same letter steps to the next
        /// match. Within the second, it starts at curIndex, so a longer prefix can keep the current
        /// item. For example, with curIndex 0 on "abc", a fresh "a" selects "abd" at 1, and a quick
        /// "b" keeps 1 and speaks it.
        /// </summary>
        private void listBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            var now = DateTime.Now;
            int oldindex = curIndex;
            var startIndex = curIndex;

            if ((now - _lastKeyPress).TotalSeconds >= 1)
            {
                _searchString = string.Empty;
                // Начать поиск с следующего элемента после текущего, если задержка больше 1 секунды
                startIndex = curIndex + 1;
            }

            _searchString += e.KeyChar.ToString().ToLower();

            for (int i = startIndex; i < listBox1.Items.Count; i++)
            {
                string itemText = listBox1.Items[i].ToString().ToLower();
                // In favorite lists, the channel and playlist prefixes are removed before
                // matching, so letters match the name itself. Each pattern is removed wherever it
                // appears, not only at the start. The longer "свой плейлист" forms are removed
                // before the shorter "плейлист" ones.
                if (favorite)
                {
                    itemText = Regex.Replace(itemText, "канал ", "");
                    itemText = Regex.Replace(itemText, "канал: ", "");
                    itemText = Regex.Replace(itemText, "канал. ", "");
                    itemText = Regex.Replace(itemText, "свой плейлист: ", "");
                    itemText = Regex.Replace(itemText, "свой плейлист ", "");
                    itemText = Regex.Replace(itemText, "плейлист: ", "");
                    itemText = Regex.Replace(itemText, "плейлист ", "");
                    itemText = Regex.Replace(itemText, "плейлист. ", "");
                }


                // e.Handled stops the list box's own first-letter search from moving the selection
                // again.
                if (itemText.StartsWith(_searchString))
                {
                    listBox1.SelectedIndex = i;
                    listBox1.SetSelected(i, true);
                    _lastKeyPress = now;
                    e.Handled = true;
                    // Selecting the item that is already current raises no selection change for
                    // the screen reader to announce, so the text is spoken here instead.
                    if (curIndex == oldindex) 
                        SayString(listBox1.Items[curIndex].ToString());
                    find_text = _searchString;
                    return;
                }
            }

            // Если совпадение не найдено, ищем с начала списка до текущего элемента
            for (int y = 0; y <= curIndex; y++)
            {
                // This wrap-around pass ends at curIndex inclusive, so when nothing matched after
                // it, every item has been checked once.
                string itemText = listBox1.Items[y].ToString().ToLower();
                if (favorite)
                {
                    itemText = Regex.Replace(itemText, "канал ", "");
                    itemText = Regex.Replace(itemText, "канал: ", "");
                    itemText = Regex.Replace(itemText, "канал. ", "");
                    itemText = Regex.Replace(itemText, "свой плейлист: ", "");
                    itemText = Regex.Replace(itemText, "свой плейлист ", "");
                    itemText = Regex.Replace(itemText, "плейлист: ", "");
                    itemText = Regex.Replace(itemText, "плейлист ", "");
                    itemText = Regex.Replace(itemText, "плейлист. ", "");
                }
                if (itemText.StartsWith(_searchString))
                {
                    listBox1.SelectedIndex = y;
                    listBox1.SetSelected(y, true);
                    _lastKeyPress = now;
                    e.Handled = true;
                    find_text = _searchString;
                    if (oldindex == curIndex)
                        SayString(listBox1.Items[curIndex].ToString());
                    return;
                }
            }

            // The time is recorded even on a miss, so a key pressed within the next second extends
            // the failed string. Backspace (char 8) is appended to _searchString like any other
            // key but makes no beep.
            _lastKeyPress = now;
            e.Handled = true;

            if (sound == 1 & e.KeyChar != 8)
                Console.Beep(2500, 50);
        }

        private void Form1_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Downloads the x86 yt-dlp build to start_path\yt-dlp.exe inside Task.Run, so the UI
        /// thread is not blocked during the transfer. is_load_utils is true only while the download
        /// runs. Success clears is_new_yt_dlp. A failure sets it back to true, so a later
        /// Ctrl+Shift+Y tries again, and the exception message is spoken.
        /// </summary>
        public async Task Load_Yt_dlp()
        {
           
            try
            {
                await Task.Run(() =>
                {

                    string downloadPath = start_path + "\\yt-dlp.exe";
                    string fileUrl= "https://github.com/yt-dlp/yt-dlp/releases/latest/download/yt-dlp_x86.exe";

                    using (WebClient webClient = new WebClient())
                    {
                        is_load_utils = true;
                        // DownloadFile writes straight over yt-dlp.exe in start_path.
                        webClient.DownloadFile(fileUrl, downloadPath);
                        SayString("Утилита Yt-dlp.exe Успешно обновлена.");
                        is_load_utils = false;
                        is_new_yt_dlp = false;
                    }

                });
            }
            catch (Exception ex)
            {
                is_load_utils = false;
                is_new_yt_dlp = true;
                SayString("Ошибка: " + ex.Message);
            }
        }
        /// <summary>
        /// Проверка идет или на файл или папку
        /// дальше по папке или на файл
        /// </summary>
        /// <param name="path"></param>
        public bool Show_File_or_Folders(string path)
        {

            bool is_load=false;
            // Проверка идет или на файл или папку
            // дальше по папке или на файл
            try
            {

                List<Vid> files = new List<Vid>();
                // HashSet для быстрой проверки расширения файла
                HashSet<string> validExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {

                    ".mp3", ".avi", ".mpg", ".webm", ".wma", ".wav", ".mp4", ".m4a", ".ogg", ".opus"
                };

                // Если путь указывает на директорию
                if (Directory.Exists(path))
                {
                    // AllDirectories walks every subfolder. If any folder cannot be read, the
                    // enumeration throws and the catch returns is_load as it stood, with the list
                    // unchanged.
                    foreach (string file in Directory.EnumerateFiles(path, "*.*", SearchOption.AllDirectories))
                    {
                        // GetExtension includes the dot, and the set ignores case, so "Song.MP3"
                        // matches ".mp3" while a file with no extension gives an empty string and
                        // is skipped.
                        string extension = Path.GetExtension(file);
                        if (validExtensions.Contains(extension))
                        {
                            files.Add(new Vid { Title = Path.GetFileName(file), Url = Path.GetFullPath(file) });
                            is_load = true;
                        }
                    }
                }
                // Если путь указывает на файл
                else if (File.Exists(path))
                {
                    string extension = Path.GetExtension(path);
                    if (validExtensions.Contains(extension))
                    {
                        files.Add(new Vid { Title = Path.GetFileName(path), Url = Path.GetFullPath(path) });
                        is_load = true;
                    }
                }
                // files.Count is the deciding test; is_load only mirrors whether anything was
                // added.
                if (files.Count == 0)
                {
                    is_load = false;
                    return is_load;
                }
                else
                {
                    stop_play();
                    cancelTokens();
                    // The list and vids are rebuilt in the same loop, so index i of one matches
                    // index i of the other.
                    listBox1.Items.Clear();
                    vids = new List<Vid>();
                    foreach (var item in files)
                    {
                        listBox1.Items.Add(RepairString(item.Title));
                        vids.Add(new Vid { Title = item.Title, Url = item.Url });
                    }
                    clear_search();
                    CIndex = -1;
                    favorite = false;
                    is_history = false;
                    listBox1.Show();
                    listBox1.Focus();
                    listBox1.SelectedIndex = 0;
                    listBox1.SetSelected(0, true);
                    size_form_old();
                    return is_load;
                }
            }
            catch (Exception)
            {
            }
            return is_load;
        }

        /// <summary>
        /// Maps hotkeys to actions. Each recognised combination is marked handled and returns, and
        /// a key that matches none passes on to normal handling. Ctrl+Alt+B opens all bookmarks,
        /// Ctrl+F9 picks the recording device and Ctrl+S is swallowed. F10 alone toggles quality,
        /// Ctrl+Shift+Alt+F12 speaks the speed-up mode, Ctrl+Shift+F12 cycles it and Ctrl+Shift+Y
        /// updates yt-dlp.
        /// </summary>
        private async void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.B & e.Control & e.Alt & !e.Shift)
                {
                    // An empty SayString call before each hotkey action interrupts any speech in
                    // progress.
                    SayString("");
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    GetAllBookmarks();
                    return;
                }

                if (e.KeyCode == Keys.F9 & e.Control & !e.Alt & !e.Shift)
                {
                    SayString("");
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    SelectRecDev();
                    if (sound == 1) Console.Beep(3000, 50);
                    return;
                }

                // Only Control is tested, so Ctrl+S is suppressed with no action even when Shift
                // or Alt is also held.
                if (e.KeyCode == Keys.S && e.Control)
                {
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    return;
                }

                // KeyData includes the modifiers, so it equals Keys.F10 only when none is held.
                // Quality steps from 1 to 2 and back, and both 0 and 3 go to 1. Any other value is
                // left as it is but still beeps.
                if (e.KeyData == Keys.F10 && !e.Alt && !e.Shift && !e.Control)
                {
                    SayString("");
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    switch (quality)
                    {
                        case 0:
                            quality = 1;
                            SayString("обычное");
                            break;
                        case 1:
                            quality = 2;
                            SayString("высокое");
                            break;
                        case 2:
                            quality = 1;
                            SayString("обычное");
                            break;
                        case 3:
                            quality = 1;
                            SayString("обычное");
                            break;
                    }
                    if (sound == 1) Console.Beep(3000, 50);
                    return;
                }

                // F3 only interrupts speech. It is not marked handled and falls through the
                // remaining tests, so normal key handling still receives it.
                if (e.KeyCode == Keys.F3)
                {
                    SayString("");
                }

                // Reports the current ParamDPI without changing it, where 0 is spoken as off.
                if (e.Control & e.Shift & e.Alt & e.KeyCode == Keys.F12)
                {
                    SayString("");
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    if (ParamDPI == 0)
                    {
                        SayString("Отключено");
                    }
                    else
                    {
                        SayString("Включен режим " + ParamDPI.ToString());
                    }
                    return;
                }

                // Cycles ParamDPI 0, 1, … 20 and back to 0, passing the new value and its spoken
                // number to StartDPI. For example, 5 becomes 6 with the word for six appended to
                // the prefix. A value outside 0 to 20 matches no case, so nothing is started or
                // spoken.
                if (e.Control & e.Shift & !e.Alt & e.KeyCode == Keys.F12)
                {
                    SayString("");
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    // When no_search is set, the speed-up mode is not cycled; services are stopped
                    // and is_dpi is cleared. Thread.Sleep blocks the UI for half a second before
                    // the message.
                    if (no_search)
                    {
                        Thread.Sleep(500);
                        SayString("Не могу включить улучшение скорости.");
                        is_dpi = false;
                        Console.Beep(333, 500);
                        await StopAllServices();
                        return;
                    }
                    string say = "Режим ";
                    switch (ParamDPI)
                    {
                        case 0:
                            ParamDPI = 1;
                            say += "один";
                            StartDPI(1, say);
                            break;
                        case 1:
                            ParamDPI = 2;
                            say += "два";
                            StartDPI(2, say);
                            break;
                        case 2:
                            ParamDPI = 3;
                            say += "три";
                            StartDPI(3, say);
                            break;
                        case 3:
                            ParamDPI = 4;
                            say += "четыре";
                            StartDPI(4, say);
                            break;
                        case 4:
                            ParamDPI = 5;
                            say += "пять";
                            StartDPI(5, say);
                            break;
                        case 5:
                            ParamDPI = 6;
                            say += "шесть";
                            StartDPI(6, say);
                            break;
                        case 6:
                            ParamDPI = 7;
                            say += "семь";
                            StartDPI(7, say);
                            break;
                        case 7:
                            ParamDPI = 8;
                            say += "восемь";
                            StartDPI(8, say);
                            break;
                        case 8:
                            ParamDPI = 9;
                            say += "девять";
                            StartDPI(9, say);
                            break;
                        case 9:
                            ParamDPI = 10;
                            say += "десять";
                            StartDPI(10, say);
                            break;
                        case 10:
                            ParamDPI = 11;
                            say += "одиннадцать";
                            StartDPI(11, say);
                            break;
                        case 11:
                            ParamDPI = 12;
                            say += "двенадцать";
                            StartDPI(12, say);
                            break;
                        case 12:
                            ParamDPI = 13;
                            say += "тринадцать";
                            StartDPI(13, say);
                            break;
                        case 13:
                            ParamDPI = 14;
                            say += "четырнадцать";
                            StartDPI(14, say);
                            break;
                        case 14:
                            ParamDPI = 15;
                            say += "пятнадцать";
                            StartDPI(15, say);
                            break;
                        case 15:
                            ParamDPI = 16;
                            say += "шестнадцать";
                            StartDPI(16, say);
                            break;
                        case 16:
                            ParamDPI = 17;
                            say += "семнадцать";
                            StartDPI(17, say);
                            break;
                        case 17:
                            ParamDPI = 18;
                            say += "восемнадцать";
                            StartDPI(18, say);
                            break;
                        case 18:
                            ParamDPI = 19;
                            say += "девятнадцать";
                            StartDPI(19, say);
                            break;
                        case 19:
                            ParamDPI = 20;
                            say += "двадцать";
                            StartDPI(20, say);
                            break;
                        case 20:
                            // Сброс к нулю
                            ParamDPI = 0;
                            // On the wrap to 0, the prefix is replaced rather than appended to.
                            say = "выключено";
                            StartDPI(0, say);
                            break;
                    }
                    return;
                }

                // Alt is not tested, so Ctrl+Shift+Alt+Y also reaches here. When no update is
                // flagged, the key is left unhandled.
                if (e.Control & e.Shift & e.KeyCode == Keys.Y)
                {
                    SayString("");
                    if (!is_new_yt_dlp)
                    {

                        SayString("Обновление утилиты Yt-dlp.exe не требуется.");
                        return;
                    }
                    else
                    {
                        SayString("Загружаю Yt-dlp.exe. Пожалуйста подождите.");
                        e.Handled=true;
                        e.SuppressKeyPress = true;
                        // The download is not awaited, so the key handler returns right away. The
                        // flag is cleared here, so a second press during the download does not
                        // start another one; a failed download sets it again.
                        is_new_yt_dlp=false;
                        Load_Yt_dlp();
      
                        return;
                    }
                }

            }
            catch (Exception)
            {
                // The same message is spoken for an exception from any branch above, including the
                // bookmark and yt-dlp ones.
                SayString("Не могу включить улучшение скорости.");
            }
        }
        /// <summary>
        /// Shows message boxes in turn with the version reported by YoutubeDLSharp, then the
        /// Last-Modified header, the Content-Length and any version header from a HEAD request to
        /// the yt-dlp release URL. It returns null when nothing throws. There is no await, so the
        /// whole method runs synchronously and the caller waits for the response.
        /// </summary>
        public async Task<string> GetLatestVersionInfo()
        {
            //Get the latest version of yt-dlp
            var ytdl = new YoutubeDLSharp.YoutubeDL();
            string latestVersion = ytdl.Version;
          
            MessageBox.Show(latestVersion);

            // URL для yt-dlp.exe
            string url = "https://github.com/yt-dlp/yt-dlp/releases/latest/download/yt-dlp_x86.exe";

            // Создаем WebRequest для получения информации о файле
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "HEAD"; // Используем HEAD для получения только заголовков

            // Получаем ответ от сервера
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                // Проверяем статус ответа
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    // GetResponse itself throws a WebException for error statuses, so this check
                    // catches only other non-200 successes such as 204.
                    throw new Exception($"HTTP ошибка: {response.StatusCode}");
                }

                // Получаем информацию о Last-Modified из заголовков
                string lastModified = response.Headers["Last-Modified"];
                MessageBox.Show("Последнее изменение: " + lastModified);

                // Получаем длину файла
                long fileSize = response.ContentLength;
                // ContentLength is -1 when the server sends no length.
                MessageBox.Show($"Размер файла: {fileSize} байт");

                // Falls back from x-version to version, and then to a fixed text when neither
                // header is present.
                string version = response.Headers["x-version"] ?? response.Headers["version"] ?? "Не указана";
                MessageBox.Show(version);
            }
            return null;
        }

        /// <summary>
        /// Maps the current culture's language to a full culture name, ignoring its region. For
        /// example, "uk" from uk-UA gives "uk-UA", and "de" from de-AT gives "de-DE". Any language
        /// not in the table gives "ru-RU". TwoLetterISOLanguageName returns a three-letter code for
        /// a language with no two-letter one, which "fil" relies on.
        /// </summary>
        private string GetSystemLanguage()
        {

            var culture = System.Globalization.CultureInfo.CurrentCulture;
 
            // Маппинг кодов языков и регионов
            var languageMappings = new Dictionary<string, string>
            {
                // Языки СНГ
                { "ru", "ru-RU" },    // Русский
                { "uk", "uk-UA" },    // Украинский
                { "be", "be-BY" },    // Белорусский
                { "kk", "kk-KZ" },    // Казахский
                { "uz", "uz-UZ" },    // Узбекский
                { "az", "az-AZ" },    // Азербайджанский
                { "hy", "hy-AM" },    // Армянский
                { "ka", "ka-GE" },    // Грузинский
                { "ky", "ky-KG" },    // Киргизский
                { "tg", "tg-TJ" },    // Таджикский
                { "tk", "tk-TM" },    // Туркменский
                { "et", "et-EE" },    // Эстонский
                { "lv", "lv-LV" },    // Латышский
                { "lt", "lt-LT" },    // Литовский
                { "mo", "ro-RO" },    // Молдавский (румынский)
                { "ro", "ro-RO" },    // Румынский

                // Мировые языки
                { "en", "en-US" },    // Английский
                { "de", "de-DE" },    // Немецкий
                { "fr", "fr-FR" },    // Французский
                { "es", "es-ES" },    // Испанский
                { "it", "it-IT" },    // Итальянский
                { "pt", "pt-PT" },    // Португальский
                { "nl", "nl-NL" },    // Голландский
                { "pl", "pl-PL" },    // Польский
                { "cs", "cs-CZ" },    // Чешский
                { "sk", "sk-SK" },    // Словацкий
                { "hu", "hu-HU" },    // Венгерский
                { "bg", "bg-BG" },    // Болгарский
                { "hr", "hr-HR" },    // Хорватский
                { "sr", "sr-RS" },    // Сербский
                { "sl", "sl-SI" },    // Словенский
                { "mk", "mk-MK" },    // Македонский
                { "sq", "sq-AL" },    // Албанский
                { "fi", "fi-FI" },    // Финский
                { "sv", "sv-SE" },    // Шведский
                { "no", "no-NO" },    // Норвежский
                { "da", "da-DK" },    // Датский
                { "is", "is-IS" },    // Исландский
                { "el", "el-GR" },    // Греческий
                { "mt", "mt-MT" },    // Мальтийский
                { "ga", "ga-IE" },    // Ирландский
                { "tr", "tr-TR" },    // Турецкий
                { "he", "he-IL" },    // Иврит
                { "ar", "ar-SA" },    // Арабский
                { "fa", "fa-IR" },    // Персидский
                { "ja", "ja-JP" },    // Японский
                { "ko", "ko-KR" },    // Корейский
                { "zh", "zh-CN" },    // Китайский (упрощенный)
                { "hi", "hi-IN" },    // Хинди
                { "th", "th-TH" },    // Тайский
                { "vi", "vi-VN" },    // Вьетнамский
                { "id", "id-ID" },    // Индонезийский
                { "ms", "ms-MY" },    // Малайский
                { "fil", "fil-PH" },  // Филиппинский
                { "sw", "sw-KE" }     // Суахили
            };

            // Получаем двухбуквенные коды
            string twoLetterLanguageCode = culture.TwoLetterISOLanguageName.ToLower();

            // Ищем соответствующий код в маппинге
            return languageMappings.ContainsKey(twoLetterLanguageCode)
                ? languageMappings[twoLetterLanguageCode]
                : "ru-RU"; // Возвращаем русский по умолчанию
        }
        /// <summary>
        /// Sets CurrentCulture to each test name in turn, shows what GetSystemLanguage returns and
        /// restores the previous culture. Each message box is modal, so the loop waits until it is
        /// closed. The culture change applies to the current thread only.
        /// </summary>
        private void TestLanguageDetection()
        {
            // Тестовые системные языки
            var testLanguages = new[]
            {
        "ru-RU", "uk-UA", "en-US", "de-DE",
        "tr-TR", "he-IL", "kk-KZ", "ja-JP", "xx-XX" // xx-XX - несуществующий язык
    };

            foreach (var langCode in testLanguages)
            {
                var originalCulture = System.Globalization.CultureInfo.CurrentCulture;
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(langCode);

                var detectedLang = GetSystemLanguage();

                MessageBox.Show($"Система: {langCode} -> YouTube: {detectedLang}");

                // Возвращаем исходную культуру
                System.Globalization.CultureInfo.CurrentCulture = originalCulture;
            }
        }

        /// <summary>
        /// Lets the user pick a new position for the fx channel in TimeEditForm, pausing playback
        /// while the dialog is open. The length and position are truncated to whole seconds by the
        /// int casts, so 125.9 s becomes 125. OK seeks to form.TotalSeconds and always plays.
        /// Cancel resumes only if the channel was playing before.
        /// </summary>
        private void OpenTimeEditForm()
        {
            try
            {
                int totalSeconds = 0;
                int currentSeconds = 0;

                totalSeconds = (int)Bass.BASS_ChannelBytes2Seconds(fx, Bass.BASS_ChannelGetLength(fx));
                currentSeconds = (int)Bass.BASS_ChannelBytes2Seconds(fx, Bass.BASS_ChannelGetPosition(fx));
                if (fx == 0)
                {
                    SayString("сначала запустите любой ролик");
                    return;
                }
                // A length that converts to 0 seconds or less is refused; after truncation this
                // includes any channel under one second long.
                if (totalSeconds <= 0)
                {
                    SayString("такое невозможно перемотать в нужную позицию");
                    return;
                }

                bool wasPlaying = false;
                if (Bass.BASS_ChannelIsActive(fx) == BASSActive.BASS_ACTIVE_PLAYING)
                {
                    Bass.BASS_ChannelPause(fx);
                    wasPlaying = true;
                }


                using (TimeEditForm form = new TimeEditForm(totalSeconds, currentSeconds))
                {
                    form.SetTimeFromSeconds(currentSeconds);


                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        // Пользователь нажал OK


                        long fxPos = Bass.BASS_ChannelSeconds2Bytes(fx, form.TotalSeconds);
                        // BASS seeks by bytes, so the chosen seconds are converted with the
                        // channel's own format before the position is set.
                        Bass.BASS_ChannelSetPosition(fx, fxPos);
                        // Passing false for restart resumes from the position just set rather than
                        // from the start.
                        Bass.BASS_ChannelPlay(fx, false);
                    }
                    else if (wasPlaying)
                        Bass.BASS_ChannelPlay(fx, false);
                }
            }
            catch (Exception ex)
            {
                SayString("Ошибка: " + ex.Message);
            }
        }

        /// <summary>
        /// base.OnFormClosing raises the FormClosing event only at the end, so this step runs
        /// before any FormClosing handler can cancel the close. If a channel exists, it is paused.
        /// When the item is longer than 1800 seconds (30 minutes), the user may save its title, URL
        /// and whole-second position to last_play, three lines that LoadAndContinuePlayback reads
        /// on the next start.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            int totalSeconds = 0;
            int currentSeconds = 0;
            if (fx != 0)
            {
                if (Bass.BASS_ChannelIsActive(fx) == BASSActive.BASS_ACTIVE_PLAYING)
                    Bass.BASS_ChannelPause(fx);
                totalSeconds = (int)Bass.BASS_ChannelBytes2Seconds(fx, Bass.BASS_ChannelGetLength(fx));
                currentSeconds = (int)Bass.BASS_ChannelBytes2Seconds(fx, Bass.BASS_ChannelGetPosition(fx));

                if (totalSeconds > 1800)
                {
                    DialogResult result = MessageBox.Show("В данный момент воспроизводится ролик продолжительностью более 30 минут." + Environment.NewLine + "Сохранить текущую позицию воспроизведения?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {
                        string link = "";
                        string text = "";
                        // In bookmark mode, the title and URL come from the bookmarks stored for
                        // vids[curIndex].Url. The loop keeps the last one, and with no bookmarks
                        // both stay empty. Otherwise they come from vids[PlayIndex].
                        if (is_bookmarks)
                        {
                            BookmarkManager bm = new BookmarkManager();
                            var bb = bm.GetBookmarksForVideo(vids[curIndex].Url);
                            foreach (var q in bb)
                            {
                    text= q.VideoTitle;
                    link= q.VideoUrl;
                             }

                        }
                        else
                        {
                            text = vids[PlayIndex].Title;
                            link = vids[PlayIndex].Url;
                        }
    
                        // WriteAllText replaces any earlier saved position. For example, a title,
                        // its URL and 754 give a three-line file.
                        File.WriteAllText(last_play, text + Environment.NewLine + link + Environment.NewLine + $"{currentSeconds}");
                    }
                }
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Offers to resume the position saved by OnFormClosing, reading title, URL and seconds
        /// from the first three lines of last_play. The file is deleted once the seconds parse,
        /// whatever the answer, so each save is offered once. On Yes, vids becomes that single item
        /// and PlayUrl starts it at the saved second. A file with fewer than three lines, or with
        /// seconds that do not parse, is left in place, so the offer logic runs again on every
        /// start.
        /// </summary>
        public async void LoadAndContinuePlayback()
        {
            try
            {
                if (!File.Exists(last_play))
                    return;

                string[] lines = File.ReadAllLines(last_play);
                string savedTitle = lines[0];
                string savedUrl= lines[1];
                string savedSecondsStr = lines[2];

                int savedSeconds;
                if (int.TryParse(savedSecondsStr, out savedSeconds))
                {
                    DialogResult result = MessageBox.Show("Найдено сохраненное воспроизведение:\n" + savedTitle + "\n\nПродолжить с сохраненной позиции?", "Продолжить воспроизведение", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    File.Delete(last_play);
                    if (result == DialogResult.Yes)
                    {

                        vids = new List<Vid>();
                        Vid vd = new Vid
                        {
                            Title = savedTitle,
                            Url = savedUrl
                        };
                        vids.Add(vd);
                        // Items are added without clearing the list box, so this item lines up
                        // with vids[0] only when the list box is empty, as it is at startup.
                        listBox1.Items.Add(savedTitle);

                        listBox1.Visible = true;
                        listBox1.Show();
                        listBox1.Focus();
                        listBox1.SelectedIndex = 0;
                        listBox1.SetSelected(0, true);
                        size_form_old();
                        PlayUrl(0, savedSeconds);

                    }
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Shown occurs only the first time a form is displayed, so the resume offer appears over
        /// the visible window once per run.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e)
        {
            LoadAndContinuePlayback();
        }
    }

}
