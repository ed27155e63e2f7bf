/*
 * Builds proxy settings for three kinds of client, the .NET web stack, FluentFTP and Limilabs,
 * from the stored Configuration, which each method loads anew through clsDataConfig. An empty
 * ProxyAddress means the Windows system proxy for web requests and no proxy for Limilabs.
 * Otherwise the address, port and optional credentials come from the configuration.
 */
#define Debug

using System;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;


namespace Monitor
{
    public static class clsWebProxy
    {
        public static System.Net.IWebProxy funcGetWebProxy()
        {
            Configuration ConfigModel = new clsDataConfig().funcGetItemByKey();
            if (string.IsNullOrEmpty(ConfigModel.ProxyAddress))
            {
                System.Net.IWebProxy DefaultProxy = System.Net.WebRequest.GetSystemWebProxy();
                // Requests through an authenticating system proxy then use the logged-on Windows
                // user's credentials.
                DefaultProxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                return DefaultProxy;
            }
            else
            {
                System.Net.WebProxy MyProxy = new System.Net.WebProxy();
                int ProxyPort;

                try
                {
                    // Convert.ToInt32 returns 0 for a null string and throws for text such as ""
                    // or "80a", which the catch also turns into 0.
                    ProxyPort = Convert.ToInt32(ConfigModel.ProxyPort);
                }
                catch
                {
                    ProxyPort = 0;
                }

                if (!string.IsNullOrEmpty(ConfigModel.ProxyAddress))
                {
                    MyProxy = new System.Net.WebProxy(ConfigModel.ProxyAddress, ProxyPort);
                }
                else
                {
                    MyProxy.UseDefaultCredentials = true;
                }

                // Any non-empty NotforLocal sends local addresses through the proxy too; empty
                // keeps them direct.
                if (!string.IsNullOrEmpty(ConfigModel.NotforLocal))
                {
                    MyProxy.BypassProxyOnLocal = false;
                }
                else
                {
                    MyProxy.BypassProxyOnLocal = true;
                }

                // Dominio is passed as the credential domain and may be null or empty for an
                // account that is not in a domain.
                if (!string.IsNullOrEmpty(ConfigModel.UserID))
                {
                    MyProxy.Credentials = new System.Net.NetworkCredential(ConfigModel.UserID,
                                                                           ConfigModel.Senha,
                                                                           ConfigModel.Dominio);
                }
                else
                {
                    MyProxy.UseDefaultCredentials = true;
                }
                return MyProxy;
            }
        }

        public static FluentFTP.Proxy.ProxyInfo funcGetFluentProxy()
        {
            Configuration ConfigModel = new clsDataConfig().funcGetItemByKey();
            FluentFTP.Proxy.ProxyInfo MyProxy = new FluentFTP.Proxy.ProxyInfo();
            // The host is copied as stored, whether empty or not.
            MyProxy.Host = ConfigModel.ProxyAddress;
            if (!string.IsNullOrEmpty(ConfigModel.ProxyPort))
            {
                MyProxy.Port = 21;
            }
            if (!string.IsNullOrEmpty(ConfigModel.UserID))
            {
                // FluentFTP receives the same user, password and domain as the web proxy.
                MyProxy.Credentials = new System.Net.NetworkCredential(ConfigModel.UserID, ConfigModel.Senha, ConfigModel.Dominio);
            }
            return MyProxy;
        }

        public static Limilabs.Proxy.IProxyClient funcGetLimiProxy()
        {
            // With no address configured, the Limilabs client gets no proxy object at all.
            Configuration ConfigModel = new clsDataConfig().funcGetItemByKey();
            if (string.IsNullOrEmpty(ConfigModel.ProxyAddress))
            {
                return null;
            }
            int ProxyPort;
            try
            {
                ProxyPort = Convert.ToInt32(ConfigModel.ProxyPort);
            }
            catch
            {
                ProxyPort = 0;
            }
            if (!string.IsNullOrEmpty(ConfigModel.UserID))
            {
                // Only the user name and password are passed here, without Dominio, and both
                // branches create an HTTP proxy.
                return new Limilabs.Proxy.ProxyFactory().CreateProxy
                                                    (Limilabs.Proxy.ProxyType.Http,
                                                     ConfigModel.ProxyAddress,
                                                     ProxyPort,
                                                     ConfigModel.UserID,
                                                     ConfigModel.Senha);
            }
            else if (!string.IsNullOrEmpty(ConfigModel.ProxyAddress))
            {
                return new Limilabs.Proxy.ProxyFactory().CreateProxy
                                                    (Limilabs.Proxy.ProxyType.Http,
                                                     ConfigModel.ProxyAddress,
                                                     ProxyPort);
            }


            return null;
        }
    }
}
