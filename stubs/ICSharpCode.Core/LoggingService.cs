// Stands in for SharpDevelop's ICSharpCode.Core logging: writes the level and the message to standard error.
using System;

namespace ICSharpCode.Core
{
    public static class LoggingService
    {
        public static void Error(object message)
        {
            Console.Error.WriteLine("ERROR " + message);
        }

        public static void Debug(object message)
        {
            Console.Error.WriteLine("DEBUG " + message);
        }
    }
}
