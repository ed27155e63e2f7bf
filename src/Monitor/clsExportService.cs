/*
 * Writes selected documents into a user-chosen folder tree, either as XML and PDF copies or as
 * fixed-width EDI text files. funcSendDocsAsync checks that the static base of the folder exists
 * and picks the path by export screen. It runs that path off the calling thread and reports
 * progress through EventLongRunner. Both paths resolve the dynamic folder levels per document with
 * funcGetDocFolder, which also creates the directories. The EDI path builds every line from
 * funcText, funcNum, funcValue and funcDate, which cut, pad and normalise values to fixed field
 * widths.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Monitor;

namespace srv.fiscal.io
{
    /// <summary>
    /// Exporta os documentos selecionados para a pasta escolhida em frmDynFolder (com os seus
    /// níveis dinâmicos, resolvidos por documento): ALL copia o XML guardado e gera o PDF de cada
    /// documento (o relatório que clsPdfFactory dá para o modelo); NOTIFS e CONEMB escrevem um
    /// arquivo EDI por pasta e empresa com as NF-e ou os CT-e selecionados.
    /// </summary>
    public class clsExportService
    {
        /// <summary>Largura de cada linha dos arquivos EDI.</summary>
        private const int EdiLineSize = 120;

        /// <summary>
        /// Raised once per document or EDI file, and once more with a null message after either
        /// export path has run, so handlers must accept a null RetMessage.
        /// </summary>
        public event EventLongRunnerHandler EventLongRunner;

        public async Task<clsReturn> funcSendDocsAsync(List<Document> pDocList, clsExportData pclsExpData)
        {
            clsReturn varclsReturn = new clsReturn();
            string varFolder = clsFunction.funcGetValue(pclsExpData?.DFeFolder).Trim();
            // A pasta base é a parte antes do primeiro nível dinâmico (#CNPJ#, #ANO#, ...).
            string varBase = varFolder.Split('#')[0].TrimEnd('/', '\\');
            // Example: for D:\Export\#ANO#\ the base is D:\Export. Only this part must already
            // exist, because the dynamic levels are created per document.
            if (clsFunction.IsEmpty(varBase))
            {
                varclsReturn.AddMessage(new clsMessage("E", "9999", "Informe a pasta de destino da exportação."));
                return varclsReturn;
            }
            if (!Directory.Exists(clsFunction.funcFixFilePath(varBase)))
            {
                varclsReturn.AddMessage(new clsMessage("E", "9999", $"A pasta {varBase} não existe."));
                return varclsReturn;
            }

            try
            {
                // NOTIFS and CONEMB produce EDI files. Every other screen copies the XML and PDF.
                if (pclsExpData.Screen == enExportScreen.NOTIFS || pclsExpData.Screen == enExportScreen.CONEMB)
                {
                    // A null document list is treated as empty, which ends in the chosen path's
                    // no-documents error.
                    varclsReturn = await Task.Run(() => funcWriteEdi(pDocList ?? new List<Document>(), varFolder, pclsExpData.Screen));
                }
                else
                {
                    varclsReturn = await Task.Run(() => funcCopyFiles(pDocList ?? new List<Document>(), varFolder));
                }
            }
            catch (Exception ex)
            {
                // Files written before the failure stay on disk, and only this error message is
                // returned.
                varclsReturn.AddMessage(new clsMessage("E", "9999", "Ocorreu um erro na exportação. " + ex.Message, ex));
            }
            // Signals the end of the run. The two early returns above do not raise it.
            funcRaise(null);
            return varclsReturn;
        }

        /// <summary>A pasta de um documento, com os níveis dinâmicos resolvidos e criada.</summary>
        private static string funcGetDocFolder(string pFolder, Document pDoc)
        {
            // The dynamic levels are resolved from the document's key plus .xml and its branch, so
            // documents of different branches can land in different folders. CreateDirectory also
            // builds missing parent levels and does nothing when the folder already exists.
            string varFolder = clsFunction.funcFixFilePath(clsFunction.funcDynamicValue(pFolder, pDoc.Chave + ".xml", pDoc.Filial));
            Directory.CreateDirectory(varFolder);
            return varFolder;
        }

        /// <summary>
        /// Copia o XML guardado de cada documento como "chave.xml" e gera ao lado o "chave.pdf";
        /// os documentos sem XML guardado ficam de fora e são citados na mensagem.
        /// </summary>
        private clsReturn funcCopyFiles(List<Document> pDocList, string pFolder)
        {
            clsReturn varclsReturn = new clsReturn();
            // The configuration and the event data are read once and reused for every document.
            Configuration varclsConfig = new clsDataConfig().funcGetItemByKey();
            clsEventData varclsEvtData = new clsEventData();
            List<string> varMissing = new List<string>();
            int varCount = 0;
            int varExported = 0;

            foreach (Document varDoc in pDocList)
            {
                varCount++;
                funcRaise($"Exportando documento {varCount} de {pDocList.Count} ...");

                Filial varFilial = clsEvtFormHelper.funcGetFilial(varclsEvtData, varDoc);
                // When the stored model is empty, it is derived from the access key.
                string varModel = clsFunction.IsEmpty(varDoc.Model) ? clsFunction.funcGetDFeModel(varDoc.Chave) : varDoc.Model;
                // Without a branch there is no XML object, so the document ends up in the missing
                // list.
                intXmlObject varXmlObject = varFilial == null ? null : new clsXmlFactory().funcGetDocClass(varFilial, varclsConfig, varModel, false);
                string varXmlPath = varXmlObject?.funcGetBinaryFile(varDoc.Chave);
                if (clsFunction.IsEmpty(varXmlPath) || !File.Exists(varXmlPath))
                {
                    varMissing.Add(varDoc.Chave);
                    continue;
                }

                string varDocFolder = funcGetDocFolder(pFolder, varDoc);
                // Existing files with the same name are overwritten.
                File.Copy(varXmlPath, Path.Combine(varDocFolder, varDoc.Chave + ".xml"), true);
                intPdfObject varPdfObject = new clsPdfFactory().funcGetDocClass(varFilial, varXmlObject, varModel);
                // A model without a PDF class still counts as exported, with only its XML copied.
                if (varPdfObject != null)
                {
                    // funcGenerate returns the path of the generated file, which is then copied
                    // next to the XML under the key's name.
                    File.Copy(varPdfObject.funcGenerate(varDoc.Chave), Path.Combine(varDocFolder, varDoc.Chave + ".pdf"), true);
                }
                varExported++;
            }

            // Also reached with an empty selection, so that case reports an error as well.
            if (varExported == 0)
            {
                varclsReturn.AddMessage(new clsMessage("E", "9999", "Nenhum documento selecionado tem XML guardado."));
                return varclsReturn;
            }
            string varMess = $"{varExported} documento(s) exportado(s) para {pFolder}.";
            if (varMissing.Count > 0)
            {
                varMess += Environment.NewLine + "Sem XML guardado, não foram exportados: " + string.Join(", ", varMissing);
            }
            varclsReturn.AddMessage(new clsMessage("I", "0000", varMess));
            return varclsReturn;
        }

        /// <summary>
        /// Escreve um arquivo EDI (NOTFIS com as NF-e, CONEMB com os CT-e) por pasta e empresa:
        /// linhas de largura fixa, cada uma aberta pelo seu registro (000 cabeçalho; NOTFIS: 310
        /// documento, 311 emitente, 312 destinatário, 313 nota, 318 total; CONEMB: 320 documento,
        /// 321 transportadora, 322 conhecimento, 323 total). Valores sem vírgula com 2 decimais,
        /// datas DDMMAAAA, textos em maiúsculas e sem acentos.
        /// </summary>
        private clsReturn funcWriteEdi(List<Document> pDocList, string pFolder, enExportScreen pScreen)
        {
            clsReturn varclsReturn = new clsReturn();
            bool varConemb = pScreen == enExportScreen.CONEMB;
            string varName = varConemb ? "CONEMB" : "NOTFIS";
            // Documents of the other model are dropped without a message. The final count shows
            // only the filtered list.
            List<Document> varDocList = pDocList.Where(r => varConemb ? clsFunction.funcIsCTe(r.Model) : clsFunction.funcIsNFe(r.Model)).ToList();
            if (varDocList.Count == 0)
            {
                varclsReturn.AddMessage(new clsMessage("E", "9999", varConemb ? "Nenhum CTe selecionado para geração do arquivo EDI CONEMB." : "Nenhuma NFe selecionada para geração do arquivo EDI NOTIFS."));
                return varclsReturn;
            }

            // One timestamp serves the whole run: header date and time, sequence and file names.
            DateTime varNow = DateTime.Now;
            List<string> varFileList = new List<string>();
            int varCount = 0;
            // Each distinct resolved folder and branch pair gets one file. Resolving the folder
            // inside the key also creates it.
            foreach (var varGroup in varDocList.GroupBy(r => new { Folder = funcGetDocFolder(pFolder, r), Filial = clsFunction.funcGetValue(r.Filial) }))
            {
                varCount++;
                funcRaise($"Gerando arquivo EDI {varName} {varCount} ...");
                Filial varFilial = new clsDataFilial().funcGetItemByKey(varGroup.Key.Filial);
                // The raw Filial value is written when no branch record is found.
                string varCompany = varFilial?.Nome ?? varGroup.Key.Filial;
                // Eight digits of day, month, hour and minute followed by the group counter, so
                // the third file of a run ends in 3.
                string varSeq = varNow.ToString("ddMMHHmm") + varCount.ToString("0");

                List<string> varLines = new List<string>();
                // The receiver is the first document's TomaNome, or its DestinNome when TomaNome
                // is null. The fields are 35, 35, 6, 4 and 12 wide, so the line is 95 characters
                // with the record code before padding.
                varLines.Add(funcLine("000", funcText(varCompany, 35), funcText(varGroup.First().TomaNome ?? varGroup.First().DestinNome, 35),
                    varNow.ToString("ddMMyy"), varNow.ToString("HHmm"), funcText((varConemb ? "CON" : "NOT") + varSeq, 12)));
                // File identification record: the sequence with its prefix, cut or padded to 14.
                varLines.Add(funcLine(varConemb ? "320" : "310", funcText((varConemb ? "CONHE" : "NOTFI") + varSeq, 14)));
                // Emitters are grouped so that each emitter record (311 or 321) is followed by all
                // of that emitter's documents.
                foreach (var varEmit in varGroup.GroupBy(r => clsFunction.funcGetValue(r.EmitID)))
                {
                    varLines.Add(funcLine(varConemb ? "321" : "311", funcNum(varEmit.Key, 14), funcText(varEmit.First().EmitNome, 40)));
                    foreach (Document varDoc in varEmit)
                    {
                        if (varConemb)
                        {
                            // A CT-e line is 3 + 5 + 12 + 8 + 15 + 14 + 14 + 44 = 115 characters
                            // before padding to 120.
                            varLines.Add(funcLine("322", funcText(varDoc.Serie, 5), funcNum(varDoc.Num, 12), funcDate(varDoc.DtEmi), funcValue(varDoc.Valor),
                                funcNum(varDoc.RemeteID, 14), funcNum(varDoc.DestinID, 14), funcNum(varDoc.Chave, 44)));
                        }
                        else
                        {
                            // Each NF-e gets its receiver record followed by its note record.
                            varLines.Add(funcLine("312", funcNum(varDoc.DestinID, 14), funcText(varDoc.DestinNome, 40)));
                            varLines.Add(funcLine("313", funcText(varDoc.Serie, 3), funcNum(varDoc.Num, 8), funcDate(varDoc.DtEmi), funcValue(varDoc.Valor), funcNum(varDoc.Chave, 44)));
                        }
                    }
                }
                // Values that cannot be parsed count as zero in the total.
                decimal varTotal = varGroup.Sum(r => funcGetDecimal(r.Valor));
                // The total is turned into invariant text so that funcValue parses it back the
                // same way.
                varLines.Add(funcLine(varConemb ? "323" : "318", funcNum(varGroup.Count().ToString(), 4), funcValue(varTotal.ToString(CultureInfo.InvariantCulture))));

                string varFile = Path.Combine(varGroup.Key.Folder, $"{varName}_{varGroup.Key.Filial}_{varNow:yyyyMMddHHmmss}.txt");
                // ASCII encoding with CRLF line ends, including after the last line.
                File.WriteAllText(varFile, string.Join("\r\n", varLines) + "\r\n", Encoding.ASCII);
                varFileList.Add(varFile);
            }

            varclsReturn.AddMessage(new clsMessage("I", "0000", $"Arquivo EDI {varName} gerado com {varDocList.Count} documento(s):" + Environment.NewLine + string.Join(Environment.NewLine, varFileList)));
            return varclsReturn;
        }

        private static string funcLine(string pRecord, params string[] pFields)
        {
            // Lines shorter than 120 are padded with spaces. Longer lines are not cut.
            return (pRecord + string.Concat(pFields)).PadRight(EdiLineSize);
        }

        private static string funcText(string pValue, int pSize)
        {
            string varText = clsFunction.funcClearSpecialCaracter(clsFunction.funcGetValue(pValue)).ToUpperInvariant();
            // Text that is too long is cut on the right; short text is padded with spaces on the
            // right.
            return (varText.Length > pSize ? varText.Substring(0, pSize) : varText).PadRight(pSize);
        }

        private static string funcNum(string pValue, int pSize)
        {
            // Example: 12.345.678/0001-90 keeps 12345678000190. With more digits than pSize the
            // rightmost ones are kept, and with fewer the value is left-padded with zeros.
            string varNum = new string(clsFunction.funcGetValue(pValue).Where(char.IsDigit).ToArray());
            return (varNum.Length > pSize ? varNum.Substring(varNum.Length - pSize) : varNum).PadLeft(pSize, '0');
        }

        private static decimal funcGetDecimal(string pValue)
        {
            // A comma is read as the decimal point. A value that still fails to parse yields 0.
            decimal.TryParse(clsFunction.funcGetValue(pValue).Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal varValue);
            return varValue;
        }

        private static string funcValue(string pValue)
        {
            // Example: 150,5 becomes 15050 cents and then 000000000015050. A minus sign is lost
            // because funcNum keeps only digits.
            return funcNum(Math.Round(funcGetDecimal(pValue) * 100).ToString("0", CultureInfo.InvariantCulture), 15);
        }

        private static string funcDate(string pValue)
        {
            // Parsed with the invariant culture. Anything that does not parse gives eight zeros.
            return DateTime.TryParse(clsFunction.funcGetValue(pValue), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime varDate) ? varDate.ToString("ddMMyyyy") : new string('0', 8);
        }

        private void funcRaise(string pMessage)
        {
            // Does nothing when no handler is attached.
            EventLongRunner?.Invoke(this, new EventLongRunnerEventArgs { RetMessage = pMessage });
        }
    }
}
