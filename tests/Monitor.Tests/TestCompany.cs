using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Monitor.Tests
{
    /// <summary>
    /// The company of the fiscal tests (the CNPJ of Data/Fiscal) with its certificate: a
    /// self-signed one made with openssl, holding the CNPJ in the subject and the subject
    /// alternative name and the A1 policy, put with its key into Mono's CurrentUser/My store by
    /// certmgr. Mono prints certificate policies as hex, so the A1 policy is named in the extended
    /// key usage too, which Mono prints by OID.
    /// </summary>
    internal static class TestCompany
    {
        public const string Cnpj = "12345678000195";
        public static readonly string DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Fiscal");

        private static string _Serial;

        public static string CertificateSerial()
        {
            if (_Serial != null) return _Serial;
            var varStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            varStore.Open(OpenFlags.ReadOnly);
            foreach (var varCert in varStore.Certificates)
            {
                if (varCert.Subject.Contains(":" + Cnpj) && varCert.HasPrivateKey && varCert.NotAfter > DateTime.Now) return _Serial = varCert.SerialNumber;
            }
            varStore.Close();

            string varFolder = Path.Combine(Path.GetTempPath(), "monitor-cert-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(varFolder);
            File.WriteAllText(Path.Combine(varFolder, "cert.cnf"),
                "[req]\ndistinguished_name=dn\nx509_extensions=ext\nprompt=no\n" +
                "[dn]\nC=BR\nST=SP\nL=SAO PAULO\nO=ICP-Brasil\nCN=EMPRESA TESTE LTDA:" + Cnpj + "\n" +
                "[ext]\nsubjectAltName=otherName:2.16.76.1.3.3;OCTETSTRING:" + Cnpj + ",email:fiscal@empresa.test\n" +
                "certificatePolicies=2.16.76.1.2.1.1\nextendedKeyUsage=clientAuth,emailProtection,2.16.76.1.2.1.1\n" +
                "keyUsage=digitalSignature,nonRepudiation,keyEncipherment\n");
            Run(varFolder, "openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 365 -config cert.cnf");
            Run(varFolder, "openssl", "pkcs12 -export -in cert.pem -inkey key.pem -out cert.pfx -passout pass:1234 -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            Run(varFolder, "certmgr", "-add -c -p 1234 My cert.pfx");
            Directory.Delete(varFolder, true);
            clsSingleCertificates.Instance.funcGetList(true); // a cache read before the certificate was made knows it now
            return CertificateSerial(); // the store's copy, when Mono read its key (about one key in thirty it reads without)
        }

        internal static void Run(string pFolder, string pFile, string pArguments)
        {
            var varInfo = new ProcessStartInfo(pFile, pArguments) { WorkingDirectory = pFolder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var varProcess = Process.Start(varInfo))
            {
                string varOutput = varProcess.StandardOutput.ReadToEnd() + varProcess.StandardError.ReadToEnd();
                varProcess.WaitForExit();
                if (varProcess.ExitCode != 0) throw new Exception(pFile + " " + pArguments + ": " + varOutput);
            }
        }

        /// <summary>The company in the database, in São Paulo, with its certificate when asked.</summary>
        public static Filial Create(bool pWithCertificate = true)
        {
            // Its folder goes with the database: no XML of an earlier test is found as stored
            string varFolder = clsFunction.funcFixFilePath(new clsFileManager().funcGetFolderPath(Cnpj, false));
            if (Directory.Exists(varFolder)) Directory.Delete(varFolder, true);
            var varFilial = new Filial { CNPJ = Cnpj, Nome = "EMPRESA TESTE LTDA", Estado = "35" };
            if (pWithCertificate)
            {
                varFilial.Certificado = CertificateSerial();
                varFilial.StoreName = "My";
                varFilial.StoreLocation = "CurrentUser";
            }
            new clsDataFilial().funcInsert(varFilial);
            return varFilial;
        }

        /// <summary>Points every SEFAZ service row at the stand-in, in the production environment.</summary>
        public static void PointServices(string pBaseUrl)
        {
            var varData = new clsDataWebService();
            foreach (var varService in varData.funcGetListByWbsEnv("1"))
            {
                varService.WBSADR = pBaseUrl + varService.WBSIDN;
                varData.funcUpdate(varService);
            }
        }
    }
}
