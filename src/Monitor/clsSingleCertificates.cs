/*
 * Keeps a process-wide cache of Certificate records for certificates of type A1 to A4 that have a
 * private key. They are read from X509Store stores and, on reload, also from certificate files
 * held by clsDataCertContent. Initialize or Instance builds the single instance, whose constructor
 * fills _List through funcLoadList. funcGetCertInfo opens each store and hands certificates to
 * funcAddCertificate, which runs the base class's funcGetTipo and funcGetData and copies the
 * scratch properties into a new record. Lookups search by serial number, then by CNPJ or CPF, and
 * load a single store on demand when a serial number is not cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
// ReSharper disable PossibleMultipleEnumeration

namespace Monitor
{
    /// <summary>
    /// Process-wide cache of signing certificates. The base-class fields are scratch state
    /// overwritten for each certificate, and the cache is reloaded and read from several threads:
    /// the members that load, add or look up hold the instance's lock (Synchronized), so a
    /// lookup waits for a reload instead of missing a certificate that is being read again.
    /// </summary>
    public sealed class clsSingleCertificates : clsBaseAssinatura
    {
        #region Métodos


        /// <summary>
        /// An exception from the first load is swallowed, so the instance still exists with
        /// whatever _List holds at that point.
        /// </summary>
        private clsSingleCertificates(List<clsStoreLocat> pStoreList = null)
        {
            try
            {
                funcLoadList(true, false, pStoreList);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses double-checked creation under syncRoot. pStoreList takes effect only on the call
        /// that creates the instance; later calls return the existing one unchanged.
        /// </summary>
        public static clsSingleCertificates Initialize(List<clsStoreLocat> pStoreList)
        {
            // support for multithread
            if (_Instance == null)
            {
                lock (syncRoot)
                {
                    if (_Instance == null)
                    {
                        _Instance = new clsSingleCertificates(pStoreList);
                    }

                }
            }

            return _Instance;

        }

        #endregion

        #region Propriedades


        /// <summary>
        /// Being volatile lets the unlocked null check see a fully constructed instance.
        /// </summary>
        private static volatile clsSingleCertificates _Instance;
        /// <summary>
        /// This lock guards creation only; the Synchronized members lock the instance itself, which
        /// is a different monitor.
        /// </summary>
        private static readonly object syncRoot = new object();

        public static clsSingleCertificates Instance
        {
            get
            {
                // support for multithread
                if (_Instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_Instance == null)
                        {
                            // With no store list, every store/location pair is read synchronously.
                            _Instance = new clsSingleCertificates();
                        }
                    }
                }

                return _Instance;
            }
        }

        // local cache
        private List<Certificate> _List = new List<Certificate>();

        /// <summary>
        /// An empty cache is loaded whatever pReload says, and funcLoadList gets no store list
        /// here, so every pair is read synchronously. pExpired and pPrivateKey decide what enters
        /// _List at load, and pExpired also filters the returned copy; without a reload, a later
        /// call cannot bring back certificates an earlier load left out. The returned list is new
        /// but holds the same Certificate objects.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<Certificate> funcGetList(bool pReload = false, bool pExpired = true, bool pPrivateKey=false)
        {
            var list = new List<Certificate>();

            if (_List.Count == 0)
            {
                funcLoadList(pExpired, pPrivateKey);
            }
            else if (pReload)
            {
                _List.Clear();
                funcLoadList(pExpired, pPrivateKey);
            }

            foreach (var item in _List)
            {
                if (pExpired || !item.Expirado)
                {
                    list.Add(item);
                }
            }

            return list;
        }

        /// <summary>
        /// Listed store/location pairs are read synchronously, or every pair when the list is
        /// empty. The unlisted pairs are then read on a background task, which adds to _List
        /// under the instance's lock.
        /// </summary>
        private void funcLoadList(bool pExpired = true, bool pPrivateKey = false,
            List<clsStoreLocat> pStoreList = null)
        {
            var varStoreNames = Enum.GetValues(typeof(StoreName));
            var varStoreLocations = Enum.GetValues(typeof(StoreLocation));

            if (pStoreList == null)
            {
                pStoreList = new List<clsStoreLocat>();
            }

            foreach (StoreName varStoreName in varStoreNames)
            {
                foreach (StoreLocation varLocation in varStoreLocations)
                {
                    // A pair is read now when pStoreList names it by its enum names as strings,
                    // e.g. Store "My" and Location "CurrentUser", or when the list is empty.
                    if (pStoreList.FirstOrDefault(r => r.Store.Equals(varStoreName.ToString()) &&
                                                        r.Location.Equals(varLocation.ToString())) != null ||
                        pStoreList.Count <= 0)
                    {
                        funcGetCertInfo(new X509Store(varStoreName, varLocation), pExpired, pPrivateKey);
                    }
                }
            }

            // The task is not awaited, so callers may read _List before the unlisted pairs are
            // added. With an empty list its condition is false for every pair.
            Task.Run(() =>
                {
                    foreach (StoreName varStoreName in varStoreNames)
                    {
                        foreach (StoreLocation varLocation in varStoreLocations)
                        {
                            if ((pStoreList.FirstOrDefault(r => r.Store.Equals(varStoreName.ToString()) &&
                                                                r.Location.Equals(varLocation.ToString()))
                                 == null) && (pStoreList.Count != 0))
                            {
                                funcGetCertInfo(new X509Store(varStoreName, varLocation), pExpired, pPrivateKey);
                            }
                        }
                    }
                }
            );

            varStoreNames = null;
            varStoreLocations = null;
        }

        /// <summary>
        /// Opens the stores named by pclsFilial.StoreName and passes on only the certificate whose
        /// serial number equals Certificado, keeping expired ones and not requiring a loaded key.
        /// It then searches _List again with the caller's expiry rule, and returns null when
        /// nothing was added.
        /// </summary>
        private Certificate funcLoadCertificate(Filial pclsFilial, bool pIncludeExpired)
        {
            var varStoreNames = Enum.GetValues(typeof(StoreName));
            var varStoreLocations = Enum.GetValues(typeof(StoreLocation));

            foreach (StoreName varStoreName in varStoreNames)
            {
                if (varStoreName.ToString().Equals(pclsFilial.StoreName) == false)
                {
                    continue;
                }
                foreach (StoreLocation varLocation in varStoreLocations)
                {
                    if (varLocation.ToString().Equals(pclsFilial.StoreLocation) == false)
                    {
                        funcGetCertInfo(new X509Store(varStoreName, varLocation), true, false, pclsFilial.Certificado);
                    }
                }
            }

            Certificate rst = null;
            if (pIncludeExpired)
            {
                rst = _List.FirstOrDefault(r => r.SerialNumber.Equals(pclsFilial.Certificado, StringComparison.InvariantCultureIgnoreCase));
            }
            else
            {
                rst = _List.FirstOrDefault(r => r.SerialNumber.Equals(pclsFilial.Certificado, StringComparison.InvariantCultureIgnoreCase) && r.Expirado == false);
            }
            return rst;
        }

        /// <summary>
        /// If Open fails, e.g. because the store does not exist (OpenExistingOnly) or cannot be
        /// accessed, the store is skipped without an error. An empty pSerialNumber passes every
        /// certificate; otherwise the serial number must match exactly, case included.
        /// </summary>
        private void funcGetCertInfo(X509Store pX509Store, bool pExpired = true, bool pPrivateKey = false, string pSerialNumber = "")
        {
            // check permission first
            try
            {
                pX509Store.Open(OpenFlags.OpenExistingOnly);
            }
            catch
            {
                return;
            }

            var certificados = pX509Store.Certificates.GetEnumerator();
            while (certificados.MoveNext())
            {
                var cert = certificados.Current;
                if (string.IsNullOrEmpty(pSerialNumber) || cert.SerialNumber.Equals(pSerialNumber))
                {
                    funcAddCertificate(pX509Store, cert, pExpired, pPrivateKey);
                }
            }
            pX509Store.Close();
        }

        /// <summary>
        /// Holds the instance lock because it uses the base-class scratch properties and appends to
        /// _List. Calls from members that already hold the lock re-enter the same monitor on that
        /// thread. The collection wraps a single certificate, so the loop runs once and each return
        /// ends the whole method. Only types A1 to A4 are added.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void funcAddCertificate(X509Store pX509Store, X509Certificate2 pCertificate, bool pExpired=true, bool pPrivateKey = false)
        {
            if (!pCertificate.HasPrivateKey)
            {
                return;
            }

            var collection = new X509Certificate2Collection(pCertificate);
            var certEnumerator = collection.GetEnumerator();

            while (certEnumerator.MoveNext())
            {
                var _Tipo = ETipoCertificado.Indefinido;

                var item = certEnumerator.Current;
                _Tipo = funcGetTipo(item);
                switch (_Tipo)
                {
                    case ETipoCertificado.A1:

                    case ETipoCertificado.A2:

                    case ETipoCertificado.A3:

                    case ETipoCertificado.A4:

                        var varclsCertificate = new Certificate();
                        funcGetData(item);
                        varclsCertificate.Tipo = TipoCert;
                        varclsCertificate.CPF = ECPF;
                        varclsCertificate.CNPJ = ECNPJ;
                        varclsCertificate.Titular = Titular;
                        varclsCertificate.Email = Email;
                        varclsCertificate.Cidade = Cidade;
                        varclsCertificate.CodUf = CodUf;
                        varclsCertificate.CodPais = CodPais;
                        varclsCertificate.CertificadoInfo = pCertificate;
                        varclsCertificate.StoreName = pX509Store.Name;
                        varclsCertificate.StoreLocation = pX509Store.Location.ToString();
                        varclsCertificate.SerialNumber = item.SerialNumber;

                        // A certificate outside its validity window in either direction counts as
                        // expired. E.g. Titular "NAME" becomes "[Expirado] - NAME - [ start - end
                        // ]", with dates in the current culture's format.
                        if (pCertificate.NotAfter < DateTime.Now || pCertificate.NotBefore > DateTime.Now)
                        {
                            varclsCertificate.Titular = "[Expirado] - " + varclsCertificate.Titular;
                            varclsCertificate.Titular += " - [ " + pCertificate.NotBefore + " - " + pCertificate.NotAfter + " ]";
                            varclsCertificate.Expirado = true;
                        }
                        else
                        {
                            varclsCertificate.Expirado = false;
                        }

                        if (!pExpired)
                        {
                            if (varclsCertificate.Expirado)
                            {
                                return;
                            }
                        }
                        try
                        {
                            // Reading PrivateKey can throw when the key cannot be opened, and the
                            // flag records whether it succeeded.
                            var key = item.PrivateKey;
                            varclsCertificate.PrivateKeyLoaded = true;
                        }
                        catch
                        {
                            varclsCertificate.PrivateKeyLoaded = false;
                        }
                        if (pPrivateKey)
                        {
                            if (!varclsCertificate.PrivateKeyLoaded)
                            {
                                return;
                            }
                        }
                        // A record needs a CPF or a CNPJ. Concatenation treats a null CNPJ as
                        // empty, so funcGetCNPJ's null result alone is rejected here.
                        if (string.IsNullOrEmpty(varclsCertificate.CPF + varclsCertificate.CNPJ))
                        {
                            return;
                        }
                        // For duplicate serial numbers the first record added is kept, e.g. when
                        // the same certificate sits in two stores.
                        if (_List.Exists(r => r.SerialNumber == varclsCertificate.SerialNumber))
                        {
                            return;
                        }
                        _List.Add(varclsCertificate);
                        break;

                }
            }
        }

        /// <summary>
        /// Looks up by serial number first, then by CNPJ or CPF, and returns null when neither
        /// finds a certificate. With pIncludeWithoutPrivateKey false, a cached certificate whose
        /// private key could not be read is withheld.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public X509Certificate2 funcGetItem(Filial pclsFilial, bool pIncludeExpired, bool pIncludeWithoutPrivateKey = true)
        {
            // first, try with serial number
            var varCertificInfo = funcGetItemBySerialNumber(pclsFilial, pIncludeExpired);

            // in case of not found, try to use cnpj
            if (varCertificInfo == null)
            {
                varCertificInfo = funcGetItemByCNPJCPF(pclsFilial, pIncludeExpired);
            }

            // if the certificate is not found, the let user sign the xml (maybe the certificate is provided by runtime)
            if (varCertificInfo == null)
            {
                return varCertificInfo;
            }

            // if private key is not loaded, return null, because it is mandatory for digital signature
            var item = _List.FirstOrDefault(r => r.SerialNumber.Equals(varCertificInfo.SerialNumber));

            // if the certificate is not cached, so it was validated before
            if (item == null)
            {
                return varCertificInfo;
            }

            if (!pIncludeWithoutPrivateKey && !item.PrivateKeyLoaded)
            {
                // if there is no private key, return nothing (no certificate). This way, no digital signature is possible 
                // to be made by the monitor (maybe the certificate is provided by runtime).
                return null;
            }

            return varCertificInfo;
        }

        /// <summary>
        /// Matches the serial number against the cache, ignoring case. A miss calls
        /// funcLoadCertificate, which reads the branch's store and searches again with the same
        /// expiry rule.
        /// </summary>
        private X509Certificate2 funcGetItemBySerialNumber(Filial pclsFilial, bool pIncludeExpired)
        {
            if (string.IsNullOrEmpty(pclsFilial.Certificado))
            {
                return null;
            }

            Certificate varItem = null;

            if (pIncludeExpired)
            {
                varItem = _List.FirstOrDefault(r => r.SerialNumber.Equals(pclsFilial.Certificado, StringComparison.InvariantCultureIgnoreCase));
            }
            else
            {
                varItem = _List.FirstOrDefault(r => r.SerialNumber.Equals(pclsFilial.Certificado, StringComparison.InvariantCultureIgnoreCase) && r.Expirado == false);
            }

            if (varItem == null)
            {
                // carregando sob demanda
                varItem = funcLoadCertificate(pclsFilial, pIncludeExpired);
            }

            if (varItem != null)
            {
                return varItem.CertificadoInfo;
            }

            return null;
        }

        /// <summary>
        /// Runs the same lookup as funcGetItemBySerialNumber but returns the Certificate record
        /// with its parsed holder data and flags.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public Certificate funcGetCertificate(Filial pclsFilial, bool pIncludeExpired)
        {
            if (string.IsNullOrEmpty(pclsFilial.Certificado))
            {
                return null;
            }

            Certificate varItem = null;

            if (pIncludeExpired)
            {
                varItem =
                    _List.FirstOrDefault(
                        r => r.SerialNumber.Equals(pclsFilial.Certificado, StringComparison.InvariantCultureIgnoreCase));
            }
            else
            {
                varItem =
                    _List.FirstOrDefault(
                        r => r.SerialNumber.Equals(pclsFilial.Certificado, StringComparison.InvariantCultureIgnoreCase) && r.Expirado == false);
            }

            if (varItem == null)
            {
                // carregando sob demanda
                varItem = funcLoadCertificate(pclsFilial, pIncludeExpired);
            }

            return varItem;
        }

        /// <summary>
        /// pclsFilial.CNPJ holds either identifier: a 14-character value is searched as a CNPJ and
        /// any other length as a CPF, both ignoring case.
        /// </summary>
        private X509Certificate2 funcGetItemByCNPJCPF(Filial pclsFilial, bool pIncludeExpired)
        {
            if (string.IsNullOrEmpty(pclsFilial.CNPJ))
            {
                return null;
            }

            Certificate varItem = null;

            if (pclsFilial.CNPJ.Length == 14)
            {
                if (pIncludeExpired)
                {
                    varItem = _List.FirstOrDefault(r => r.CNPJ.Equals(pclsFilial.CNPJ, StringComparison.InvariantCultureIgnoreCase));
                }
                else
                {
                    varItem = _List.FirstOrDefault(r => r.CNPJ.Equals(pclsFilial.CNPJ, StringComparison.InvariantCultureIgnoreCase) && r.Expirado == false);
                }

                if (varItem == null)
                {
                    // This algo is used when storage minor level for certificate is systemstore.
                    // Search with CNPJ's root. 
                    var varCNPJRoot = pclsFilial.CNPJ.Substring(0, 7);
                    if (pIncludeExpired)
                    {
                        varItem = _List.FirstOrDefault(r => r.CNPJ.Contains(varCNPJRoot));
                    }
                    else
                    {
                        varItem = _List.FirstOrDefault(r => r.CNPJ.Contains(varCNPJRoot) && r.Expirado == false);
                    }
                }
            }
            else
            {
                if (pIncludeExpired)
                {
                    varItem = _List.FirstOrDefault(r => r.CPF.Equals(pclsFilial.CNPJ, StringComparison.InvariantCultureIgnoreCase));
                }
                else
                {
                    varItem = _List.FirstOrDefault(r => r.CPF.Equals(pclsFilial.CNPJ, StringComparison.InvariantCultureIgnoreCase) && r.Expirado == false);
                }
            }

            if (varItem == null)
            {
                return null;
            }

            return varItem.CertificadoInfo;
        }

        /// <summary>
        /// funcGetList off the caller's thread; with pReload the stores are read again (pStoreList
        /// as at Initialize: the listed pairs first, the rest in the background, every pair when
        /// null or empty), and the certificate files kept in the database (clsDataCertContent) are
        /// added, their StoreName "CertContent".
        /// </summary>
        public Task<List<Certificate>> funcGetListAsync(CancellationToken pToken, List<clsStoreLocat> pStoreList, bool pReload)
        {
            // The token is passed to Task.Run and checked once per database file. Result blocks
            // this pool thread until the data layer finishes.
            return Task.Run(() =>
            {
                if (pReload)
                {
                    // a file whose password no longer opens it is left out
                    var varFileList = new List<X509Certificate2>();
                    foreach (CertContent varContent in new clsDataCertContent().funcGetListAsync().Result)
                    {
                        pToken.ThrowIfCancellationRequested();
                        try
                        {
                            // The stored password is decrypted with funcDecryptSymetric before the
                            // file is opened. Exportable marks the loaded key as exportable.
                            varFileList.Add(new X509Certificate2(varContent.Content.ToArray(), new clsSecurity().funcDecryptSymetric(varContent.Password, false), X509KeyStorageFlags.Exportable));
                        }
                        catch (CryptographicException)
                        {
                        }
                    }
                    // lock(this) is the monitor used by the Synchronized members, so lookups wait
                    // until the clear, the store reload and the file additions are done. The
                    // background part of funcLoadList may still add entries afterwards.
                    lock (this)
                    {
                        _List.Clear();
                        funcLoadList(true, false, pStoreList);
                        // The "CertContent" store is never opened; funcAddCertificate reads only
                        // its Name and Location for the record. Files pass the same key, type and
                        // duplicate checks, so a file whose serial number was already read from a
                        // store is skipped.
                        varFileList.ForEach(r => funcAddCertificate(new X509Store("CertContent", StoreLocation.CurrentUser), r));
                    }
                }
                // Called with the defaults (no reload, expired included), so the whole cache is
                // returned. If the reload left the cache empty, funcGetList reads every store
                // again.
                return funcGetList();
            }, pToken);
        }

        #endregion
    }
}
