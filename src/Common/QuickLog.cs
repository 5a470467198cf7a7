using System;
using System.IO;

namespace SMSPanel.Common
{
    public static class QuickLog
    {
        private static readonly object _lock = new object();

        public static void Log(string title, string message)
        {
            var line = DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss") + " " + title + " " + message + Environment.NewLine;
            // The lock orders appends only among threads of this process; the file sits in the
            // app's base directory.
            lock (_lock)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"QuickLog.log"), line);
            }
        }
    }
}
