// Part of the stand-in for the fiscal document-printing libraries (the DANFE, DANFE NFC-e, DACTE
// and DAMDFE layouts and the printed events), which no package registry serves: what each printed
// form shows, read from the document's own XML. A plain page, not the official layout: type,
// number, access key, protocol, the parties, the items or cargo, the totals.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Stubs.DFePrinting
{
    /// <summary>
    /// Builds a plain printed page for each fiscal document kind from its processed XML. NFe covers
    /// both NF-e and NFC-e, with model 65 switching the title and adding the consumer, payment and
    /// lookup sections. CTe and MDFe cover the transport documents, and Event prints an event plus
    /// a short summary of its document when that XML is given. Each public method finds the inf
    /// group with Get, writes headings and fields into a PrintedPage in reading order, and ends
    /// with Developer setting the footer. Shared helpers cope with missing tags: Join drops blank
    /// parts, Money, Quantity and Date return the raw text when it does not parse, and Code falls
    /// back to the bare code when a table lacks it.
    /// </summary>
    internal static class Layouts
    {
        /// <summary>The DANFE of an NF-e or NFC-e (an nfeProc).</summary>
        public static PrintedPage NFe(DFeXml pProc, bool pCanceled, string pDeveloper)
        {
            DFeXml varInf = pProc.Get("//infNFe");
            string varKey = Key(varInf.Attr("Id"), "NFe", pProc.Text("//infProt/chNFe"));
            bool varNFCe = varInf.Text("ide/mod") == "65";
            string varTitle = varNFCe ? "DANFE NFC-e" : "DANFE";
            var varPage = new PrintedPage(varTitle, varTitle + " " + varKey);

            varPage.Text(varNFCe ? "Documento Auxiliar da Nota Fiscal de Consumidor Eletrônica" : "Documento Auxiliar da Nota Fiscal Eletrônica");
            if (pCanceled) varPage.Field("Situação", "DOCUMENTO CANCELADO");
            string varDirection = varInf.Text("ide/tpNF") == "0" ? " - entrada" : varInf.Text("ide/tpNF") == "1" ? " - saída" : string.Empty;
            varPage.Field("Tipo", (varNFCe ? "NFC-e, modelo 65" : "NF-e, modelo 55") + varDirection);
            varPage.Field("Número / série", varInf.Text("ide/nNF") + " / " + varInf.Text("ide/serie"));
            // The access key is printed only as text in this stub, while the official NF-e DANFE
            // also shows it as a Code 128 barcode.
            varPage.Field("Chave de acesso", varKey);
            varPage.Field("Protocolo de autorização", Join(" - ", pProc.Text("//infProt/nProt"), Date(pProc.Text("//infProt/dhRecbto"))));
            varPage.Field("Emissão", Date(varInf.Text("ide/dhEmi")));
            varPage.Field("Natureza da operação", varInf.Text("ide/natOp"));

            Party(varPage, "Emitente", varInf.Get("emit"), "enderEmit");
            if (varInf.Get("dest").Exists)
            {
                Party(varPage, varNFCe ? "Consumidor" : "Destinatário / remetente", varInf.Get("dest"), "enderDest");
            }
            else if (varNFCe)
            {
                varPage.Heading("Consumidor");
                varPage.Text("CONSUMIDOR NÃO IDENTIFICADO");
            }

            varPage.Heading("Produtos / serviços");
            List<DFeXml> varItems = varInf.All("det");
            // Only the first 15 items are printed in this stub, and the rest are just counted
            // below; the official DANFE lists every item, continuing on further sheets when
            // needed.
            foreach (DFeXml varItem in varItems.Take(15))
            {
                DFeXml varProd = varItem.Get("prod");
                varPage.Text(Join("  ", varItem.Attr("nItem") + ".", varProd.Text("cProd"), varProd.Text("xProd"), "-",
                    Quantity(varProd.Text("qCom")) + " " + varProd.Text("uCom"), "x", Money(varProd.Text("vUnCom"), 4), "=", Money(varProd.Text("vProd"))));
            }
            if (varItems.Count > 15) varPage.Text("... e mais " + (varItems.Count - 15) + " itens");

            DFeXml varTotal = varInf.Get("total/ICMSTot");
            varPage.Heading("Totais");
            varPage.Field("Base de cálculo do ICMS", Money(varTotal.Text("vBC")));
            varPage.Field("Valor do ICMS", Money(varTotal.Text("vICMS")));
            varPage.Field("Valor dos produtos", Money(varTotal.Text("vProd")));
            varPage.Field("Valor do frete", NonZero(varTotal.Text("vFrete")));
            varPage.Field("Desconto", NonZero(varTotal.Text("vDesc")));
            varPage.Field("Valor total da nota", Money(varTotal.Text("vNF")));

            DFeXml varTransp = varInf.Get("transp");
            if (!varNFCe && varTransp.Exists)
            {
                varPage.Heading("Transportador / volumes");
                varPage.Field("Modalidade do frete", Code(varTransp.Text("modFrete"), _FreightModes));
                DFeXml varCarrier = varTransp.Get("transporta");
                if (varCarrier.Exists) varPage.Field("Transportador", Join(" - ", varCarrier.Text("xNome"), TaxId(varCarrier)));
                foreach (DFeXml varVol in varTransp.All("vol"))
                {
                    varPage.Field("Volumes", Join(", ", Join(" ", varVol.Text("qVol"), varVol.Text("esp")),
                        varVol.Text("pesoB") == string.Empty ? string.Empty : "peso bruto " + Quantity(varVol.Text("pesoB")) + " kg"));
                }
            }
            List<DFeXml> varDups = varInf.All("cobr/dup");
            if (varDups.Count > 0)
            {
                varPage.Field("Duplicatas", string.Join("; ", varDups.Select(r => Join(" ", r.Text("nDup"), "venc. " + Date(r.Text("dVenc")), Money(r.Text("vDup"))))));
            }
            if (varNFCe)
            {
                varPage.Heading("Pagamento");
                foreach (DFeXml varPag in varInf.All("pag/detPag")) varPage.Field(Code(varPag.Text("tPag"), _PaymentTypes), Money(varPag.Text("vPag")));
                varPage.Field("Troco", Money(varInf.Text("pag/vTroco")));
            }

            string varNotes = Join(" ", varInf.Text("infAdic/infAdFisco"), varInf.Text("infAdic/infCpl"));
            if (varNotes != string.Empty)
            {
                varPage.Heading("Informações complementares");
                varPage.Text(varNotes);
            }
            if (varNFCe)
            {
                varPage.Heading("Consulta");
                varPage.Field("Consulte pela chave de acesso em", pProc.Text("//infNFeSupl/urlChave"));
                // The QR Code content is printed as plain text in this stub, while the official
                // DANFE NFC-e renders it as a QR Code image.
                varPage.Field("QR Code", pProc.Text("//infNFeSupl/qrCode"));
            }
            Developer(varPage, pDeveloper);
            return varPage;
        }

        /// <summary>The DACTE of a CT-e (a cteProc).</summary>
        public static PrintedPage CTe(DFeXml pProc, string pDeveloper)
        {
            DFeXml varInf = pProc.Get("//infCte");
            string varKey = Key(varInf.Attr("Id"), "CTe", pProc.Text("//infProt/chCTe"));
            var varPage = new PrintedPage("DACTE", "DACTE " + varKey);
            DFeXml varIde = varInf.Get("ide");

            varPage.Text("Documento Auxiliar do Conhecimento de Transporte Eletrônico");
            varPage.Field("Tipo", Join(", ", "CT-e, modelo 57", Code(varIde.Text("tpCTe"), _CTeTypes), Code(varIde.Text("tpServ"), _ServiceTypes), "modal " + Code(varIde.Text("modal"), _Modes)));
            varPage.Field("Número / série", varIde.Text("nCT") + " / " + varIde.Text("serie"));
            varPage.Field("Chave de acesso", varKey);
            varPage.Field("Protocolo de autorização", Join(" - ", pProc.Text("//infProt/nProt"), Date(pProc.Text("//infProt/dhRecbto"))));
            varPage.Field("Emissão", Date(varIde.Text("dhEmi")));
            varPage.Field("CFOP / natureza da operação", Join(" - ", varIde.Text("CFOP"), varIde.Text("natOp")));
            varPage.Field("Início da prestação", Town(varIde.Text("xMunIni"), varIde.Text("UFIni")));
            varPage.Field("Término da prestação", Town(varIde.Text("xMunFim"), varIde.Text("UFFim")));

            Party(varPage, "Emitente", varInf.Get("emit"), "enderEmit");
            Party(varPage, "Remetente", varInf.Get("rem"), "enderReme");
            Party(varPage, "Expedidor", varInf.Get("exped"), "enderExped");
            Party(varPage, "Recebedor", varInf.Get("receb"), "enderReceb");
            Party(varPage, "Destinatário", varInf.Get("dest"), "enderDest");
            DFeXml varTaker = CTeTaker(varInf, out string varTakerRole);
            if (varTakerRole == null)
            {
                Party(varPage, "Tomador do serviço", varTaker, "enderToma");
            }
            else
            {
                varPage.Heading("Tomador do serviço");
                varPage.Text(Join(" - ", "O " + varTakerRole.ToLowerInvariant(), varTaker.Text("xNome"), TaxId(varTaker)));
            }

            DFeXml varNorm = varInf.Get("infCTeNorm");
            if (varNorm.Exists)
            {
                varPage.Heading("Carga");
                varPage.Field("Produto predominante", varNorm.Text("infCarga/proPred"));
                varPage.Field("Valor da carga", Money(varNorm.Text("infCarga/vCarga")));
                varPage.Field("Quantidades", string.Join("; ", varNorm.All("infCarga/infQ").Select(r => r.Text("tpMed") + " " + Quantity(r.Text("qCarga")) + " " + (_Units.TryGetValue(r.Text("cUnid"), out string varUnit) ? varUnit : r.Text("cUnid")))));
                varPage.Field("RNTRC", varNorm.Text("infModal/rodo/RNTRC"));
                var varDocs = varNorm.All("infDoc/infNFe").Select(r => "NF-e " + r.Text("chave"))
                    .Concat(varNorm.All("infDoc/infNF").Select(r => "NF " + r.Text("nDoc") + " série " + r.Text("serie")))
                    .Concat(varNorm.All("infDoc/infOutros").Select(r => Join(" ", "Outro documento", r.Text("nDoc"), r.Text("descOutros")))).ToList();
                if (varDocs.Count > 0)
                {
                    varPage.Heading("Documentos transportados");
                    foreach (string varDoc in varDocs) varPage.Text(varDoc);
                }
            }

            varPage.Heading("Valores da prestação");
            foreach (DFeXml varComp in varInf.All("vPrest/Comp")) varPage.Field(varComp.Text("xNome"), Money(varComp.Text("vComp")));
            varPage.Field("Valor total da prestação", Money(varInf.Text("vPrest/vTPrest")));
            varPage.Field("Valor a receber", Money(varInf.Text("vPrest/vRec")));
            DFeXml varIcms = varInf.Get("imp/ICMS").Children.FirstOrDefault() ?? new DFeXml(null);
            if (varIcms.Exists)
            {
                varPage.Field("ICMS", Join(", ", "CST " + varIcms.Text("CST"), varIcms.Text("vBC") == string.Empty ? string.Empty : "base " + Money(varIcms.Text("vBC")),
                    varIcms.Text("pICMS") == string.Empty ? string.Empty : "alíquota " + Quantity(varIcms.Text("pICMS")) + "%",
                    varIcms.Text("vICMS") == string.Empty ? string.Empty : "valor " + Money(varIcms.Text("vICMS"))));
            }
            if (varInf.Text("compl/xObs") != string.Empty)
            {
                varPage.Heading("Observações");
                varPage.Text(varInf.Text("compl/xObs"));
            }
            Developer(varPage, pDeveloper);
            return varPage;
        }

        /// <summary>The DAMDFE of an MDF-e (an mdfeProc).</summary>
        public static PrintedPage MDFe(DFeXml pProc, string pDeveloper)
        {
            DFeXml varInf = pProc.Get("//infMDFe");
            string varKey = Key(varInf.Attr("Id"), "MDFe", pProc.Text("//infProt/chMDFe"));
            var varPage = new PrintedPage("DAMDFE", "DAMDFE " + varKey);
            DFeXml varIde = varInf.Get("ide");

            varPage.Text("Documento Auxiliar do Manifesto Eletrônico de Documentos Fiscais");
            varPage.Field("Tipo", "MDF-e, modelo 58, modal " + Code(varIde.Text("modal"), _MDFeModes));
            varPage.Field("Número / série", varIde.Text("nMDF") + " / " + varIde.Text("serie"));
            varPage.Field("Chave de acesso", varKey);
            varPage.Field("Protocolo de autorização", Join(" - ", pProc.Text("//infProt/nProt"), Date(pProc.Text("//infProt/dhRecbto"))));
            varPage.Field("Emissão", Date(varIde.Text("dhEmi")));
            varPage.Field("Início da viagem", Date(varIde.Text("dhIniViagem")));
            varPage.Field("Percurso", string.Join(" - ", new[] { varIde.Text("UFIni") }.Concat(varIde.All("infPercurso").Select(r => r.Text("UFPer"))).Concat(new[] { varIde.Text("UFFim") })));

            Party(varPage, "Emitente", varInf.Get("emit"), "enderEmit");
            foreach (DFeXml varHirer in varInf.All("//infContratante")) Party(varPage, "Contratante", varHirer, null);

            DFeXml varRoad = varInf.Get("infModal/rodo");
            if (varRoad.Exists)
            {
                varPage.Heading("Veículo e condutor");
                varPage.Field("RNTRC", varRoad.Text("infANTT/RNTRC"));
                varPage.Field("Placa do veículo de tração", Join(" / ", varRoad.Text("veicTracao/placa"), varRoad.Text("veicTracao/UF")));
                foreach (DFeXml varTrailer in varRoad.All("veicReboque")) varPage.Field("Placa do reboque", Join(" / ", varTrailer.Text("placa"), varTrailer.Text("UF")));
                foreach (DFeXml varDriver in varRoad.All("veicTracao/condutor")) varPage.Field("Condutor", Join(" - ", varDriver.Text("xNome"), TaxId(varDriver)));
            }

            varPage.Heading("Carregamento e descarga");
            varPage.Field("Carregamento", string.Join(", ", varIde.All("infMunCarrega").Select(r => r.Text("xMunCarrega"))));
            foreach (DFeXml varPlace in varInf.All("infDoc/infMunDescarga"))
            {
                var varKeys = varPlace.All("infCTe").Select(r => "CT-e " + r.Text("chCTe")).Concat(varPlace.All("infNFe").Select(r => "NF-e " + r.Text("chNFe")));
                varPage.Field("Descarga em " + varPlace.Text("xMunDescarga"), string.Join("; ", varKeys));
            }

            DFeXml varTotal = varInf.Get("tot");
            varPage.Heading("Totais");
            varPage.Field("Quantidade de CT-e", varTotal.Text("qCTe"));
            varPage.Field("Quantidade de NF-e", varTotal.Text("qNFe"));
            varPage.Field("Peso bruto da carga", varTotal.Text("qCarga") == string.Empty ? string.Empty : Quantity(varTotal.Text("qCarga")) + (varTotal.Text("cUnid") == "02" ? " t" : " kg"));
            varPage.Field("Valor total da carga", Money(varTotal.Text("vCarga")));

            foreach (DFeXml varInsurance in varInf.All("seg"))
            {
                varPage.Heading("Seguro da carga");
                varPage.Field("Seguradora", Join(" - ", varInsurance.Text("infSeg/xSeg"), TaxId(varInsurance.Get("infSeg"))));
                varPage.Field("Apólice / averbação", Join(" / ", varInsurance.Text("nApol"), string.Join(", ", varInsurance.All("nAver").Select(r => r.Value))));
            }
            if (varInf.Text("infAdic/infCpl") != string.Empty)
            {
                varPage.Heading("Informações complementares");
                varPage.Text(varInf.Text("infAdic/infCpl"));
            }
            Developer(varPage, pDeveloper);
            return varPage;
        }

        /// <summary>
        /// The printed form of an event (procEventoNFe, procEventoCTe, procEventoMDFe) and, when its
        /// document's XML was given, that document's number, parties and total.
        /// </summary>
        public static PrintedPage Event(DFeXml pProcEvento, DFeXml pDocProc, string pDeveloper)
        {
            DFeXml varInf = pProcEvento.Get("//infEvento");
            DFeXml varAnswer = pProcEvento.Children.Where(r => r.Name.StartsWith("retEvento")).Select(r => r.Get("infEvento")).FirstOrDefault() ?? new DFeXml(null);
            string varKey = new[] { "chNFe", "chCTe", "chMDFe" }.Select(r => varInf.Text(r)).FirstOrDefault(r => r != string.Empty) ?? string.Empty;
            // The model is in the key (positions 21-22).
            string varFamily = varKey.Length == 44 && _Models.TryGetValue(varKey.Substring(20, 2), out string varModel) ? varModel : "do DF-e";
            string varType = varInf.Text("tpEvento");
            DFeXml varDetail = varInf.Get("detEvento");
            string varName = varDetail.Text("//descEvento");
            if (varName == string.Empty) varName = varAnswer.Text("xEvento");
            if (varName == string.Empty) varName = "Evento " + varType;

            var varPage = new PrintedPage(varName, "Evento " + varType + " " + varFamily + " " + varKey);
            varPage.Text("Evento " + varFamily);
            varPage.Field("Tipo do evento", Join(" - ", varType, varName));
            varPage.Field("Sequência", varInf.Text("nSeqEvento"));
            varPage.Field("Chave de acesso do documento", varKey);
            varPage.Field("Autor", Join(" - ", TaxId(varInf), varInf.Text("cOrgao") == string.Empty ? string.Empty : "órgão " + varInf.Text("cOrgao")));
            varPage.Field("Data do evento", Date(varInf.Text("dhEvento")));
            varPage.Field("Protocolo do evento", Join(" - ", varAnswer.Text("nProt"), Date(varAnswer.Text("dhRegEvento"))));
            varPage.Field("Situação", Join(" - ", varAnswer.Text("cStat"), varAnswer.Text("xMotivo")));

            varPage.Heading("Detalhe do evento");
            foreach (DFeXml varLeaf in Leaves(varDetail).Where(r => r.Name != "descEvento"))
            {
                string varValue = varLeaf.Name.StartsWith("dt") || varLeaf.Name.StartsWith("dh") ? Date(varLeaf.Value) : varLeaf.Value;
                varPage.Field(_EventFields.TryGetValue(varLeaf.Name, out string varLabel) ? varLabel : varLeaf.Name, varValue);
            }

            varPage.Heading("Documento");
            if (pDocProc == null || !pDocProc.Exists)
            {
                varPage.Text("O XML do documento não foi encontrado; o evento é impresso sem os dados dele.");
            }
            else
            {
                Summary(varPage, pDocProc);
            }
            Developer(varPage, pDeveloper);
            return varPage;
        }

        /// <summary>A document in a few lines: kind, number, issuer, the other parties, total.</summary>
        private static void Summary(PrintedPage pPage, DFeXml pProc)
        {
            switch (pProc.Name)
            {
                case "nfeProc":
                    DFeXml varNFe = pProc.Get("//infNFe");
                    pPage.Field("Documento", (varNFe.Text("ide/mod") == "65" ? "NFC-e" : "NF-e") + " número " + varNFe.Text("ide/nNF") + " série " + varNFe.Text("ide/serie") + ", emissão " + Date(varNFe.Text("ide/dhEmi")));
                    pPage.Field("Emitente", Join(" - ", varNFe.Text("emit/xNome"), TaxId(varNFe.Get("emit"))));
                    pPage.Field("Destinatário", Join(" - ", varNFe.Text("dest/xNome"), TaxId(varNFe.Get("dest"))));
                    pPage.Field("Valor total da nota", Money(varNFe.Text("total/ICMSTot/vNF")));
                    break;
                case "cteProc":
                    DFeXml varCTe = pProc.Get("//infCte");
                    pPage.Field("Documento", "CT-e número " + varCTe.Text("ide/nCT") + " série " + varCTe.Text("ide/serie") + ", emissão " + Date(varCTe.Text("ide/dhEmi")));
                    pPage.Field("Emitente", Join(" - ", varCTe.Text("emit/xNome"), TaxId(varCTe.Get("emit"))));
                    pPage.Field("Remetente", Join(" - ", varCTe.Text("rem/xNome"), TaxId(varCTe.Get("rem"))));
                    pPage.Field("Destinatário", Join(" - ", varCTe.Text("dest/xNome"), TaxId(varCTe.Get("dest"))));
                    DFeXml varTaker = CTeTaker(varCTe, out string varRole);
                    pPage.Field("Tomador do serviço", Join(" - ", varRole, varTaker.Text("xNome"), TaxId(varTaker)));
                    pPage.Field("Valor total da prestação", Money(varCTe.Text("vPrest/vTPrest")));
                    break;
                case "mdfeProc":
                    DFeXml varMDFe = pProc.Get("//infMDFe");
                    pPage.Field("Documento", "MDF-e número " + varMDFe.Text("ide/nMDF") + " série " + varMDFe.Text("ide/serie") + ", emissão " + Date(varMDFe.Text("ide/dhEmi")));
                    pPage.Field("Emitente", Join(" - ", varMDFe.Text("emit/xNome"), TaxId(varMDFe.Get("emit"))));
                    foreach (DFeXml varHirer in varMDFe.All("//infContratante")) pPage.Field("Contratante", Join(" - ", varHirer.Text("xNome"), TaxId(varHirer)));
                    pPage.Field("Valor total da carga", Money(varMDFe.Text("tot/vCarga")));
                    break;
            }
        }

        /// <summary>The CT-e's taker: one of its parties named by toma3 (role given), or its own toma4 group (role null).</summary>
        private static DFeXml CTeTaker(DFeXml pInf, out string pRole)
        {
            switch (pInf.Text("ide/toma3/toma") + pInf.Text("ide/toma03/toma"))
            {
                case "0": pRole = "Remetente"; return pInf.Get("rem");
                case "1": pRole = "Expedidor"; return pInf.Get("exped");
                case "2": pRole = "Recebedor"; return pInf.Get("receb");
                case "3": pRole = "Destinatário"; return pInf.Get("dest");
                default: pRole = null; return pInf.Get("ide/toma4");
            }
        }

        private static IEnumerable<DFeXml> Leaves(DFeXml pNode)
        {
            foreach (DFeXml varChild in pNode.Children)
            {
                if (varChild.IsLeaf) yield return varChild;
                else foreach (DFeXml varLeaf in Leaves(varChild)) yield return varLeaf;
            }
        }

        private static void Party(PrintedPage pPage, string pHeading, DFeXml pParty, string pAddressTag)
        {
            if (!pParty.Exists) return;
            pPage.Heading(pHeading);
            pPage.Field("Nome / razão social", pParty.Text("xNome"));
            string varIE = pParty.Text("IE");
            pPage.Field(TaxLabel(pParty), Join("   ", TaxNumber(pParty), varIE == string.Empty ? string.Empty : "Inscrição estadual: " + varIE));
            if (pAddressTag == null) return;
            DFeXml varAddress = pParty.Get(pAddressTag);
            pPage.Field("Endereço", Join(", ", Join(" ", varAddress.Text("xLgr"), varAddress.Text("nro")), varAddress.Text("xCpl"), varAddress.Text("xBairro"),
                Town(varAddress.Text("xMun"), varAddress.Text("UF")), varAddress.Text("CEP") == string.Empty ? string.Empty : "CEP " + varAddress.Text("CEP")));
        }

        private static string TaxLabel(DFeXml pParty) => pParty.Text("CNPJ") != string.Empty ? "CNPJ" : pParty.Text("CPF") != string.Empty ? "CPF" : "Identificação";

        private static string TaxNumber(DFeXml pParty)
        {
            string varCnpj = pParty.Text("CNPJ");
            if (varCnpj.Length == 14) return varCnpj.Substring(0, 2) + "." + varCnpj.Substring(2, 3) + "." + varCnpj.Substring(5, 3) + "/" + varCnpj.Substring(8, 4) + "-" + varCnpj.Substring(12);
            string varCpf = pParty.Text("CPF");
            if (varCpf.Length == 11) return varCpf.Substring(0, 3) + "." + varCpf.Substring(3, 3) + "." + varCpf.Substring(6, 3) + "-" + varCpf.Substring(9);
            return varCnpj + varCpf + pParty.Text("idEstrangeiro");
        }

        private static string TaxId(DFeXml pParty)
        {
            string varNumber = TaxNumber(pParty);
            return varNumber == string.Empty ? string.Empty : TaxLabel(pParty) + " " + varNumber;
        }

        private static string Key(string pId, string pPrefix, string pFallback) =>
            pId.StartsWith(pPrefix) && pId.Length > pPrefix.Length ? pId.Substring(pPrefix.Length) : pFallback;

        private static void Developer(PrintedPage pPage, string pDeveloper)
        {
            if (!string.IsNullOrWhiteSpace(pDeveloper)) pPage.Footer = "Desenvolvedor: " + pDeveloper;
        }

        private static string Town(string pTown, string pState) => Join("/", pTown, pState);

        private static string Join(string pSeparator, params string[] pParts) =>
            string.Join(pSeparator, pParts.Where(r => !string.IsNullOrWhiteSpace(r)));

        private static string Code(string pCode, Dictionary<string, string> pNames) =>
            pNames.TryGetValue(pCode, out string varName) ? pCode + " - " + varName : pCode;

        private static readonly NumberFormatInfo _Brazil = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = ".", NumberGroupSizes = new[] { 3 } };

        private static string Money(string pValue, int pMaxDecimals = 2)
        {
            if (!decimal.TryParse(pValue, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal varValue)) return pValue;
            return "R$ " + varValue.ToString("#,##0.00" + new string('#', Math.Max(0, pMaxDecimals - 2)), _Brazil);
        }

        private static string NonZero(string pValue) =>
            decimal.TryParse(pValue, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal varValue) && varValue != 0 ? Money(pValue) : string.Empty;

        private static string Quantity(string pValue) =>
            decimal.TryParse(pValue, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal varValue) ? varValue.ToString("#,##0.####", _Brazil) : pValue;

        /// <summary>A date as the document wrote it (its own clock and offset), in the Brazilian order.</summary>
        private static string Date(string pValue)
        {
            if (!DateTimeOffset.TryParse(pValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset varDate)) return pValue;
            return varDate.ToString(pValue.Length <= 10 ? "dd/MM/yyyy" : "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>The document's kind, by the model in its key, as in "Evento da NF-e".</summary>
        private static readonly Dictionary<string, string> _Models = new Dictionary<string, string>
        {
            ["55"] = "da NF-e", ["65"] = "da NFC-e", ["57"] = "do CT-e", ["58"] = "do MDF-e"
        };

        private static readonly Dictionary<string, string> _FreightModes = new Dictionary<string, string>
        {
            ["0"] = "por conta do remetente (CIF)", ["1"] = "por conta do destinatário (FOB)", ["2"] = "por conta de terceiros",
            ["3"] = "próprio por conta do remetente", ["4"] = "próprio por conta do destinatário", ["9"] = "sem ocorrência de transporte"
        };

        private static readonly Dictionary<string, string> _PaymentTypes = new Dictionary<string, string>
        {
            ["01"] = "Dinheiro", ["02"] = "Cheque", ["03"] = "Cartão de crédito", ["04"] = "Cartão de débito", ["05"] = "Crédito loja",
            ["10"] = "Vale alimentação", ["11"] = "Vale refeição", ["12"] = "Vale presente", ["13"] = "Vale combustível",
            ["15"] = "Boleto bancário", ["16"] = "Depósito bancário", ["17"] = "PIX", ["18"] = "Transferência bancária",
            ["19"] = "Programa de fidelidade", ["90"] = "Sem pagamento", ["99"] = "Outros"
        };

        private static readonly Dictionary<string, string> _CTeTypes = new Dictionary<string, string>
        {
            ["0"] = "normal", ["1"] = "de complemento de valores", ["2"] = "de anulação", ["3"] = "substituto"
        };

        private static readonly Dictionary<string, string> _ServiceTypes = new Dictionary<string, string>
        {
            ["0"] = "serviço normal", ["1"] = "subcontratação", ["2"] = "redespacho", ["3"] = "redespacho intermediário", ["4"] = "serviço vinculado a multimodal"
        };

        private static readonly Dictionary<string, string> _Modes = new Dictionary<string, string>
        {
            ["01"] = "rodoviário", ["02"] = "aéreo", ["03"] = "aquaviário", ["04"] = "ferroviário", ["05"] = "dutoviário", ["06"] = "multimodal"
        };

        private static readonly Dictionary<string, string> _MDFeModes = new Dictionary<string, string>
        {
            ["1"] = "rodoviário", ["2"] = "aéreo", ["3"] = "aquaviário", ["4"] = "ferroviário"
        };

        private static readonly Dictionary<string, string> _Units = new Dictionary<string, string>
        {
            ["00"] = "m3", ["01"] = "kg", ["02"] = "t", ["03"] = "unidades", ["04"] = "litros", ["05"] = "MMBTU"
        };

        private static readonly Dictionary<string, string> _EventFields = new Dictionary<string, string>
        {
            ["xCorrecao"] = "Correção", ["xCondUso"] = "Condições de uso", ["xJust"] = "Justificativa", ["nProt"] = "Protocolo do documento",
            ["xObs"] = "Observação", ["indDesacordoOper"] = "Desacordo com a operação", ["grupoAlterado"] = "Grupo alterado",
            ["campoAlterado"] = "Campo alterado", ["valorAlterado"] = "Valor alterado", ["nroItemAlterado"] = "Item alterado",
            ["dtEnc"] = "Data de encerramento", ["cUF"] = "UF", ["cMun"] = "Município", ["xNome"] = "Nome", ["CPF"] = "CPF",
            ["chNFeRef"] = "NF-e substituta", ["chCTe"] = "CT-e", ["chNFe"] = "NF-e", ["cOrgaoAutor"] = "Órgão autor",
            ["tpAutor"] = "Tipo do autor", ["verAplic"] = "Versão do aplicativo", ["dhEntrega"] = "Entrega", ["nDoc"] = "Documento do recebedor"
        };
    }
}
