/*
 * Writes ESB trace events to the trace listeners under the category ESB, with the event type and
 * id before the formatted text.
 */
using System;
using System.Diagnostics;

namespace ESB
{
    public static class EsbTrace
    {
        public static void Event(TraceEventType eventType, int id, string format, params object[] args)
        {
            string text = args == null || args.Length == 0 ? format : String.Format(format, args);
            Trace.WriteLine(String.Format("{0} {1}: {2}", eventType, id, text), "ESB");
        }
    }

    /// <summary>
    /// Event ids of the ESB trace
    /// </summary>
    public static class TraceCode
    {
        public const int Subscribe = 1;
    }
}
