// Stand-in for the Kochava tracker: writes the push token it is given to the console log.
using System;

namespace Com.Kochava.Base
{
    public static class Tracker
    {
        public static void AddPushToken(string token) => Console.Error.WriteLine($"[kochava] push token {token}");
    }
}
