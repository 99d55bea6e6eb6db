using System;

namespace DRAVEVIO.Robotics.Paint.Logging
{
    /// <summary>
    /// The library's log: every message is one line on standard error.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// How serious a logged message is.
        /// </summary>
        public enum Severity
        {
            Verbose,
            Information,
            Warning,
            Error
        }

        /// <summary>
        /// Writes a message with its severity.
        /// </summary>
        /// <param name="severity">The severity of the message.</param>
        /// <param name="message">The text to log.</param>
        public static void Msg(Severity severity, string message)
        {
            Console.Error.WriteLine(severity + ": " + message);
        }

        /// <summary>
        /// Writes an exception's type and message as an error.
        /// </summary>
        /// <param name="exception">The exception to log.</param>
        public static void Exception(Exception exception)
        {
            Msg(Severity.Error, exception.GetType().Name + ": " + exception.Message);
        }
    }
}
