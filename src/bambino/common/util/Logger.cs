using System;

namespace bambino.common.util
{
    public class Logger
    {
        /// <summary>
        /// Writes the message as one line to standard error.
        /// </summary>
        public static void error(String message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
