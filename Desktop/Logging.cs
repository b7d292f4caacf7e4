/*
 * Sends log lines and non-fatal error reports from the whole app through one static class. Every
 * level method forwards to ApplicationBridge.Log with the caller's member name, file path and line
 * number, which the compiler fills in at each call site. The Exception overloads also log the
 * exception's full text at Error level and pass it to a fire-and-forget method that reports it to
 * HockeyApp. A plain exception is wrapped in NonFatalException first. A failed report only writes
 * an Error line, so reporting never loops back into itself.
 */
using System;
using HockeyApp;
using HockeyApp.Internal;

namespace Desktop
{
    class Logging
    {
        public enum Level
        {
            Data,
            Info,
            Warn,
            Error,
            NoCommit,
        }

        /// <summary>
        /// Marks an exception as reported but not fatal. Its message is null, so the wrapped
        /// exception is reachable only through InnerException.
        /// </summary>
        public class NonFatalException : Exception
        {
            public NonFatalException(Exception inner) : base(null, inner) { }
        }

        /// <summary>
        /// Callers pass only the message. The compiler fills in the three attributed parameters,
        /// and passing them explicitly would replace the real call site.
        /// </summary>
        public static void Info(string message, 
            [System.Runtime.CompilerServices.CallerMemberName] string functionName = "",
            [System.Runtime.CompilerServices.CallerFilePath] string filePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            ApplicationBridge.Log(Level.Info, filePath, lineNumber, functionName, message);
        }

        public static void Warn(string message,
            [System.Runtime.CompilerServices.CallerMemberName] string functionName = "",
            [System.Runtime.CompilerServices.CallerFilePath] string filePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            ApplicationBridge.Log(Level.Warn, filePath, lineNumber, functionName, message);
        }

        public static void Error(string message,
            [System.Runtime.CompilerServices.CallerMemberName] string functionName = "",
            [System.Runtime.CompilerServices.CallerFilePath] string filePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            ApplicationBridge.Log(Level.Error, filePath, lineNumber, functionName, message);
        }

        public static void Data(string message,
           [System.Runtime.CompilerServices.CallerMemberName] string functionName = "",
           [System.Runtime.CompilerServices.CallerFilePath] string filePath = "",
           [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            ApplicationBridge.Log(Level.Data, filePath, lineNumber, functionName, message);
        }

        /// <summary>
        /// Log a message that will not be written to disk.
        /// </summary>
        public static void NoCommit(string message,
            [System.Runtime.CompilerServices.CallerMemberName] string functionName = "",
            [System.Runtime.CompilerServices.CallerFilePath] string filePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            ApplicationBridge.Log(Level.NoCommit, filePath, lineNumber, functionName, message);
        }

        public static void Exception(Exception e,
            [System.Runtime.CompilerServices.CallerMemberName] string functionName = "",
            [System.Runtime.CompilerServices.CallerFilePath] string filePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            // Wrapping here means the log text, built from the wrapper's ToString, also contains
            // the inner exception and its stack trace.
            e = new NonFatalException(e);

            ApplicationBridge.Log(Level.Error, filePath, lineNumber, functionName, "Exception: " + e);

            ReportExceptionAsync(e);
        }

        /// <summary>
        /// Report a NonFatalException explicitly.
        /// </summary>
        public static void Exception(NonFatalException e,
            [System.Runtime.CompilerServices.CallerMemberName] string functionName = "",
            [System.Runtime.CompilerServices.CallerFilePath] string filePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            // An argument already typed as NonFatalException binds to this overload, so it is
            // reported as is and not wrapped twice.
            ApplicationBridge.Log(Level.Error, filePath, lineNumber, functionName, "Exception: " + e);

            ReportExceptionAsync(e);
        }

        /// <summary>
        /// Because this is async void, the caller returns before the report is sent, and nothing
        /// awaits or observes this work.
        /// </summary>
        private static async void ReportExceptionAsync(Exception e)
        {
            try
            {
                // The cast to the internal interface reaches HandleExceptionAsync, which records
                // the exception. The next call then sends the stored crashes with ignoreDefer set.
                await ((IHockeyClientInternal)HockeyClient.Current).HandleExceptionAsync(e);
                await HockeyClient.Current.SendCrashesAsync(ignoreDefer: true);
            }
            catch (Exception)
            {
                // Forget it.
                Error("Could not report exception to HockeyApp.");
            }
        }
    }
}
