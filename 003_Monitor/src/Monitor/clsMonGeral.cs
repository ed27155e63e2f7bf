using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Monitor
{
    /// <summary>
    /// Lists shared by the screens.
    /// </summary>
    public static partial class clsMonGeral
    {
        /// <summary>
        /// What a channel is for: RECEIV reads XML into the program, SENDER writes it out.
        /// </summary>
        public static List<clsObjectType> funcGetChannelProposalList()
        {
            return new List<clsObjectType>
            {
                new clsObjectType { Value = "RECEIV", Name = "Recebimento (entrada de XML)" },
                new clsObjectType { Value = "SENDER", Name = "Envio (saída de XML)" }
            };
        }

        /// <summary>
        /// Tells the user that a locked feature (its description from the catalogue, when there)
        /// is part of the paid plans.
        /// </summary>
        public static async Task funcGetSalesActionAsync(string pFeatExtId)
        {
            Feature varFeature = string.IsNullOrEmpty(pFeatExtId) ? null : await Task.Run(() => new clsDataFeature().funcGetItemByExtId(pFeatExtId));
            string varText = varFeature == null ? string.Empty : varFeature.FeatDescFunc + Environment.NewLine + Environment.NewLine + varFeature.FeatLongText + Environment.NewLine + Environment.NewLine;
            MessageBox.Show(varText + "Este recurso está disponível somente nos planos pagos.", "Recurso bloqueado", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// How a channel moves the files; the values clsInterfaceFactory and the receivers and
        /// senders test.
        /// </summary>
        public static List<clsObjectType> funcGetChannelTypeList()
        {
            return new List<clsObjectType>
            {
                new clsObjectType { Value = "FOLDER", Name = "Pasta" },
                new clsObjectType { Value = "FTP", Name = "FTP / SFTP" },
                new clsObjectType { Value = "EMAIL", Name = "E-mail" },
                new clsObjectType { Value = "SOCKET", Name = "Socket" },
                new clsObjectType { Value = "API", Name = "API Web" }
            };
        }
    }
}
