using System;

namespace SharedGenericComponents
{
    /// <summary>
    /// Messages for the person who typed the command: on the console, errors to stderr.
    /// </summary>
    public class CommandlineLogger
    {
        public static CommandlineLogger create()
        {
            return new CommandlineLogger();
        }

        private CommandlineLogger()
        {
        }

        public void logError(string message)
        {
            Console.Error.WriteLine(message);
        }

        public void logInfo(string message)
        {
            Console.WriteLine(message);
        }
    }
}
