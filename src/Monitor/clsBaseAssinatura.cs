using System;
using System.Text;
using System.Linq;
using System.Security.Cryptography;
using System.Net.Security;



namespace Monitor
{
    // Class para tratamento de Certificados Digitais
    public class clsBaseAssinatura
    {
        #region Métodos
        /// <summary>
        /// Tests whether the formatted extension text contains the prefix followed by a suffix from
        /// 1 to 100, e.g. "2.16.76.1.2.1.7". Contains is used, so suffix 1 already matches text
        /// ending in 10–19 or 100. The other CertificadoTipo methods repeat this with their own
        /// prefix.
        /// </summary>
        private bool CertificadoTipoA1(string _extension)
        {
            string _tipoA1 = "2.16.76.1.2.1.";
            for (int i = 1; i <= 100; i++)
            {
                string _item = _tipoA1 + i.ToString();
                if (_extension.Contains(_item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps the CN value up to the first ':' after it. For example, "CN=NAME:12345678901,
        /// O=..." sets Titular to "NAME" and returns "NAME".
        /// </summary>
        public string funcGetTitular(System.Security.Cryptography.X509Certificates.X509Certificate2 pCert)
        {
            Titular = funcGetValueToColon(pCert.Subject, "CN=");
            return Titular;
        }

        /// <summary>
        /// Returns the text after the first pIdent, ending at the next ':' anywhere after it, else
        /// at the next ',', else at the end, and empty when pIdent is absent. E.g. "CN=X:1, L=CITY,
        /// S=SP" with "L=" finds no ':' after it and returns "CITY". Any exception, such as on null
        /// content, returns pContent itself.
        /// </summary>
        private string funcGetValueToColon(string pContent, string pIdent)
        {
            string returnValue = string.Empty;

            try
            {
                if (!pContent.Contains(pIdent))
                {
                    return returnValue;
                }

                var _PosIni = pContent.IndexOf(pIdent);
                _PosIni = _PosIni + pIdent.Length;

                var _PosFin = pContent.IndexOf(":", _PosIni);

                if (_PosFin == -1)
                {
                    _PosFin = pContent.IndexOf(",", _PosIni);
                }
                if (_PosFin == -1)
                {
                    _PosFin = pContent.Length;
                }
                returnValue = pContent.Substring(_PosIni, _PosFin - _PosIni);
            }
            catch
            {
                returnValue = pContent;
            }
            return returnValue;
        }

        /// <summary>
        /// Like funcGetValueToColon but stops only at the next ',' or the end, so a ':' inside the value
        /// is kept.
        /// </summary>
        private string funcGetValueToComma(string pContent, string pIdent)
        {
            string returnValue = string.Empty;

            try
            {
                if (!pContent.Contains(pIdent))
                {
                    return returnValue;
                }

                var _PosIni = pContent.IndexOf(pIdent);
                _PosIni = _PosIni + pIdent.Length;

                var _PosFin = pContent.IndexOf(",", _PosIni);
                if (_PosFin == -1)
                {
                    _PosFin = pContent.Length;
                }
                returnValue = pContent.Substring(_PosIni, _PosFin - _PosIni);
            }
            catch
            {
                returnValue = pContent;
            }
            return returnValue;
        }

        private bool CertificadoTipoA2(string _extension)
        {
            string _tipoA2 = "2.16.76.1.2.2.";
            for (int i = 1; i <= 100; i++)
            {
                string _item = _tipoA2 + i.ToString();
                if (_extension.Contains(_item))
                    return true;
            }
            return false;
        }

        private bool CertificadoTipoA3(string _extension)
        {
            string _tipoA3 = "2.16.76.1.2.3.";
            for (int i = 1; i <= 100; i++)
            {
                string _item = _tipoA3 + i.ToString();
                if (_extension.Contains(_item))
                    return true;
            }
            return false;
        }

        private bool CertificadoTipoA4(string _extension)
        {
            string _tipoA4 = "2.16.76.1.2.4.";
            for (int i = 1; i <= 100; i++)
            {
                string _item = _tipoA4 + i.ToString();
                if (_extension.Contains(_item))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The S and T families use 101–104 and 303–304 in the same scheme. The trailing '.' in
        /// each prefix keeps the A1 prefix "2.16.76.1.2.1." from matching "2.16.76.1.2.101.x".
        /// </summary>
        private bool CertificadoTipoS1(string _extension)
        {
            string _tipoS1 = "2.16.76.1.2.101.";
            for (int i = 1; i <= 100; i++)
            {
                string _item = _tipoS1 + i.ToString();
                if (_extension.Contains(_item))
                    return true;
            }
            return false;
        }

        private bool CertificadoTipoS2(string _extension)
        {
            string _tipoS2 = "2.16.76.1.2.102.";
            for (int i = 1; i <= 100; i++)
            {
                string _item = _tipoS2 + i.ToString();
                if (_extension.Contains(_item))
                    return true;
            }
            return false;
        }

        private bool CertificadoTipoS3(string _extension)
        {
            string _tipoS3 = "2.16.76.1.2.103.";
            for (int i = 1; i <= 100; i++)
            {
                string _item = _tipoS3 + i.ToString();
                if (_extension.Contains(_item))
                    return true;
            }
            return false;
        }

        private bool CertificadoTipoS4(string _extension)
        {
            string _tipoS4 = "2.16.76.1.2.104.";
            for (int i = 1; i <= 100; i++)
            {
                string _item = _tipoS4 + i.ToString();
                if (_extension.Contains(_item))
                    return true;
            }
            return false;
        }

        private bool CertificadoTipoT3(string _extension)
        {
            string _tipoT3 = "2.16.76.1.2.303.";
            for (int i = 1; i <= 100; i++)
            {
                string _item = _tipoT3 + i.ToString();
                if (_extension.Contains(_item))
                    return true;
            }
            return false;
        }

        private bool CertificadoTipoT4(string _extension)
        {
            string _tipoT4 = "2.16.76.1.2.304.";
            for (int i = 1; i <= 100; i++)
            {
                string _item = _tipoT4 + i.ToString();
                if (_extension.Contains(_item))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Format prints the other name after "2.16.76.1.3.3=" as space-separated hex bytes. Only
        /// bytes that are ASCII digits (0x30–0x39) are kept, and the result is used only when
        /// exactly 14 remain; in "04 0e 31 31 32 ..." the 04 and 0e are dropped. Otherwise ECNPJ
        /// becomes null. TipoPessoa is set to company whenever the extension exists, even when no
        /// CNPJ is found. Without the extension, nothing is changed and empty is returned.
        /// </summary>
        public string funcGetCNPJ(System.Security.Cryptography.X509Certificates.X509Certificate2 Cert)
        {
            string ret = null;

            ///////////////////////////////////////////////////////////////////////////////////////////
            // # CNPJ - No campo AlternativeNames do certificado. (TESTADO)
            var xAl = Cert.Extensions["2.5.29.17"];
            if (xAl == null)
            {
                return string.Empty;
            }

            string alt = xAl.Format(false);
            if (!string.IsNullOrEmpty(alt))
            { //RFC822 Name
                if (alt.Contains("2.16.76.1.3.3"))
                {
                    int idx = alt.IndexOf("2.16.76.1.3.3=") + 14;// "2.16.76.1.3.3=".Length;
                    // If no comma follows, the value runs to the end of the text.
                    int idx2 = alt.IndexOf(",", idx);
                    if (idx2 == -1)
                    {
                        idx2 = alt.Length;
                    }
                    // A token that is not a hex byte, including an empty token from doubled
                    // spaces, makes byte.Parse throw out of this method.
                    string[] asciih = (alt.Substring(idx, idx2 - idx)).Split(' ');

                    byte[] ba = asciih.Select(h => byte.Parse(h, System.Globalization.NumberStyles.HexNumber)).ToArray();
                    // Corrigindo CNPJ/CPF para dinamico pós encode base64
                    System.Collections.Generic.List<byte> lstByteCerUnicode = new System.Collections.Generic.List<byte>();
                    foreach (byte b in ba)
                    {
                        if (b >= 48 && b <= 57)//Apenas caracteres reconhecidos como numéros, ou seja, do byte 30-39
                        {
                            lstByteCerUnicode.Add(b);
                        }
                    }
                    if (lstByteCerUnicode.Count == (245 - 231)/*=14(TAMANHO CNPJ)*/)
                    {   //Verificar se está overflow após recompor o CNPJ/CPF para ascii                    
                        ret = Encoding.ASCII.GetString(lstByteCerUnicode.ToArray());
                    }
                }
            }

            ECNPJ = ret;
            TipoPessoa = ETipoPessoa.PessoaJuridica;
            return ECNPJ;
        }

        /// <summary>
        /// Takes the text after the first ':' of the first comma-separated part of the subject
        /// name, e.g. "CN=NAME:12345678901" gives "12345678901", and marks a person. A further ':'
        /// in that part ends the value. A part with no ':' returns empty and leaves ECPF and
        /// TipoPessoa unchanged.
        /// </summary>
        public string funcGetCPF(System.Security.Cryptography.X509Certificates.X509Certificate2 Cert)
        {
            var list = Cert.SubjectName.Name.Split(',');

            if (!list[0].Contains(":"))
            {
                return string.Empty;
            }

            string cpf = list[0].Split(':')[1];

            ECPF = cpf;
            TipoPessoa = ETipoPessoa.PessoaFisica;
            return ECPF;
        }

        /// <summary>
        /// The CPF/CNPJ branch runs before funcGetTitular and the remaining getters, and each step
        /// overwrites only its own property. Without the alternative-name extension the method
        /// returns right after the reset, so CPF and CNPJ stay empty and TipoCert stays Indefinido.
        /// </summary>
        public void funcGetData(System.Security.Cryptography.X509Certificates.X509Certificate2 pCert)
        {
            TipoCert = ETipoCertificado.Indefinido;
            ECPF = string.Empty;
            ECNPJ = string.Empty;
            Email = string.Empty;
            Cidade = string.Empty;
            CodUf = string.Empty;
            CodPais = string.Empty;

            var xAl = pCert.Extensions["2.5.29.17"];
            if (xAl == null)
            {
                return;
            }

            string alt = xAl.Format(false);
            // A CNPJ marker in the alternative name decides the holder is a company; otherwise the
            // CPF is taken from the subject. Mono prints the marker as "Unknown (160)=" and the
            // other name's bytes in hex (its OID 2.16.76.1.3.3 as 0605604C010303): there the CNPJ
            // is the subject's, where the CPF would be.
            if (!string.IsNullOrEmpty(alt) && alt.Contains("2.16.76.1.3.3"))
            { //RFC822 Name   
                funcGetCNPJ(pCert);
            }
            else if (!string.IsNullOrEmpty(alt) && alt.Contains("Unknown (160)=0605604C010303"))
            {
                // funcGetCPF stores the value in ECPF and marks a person. The next two lines undo
                // both, so the value ends up only in ECNPJ, with the holder as a company.
                ECNPJ = funcGetCPF(pCert);
                ECPF = string.Empty;
                TipoPessoa = ETipoPessoa.PessoaJuridica;
            }
            else
            {
                funcGetCPF(pCert);
            }

            funcGetTitular(pCert);
            funcGetTipo(pCert);
            funcGetEmail(pCert);
            funcGetCidade(pCert);
            funcGetCodUf(pCert);
            funcGetCodPais(pCert);
        }

        /// <summary>
        /// Leaves Email unchanged when the extension is missing. An absent "RFC822 Name=" entry
        /// gives an empty string.
        /// </summary>
        private void funcGetEmail(System.Security.Cryptography.X509Certificates.X509Certificate2 pCert)
        {
            var xAl = pCert.Extensions["2.5.29.17"];
            if (xAl == null)
            {
                return;
            }

            string alt = xAl.Format(false);
            // The e-mail is read with funcGetValueToComma so that only a ',' ends it.
            Email = funcGetValueToComma(alt, "RFC822 Name=");
        }

        /// <summary>
        /// L, S and C are each cut at the next ':' or ',' by funcGetValueToColon, e.g. "S=SP, C=BR"
        /// with "S=" gives "SP".
        /// </summary>
        private void funcGetCidade(System.Security.Cryptography.X509Certificates.X509Certificate2 pCert)
        {
            Cidade = funcGetValueToColon(pCert.Subject, "L=");
        }

        private void funcGetCodUf(System.Security.Cryptography.X509Certificates.X509Certificate2 pCert)
        {
            CodUf = funcGetValueToColon(pCert.Subject, "S=");
        }

        private void funcGetCodPais(System.Security.Cryptography.X509Certificates.X509Certificate2 pCert)
        {
            CodPais = funcGetValueToColon(pCert.Subject, "C=");
        }

        /// <summary>
        /// Formats each extension in stored order and tests the families A1, A2, A3, A4, S1–S4, T3
        /// and T4 in that order, so within one extension the earliest family wins. The result is
        /// both stored in TipoCert and returned. It stays Indefinido when nothing matches.
        /// </summary>
        public ETipoCertificado funcGetTipo(System.Security.Cryptography.X509Certificates.X509Certificate2 _item)
        {
            var ext = _item.Extensions.GetEnumerator();
            TipoCert = ETipoCertificado.Indefinido;
            while (ext.MoveNext())
            {
                string _extension = ext.Current.Format(false);
                if (CertificadoTipoA1(_extension))
                {
                    TipoCert = ETipoCertificado.A1;
                    break;
                }
                else if (CertificadoTipoA2(_extension))
                {
                    TipoCert = ETipoCertificado.A2;
                    break;
                }
                else if (CertificadoTipoA3(_extension))
                {
                    TipoCert = ETipoCertificado.A3;
                    break;
                }
                else if (CertificadoTipoA4(_extension))
                {
                    TipoCert = ETipoCertificado.A4;
                    break;
                }
                else if (CertificadoTipoS1(_extension))
                {
                    TipoCert = ETipoCertificado.S1;
                    break;
                }
                else if (CertificadoTipoS2(_extension))
                {
                    TipoCert = ETipoCertificado.S2;
                }
                else if (CertificadoTipoS3(_extension))
                {
                    TipoCert = ETipoCertificado.S3;
                    break;
                }
                else if (CertificadoTipoS4(_extension))
                {
                    TipoCert = ETipoCertificado.S4;
                    break;
                }
                else if (CertificadoTipoT3(_extension))
                {
                    TipoCert = ETipoCertificado.T3;
                    break;
                }
                else if (CertificadoTipoT4(_extension))
                {
                    TipoCert = ETipoCertificado.T4;
                    break;
                }
            }
            return TipoCert;
        }
        #endregion

        #region Propriedades
        /// <summary>
        /// Empty after the reset in funcGetData, and null after funcGetCNPJ finds no 14-digit
        /// value.
        /// </summary>
        public string ECNPJ { get; set; }
        public string ECPF { get; set; }
        public string Titular { get; set; }

        //Campos do Certificado
        public string Email { get; set; }
        public string Cidade { get; set; }
        public string CodUf { get; set; }
        public string CodPais { get; set; }
        /// <summary>
        /// Reset by funcGetData and written by funcGetTipo; clsSingleCertificates copies it into
        /// Certificate.Tipo.
        /// </summary>
        public ETipoCertificado TipoCert { get; set; }

        public string CaminhoAssinatura { get; set; }
        public bool Assinado { get; set; }
        /// <summary>
        /// funcGetData does not reset this; only funcGetCNPJ, funcGetCPF and the Mono branch set
        /// it.
        /// </summary>
        public ETipoPessoa TipoPessoa { get; set; }

        protected System.Security.Cryptography.X509Certificates.X509Certificate2 X509 { get; set; }
        #endregion
    }
}
