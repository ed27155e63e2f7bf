/*
 * Switches on the internal System.Net tracing of the .NET Framework through reflection and gathers
 * its output in a file. funcStartTracer reads private static fields of System.Net.Logging and
 * saves the four trace sources' switch levels, the enabled flag and each listener's filter. It
 * then attaches the file listener, raises the levels and wraps the filters in
 * clsModifiedTraceFilter. funcStopTracer undoes those changes, closes the listener, reads the file
 * into the text funcGetContent returns, and opens a new file for the next session. Calls are meant
 * to go construct, start, stop, then read the content.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Net;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

namespace Monitor
{
    /// <summary>
    /// Captures the internal System.Net trace sources into Tracer.txt while active. On stop it
    /// restores every level, listener, filter and the enabled flag it changed. The file listener is
    /// created in the constructor, and funcStopTracer closes it and creates a fresh one.
    /// </summary>
    public class clsNetworkTracer
    {
        /// <summary>
        /// Guards both entry points: a second start, or a stop without a start, returns true and
        /// changes nothing.
        /// </summary>
        private bool _TracerActive = false;
        /// <summary>
        /// Written through _TraceFileListener; both objects are replaced after each stop.
        /// </summary>
        private Stream _TracerFileStream;
        private TraceListener _TraceFileListener;
        /// <summary>
        /// The reflected s_LoggingEnabled field and the value it held when tracing started, which
        /// stop writes back.
        /// </summary>
        private FieldInfo _IsEnabledField;
        private bool _WasEnabled;

        /// <summary>
        /// A one-element array so the listener can be passed to AddRange and Contains; slot 0 is
        /// swapped for the new listener after each stop, so the next start attaches that one.
        /// </summary>
        private TraceListener[] _TraceListenerList = null;

        private System.Diagnostics.TraceSource _WebTraceSource;
        private System.Diagnostics.TraceSource _HttpListenerTraceSource;
        private System.Diagnostics.TraceSource _SocketsTraceSource;
        private System.Diagnostics.TraceSource _CacheTraceSource;

        /// <summary>
        /// Target levels, all set to Verbose at start and handed to each clsModifiedTraceFilter;
        /// the source switches themselves are raised to All.
        /// </summary>
        private SourceLevels _WebTraceSourceLevel,
        _HttpListenerTraceSourceLevel,
        _SocketsTraceSourceLevel,
        _CacheTraceSourceLevel;

        /// <summary>
        /// Switch levels read before any change; stop restores them, and they are also handed to
        /// the filters.
        /// </summary>
        private SourceLevels _WebTraceSourceLevel_Before,
        _HttpListenerTraceSourceLevel_Before,
        _SocketsTraceSourceLevel_Before,
        _CacheTraceSourceLevel_Before;

        /// <summary>
        /// Original Filter of each listener found on any of the four sources. Because the key is
        /// the listener, one shared by several sources is wrapped only once, and its first-seen
        /// original filter is the one restored.
        /// </summary>
        private Dictionary<TraceListener, TraceFilter> _TraceSourceFilters;

        /// <summary>
        /// Changes only these fields; the source switches are set separately.
        /// </summary>
        private void funcSetSourceLevelForAll(SourceLevels pSourceLevels)
        {
            this._WebTraceSourceLevel = pSourceLevels;
            this._HttpListenerTraceSourceLevel = pSourceLevels;
            this._SocketsTraceSourceLevel = pSourceLevels;
            this._CacheTraceSourceLevel = pSourceLevels;
        }

        /// <summary>
        /// Full path of Tracer.txt in the Tracer folder, and the text the last stop read from it
        /// (empty until the first stop).
        /// </summary>
        private string _TracerFileName = string.Empty;
        private string _TracerContent = string.Empty;

        /// <summary>
        /// Deletes any previous Tracer.txt and creates a new one, so each instance starts from an
        /// empty file. Exceptions are swallowed, which leaves the later fields unset.
        /// </summary>
        public clsNetworkTracer()
        {
            try
            {
                _TraceSourceFilters = new Dictionary<TraceListener, TraceFilter>();
                _TraceListenerList = new TraceListener[1];

                clsFileManager varFileManager = new clsFileManager();
                _TracerFileName = varFileManager.funcGetFolderPath("Tracer", true);

                _TracerFileName += "\\Tracer.txt";
                _TracerFileName = clsFunction.funcFixFilePath(_TracerFileName);

                if (File.Exists(_TracerFileName))
                {
                    System.IO.File.Delete(_TracerFileName);
                }

                _TracerFileStream = System.IO.File.Create(_TracerFileName);

                _TraceFileListener = new TextWriterTraceListener(_TracerFileStream);
                // Trace.AutoFlush is a process-wide setting and is not put back on stop.
                Trace.AutoFlush = true;

                _TraceListenerList[0] = _TraceFileListener;
            }
            catch (Exception ex)
            {
            }
        }

        public string funcGetContent()
        {
            return _TracerContent;
        }

        public bool funcStartTracer()
        {
            try
            {
                if (_TracerActive == true)
                {
                    return true;
                }

                funcSetSourceLevelForAll(SourceLevels.Verbose);

                // System.Net.Logging and its s_ fields are internal. If one is missing, GetField
                // returns null, and the resulting exception makes this method return false.
                Type xt = typeof(WebRequest).Assembly.GetType("System.Net.Logging");
                FieldInfo varIsInitializedField = xt.GetField("s_LoggingInitialized",
                 BindingFlags.Static | BindingFlags.NonPublic);
                // If logging is not yet initialised, a WebRequest is created to set it going, and
                // a helper thread polls the flag every 100 ms. Join blocks the caller until the
                // flag turns true, with no time limit.
                if (false == (bool)varIsInitializedField.GetValue(null))
                {
                    WebRequest.Create("http://localhost");
                    Thread t = new Thread(() =>
                    {
                        while (!(bool)varIsInitializedField.GetValue(null))
                        {
                            Thread.Sleep(100);
                        }
                    });
                    t.Start();
                    t.Join();
                }

                _IsEnabledField = xt.GetField("s_LoggingEnabled", BindingFlags.Static | BindingFlags.NonPublic);
                _WebTraceSource = (TraceSource)xt.GetField("s_WebTraceSource", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                _HttpListenerTraceSource = (TraceSource)xt.GetField("s_HttpListenerTraceSource", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                _SocketsTraceSource = (TraceSource)xt.GetField("s_SocketsTraceSource", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                _CacheTraceSource = (TraceSource)xt.GetField("s_CacheTraceSource", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                // Saved before the flag is forced on, so stop can restore the prior value.
                _WasEnabled = (bool)_IsEnabledField.GetValue(null);

                // Read before any switch changes; these are the levels stop puts back.
                _WebTraceSourceLevel_Before = _WebTraceSource.Switch.Level;
                _HttpListenerTraceSourceLevel_Before = _HttpListenerTraceSource.Switch.Level;
                _SocketsTraceSourceLevel_Before = _SocketsTraceSource.Switch.Level;
                _CacheTraceSourceLevel_Before = _CacheTraceSource.Switch.Level;

                // Each source goes through the same three steps. First the file listener is
                // attached, then the switch is raised to All. Finally the filter of every listener
                // on the source, including ones already present, is replaced by a
                // clsModifiedTraceFilter. That filter receives all before and target levels and
                // whether the listener is the file listener. Listeners already in
                // _TraceSourceFilters keep the wrapper installed for an earlier source.
                _WebTraceSource.Listeners.AddRange(_TraceListenerList);
                _WebTraceSource.Switch.Level = SourceLevels.All;
                foreach (System.Diagnostics.TraceListener varTraceListener in _WebTraceSource.Listeners)
                {
                    if (!_TraceSourceFilters.ContainsKey(varTraceListener))
                    {
                        _TraceSourceFilters.Add(varTraceListener, varTraceListener.Filter);
                        varTraceListener.Filter = new clsModifiedTraceFilter(varTraceListener,
                            _WebTraceSourceLevel_Before, _WebTraceSourceLevel,
                            _HttpListenerTraceSourceLevel_Before, _HttpListenerTraceSourceLevel,
                            _SocketsTraceSourceLevel_Before, _SocketsTraceSourceLevel,
                            _CacheTraceSourceLevel_Before, _CacheTraceSourceLevel,
                            _TraceListenerList.Contains(varTraceListener));
                    }
                }

                // The same three steps for the HttpListener source.
                _HttpListenerTraceSource.Listeners.AddRange(_TraceListenerList);
                _HttpListenerTraceSource.Switch.Level = SourceLevels.All;
                foreach (System.Diagnostics.TraceListener varTraceListener in _HttpListenerTraceSource.Listeners)
                {
                    if (!_TraceSourceFilters.ContainsKey(varTraceListener))
                    {
                        _TraceSourceFilters.Add(varTraceListener, varTraceListener.Filter);
                        varTraceListener.Filter = new clsModifiedTraceFilter(varTraceListener,
                            _WebTraceSourceLevel_Before, _WebTraceSourceLevel,
                            _HttpListenerTraceSourceLevel_Before, _HttpListenerTraceSourceLevel,
                            _SocketsTraceSourceLevel_Before, _SocketsTraceSourceLevel,
                            _CacheTraceSourceLevel_Before, _CacheTraceSourceLevel,
                            _TraceListenerList.Contains(varTraceListener));
                    }
                }

                // The same three steps for the Sockets source.
                _SocketsTraceSource.Listeners.AddRange(_TraceListenerList);
                _SocketsTraceSource.Switch.Level = SourceLevels.All;
                foreach (System.Diagnostics.TraceListener varTraceListener in _SocketsTraceSource.Listeners)
                {
                    if (!_TraceSourceFilters.ContainsKey(varTraceListener))
                    {
                        _TraceSourceFilters.Add(varTraceListener, varTraceListener.Filter);
                        varTraceListener.Filter = new clsModifiedTraceFilter(varTraceListener,
                            _WebTraceSourceLevel_Before, _WebTraceSourceLevel,
                            _HttpListenerTraceSourceLevel_Before, _HttpListenerTraceSourceLevel,
                            _SocketsTraceSourceLevel_Before, _SocketsTraceSourceLevel,
                            _CacheTraceSourceLevel_Before, _CacheTraceSourceLevel,
                            _TraceListenerList.Contains(varTraceListener));
                    }
                }

                // The same three steps for the Cache source.
                _CacheTraceSource.Listeners.AddRange(_TraceListenerList);
                _CacheTraceSource.Switch.Level = SourceLevels.All;
                foreach (System.Diagnostics.TraceListener varTraceListener in _CacheTraceSource.Listeners)
                {
                    if (!_TraceSourceFilters.ContainsKey(varTraceListener))
                    {
                        _TraceSourceFilters.Add(varTraceListener, varTraceListener.Filter);
                        varTraceListener.Filter = new clsModifiedTraceFilter(varTraceListener,
                            _WebTraceSourceLevel_Before, _WebTraceSourceLevel,
                            _HttpListenerTraceSourceLevel_Before, _HttpListenerTraceSourceLevel,
                            _SocketsTraceSourceLevel_Before, _SocketsTraceSourceLevel,
                            _CacheTraceSourceLevel_Before, _CacheTraceSourceLevel,
                            _TraceListenerList.Contains(varTraceListener));
                    }
                }

                //This activates the internal field to let it trace...
                _IsEnabledField.SetValue(null, true);


                // Set only after every hook is in place; stop checks this flag before restoring
                // anything.
                _TracerActive = true;
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public bool funcStopTracer()
        {
            try
            {
                if (_TracerActive == false)
                {
                    return true;
                }
                //You need to leave the levels in the original state!!!
                _WebTraceSource.Switch.Level = _WebTraceSourceLevel_Before;
                _HttpListenerTraceSource.Switch.Level = _HttpListenerTraceSourceLevel_Before;
                _SocketsTraceSource.Switch.Level = _SocketsTraceSourceLevel_Before;
                _CacheTraceSource.Switch.Level = _CacheTraceSourceLevel_Before;
                foreach (TraceListener varTraceListener in _TraceListenerList)
                {//We need to remove it and leave the state as before...
                    _WebTraceSource.Listeners.Remove(varTraceListener);
                    _HttpListenerTraceSource.Listeners.Remove(varTraceListener);
                    _SocketsTraceSource.Listeners.Remove(varTraceListener);
                    _CacheTraceSource.Listeners.Remove(varTraceListener);
                }

                // Puts back each listener's original filter, then clears the map so the next start
                // captures the filters afresh.
                foreach (var varTraceFilter in _TraceSourceFilters)
                {
                    varTraceFilter.Key.Filter = varTraceFilter.Value;
                }
                _TraceSourceFilters.Clear();

                // Restored only after the listeners and filters, which leaves the internal flag as
                // it was found.
                _IsEnabledField.SetValue(null, _WasEnabled);

                //Flush the Listener so we can read the content
                _TraceFileListener.Flush();
                // File.Create opened the file without sharing, so the listener must be closed
                // before ReadAllText can open it.
                _TraceFileListener.Close();

                _TracerContent = System.IO.File.ReadAllText(_TracerFileName);

                // Re-creating the file truncates it, so the next session's content holds only what
                // that session traced; slot 0 then points at the new listener for the next start.
                _TracerFileStream = System.IO.File.Create(_TracerFileName);
                _TraceFileListener = new TextWriterTraceListener(_TracerFileStream);
                _TraceListenerList[0] = _TraceFileListener;

                _TracerActive = false;
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
