using System.Diagnostics;

namespace Monitor
{
    /// <summary>
    /// The filter clsNetworkTracer puts on each listener of the System.Net trace sources while it
    /// raises them to All: the tracer's own listener gets each source's events at the tracer's
    /// level, any other listener only at the level its source had before, as if nothing changed.
    /// </summary>
    public class clsModifiedTraceFilter : TraceFilter
    {
        private readonly SourceLevels _WebBefore, _Web, _HttpListenerBefore, _HttpListener, _SocketsBefore, _Sockets, _CacheBefore, _Cache;
        private readonly bool _IsTracerListener;

        public clsModifiedTraceFilter(TraceListener pTraceListener,
            SourceLevels pWebBefore, SourceLevels pWeb,
            SourceLevels pHttpListenerBefore, SourceLevels pHttpListener,
            SourceLevels pSocketsBefore, SourceLevels pSockets,
            SourceLevels pCacheBefore, SourceLevels pCache,
            bool pIsTracerListener)
        {
            _WebBefore = pWebBefore; _Web = pWeb;
            _HttpListenerBefore = pHttpListenerBefore; _HttpListener = pHttpListener;
            _SocketsBefore = pSocketsBefore; _Sockets = pSockets;
            _CacheBefore = pCacheBefore; _Cache = pCache;
            _IsTracerListener = pIsTracerListener;
        }

        public override bool ShouldTrace(TraceEventCache cache, string source, TraceEventType eventType, int id, string formatOrMessage, object[] args, object data1, object[] data)
        {
            SourceLevels varLevel;
            switch (source)
            {
                case "System.Net": varLevel = _IsTracerListener ? _Web : _WebBefore; break;
                case "System.Net.HttpListener": varLevel = _IsTracerListener ? _HttpListener : _HttpListenerBefore; break;
                case "System.Net.Sockets": varLevel = _IsTracerListener ? _Sockets : _SocketsBefore; break;
                case "System.Net.Cache": varLevel = _IsTracerListener ? _Cache : _CacheBefore; break;
                // Another source's events are left to the tracer's own listener only.
                default: return _IsTracerListener;
            }
            // Each SourceLevels value holds the bits of the event types it lets through.
            return ((int)varLevel & (int)eventType) != 0;
        }
    }
}
