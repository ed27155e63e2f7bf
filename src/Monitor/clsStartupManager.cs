/*
 * Registers, checks and removes a Run-key value named MonitorDFe, which starts the running
 * assembly with a /startup argument at logon. Every public method opens the key through
 * funcGetRegisterKey. That method chooses the machine-wide or the per-user hive from administrator
 * membership, and falls back to creating the per-user key. The public methods swallow all
 * exceptions, so callers never see a failure, and HasAutoStartup is the only way to learn whether
 * registration took effect.
 */
using Microsoft.Win32;
using System;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Forms;

namespace Monitor
{
    public class clsStartUpManager
    {
        const string _RegtrPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        public static void AddApplicationToStartup()
        {
            try
            {
                // The path is quoted so a location with spaces stays one argument. HasAutoStartup
                // builds the same string, and the stored value must equal it exactly for that
                // method to report true.
                string rSta = @"""" + Assembly.GetExecutingAssembly().Location + @""" /startup";

                RegistryKey regKey = funcGetRegisterKey(_RegtrPath);
                if (regKey == null)
                {
                    return;
                }

                object rSta_Value = regKey.GetValue("MonitorDFe");
                if (rSta_Value == null)
                {
                    regKey.SetValue("MonitorDFe", rSta);
                }
                else
                {
                    // Rewrites the value only when the stored command differs, for example after
                    // the executable has moved.
                    if (!rSta_Value.Equals(rSta))
                    {
                        regKey.SetValue("MonitorDFe", rSta);
                    }
                }
            }
            catch
            {
            }
        }
        public static bool HasAutoStartup()
        {
            try
            {
                string rSta = @"""" + Assembly.GetExecutingAssembly().Location + @""" /startup";

                RegistryKey regKey = funcGetRegisterKey(_RegtrPath);
                if (regKey == null)
                {
                    return false;
                }

                object rSta_Value = regKey.GetValue("MonitorDFe");

                if (rSta_Value == null)
                {
                    return false;
                }

                // A value that points at another location counts as not registered.
                if (rSta_Value.Equals(rSta))
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }
        private static RegistryKey funcGetRegisterKey(string pRegisterPath)
        {
            RegistryKey regKey = null;

            try
            {
                // Administrators write under LocalMachine, where the entry applies to every user;
                // other users can only reach their own hive.
                if (IsUserAdministrator())
                {
                    regKey = Registry.LocalMachine.OpenSubKey(pRegisterPath, true);
                }
                else
                {
                    regKey = Registry.CurrentUser.OpenSubKey(pRegisterPath, true);
                }
            }
            catch
            {
                regKey = null;
            }

            if (regKey != null)
            {//The branch I wanted was found.
                return regKey;
            }

            //I failed with LocalMachine, let's try with CurrentUser (created when missing, as in Mono's emulated registry).
            try
            {
                // CreateSubKey opens the key if it exists or creates it, and returns it writable.
                // This covers both a failed open and an open that returned null.
                regKey = Registry.CurrentUser.CreateSubKey(pRegisterPath);
            }
            catch
            {
                regKey = null;
            }

            return regKey;
        }
        public static void RemoveApplicationFromStartup()
        {
            try
            {
                RegistryKey regKey = funcGetRegisterKey(_RegtrPath);
                if (regKey == null)
                {
                    return;
                }

                // Passing false means an absent value is not treated as an error.
                regKey.DeleteValue("MonitorDFe", false);
            }
            catch
            {
            }
        }
        private static bool IsUserAdministrator()
        {
            try
            {
                WindowsIdentity id = WindowsIdentity.GetCurrent();
                WindowsPrincipal princ = new WindowsPrincipal(id);

                // The role check is done on the token of the current process.
                return princ.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException ex1)
            {
                return false;
            }
            catch (Exception ex2)
            {
                return false;
            }
        }

    }
}
