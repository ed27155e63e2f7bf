/*
 * Saves each itensAverbados entry of an event's XML as one Event790700 row. Each row takes the
 * key, type and sequence from the parent Event, and its item fields come from the node's children.
 * Each date-time is split into a date and an hour by _clsHelper.
 */
using FluentFTP;
using System;
using System.Data.SqlTypes;
using System.Xml;
using System.Xml.XPath;

namespace Monitor
{
    public class clsXMLNFeEven790700 : clsAbsXmlObject
    {
        #region "Funções"

        /// <summary>
        /// Each row is inserted first, and any exception on insert leads to an update of the same
        /// row. An error from the update leaves the loop, and rows saved before it stay saved. With
        /// no itensAverbados node, nothing is written and an empty clsReturn comes back.
        /// </summary>
        public clsReturn funcSaveXmlObj(Event pEvent, XmlDocument pXmlDocument)
        {
            clsReturn _clsReturnFunc = new clsReturn();
            string _DateTime = string.Empty;
            clsDataEvent790700 clsDataEvent790700 = new clsDataEvent790700();
            try
            {
                foreach (XmlNode _node in pXmlDocument.GetElementsByTagName("itensAverbados"))
                {
                    //Monta o Event790700 a partir do item averbado...
                    Event790700 _Event790700 = new Event790700();
                    _Event790700.Chave = pEvent.Chave;
                    _Event790700.tpEvento = pEvent.tpEvento;
                    _Event790700.nSeqEvento = pEvent.nSeqEvento;
                    _Event790700.nDue = funcGetNodeValue(_node, "nDue");
                    _Event790700.nItem = funcGetNodeValue(_node, "nItem");
                    _Event790700.nItemDue = funcGetNodeValue(_node, "nItemDue");
                    _Event790700.qItem = funcGetNodeValue(_node, "qItem");
                    // _DateTime is reused: first for dhEmbarque, then for dhAverbacao.
                    _DateTime = funcGetNodeValue(_node, "dhEmbarque");
                    _Event790700.dtEmbarque = _clsHelper.funcGetData(_DateTime);
                    _Event790700.hrEmbarque = _clsHelper.funcGetHora(_DateTime);
                    _DateTime = funcGetNodeValue(_node, "dhAverbacao");
                    _Event790700.dtAverbacao = _clsHelper.funcGetData(_DateTime);
                    _Event790700.hrAverbacao = _clsHelper.funcGetHora(_DateTime);
                    _Event790700.motAlteracao = funcGetNodeValue(_node, "motAlteracao");

                    //Grava o Evento...
                    try
                    {
                        clsDataEvent790700.funcInsert(_Event790700);
                    }
                    catch
                    {
                        clsDataEvent790700.funcUpdate(_Event790700);
                    }
                }
                return _clsReturnFunc;
            }
            catch (System.Exception) { throw; }

        }

        /// <summary>
        /// The XmlNode indexer gives null when no child element has that name, so a missing tag
        /// throws here and comes back as an empty string.
        /// </summary>
        private string funcGetNodeValue(XmlNode pXmlNode, string pValueStr)
        {
            string _Retorno = string.Empty;
            try
            {
                _Retorno = pXmlNode[pValueStr].InnerText;
            }
            catch
            {
                _Retorno = string.Empty;
            }
            return _Retorno;
        }
        #endregion

    }
}
