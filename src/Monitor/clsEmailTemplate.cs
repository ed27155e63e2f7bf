/*
 * Builds the HTML bodies of notification e-mails from templates. funcGetTemplate picks a template
 * by document or event type: it prefers a copy downloaded by funcGetOnline and falls back to an
 * embedded resource. The caller then passes that text to funcFillGenericData, which repeats a
 * marked row block once per clsEmailDocItem, or to funcFillEventData, which fills in one document
 * and one event. Placeholders are ##NAME## tokens replaced by plain string substitution, so a
 * token that gets no value stays in the output. The configuration given to the constructor is used
 * only for the contact name and e-mail.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Reflection;

namespace Monitor
{
    public class clsEmailTemplate
    {
        /// <summary>
        /// Read only by funcFillEventData, for the ##CONTACT_EMAIL## and ##CONTACT_NAME## tokens.
        /// </summary>
        Configuration varclsConfig;

        public clsEmailTemplate(Configuration pclsConfig)
        {
            varclsConfig = pclsConfig;
        }
        /// <summary>
        /// Retorna template
        /// </summary>
        /// <param name="pDocType">tipo do documento</param>
        /// <returns>Template</returns>
        public String funcGetTemplate(String pDocType)
        {
            String vTemplate = String.Empty;

            // Type codes are compared exactly and case-sensitively; an unknown code returns null
            // before any download is tried, and a null pDocType throws on Equals.
            if (pDocType.Equals("210200"))
                vTemplate = "event_210200.html";
            else if (pDocType.Equals("210220"))
                vTemplate = "event_210220.html";
            else if (pDocType.Equals("210240"))
                vTemplate = "event_210240.html";
            else if (pDocType.Equals("610110"))
                vTemplate = "event_610110.html";
            else if (pDocType.Equals("GENERIC"))
                vTemplate = "doc_send.html";
            else
                return null;

            // A downloaded template wins only when it is non-empty; funcGetOnline yields an empty
            // string on any failure, so "210220" with no network falls through to
            // Resources.event_210220 below.
            var vTemplateFromServer = funcGetOnline(vTemplate);
            if (!String.IsNullOrEmpty(vTemplateFromServer))
                return vTemplateFromServer;

            // This chain must list the same codes as the file-name chain above; the final null is
            // reached only if the two chains differ.
            if (pDocType.Equals("210200"))
                return Resources.event_210200;
            else if (pDocType.Equals("210220"))
                return Resources.event_210220;
            else if (pDocType.Equals("210240"))
                return Resources.event_210240;
            else if (pDocType.Equals("610110"))
                return Resources.event_610110;
            else if (pDocType.Equals("GENERIC"))
                return Resources.doc_send;
            else
                return null;
        }
        /// <summary>
        /// Retorna topico
        /// </summary>
        /// <param name="pContent">conteudo</param>
        /// <param name="pTagBegin">incio tag</param>
        /// <param name="pTagEnd">fim tag</param>
        /// <returns></returns>
        private String funcGetTopic(String pContent, String pTagBegin, String pTagEnd)
        {
            // Cuts the text from the first begin tag to just beyond the last end tag, so the block
            // keeps both markers and funcFillGenericData can later find and replace that exact
            // block in the template.
            var vStart = pContent.IndexOf(pTagBegin);
            if (vStart == 0)
                return String.Empty;

            var vEnd = pContent.LastIndexOf(pTagEnd);
            if (vEnd == 0)
                return String.Empty;

            vEnd += pTagEnd.Length + 1;

            return pContent.Substring(vStart, vEnd - vStart);
        }
        public String funcFillGenericData(String pTemplate, String pFormat, List<clsEmailDocItem> pDocList)
        {
            var vHTML = pTemplate;
            var VColor = " background-color: rgb(239, 239, 239); ";
            var vIndColor = false;


            // ##FORMAT## is replaced before the block is cut out, so a ##FORMAT## token inside the
            // row block gets the same value in every row.
            vHTML = vHTML.Replace("##FORMAT##", pFormat);

            var vTopicTable = funcGetTopic(vHTML, "##BGN##", "##END##");
            var vTopicHTML = String.Empty;

            // Each public property maps to a token of its upper-cased name, e.g. EmitNome to
            // ##EMITNOME## and tpEvento to ##TPEVENTO##; the cast below requires every property to
            // be a String.
            var vProperties = typeof (clsEmailDocItem).GetProperties();
            foreach (var vDocItem in pDocList)
            {
                // Each row starts from a fresh copy of the block, so tokens filled for one item
                // never carry over into the next.
                var vTemp = vTopicTable;
                foreach (var info in vProperties)
                {
                    var vIndice = "##" + info.Name.ToUpper() + "##";
                    vTemp = vTemp.Replace(vIndice, (String)info.GetValue(vDocItem));
                }

                // Rows alternate shading: the flag starts false and flips after each row, so the
                // first and third rows get no colour and the second and fourth get the grey
                // background.
                if (vIndColor)
                    vTemp = vTemp.Replace("##BACKCOLOR##", VColor);
                else
                    vTemp = vTemp.Replace("##BACKCOLOR##", String.Empty);

                vIndColor = !vIndColor;

                vTopicHTML += vTemp;
            }
            // The filled rows replace the single block; an empty list replaces it with nothing and
            // leaves the table without rows.
            vHTML = vHTML.Replace(vTopicTable, vTopicHTML);

            // The markers copied into every row are stripped only at the end, together with any
            // left elsewhere in the template.
            vHTML = vHTML.Replace("##BGN##", "");
            vHTML = vHTML.Replace("##END##", "");

            return vHTML;
        }
        public String funcFillEventData(String pTemplate, Document pclsDocument, Event pclsEvent)
        {
            // An unknown branch gives an empty string rather than a partly filled template.
            var vclsFilial = new clsDataFilial().funcGetItemByKey(pclsDocument.Filial);
            if (vclsFilial == null)
                return String.Empty;

            var vHTML = pTemplate;

            // A model that matches none of the checks leaves the label empty, so the title then
            // starts with a space.
            var vModelo = String.Empty;
            if (clsFunction.funcIsNFe(pclsDocument.Model))
                vModelo = "NFe";
            else if (clsFunction.funcIsNFCe(pclsDocument.Model))
                vModelo = "NFCe";
            else if (clsFunction.funcIsCTe(pclsDocument.Model))
                vModelo = "CTe";
            else if (clsFunction.funcIsMDFe(pclsDocument.Model))
                vModelo = "MDFe";

            // For example, Num 123, Serie 1 and an NFe model give "NFe 123-1 - Evento " followed
            // by xEvento.
            vHTML = vHTML.Replace("##TITLE##", vModelo + " " + pclsDocument.Num + "-" + pclsDocument.Serie + " - Evento " + pclsEvent.xEvento);
            vHTML = vHTML.Replace("##PARNAME##", vclsFilial.Nome);
            vHTML = vHTML.Replace("##CONTACT_EMAIL##", varclsConfig.UserEmail);
            vHTML = vHTML.Replace("##CONTACT_NAME##", varclsConfig.UserName);
            vHTML = vHTML.Replace("##XEVENTO##", pclsEvent.xEvento);
            vHTML = vHTML.Replace("##DOCNUM##", pclsDocument.Num + "-" + pclsDocument.Serie); 
            vHTML = vHTML.Replace("##EMIT_ID##", pclsDocument.EmitID);
            vHTML = vHTML.Replace("##EMIT_NOME##", pclsDocument.EmitNome);
            // When the document names no taker, the branch's own CNPJ and name are used instead.
            if (!String.IsNullOrEmpty(pclsDocument.TomaID))
                vHTML = vHTML.Replace("##TOMA_ID##", pclsDocument.TomaID);
            else
                vHTML = vHTML.Replace("##TOMA_ID##", vclsFilial.CNPJ);

            if (!String.IsNullOrEmpty(pclsDocument.TomaNome))
                vHTML = vHTML.Replace("##TOMA_NOME##", pclsDocument.TomaNome);
            else
                vHTML = vHTML.Replace("##TOMA_NOME##", vclsFilial.Nome);

            vHTML = vHTML.Replace("##DOCKEY##", pclsDocument.Chave);
            vHTML = vHTML.Replace("##XEVENTO##", pclsEvent.xEvento);
            vHTML = vHTML.Replace("##EVENTAPRDATETIME##", pclsEvent.DtAut + " " + pclsEvent.HrAut);        

            // Reason priority is xObs, then xJust, then xMotivo; if all three are empty,
            // ##REASON## stays in the HTML.
            if (!String.IsNullOrEmpty(pclsEvent.xObs))
                vHTML = vHTML.Replace("##REASON##", pclsEvent.xObs);
            else if (!String.IsNullOrEmpty(pclsEvent.xJust))
                vHTML = vHTML.Replace("##REASON##", pclsEvent.xJust);
            else if (!String.IsNullOrEmpty(pclsEvent.xMotivo))
                vHTML = vHTML.Replace("##REASON##", pclsEvent.xMotivo);

            vHTML = vHTML.Replace("##DOCNUM##", pclsDocument.Num + "-" + pclsDocument.Serie);
            vHTML = vHTML.Replace("##FILIAL##", vclsFilial.Nome);
            vHTML = vHTML.Replace("##NFEAPRDATETIME##", pclsDocument.DtAut + " " + pclsDocument.HrAut);

            return vHTML;
        }

        /// <summary>
        /// Any failure, such as a missing file or no connection, returns an empty string, which
        /// funcGetTemplate treats as the signal to use the embedded copy.
        /// </summary>
        protected String funcGetOnline(String pTemplate)
        {
            try
            {
                WebClient vWebClient = new WebClient();
                vWebClient.Proxy = clsWebProxy.funcGetWebProxy();
                return vWebClient.DownloadString("https://templates.example/monitordfe/" + pTemplate);
            }
            catch
            {
                return "";
            }
        }

    }

    /// <summary>
    /// Row data for funcFillGenericData: each property's upper-cased name is the token it fills, so
    /// renaming a property changes the token it matches, and a non-string property breaks the cast
    /// there.
    /// </summary>
    public class clsEmailDocItem
    {
        public String DocNum { get; set; }
        public String Serie { get; set; }
        public String Tipo { get; set; }
        public String tpEvento { get; set; }
        public String nSeqEvento { get; set; }
        public String EmitID { get; set; }
        public String EmitNome { get; set; }
        public String DtAut { get; set; }
        public String HrAut { get; set; }
    }
}
