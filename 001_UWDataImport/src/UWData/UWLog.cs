/*
 * Routes info, warning and error messages to whichever delegates the host assigns; a sink left
 * null drops its messages without error.
 */
using System;

namespace UWDataImport.UWData
{
    public static class UWLog
    {
        public static Action<string> InfoSink;

        public static Action<string> WarningSink;

        public static Action<string> ErrorSink;

        public static void Info(string psMessage)
            => InfoSink?.Invoke(psMessage);

        public static void Warning(string psMessage)
            => WarningSink?.Invoke(psMessage);

        public static void Error(string psMessage)
            => ErrorSink?.Invoke(psMessage);
    }
}
