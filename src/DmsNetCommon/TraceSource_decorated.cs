using System;
using System.Diagnostics;

namespace DmsNetCommon
{
    /// <summary>
    /// Trace source of the connector; every message is decorated with the time and thread it was written on.
    /// </summary>
    public class TraceSource_decorated : TraceSource
    {
        public TraceSource_decorated(string name) : base(name, SourceLevels.All)
        {
        }

        public new void TraceEvent(TraceEventType eventType, int id, string message)
        {
            base.TraceEvent(eventType, id, decorate(message));
        }

        public new void TraceData(TraceEventType eventType, int id, object data)
        {
            base.TraceData(eventType, id, decorate(Convert.ToString(data)));
        }

        private static string decorate(string message)
        {
            return string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, message);
        }
    }
}
