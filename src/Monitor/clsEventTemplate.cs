/*
 * Builds an Event for one enEvent choice, filling organ code, event type, sequence number and
 * description from fixed values. The document key is copied in every case, including None.
 */
namespace Monitor
{
    public class clsEventTemplate
    {
        /// <summary>
        /// None is pinned to 99, while the other members take 0 to 5 in declaration order.
        /// </summary>
        public enum enEvent
        {
            CienciaOperacao,
            ConfirmacaoOperacao,
            OperacaoNaoRealizada,
            OperacaoDesconhecida,
            DownloadXml,
            ServicoEmDesacordo,
            None = 99,
        }


        /// <summary>
        /// The default None matches no case, so the returned event carries only Chave. The first
        /// four cases share cOrgao "91" and nSeqEvento "01" and differ only in type and text.
        /// </summary>
        public Event Get(Filial pclsFilial, Document pclsDocument, enEvent pEventType = enEvent.None)
        {
            Event varclsEvent = new Event();
            varclsEvent.Chave = pclsDocument.Chave;

            switch (pEventType)
            {
                case enEvent.CienciaOperacao:
                    {
                        varclsEvent.cOrgao = "91";
                        varclsEvent.tpEvento = "210210";
                        varclsEvent.nSeqEvento = "01";
                        varclsEvent.xEvento = "Ciencia da Operacao";
                        break;
                    }
                case enEvent.ConfirmacaoOperacao:
                    {
                        varclsEvent.cOrgao = "91";
                        varclsEvent.tpEvento = "210200";
                        varclsEvent.nSeqEvento = "01";
                        varclsEvent.xEvento = "Confirmacao da Operacao";
                        break;
                    }
                case enEvent.OperacaoNaoRealizada:
                    {
                        varclsEvent.cOrgao = "91";
                        varclsEvent.tpEvento = "210240";
                        varclsEvent.nSeqEvento = "01";
                        varclsEvent.xEvento = "Operacao nao Realizada";
                        break;
                    }
                case enEvent.OperacaoDesconhecida:
                    {
                        varclsEvent.cOrgao = "91";
                        varclsEvent.tpEvento = "210220";
                        varclsEvent.nSeqEvento = "01";
                        varclsEvent.xEvento = "Desconhecimento da Operacao";
                        break;
                    }
                case enEvent.DownloadXml:
                    {
                        // Only this case copies the branch CNPJ onto the event, and its sequence
                        // is "1" rather than "01".
                        varclsEvent.Cnpj = pclsFilial.CNPJ;
                        varclsEvent.cOrgao = "91";
                        varclsEvent.tpEvento = "959595";
                        varclsEvent.nSeqEvento = "1";
                        varclsEvent.xEvento = "Download de XML";
                        break;
                    }
                case enEvent.ServicoEmDesacordo:
                    {
                        // cOrgao is the key's first two characters, so a key shorter than two
                        // characters throws ArgumentOutOfRangeException, and a null key throws
                        // NullReferenceException.
                        varclsEvent.cOrgao = pclsDocument.Chave.Substring(0, 2);
                        varclsEvent.tpEvento = "610110";
                        varclsEvent.nSeqEvento = "01";
                        varclsEvent.xEvento = "Prestacao do Servico em Desacordo";
                        break;
                    }
            }

            return varclsEvent;
        }
    }
}
