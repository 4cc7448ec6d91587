// Stand-in for the Enterprise Library Logging Application Block, which no package registry
// serves here. It holds only the members the program calls: each entry is appended, with its
// time and category, to trace.log beside the running program.
using System;
using System.IO;
using System.Text;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public static class Logger
    {
        private static readonly object sync = new object();

        public static void Write(object message)
        {
            Write(message, "General");
        }

        public static void Write(object message, string category)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "trace.log");
            string entry = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff}\t{1}\t{2}{3}",
                DateTime.Now, category, message, Environment.NewLine);
            lock (sync)
            {
                File.AppendAllText(path, entry, new UTF8Encoding(false));
            }
        }
    }
}
