// Stand-in for the host framework's message window: every tool message and tool exception that is
// created is written to the console with its category and caption, and kept in Reported.
using System;
using System.Collections;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.PCM.Utility.Logging
{
    public enum Category
    {
        ERROR,
        EXTERNAL_INFORMATION,
        LOGICAL_ERROR,
        INTERNAL_ERROR,
        INTERNAL_INFORMATION
    }

    public class PCMToolMessage
    {
        public static readonly ArrayList Reported = ArrayList.Synchronized(new ArrayList());

        public PCMToolMessage(string text, Category category) : this(text, category, "", "")
        {
        }

        public PCMToolMessage(string text, Category category, string source, string caption)
        {
            Report(text, category, caption);
        }

        internal static void Report(string text, Category category, string caption)
        {
            string line = "[" + category + "] " + caption + ": " + text;
            Console.WriteLine(line);
            Reported.Add(line);
        }
    }
}

namespace DRAVEVIO.PCM.Utility.Exceptions
{
    public class PCMToolException : Exception
    {
        public PCMToolException(Exception inner) : this(inner.Message, Category.ERROR)
        {
        }

        public PCMToolException(string message) : this(message, Category.ERROR)
        {
        }

        public PCMToolException(string message, Category category) : base(message)
        {
            PCMToolMessage.Report(message, category, "");
        }
    }
}
