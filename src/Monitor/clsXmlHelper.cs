/*
 * Reads values from XML documents and reshapes timestamps into display text. Constructing an
 * instance switches the calling thread's culture to pt-BR. Get and GetAtribute search by tag name,
 * the date and time helpers cut fixed positions out of an ISO-style timestamp, and the static
 * methods strip the XML declaration and line-break characters from a document. Every public
 * instance method swallows exceptions and returns an empty string.
 */
#define Debug

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;


namespace Monitor
{
    public class clsXmlHelper
    {
        #region Cultura

        private CultureInfo _CurrentCulture;

        /// <summary>
        /// Changes culture and UI culture for the whole current thread, not just this object, so
        /// later formatting on that thread follows pt-BR. If the culture cannot be created, the
        /// thread is left as it was and _CurrentCulture stays null.
        /// </summary>
        public clsXmlHelper()
        {
            try
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("pt-BR");
                Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture("pt-BR");
                _CurrentCulture = Thread.CurrentThread.CurrentCulture;
            }
            catch (CultureNotFoundException)
            {
            }
            catch (ArgumentException)
            {
            }
        }
        #endregion

        public string funcGetData(Object pValue)
        {
            try
            {
                // Worked example: "YYYY-MM-DDThh:mm:ss" loses its dashes, T and colons to become
                // "YYYYMMDDhhmmss", and its first eight characters become "YYYY.MM.DD". Null, a
                // non-string, or fewer than eight characters after cleaning gives empty.
                string sValue = funcClearDataHora((string)pValue);
                sValue = sValue.Substring(0, 8);
                sValue = sValue.Substring(0, 4) + "." + sValue.Substring(4, 2) + "." + sValue.Substring(6, 2);
                return sValue;
            }
            catch
            {
                return string.Empty;
            }
        }

        public string funcGetHora(Object pValue)
        {
            try
            {
                string sValue = funcClearDataHora((string)pValue);
                // Characters 8 to 13 of the cleaned value hold the time, so "YYYYMMDDhhmmss" gives
                // "hh.mm.ss"; a trailing zone offset is ignored, and fewer than fourteen
                // characters gives empty.
                sValue = sValue.Substring(8, 6);
                sValue = sValue.Substring(0, 2) + "." + sValue.Substring(2, 2) + "." + sValue.Substring(4, 2);
                return sValue;
            }
            catch
            {
                return string.Empty;
            }
        }

        private string funcClearDataHora(string pValue)
        {
            // Null input throws NullReferenceException, which each caller catches.
            return pValue.Replace("-", "").Replace("T", "").Replace(":", "");
        }

        /// <summary>
        /// Gives the same result as funcGetData, because cleaning an already cleaned value changes
        /// nothing.
        /// </summary>
        private string funcGetDataVenc(Object pValue)
        {
            try
            {
                string sValue = funcClearDataHora((string)pValue);
                return funcGetData(sValue);
            }
            catch
            {
                return string.Empty;
            }
        }

        public string funcGetValor(Object pValue)
        {
            try
            {
                string sValue = (string)pValue;
                sValue = sValue.Replace(".", ",");
                sValue = string.Format("{0:#,####}", sValue);
                NumberFormatInfo numberFormat = NumberFormatInfo.GetInstance(_CurrentCulture);
                sValue.Replace(numberFormat.CurrencyDecimalSeparator, ",");
                return sValue;
            }
            catch
            {
                return string.Empty;
            }
        }

        public enum enReturn
        {
            InnerXML = 1,
            OuterXML = 2,
            InnerTXT = 3
        }

        /// <summary>
        /// Returns the first element named pParameter or, when pRootName is set, the first whose
        /// parent has that name, compared case-insensitively. The enum chooses inner text, inner
        /// XML or outer XML, and no match or any exception gives empty.
        /// </summary>
        public string Get(XmlDocument pXMLDocument, string pRootName, string pParameter, enReturn pInnerType = enReturn.InnerTXT)
        {
            try
            {
                XmlNodeList pXMLNodeList = pXMLDocument.GetElementsByTagName(pParameter);
                for (int i = 0; i < pXMLNodeList.Count; i++)
                {

                    // caso seja busca simplificada, sem apontar nome do rook, ja retorna
                    if (string.IsNullOrEmpty(pRootName))
                    {
                        if (pInnerType == enReturn.InnerTXT)
                            return pXMLNodeList[i].InnerText;
                        if (pInnerType == enReturn.InnerXML)
                            return pXMLNodeList[i].InnerXml;
                        if (pInnerType == enReturn.OuterXML)
                            return pXMLNodeList[i].OuterXml;
                        // A pInnerType outside the three enum values matches no branch for any
                        // node, so the loop ends and empty is returned.
                        continue;
                    }

                    if (pXMLNodeList[i].ParentNode.Name.ToUpper() == pRootName.ToUpper())
                    {
                        if (pInnerType == enReturn.InnerTXT)
                            return pXMLNodeList[i].InnerText;
                        if (pInnerType == enReturn.InnerXML)
                            return pXMLNodeList[i].InnerXml;
                        if (pInnerType == enReturn.OuterXML)
                            return pXMLNodeList[i].OuterXml;
                    }
                }
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the first non-empty value of pAtribute among elements named pTagName, with a
        /// leading document-type prefix removed regardless of case. Worked example: "NFe" followed
        /// by digits keeps only the digits, "CTe" loses three characters, and "NFCe" and "MDFe"
        /// lose four.
        /// </summary>
        public string GetAtribute(XmlDocument pXMLDocument, string pTagName, string pAtribute)
        {
            try
            {
                XmlNodeList pXMLNodeList = pXMLDocument.GetElementsByTagName(pTagName);
                for (int i = 0; i < pXMLNodeList.Count; i++)
                {
                    // An element that lacks the attribute throws here, and the catch then returns
                    // empty for the whole call even if a later element has it. A value shorter
                    // than three characters also ends in empty, because Substring throws.
                    string chave =pXMLNodeList[i].Attributes[pAtribute].Value;

                    if (!string.IsNullOrEmpty(chave))
                    {
                        string chaveResult = chave;

                        // força trabalhar so com o numerico
                        string firstProt = chave.Substring(0, 3).ToUpper();
                        if (firstProt.Equals("NFE"))
                        {
                            chaveResult = chave.Substring(3);
                        }
                        if (firstProt.Equals("CTE"))
                        {
                            chaveResult = chave.Substring(3);
                        }
                        if (chave.ToUpper().StartsWith("MDFE"))
                        {
                            chaveResult = chave.Substring(4);
                        }
                        if (chave.ToUpper().StartsWith("NFCE"))
                        {
                            chaveResult = chave.Substring(4);
                        }
                        return chaveResult;
                    }
                }
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string DocumentWithoutRootDeclaration(string xml)
        {
            // PreserveWhitespace keeps text nodes intact, so only CR, LF and tab are stripped
            // afterwards and spaces survive. Malformed XML makes LoadXml throw to the caller.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            RemoveRootDeclaration(doc);
            return RemoveChars(doc.OuterXml, new[] { '\r', '\n', '\t' });
        }

        public static void RemoveRootDeclaration(XmlDocument xmlDocument)
        {
            foreach (var node in xmlDocument.Cast<XmlNode>().Where(node => node.NodeType == XmlNodeType.XmlDeclaration))
            {
                xmlDocument.RemoveChild(node);
            }
        }

        /// <summary>
        /// Copies every character not found in removeChars, keeping their order, with one Contains
        /// lookup in the list per character.
        /// </summary>
        public static string RemoveChars(string s, System.Collections.IList removeChars)
        {
            var removed = new StringBuilder(s.Length);

            foreach (var t in s)
            {
                if (!removeChars.Contains(t))
                {
                    removed.Append(t);
                }
            }

            return removed.ToString();
        }
    }
}
