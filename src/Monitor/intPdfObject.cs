/*
 * PDF operations keyed by pChave, returning a FastReport Report, a path string, a clsReturn or a
 * bool; funcPreview runs non-modal unless pModal is true.
 */
using FastReport;

namespace Monitor
{
    public interface intPdfObject
    {
        void funcPreview(string pChave, bool pModal = false);
        clsReturn funcDownload(string pChave, string pFolderPath);
        string funcGenerate(string pChave);
        Report funcGetReport(string pChave);
        string funcGetFilePath(string pChave);
        bool funcPdfExist(string pChave);
    }
}
