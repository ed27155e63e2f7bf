using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Monitor;

namespace data.fiscal.io
{
    /// <summary>
    /// The space the program's data takes, by category: each table's size as the engine reports
    /// it goes to the table's category; the stored files (DocBinary) are shared out among the XML
    /// categories by their contents' lengths, and the XML files kept in the configured folder
    /// (DbaFileStore "FOLDER") are added to their categories by their lengths.
    /// </summary>
    public class clsDbaStorageService : clsAbsEngineer
    {
        private const string consOther = "OTHER";

        /// <summary>CatIdent, Category, CateDesc, CatLock of each category, in the list's order.</summary>
        private static readonly clsDbaCategorySizeModel[] _CategoryList =
        {
            new clsDbaCategorySizeModel { CatIdent = "DOCUMENT", Category = "Documentos", CateDesc = "Dados dos documentos fiscais: participantes, valores, situação e vínculos", CatLock = true },
            new clsDbaCategorySizeModel { CatIdent = "XML-DOC", Category = "XML dos documentos", CateDesc = "Arquivos XML completos dos documentos fiscais", CatLock = true },
            new clsDbaCategorySizeModel { CatIdent = "EVENT", Category = "Eventos", CateDesc = "Dados dos eventos: cancelamentos, cartas de correção, manifestações", CatLock = true },
            new clsDbaCategorySizeModel { CatIdent = "XML-EVENT", Category = "XML dos eventos", CateDesc = "Arquivos XML dos eventos dos documentos", CatLock = true },
            new clsDbaCategorySizeModel { CatIdent = "XML-SUMMARY", Category = "XML dos resumos", CateDesc = "Resumos dos documentos recebidos da SEFAZ antes do XML completo" },
            new clsDbaCategorySizeModel { CatIdent = "QUEUE", Category = "Fila de documentos", CateDesc = "Documentos recebidos da SEFAZ (NSU) à espera de processamento" },
            new clsDbaCategorySizeModel { CatIdent = "FREE", Category = "Espaço recuperável", CateDesc = "Espaço de dados já apagados, devolvido ao liberar espaço" },
            new clsDbaCategorySizeModel { CatIdent = consOther, Category = "Outros", CateDesc = "Configurações, empresas, parceiros, banners e demais dados" },
        };

        /// <summary>The tables of a category; a table not named here is "OTHER".</summary>
        private static readonly Dictionary<string, string> _TableCategory = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Document", "DOCUMENT" }, { "DocHeadText", "DOCUMENT" }, { "DocStatus", "DOCUMENT" }, { "DocLink", "DOCUMENT" },
            { "Event", "EVENT" }, { "Event790700", "EVENT" }, { "DocQueue", "QUEUE" }, { "", "FREE" },
        };

        /// <summary>
        /// The category of a stored file by its name: "key.xml" a document, "key_dfedist.xml" its
        /// summary, "key-type-seq.xml" an event (key: the 44 digits of the access key).
        /// </summary>
        private static string funcGetFileCategory(string pFileName)
        {
            Match varMatch = Regex.Match(clsFunction.funcGetValue(pFileName), @"^\d{44}(_dfedist|-.+)?\.xml$", RegexOptions.IgnoreCase);
            if (!varMatch.Success) { return consOther; }
            string varTail = varMatch.Groups[1].Value;
            return varTail.Length == 0 ? "XML-DOC" : varTail.StartsWith("-") ? "XML-EVENT" : "XML-SUMMARY";
        }

        public async Task<List<clsDbaCategorySizeModel>> funcGetCategorySizeAsync()
        {
            intDatabase varDba = new clsDbaFactory().funcGetClass();
            Dictionary<string, decimal> varBytes = _CategoryList.ToDictionary(r => r.CatIdent, r => 0m);

            Dictionary<string, decimal> varTableList = await funcGetTableSizeAsync(varDba);
            foreach (KeyValuePair<string, decimal> varTable in varTableList.Where(r => !r.Key.Equals("DocBinary", StringComparison.OrdinalIgnoreCase)))
            {
                varBytes[_TableCategory.TryGetValue(varTable.Key, out string varCatIdent) ? varCatIdent : consOther] += varTable.Value;
            }

            // The DocBinary table's size shared out by the lengths of the files it stores.
            Dictionary<string, decimal> varFileBytes = (await varDba.funcQueryAsync<clsTableSize>("Select DocName As TableName, Length(Content) As Bytes From DocBinary"))
                .GroupBy(r => funcGetFileCategory(r.TableName)).ToDictionary(r => r.Key, r => r.Sum(t => t.Bytes));
            decimal varBinarySize, varContentSize = varFileBytes.Values.Sum();
            varTableList.TryGetValue("DocBinary", out varBinarySize);
            if (varContentSize > 0)
            {
                foreach (KeyValuePair<string, decimal> varFile in varFileBytes)
                {
                    varBytes[varFile.Key] += varBinarySize * varFile.Value / varContentSize;
                }
            }
            else
            {
                varBytes[consOther] += varBinarySize;
            }

            Configuration varConfig = await new clsDataConfig().funcGetItemByKeyAsync();
            string varFolder = clsFunction.funcFixFilePath(clsFunction.funcGetValue(varConfig?.DbaFileFolder));
            if (clsFunction.funcGetDbaFileStore(varConfig).Equals("FOLDER") && !clsFunction.IsEmpty(varFolder) && Directory.Exists(varFolder))
            {
                foreach (FileInfo varFile in new DirectoryInfo(varFolder).EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    varBytes[funcGetFileCategory(varFile.Name)] += varFile.Length;
                }
            }

            decimal varTotal = varBytes.Values.Sum();
            return _CategoryList.Select(r => new clsDbaCategorySizeModel
            {
                CatIdent = r.CatIdent,
                Category = r.Category,
                CateDesc = r.CateDesc,
                CatLock = r.CatLock,
                CateSize = Math.Round(varBytes[r.CatIdent] / 1024 / 1024, 2),
                CatePerc = varTotal > 0 ? Math.Round(varBytes[r.CatIdent] * 100 / varTotal, 1) : 0,
            }).OrderByDescending(r => r.CateSize).ToList();
        }
    }
}
