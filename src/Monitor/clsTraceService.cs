/*
 * Appends timestamped trace lines to per-channel text files in the Tracer folder. funcTrace
 * formats each line and writes it to the file chosen by funcGetSource, which creates the file when
 * it is missing. Any error while tracing is swallowed, so tracing never interrupts the caller.
 */
using System;
using System.IO;

namespace Monitor
{
    public class clsTraceService
    {
        /// <summary>
        /// Holds the last resolved path and is overwritten by every funcGetSource call.
        /// </summary>
        private string _FileSource;

        public void funcTrace(Channel pclsChannel, string pSource, string pMessage)
        {
            try
            {
                // Tracing is on whenever Trace_Active holds any non-empty value. A null channel
                // lands in the catch and nothing is written.
                if (String.IsNullOrEmpty(pclsChannel.Trace_Active))
                {
                    return;
                }
                StreamWriter varStreamWriter = new StreamWriter(funcGetSource(pclsChannel), true);
                // Each line is local time, source and message separated by " : ". The file is
                // opened in append mode and closed again for every line.
                varStreamWriter.WriteLine(DateTime.Now + " : " + pSource + " : " + pMessage);
                varStreamWriter.Close();
            }
            catch (Exception varError)
            {
            }
        }

        public void funcTrace(Channel pclsChannel, _clsConstant.enumCategory pCategory, string pMessage)
        {
            funcTrace(pclsChannel, pCategory.ToString(), pMessage);
        }

        /// <summary>
        /// Writes regardless of any channel setting.
        /// </summary>
        public void funcTrace(string pTracerId, string pSource, string pMessage)
        {
            try
            {
                StreamWriter varStreamWriter = new StreamWriter(funcGetSource(pTracerId), true);
                varStreamWriter.WriteLine(DateTime.Now + " : " + pSource + " : " + pMessage);
                varStreamWriter.Close();
            }
            catch (Exception varError)
            {
            }
        }

        public string funcGetSource(Channel pclsChannel)
        {
            try
            {
                clsFileManager varclsFileManager = new clsFileManager();
                _FileSource = varclsFileManager.funcGetFolderPath("Tracer", true);
                // For example, channel ID 42 gives Tracer\42.txt and an empty ID gives the shared
                // Tracer.txt, both before funcFixFilePath is applied.
                if (!String.IsNullOrEmpty(pclsChannel.ID))
                {
                    _FileSource = _FileSource + @"\" + pclsChannel.ID + ".txt";
                }
                else
                {
                    _FileSource = _FileSource + @"\" + "Tracer.txt";
                }
                _FileSource = clsFunction.funcFixFilePath(_FileSource);
                if (!File.Exists(_FileSource))
                {
                    File.CreateText(_FileSource).Close();
                }
                return _FileSource;
            }
            catch
            {
                throw;
            }
        }

        public string funcGetSource(string pTracerId)
        {
            try
            {
                clsFileManager varclsFileManager = new clsFileManager();
                _FileSource = varclsFileManager.funcGetFolderPath("Tracer", true);
                if (!String.IsNullOrEmpty(pTracerId))
                {
                    _FileSource = _FileSource + @"\" + pTracerId + ".txt";
                }
                else
                {
                    _FileSource = _FileSource + @"\" + "Tracer.txt";
                }
                _FileSource = clsFunction.funcFixFilePath(_FileSource);
                if (!File.Exists(_FileSource))
                {
                    File.CreateText(_FileSource).Close();
                }
                return _FileSource;
            }
            catch
            {
                throw;
            }
        }
    }
}
