// Stand-in for Mono.Android's Android.Util.Log (the namespace is imported by the project; Log writes to standard error).
using System;

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            Console.Error.WriteLine($"D/{tag}: {msg}");
            return 0;
        }
    }
}
