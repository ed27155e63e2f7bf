/*
 * Decides at startup whether this process should keep running when another copy of the same
 * executable may already be running. funcCheckInstances tests the mutex and finds sibling
 * processes through funcGetProcesses. It then tries to bring a sibling's window forward with
 * SetForegroundWindow and a registered OPEN_WINDOW message, waiting two seconds after each
 * attempt. If a sibling reaches the foreground, the caller is told to close; otherwise the
 * siblings are closed or killed and the caller is told to open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace Monitor {
    public class clsWindowsHelper {
        private const Int32 HWND_BROADCAST = 0xffff;
        /// <summary>
        /// RegisterWindowMessage returns the same id for the same string in every process, so all
        /// instances agree on this message number.
        /// </summary>
        public static readonly int WM_OPEN_WINDOW = RegisterWindowMessage("OPEN_WINDOW");
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("User32.dll")]
        public static extern Int32 SendMessage(int hWnd, int Msg, int wParam, int lParam);

        [DllImport("User32.dll")]
        public static extern Int32 PostMessage(int hWnd, int Msg, int wParam, int lParam);

        [DllImport("User32.dll")]
        public static extern bool SetForegroundWindow(int hWnd);

        [DllImport("user32.dll")]
        private static extern int RegisterWindowMessage(string lpString);

        public enum enReturn {
            enCloseApplication = 1,
            enOpenApplication = 2
        }

        public IntPtr funcGetForegroundWindow() {
            return GetForegroundWindow();
        }
        public bool bringAppToFront(int hWnd) {
            return SetForegroundWindow(hWnd);
        }

        /// <summary>
        /// Posts to HWND_BROADCAST, which reaches the top-level windows of every process, so the
        /// running instance can be reached without knowing its window.
        /// </summary>
        public void funcShowInstance() {
            PostMessage(HWND_BROADCAST, WM_OPEN_WINDOW, 0, 0);
        }

        public void funcShowInstance(int hWnd) {
            PostMessage(hWnd, WM_OPEN_WINDOW, 0, 0);
        }

        /// <summary>
        /// Returns other processes with the same process name whose main module path equals the
        /// current one (case-sensitive Equals), excluding the current process by Id; a process
        /// whose MainModule cannot be read is skipped.
        /// </summary>
        public List<Process> funcGetProcesses(Process pCurrent) {
            var retorno = new List<Process>();
            try {
                foreach (var process in Process.GetProcessesByName(pCurrent.ProcessName)) {
                    if (process.Id != pCurrent.Id) {
                        try {
                            if (!pCurrent.MainModule.FileName.Equals(process.MainModule.FileName)) continue;
                        } catch {
                            continue;
                        }
                        retorno.Add(process);
                    }
                }
            } catch {
                throw;
            }
            return retorno;
        }

        public enReturn funcCheckInstances(Process pCurrent, Mutex pMutex, bool pLaunchedViaStartup) {
            bool mutexCreated = false;
            bool isCurentProcessIsActive = false;
            try {
                // A zero timeout makes this a non-blocking test: false means the mutex was not
                // acquired here, and any exception leaves the flag false.
                if (!pMutex.WaitOne(TimeSpan.Zero, true)) {
                    mutexCreated = true;
                }
            } catch {
            }
            // A second copy started via startup exits quietly instead of stealing focus.
            if (mutexCreated && pLaunchedViaStartup) {
                return enReturn.enCloseApplication;
            }
            var retVal = new List<Process>();
            retVal = funcGetProcesses(pCurrent);
            if ((retVal.Count > 0) && pLaunchedViaStartup) {
                return enReturn.enCloseApplication;
            }
            // The broadcast is sent only when the mutex was not acquired; the two-second sleep
            // gives the owner time to react before the foreground checks.
            if (mutexCreated) {
                funcShowInstance();
                System.Threading.Thread.Sleep(2000);
            }
            IntPtr hWnd;
            foreach (var process in retVal) {
                // Set for every sibling found, so even with the mutex acquired here, a single
                // sibling rules out the early enOpenApplication return below.
                mutexCreated = true;
                // There are three escalating attempts per sibling, each checked by comparing the
                // foreground window with its MainWindowHandle: already in front, then
                // SetForegroundWindow, then a direct OPEN_WINDOW post.
                hWnd = funcGetForegroundWindow();
                if (hWnd.Equals(process.MainWindowHandle)) {
                    // janela instanciada da aplicação
                    // aparece na frente de todas as janelas
                    isCurentProcessIsActive = true;
                    break;
                }
                bringAppToFront(process.MainWindowHandle.ToInt32());
                System.Threading.Thread.Sleep(2000);
                hWnd = funcGetForegroundWindow();
                if (hWnd.Equals(process.MainWindowHandle)) {
                    // não estava na frente, mas agora está
                    isCurentProcessIsActive = true;
                    break;
                }
                funcShowInstance(process.MainWindowHandle.ToInt32());
                System.Threading.Thread.Sleep(2000);
                hWnd = funcGetForegroundWindow();
                if (hWnd.Equals(process.MainWindowHandle)) {
                    // não estava na frente, mas agora está
                    isCurentProcessIsActive = true;
                    break;
                }
            }
            // False here only when the mutex was acquired and no sibling exists.
            if (!mutexCreated) {
                return enReturn.enOpenApplication;
            }
            if (isCurentProcessIsActive) {
                return enReturn.enCloseApplication;
            }

            // No sibling came forward, so each is asked to close, with errors ignored; the list is
            // read again before killing so that processes that already exited are no longer
            // included.
            retVal = funcGetProcesses(pCurrent);
            foreach (var process in retVal) {
                try {
                    process.CloseMainWindow();
                } catch {
                }
            }
            retVal = funcGetProcesses(pCurrent);
            foreach (var process in retVal) {
                try {
                    process.Kill();
                } catch {
                }
            }
            return enReturn.enOpenApplication;
        }
    }
}
