// Stand-in for the screen reader library (Tolk). The screen reader is a host program that can't run
// here: every spoken text is written as one line to standard output instead.
using System;

namespace DavyKager
{
    public static class Tolk
    {
        public static void Load() { }

        public static bool Output(string str, bool interrupt = false)
        {
            Console.WriteLine(str);
            return true;
        }

        public static bool Silence() { return true; }
    }
}
