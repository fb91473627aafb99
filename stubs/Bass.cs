// Stand-in for the audio library (Bass.Net with its FX add-on) and the sound device. No device plays
// here: a stream's length comes from the real file (ffprobe), its position runs with the clock while
// it plays, and the end syncs fire when the position reaches the length. Only the members the
// program calls are here; errors are given as the library gives them (0 handles, -1 lengths).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Un4seen.Bass
{
    public enum BASSInit { BASS_DEVICE_DEFAULT = 0 }
    public enum BASSFlag { BASS_DEFAULT = 0 }
    public enum BASSActive { BASS_ACTIVE_STOPPED = 0, BASS_ACTIVE_PLAYING = 1, BASS_ACTIVE_STALLED = 2, BASS_ACTIVE_PAUSED = 3 }
    public enum BASSMode { BASS_POS_BYTE = 0, BASS_POS_DECODE = 0x10000000 }
    public enum BASSStreamFilePosition { BASS_FILEPOS_CURRENT = 0 }
    public enum BASSAttribute { BASS_ATTRIB_VOL = 2 }
    public enum BASSSync { BASS_SYNC_END = 2 }
    public enum BASSFXType { BASS_FX_BFX_COMPRESSOR2 = 0x10011 }
    public delegate void SYNCPROC(int handle, int channel, int data, IntPtr user);

    public class BASS_DEVICEINFO
    {
        public string name;
    }

    public static class Bass
    {
        class Channel
        {
            public string File;
            public long Length, BytesPerSecond, Position;
            public DateTime Started;
            public BASSActive State;
            public float Volume = 1;
            public int Device;
            public Dictionary<int, object> Effects = new Dictionary<int, object>();
            public List<SYNCPROC> EndSyncs = new List<SYNCPROC>();

            public long Now()
            {
                long p = Position;
                if (State == BASSActive.BASS_ACTIVE_PLAYING)
                    p += (long)((DateTime.Now - Started).TotalSeconds * BytesPerSecond);
                return Math.Min(p, Length);
            }
        }

        static readonly object sync = new object();
        static readonly Dictionary<int, Channel> channels = new Dictionary<int, Channel>();
        static readonly HashSet<int> initialized = new HashSet<int>();
        static int next = 0x10000, device = 1;
        static readonly Timer clock = new Timer(Tick, null, 50, 50);

        static readonly BASS_DEVICEINFO[] devices = { new BASS_DEVICEINFO { name = "No sound" }, new BASS_DEVICEINFO { name = "Default" } };
        static readonly BASS_DEVICEINFO[] recordDevices = { new BASS_DEVICEINFO { name = "Default" } };

        static void Tick(object state)
        {
            var ended = new List<KeyValuePair<int, Channel>>();
            lock (sync)
            {
                foreach (var c in channels)
                    if (c.Value.State == BASSActive.BASS_ACTIVE_PLAYING && c.Value.Now() >= c.Value.Length)
                    {
                        c.Value.Position = c.Value.Length;
                        c.Value.State = BASSActive.BASS_ACTIVE_STOPPED;
                        ended.Add(c);
                    }
            }
            foreach (var c in ended)
                foreach (var proc in c.Value.EndSyncs.ToArray())
                    proc(1, c.Key, 0, IntPtr.Zero);
        }

        static Channel Get(int handle)
        {
            lock (sync) { channels.TryGetValue(handle, out Channel c); return c; }
        }

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            if (device < 0) device = 1;
            if (device >= devices.Length) return false;
            lock (sync) { Bass.device = device; return initialized.Add(device); }
        }

        public static bool BASS_SetDevice(int device)
        {
            lock (sync) { if (!initialized.Contains(device)) return false; Bass.device = device; return true; }
        }

        public static BASS_DEVICEINFO[] BASS_GetDeviceInfos() { return devices; }

        public static BASS_DEVICEINFO[] BASS_RecordGetDeviceInfos() { return recordDevices; }

        public static bool BASS_RecordInit(int device) { return device >= -1 && device < recordDevices.Length; }

        public static bool BASS_ChannelSetDevice(int handle, int device)
        {
            Channel c = Get(handle);
            if (c == null || !initialized.Contains(device)) return false;
            c.Device = device;
            return true;
        }

        /// <summary>Reads duration, sample rate and channels of the file's first audio stream with ffprobe.</summary>
        public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags)
        {
            // Offset, length and flags are ignored here, unlike Bass, which opens only the given
            // part of the file and applies the flags; the channel always spans the whole file.
            file = Path.GetFullPath(file);
            double seconds = -1; long rate = 0, chans = 0;
            try
            {
                var info = new ProcessStartInfo("ffprobe", "-v error -select_streams a:0 -show_entries format=duration:stream=sample_rate,channels -of default=nw=1 \"" + file + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                using (var p = Process.Start(info))
                {
                    foreach (string line in p.StandardOutput.ReadToEnd().Split('\n'))
                    {
                        string[] kv = line.Trim().Split('=');
                        if (kv.Length != 2) continue;
                        if (kv[0] == "duration") double.TryParse(kv[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds);
                        if (kv[0] == "sample_rate") long.TryParse(kv[1], out rate);
                        if (kv[0] == "channels") long.TryParse(kv[1], out chans);
                    }
                    p.WaitForExit();
                }
            }
            catch (Exception) { return 0; }
            if (seconds <= 0 || rate <= 0 || chans <= 0) return 0;
            var c = new Channel { File = file, BytesPerSecond = rate * chans * 2, Device = device };
            c.Length = (long)(seconds * c.BytesPerSecond);
            lock (sync) { channels[++next] = c; return next; }
        }

        public static bool BASS_StreamFree(int handle)
        {
            lock (sync) return channels.Remove(handle);
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            Channel c = Get(handle);
            if (c == null) return false;
            lock (sync)
            {
                if (restart) c.Position = 0;
                if (c.State != BASSActive.BASS_ACTIVE_PLAYING) { c.Started = DateTime.Now; c.State = BASSActive.BASS_ACTIVE_PLAYING; }
            }
            return true;
        }

        static bool Halt(int handle, BASSActive state)
        {
            Channel c = Get(handle);
            if (c == null) return false;
            lock (sync) { c.Position = c.Now(); c.State = state; }
            return true;
        }

        public static bool BASS_ChannelPause(int handle) { return Halt(handle, BASSActive.BASS_ACTIVE_PAUSED); }

        public static bool BASS_ChannelStop(int handle) { return Halt(handle, BASSActive.BASS_ACTIVE_STOPPED); }

        public static BASSActive BASS_ChannelIsActive(int handle)
        {
            Channel c = Get(handle);
            return c == null ? BASSActive.BASS_ACTIVE_STOPPED : c.State;
        }

        public static long BASS_ChannelGetLength(int handle, BASSMode mode = BASSMode.BASS_POS_BYTE)
        {
            Channel c = Get(handle);
            return c == null ? -1 : c.Length;
        }

        public static long BASS_ChannelGetPosition(int handle, BASSMode mode = BASSMode.BASS_POS_BYTE)
        {
            Channel c = Get(handle);
            if (c == null) return -1;
            lock (sync) return c.Now();
        }

        public static bool BASS_ChannelSetPosition(int handle, long pos, BASSMode mode = BASSMode.BASS_POS_BYTE)
        {
            Channel c = Get(handle);
            if (c == null || pos < 0 || pos > c.Length) return false;
            lock (sync) { c.Position = pos; c.Started = DateTime.Now; }
            return true;
        }

        public static double BASS_ChannelBytes2Seconds(int handle, long pos)
        {
            Channel c = Get(handle);
            if (c == null || pos < 0) return -1;
            return (double)pos / c.BytesPerSecond;
        }

        public static long BASS_ChannelSeconds2Bytes(int handle, double pos)
        {
            Channel c = Get(handle);
            if (c == null || pos < 0) return -1;
            return (long)(pos * c.BytesPerSecond);
        }

        /// <summary>The share of the file on disk that matches the playing position.</summary>
        public static long BASS_StreamGetFilePosition(int handle, BASSStreamFilePosition mode)
        {
            // The mode is ignored, and the value is the file size scaled by position over length
            // rather than the bytes Bass has actually read from the file.
            Channel c = Get(handle);
            if (c == null) return -1;
            try { return (long)(new FileInfo(c.File).Length * ((double)BASS_ChannelGetPosition(handle) / c.Length)); }
            catch (Exception) { return -1; }
        }

        /// <summary>
        /// Any attribute is stored as the volume, and nothing is played with it; Bass sets
        /// whichever attribute is named.
        /// </summary>
        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            Channel c = Get(handle);
            if (c == null) return false;
            c.Volume = value;
            return true;
        }

        /// <summary>
        /// The priority is ignored, and the effect only records its type and later its parameters;
        /// nothing changes the sound.
        /// </summary>
        public static int BASS_ChannelSetFX(int handle, BASSFXType type, int priority)
        {
            Channel c = Get(handle);
            if (c == null) return 0;
            lock (sync) { c.Effects[++next] = type; return next; }
        }

        public static bool BASS_ChannelRemoveFX(int handle, int fx)
        {
            Channel c = Get(handle);
            lock (sync) return c != null && c.Effects.Remove(fx);
        }

        public static bool BASS_FXSetParameters(int fx, object parameters)
        {
            lock (sync)
                foreach (var c in channels.Values)
                    if (c.Effects.ContainsKey(fx)) { c.Effects[fx] = parameters; return true; }
            return false;
        }

        /// <summary>
        /// Type and param are ignored, so every sync becomes an end sync, and the handle returned
        /// is always 1, where Bass supports many sync types and gives each sync its own handle.
        /// </summary>
        public static int BASS_ChannelSetSync(int handle, BASSSync type, long param, SYNCPROC proc, IntPtr user)
        {
            Channel c = Get(handle);
            if (c == null) return 0;
            lock (sync) c.EndSyncs.Add(proc);
            return 1;
        }
    }
}

namespace Un4seen.Bass.AddOn.Fx
{
    /// <summary>Parameters of the compressor effect that normalizes the volume.</summary>
    public class BASS_BFX_COMPRESSOR2
    {
        public float fGain, fThreshold, fRatio, fAttack, fRelease;
    }
}
