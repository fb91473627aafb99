/*
 * Keyboard handling for the query text box of a player that announces its state through SayString,
 * plays audio through the BASS channel handle fx, and loads YouTube content with YoutubeExplode.
 * textBox1_KeyDown handles each function key or shortcut in its own branch and then returns. Enter
 * decides what the typed text means: an empty box opens the local Audio folder, an existing path
 * opens that file or folder, a number sets a shutdown, find mode searches the current results, and
 * anything else becomes a video, channel, playlist or YouTube search. Many mode flags (is_find,
 * is_search, is_history, is_playlist and others) are shared with other handlers, together with the
 * two cancellation token sources. The seek helpers turn percentages or seconds into byte positions
 * on fx, and while a file is still downloading they refuse to jump past the downloaded data. The
 * small async helpers clear a title or a flag after a delay.
 */
namespace Youtube_my
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Forms;
    using System.IO;
    using System.Threading;

    using YoutubeDLSharp;
    using System.Configuration.Install;
    using System.Threading.Tasks;
    using System.Text.RegularExpressions;
    
    using Un4seen.Bass;
    using Un4seen.Bass.AddOn.Fx;
    public partial class Form1 : Form
    {
        /// <summary>
        /// Each recognized key acts and returns at once, so the order of the checks decides which
        /// branch wins. Any exception from a branch is caught at the end of the handler and
        /// announced.
        /// </summary>
        private async void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.F1)
                {
                    SayString("");
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    if (sound == 1) Console.Beep(3000, 50);
                    String ff = "Поле ввода запроса, ";
                    if (is_find) ff += " режим поиска по роликам";
                    SayString(ff) ;
                    return;
                }

                // F11 works only when listBox2 already holds items. It stores curIndex in LIndex,
                // swaps the visible list and selects the first entry of listBox2.
                if (e.KeyCode == Keys.F11 && listBox2.Items.Count != 0)
                {
                     SayString("");
                    LIndex = curIndex;
                    listBox1.Hide();
                    listBox2.Show();
                    listBox2.SelectedIndex = 0;
                    listBox2.Focus();
                    e.Handled = true;
                    if (sound == 1) Console.Beep(3000, 50);
                    return;
                }


                // Playback is stopped and pending loads are cancelled before the playlist is
                // shown, so nothing from the earlier load keeps running.
                if (e.KeyCode == Keys.P && e.Control)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    if (sound == 1) Console.Beep(1000, 100);
                    stop_play();
                    cancelTokens();
                    playlist_show(1);
                    return;
                }

                // Alt+H requires that Ctrl and Shift are not held, so it cannot overlap the Ctrl+H
                // help branch below. Search and playback are cleared even when the history turns
                // out to be empty.
                if (e.KeyCode == Keys.H && e.Alt && !e.Control && !e.Shift)
                {
                    SayString("");
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                    listBox1.Show();
                    listBox1.Focus();
                    clear_search();
                    stop_play();
                    cancelTokens();
                    if (his.Count == 0)
                    {
                        SayString("Нет просмотренных роликов");

                        return;
                    }
                    History_show();
                    return;
                }

                // Ctrl+H opens help only once h_load is set; before that the key falls through the
                // remaining checks.
                if (e.KeyCode == Keys.H && e.Control && h_load) { e.SuppressKeyPress = true; e.Handled = true; Help(1); return; }
                // если клавиша F9 - включен режим настроек выбора устройства вывода звука
                if (e.KeyCode == Keys.F9) {
                    SayString("");
                    if (sound == 1) Console.Beep(3000, 50);
                    SelectDev();
                    return;
                }
                // если клавиша F12 и нет других кнопок - включить и отключить звуки
                if (e.KeyCode == Keys.F12 && !e.Shift && !e.Control && !e.Alt )
                {
                    // sound = 1 means sounds are on; every beep in this handler is guarded by
                    // sound == 1.
                    if (sound == 0)
                    {
                        sound = 1;
                        SayString("звуки включены");
                        Console.Beep(3000, 100);
                        return;
                    }
                    else
                    {
                        sound = 0;
                        SayString("без звуков");
                        return;
                    }
                }



                //  если нажимается ctrl+s  - подавить ввод символа
                if (e.KeyCode == Keys.S && e.Control)
                {
                    SayString("");

                    e.SuppressKeyPress = true;
                    return;
                } //если нажимается ctrl+s
                // esc - выйти из режима поиска в плей-листе
                if (e.KeyData == Keys.Escape)
                {
                    // Escape outside find mode is consumed without any action.
                    if (is_find)
                    {
                        if (sound == 1) Console.Beep(3000, 50);
                        is_find = false;
                        SayString("поиск по роликам отменен");
                        reset_textBox_name();
                        listBox1.Select();
                        listBox1.Focus();
                    }
                    return;
                }



                if (e.KeyData == Keys.Return)
                {
                    SayString("");
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    if (sound == 1) Console.Beep(1000, 50);

                    //Если textBox1 пуст и не режим поиска по роликам, выводить корневую папку



                    if (textBox1.Text == "" & !is_find)
                    {
                        // All mode flags except is_Show_Folder are cleared so later handlers see
                        // folder browsing as the only mode. Browsing starts at index 0 in the
                        // Audio subfolder of down_path.
                        is_Show_Folder = true;
                        is_history = false;
                        is_back = false;
                        is_search = false;
                        is_bookmarks = false;
                        is_AllBookmarks = false;
                        favorite = false;
                        is_playlist = false;
                        index_Show_Folder = 0;
                        Show_Folder_MP3(down_path + "\\Audio",0);
                        return;
                    }

                    //---------------------если подгрузка инструментов----------
                    if (is_load_utils)
                    {
                        // While the helper utilities are updating, Enter only announces the wait
                        // and nothing else is started.
                        SayString("Подождите. Обновляю утилиты.");
                        return;
                    }

                    string shows = textBox1.Text;
                    // Straight quotes and « » are stripped so that a pasted quoted path still
                    // matches Directory.Exists or File.Exists.
                    shows = Regex.Replace(shows, "[\"'«»]", "");
                    // если введен путь файла или папки - открыть в listBox2
                    if (Directory.Exists(shows) || File.Exists(shows))
                    {
                        // If Show_File_or_Folders returns false, the text goes on to the numeric,
                        // find and YouTube checks below.
                        if (Show_File_or_Folders(shows))
                        {
                            return;
                        }
                    }

                    //------ если введено целое + @ - сделать таймер 
                    //------ иначе выключить за n минут
                    //------ если задано 0 -  отменить
                    try
                    {
                        // "0" stops timer1 if it is running and also runs shutdown /a, which
                        // aborts any pending Windows shutdown, including one started by the
                        // minutes branch below.
                        if (textBox1.Text == "0" & !is_find)//если 0 отменить таймер
                        {
                            if (timer1.Enabled)
                            { timer1.Dispose(); SayString("Таймер сна отключен"); }
                            Process.Start("shutdown", "/a");
                            return;
                        }
                        if (!is_find)//число = минуты
                        {
                            // Any text that Convert.ToInt32 accepts is taken as minutes for a
                            // forced shutdown and never reaches the search; "30" gives shutdown /s
                            // /f /t 1800. Text that is not an integer throws and lands in the
                            // catch. In find mode both checks are skipped and nothing is thrown.
                            int ts = Convert.ToInt32(textBox1.Text);
                            Process.Start("shutdown", "/s /f /t " + (ts * 60).ToString());

                            return;
                        }

                    }
                    catch (Exception)
                    {
                        // The "@" form uses the in-app timer instead of shutdown.exe: "@45"
                        // becomes 45 minutes, the message box shows 00:45:00, and timer1.Interval
                        // is 2,700,000 ms. A second request is refused while timer1 is enabled. A
                        // parse failure is swallowed and the text falls through to the search.
                        if (textBox1.Text.Contains("@") && !is_find)//минуты = @number
                        {
                            try
                            {
                                int ts = Convert.ToInt32(Regex.Replace(textBox1.Text, "@", ""));

                                TimeSpan ss = TimeSpan.FromMinutes(ts);
                                if (timer1.Enabled) { SayString("Таймер уже запущен. Для отмены введите 0."); return; }

                                MessageBox.Show("Внимание!\r\nКомпьютер выключится без предупреждения через " + ss.ToString() + "\r\nНе закрывайте Youtube_my, иначе таймер не сработает.\r\nДля запуска таймера нажмите \"OK\"");
                                timer1.Interval = (ts * 1000 * 60);
                                timer1.Start();
                                return;
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }

                    //--------------если режим поиска результата - выполнить поиск----------------
                    if (is_find) //если режим поиска 
                    {
                        // The find position restarts only when the lower-cased text changes, so
                        // pressing Enter again on the same text continues from find_index.
                        if (find_text != textBox1.Text.ToLower()) find_index = 0;
                        find_text = textBox1.Text.ToLower();
                        Search_in_result(find_text);

                        return;
                    }
                    //-------------
                    //если не было найдено ни одного ролика
                    if (no_search)
                    {
                        // When the previous search found nothing, this waits four seconds on the
                        // UI thread, announces the result and starts no new search.
                        Thread.Sleep(4000);
                        SayString("ничего не найдено");
                        return;
                    }

                    //----------------------очищаем таймеры, останавливаем воспроизведение----------
                    clear_search();//очищаем timer
                    stop_play();//останавливаем

                    // State is reset for a fresh query: CIndex -1, every mode flag false, the
                    // default title and list name restored, and the in-results find state cleared.
                    CIndex = -1;
                    favorite = false;
                    is_search = false;
                    is_history = false;
                    is_back = false;
                    is_bookmarks = false;
                    is_Show_Folder = false;
                    is_AllBookmarks = false;

                    is_playlist = false;
                    listBox1.AccessibleName = "Результат поиска";

                    this.Text = "Youtube_my";
                    playlist_on = false;
                    find_index = 0;
                    find_text = "";
                    //----------------------------------------------


                    if (!textBox1.Text.Contains("https://")) textBox1.Text = textBox1.Text + " ";
                    if (YoutubeExplode.Videos.VideoId.TryParse(textBox1.Text).HasValue )
                    {
                        cancelTokens();
                        cancelTokenSource = new CancellationTokenSource();
                        cancelTokenSource1 = new CancellationTokenSource();
                        my_link();

                        return;
                    }

                    if (YoutubeExplode.Channels.ChannelId.TryParse(textBox1.Text).HasValue)
                    {
                        cancelTokens();
                        cancelTokenSource = new CancellationTokenSource();
                        cancelTokenSource1 = new CancellationTokenSource();
                        my_channel(textBox1.Text);

                        return;
                    }

                    if (YoutubeExplode.Playlists.PlaylistId.TryParse(textBox1.Text).HasValue)
                    {
                        cancelTokens();
                        cancelTokenSource = new CancellationTokenSource();
                        cancelTokenSource1 = new CancellationTokenSource();
                        my_playlist(textBox1.Text);
                            return;                       
                    }

                    textBox1.Text = textBox1.Text.Trim();
                    search_text = textBox1.Text;

                    // listBox1 and the counters nn and one_info_count are reset before Search
                    // fills the list again; cancelTokens stops any earlier load first.
                    listBox1.Items.Clear();
                    nn = 0;
                    one_info_count = 0;
                    cancelTokens();
                    Search(search_text);//к поиску
                    return;
                }//enter



                //-------клавиши быстрого доступа к функциям



                //F7 - изменить режим проигрывания до конца
                if (e.KeyCode == Keys.F7)
                {
                    // F7 cycles isRandom 0 → 1 → 2 → 0 and announces one at a time, in a row, or
                    // random.
                    isRandom++;
                    if (isRandom > 2) isRandom = 0;
                    if (isRandom == 0) SayString("по одному");
                    if (isRandom == 1) SayString("подряд");
                    if (isRandom == 2) SayString("случайно");

                    if (sound == 1) Console.Beep(3000, 50);

                    return;
                }

                //F6 - вкл/выкл нормализацию        
                if (e.KeyCode == Keys.F6)
                {
                    SayString("");
                    // is_norm records whether the effect is on. Turning it off removes the norm_fx
                    // handle from fx, and turning it on hands the work to normFX.
                    if (is_norm)
                    {
                        Bass.BASS_ChannelRemoveFX(fx,norm_fx);//убрать эффект
                        is_norm = false;
                        SayString("нормализация выключена");
                    }
                    else
                    {
                        normFX();
                        is_norm = true;
                        SayString("нормализация включена");
                    }
                    
                    if (sound == 1) Console.Beep(3000, 50);

                    return;
                }



                if (e.KeyCode == Keys.F5)//Громкость +
                {
                    // Volume steps up by 50 to at most 500 and then wraps to 50: 450 → 500, 500 →
                    // 50. Here the number is only announced.
                    if (volume >= 500) volume = 50; else volume += 50;

                    SayString(volume.ToString());
                    if (sound == 1) Console.Beep(3000, 50);
                    return;
                }
            }
            catch (Exception ex)
            {
                SayString("Ошибка: " + ex.Message);
            }
        }

        /// <summary>
        /// All text is selected so that typing replaces the last query. curIndex is saved in
        /// LIndex, listBox1's selection is cleared, and if fx is playing it is stopped and is_play
        /// is set to true.
        /// </summary>
        private void textBox1_Enter(object sender, EventArgs e)
        {
            is_textBox = true;
            textBox1.SelectAll();
            if (!is_find) reset_textBox_name();
            LIndex = curIndex;
            listBox1.SelectedIndex = -1;
            // при входе в поле ввода остановить воспроизведение
            if (Bass.BASS_ChannelIsActive(fx) == BASSActive.BASS_ACTIVE_PLAYING)
            {
                Bass.BASS_ChannelStop(fx);
                is_play = true;
            }
        }


        /// <summary>
        /// устанавливает воспроизведение в digit * 10 %
        /// </summary>
        /// <param name="digit"></param>
        public async Task SetPlaybackPosition(int digit)
        {
          // For a file still being downloaded, p is the downloaded share in percent, and a jump
          // beyond that share is ignored.
          int  p = 0;
            //если воспроизведение файла - проверить, сколько загружено, рассчитать  п
            if (is_file)
            {
                if (File.Exists(temp_audio_file))
                {
                    try
                    {
                        long download = new FileInfo(temp_audio_file).Length;
                        // Example: with file_size 10,000,000 and 4,000,000 bytes on disk, p is 40,
                        // so digit 4 is allowed and digit 5 is ignored. A file_size of 0 throws
                        // DivideByZeroException, which is caught and returns. A missing temp file
                        // leaves p at 0, so only digit 0 passes.
                        p = (int)(download * 100 / file_size);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
                if(p < digit * 10)
                {
                    return;
                }
            }
            // BASS returns -1 for the length when it fails, and then nothing is moved. Example:
            // digit 3 on a 1,000,000-byte channel seeks to byte 300,000 and announces "30 %".
            long length = Bass.BASS_ChannelGetLength(fx, BASSMode.BASS_POS_BYTE);
                if (length == -1)
                {
                    return;
                }
                double percent = digit * 0.1;
                long newPos = (long)(length * percent);
                Bass.BASS_ChannelSetPosition(fx, newPos, BASSMode.BASS_POS_BYTE);

              

                SayString((digit * 10).ToString() + " %");
           
            
        }
        /// <summary>
        /// устанавливает воспроизведение +-k раза
        /// </summary>
        /// <param name="k">количество нажатий</param>
        private void PlusPos(int k)
        {
            int p = 0;
            long length = Bass.BASS_ChannelGetLength(fx, BASSMode.BASS_POS_BYTE);
            if (length == -1)
            {
                return;
            }
                long q = Bass.BASS_ChannelGetLength(fx);
                int secs = (int)Bass.BASS_ChannelBytes2Seconds(fx, q);
                // q becomes the decoded bytes per second of playback; 10,584,000 bytes over 60 s
                // gives 176,400.
                q = q / secs;//величина 1 секунды
            if (is_file)
            {
                long download =0;
                // tt is the stream's current read position in the file, download is the number of
                // bytes on disk, and p is file bytes per second from file_size. The seek happens
                // only if the download reaches more than k+5 seconds past tt. Example: file_size
                // 960,000 over 60 s gives p = 16,000, so k = 10 needs download > tt + 240,000.
                // Otherwise nothing happens, and a missing temp file leaves download at 0.
                long tt = Bass.BASS_StreamGetFilePosition(fx, BASSStreamFilePosition.BASS_FILEPOS_CURRENT);
                if (File.Exists(temp_audio_file))
                {
                    try
                    {
                        download = new FileInfo(temp_audio_file).Length;

                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
                p = (int)file_size / secs;
                if(download >  tt + (k+5)*p)
                Bass.BASS_ChannelSetPosition(fx, Bass.BASS_ChannelGetPosition(fx) + q * k, BASSMode.BASS_POS_DECODE);
               }
            else Bass.BASS_ChannelSetPosition(fx, Bass.BASS_ChannelGetPosition(fx) + q * k, BASSMode.BASS_POS_DECODE);
        }

        private void MinusPos(int k)
        {
            // Uses the same bytes-per-second figure as PlusPos to go back k seconds and stores the
            // result in the shared pos field. Example: 5 s at 176,400 B/s moves back 882,000
            // bytes, and a position earlier than that lands at 0.
            long p = Bass.BASS_ChannelGetLength(fx);
            int secs = (int)Bass.BASS_ChannelBytes2Seconds(fx, p);
            p = p / secs;//величина 1 секунды
            pos= Bass.BASS_ChannelGetPosition(fx) - p * k;
            if (pos < 0) pos = 0;
            Bass.BASS_ChannelSetPosition(fx, pos, BASSMode.BASS_POS_DECODE);
        }

        /// <summary>
        /// удаление текста из массива последних
        /// введеных текстов для голосового доступа
        /// p - 0 - аудиовоспроизведение, != 0  - видеовоспроизведение
        /// </summary>
        /// <param name="t"></param>
        private async void clear_tit(string t, int p)
        {
            // The delay runs on a thread-pool thread, and the method is async void, so the caller
            // returns at once and cannot await the removal.
            await Task.Run(() =>
            {
                // Titles stay in last_titles for 30 s during video playback and 2 s during audio
                // before removal, so a repeated title within that window can be recognized.
                if (p != 0)
                    Thread.Sleep(30000);
                else
                    Thread.Sleep(2000);
                // List.Remove deletes only the first matching entry, so a title added twice needs
                // two calls.
                last_titles.Remove(t);
            });
        }

        //--------------------------------------
        // для F3
        private async void F3_Control_clear()
        {
            // F3Control stays true for about 250 ms on a thread-pool thread and then goes back to
            // false, without blocking the caller.
            await Task.Run(() =>
            {
                F3Control = true;
                Thread.Sleep(250);
                F3Control = false;
            });
        }

        //-------------------------
        // для F4
        private async void F4_Control_clear()
        {
            // Same 250 ms window as F3_Control_clear, applied to F4Control.
            await Task.Run(() =>
            {
                F4Control = true;
                Thread.Sleep(250);
                F4Control = false;
            });
        }
    }
}
