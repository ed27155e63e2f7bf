using System.Collections.Generic;

namespace Monitor
{
    /// <summary>
    /// Mail operations return true when done; a failure is thrown to the caller.
    /// </summary>
    public interface intEmailType
    {
        bool funcSendFile(string pFilePath);
        bool funcTestConnection();
        bool funcCloseConnection();
        List<clsMailInfo> funcGetMailList();
        bool funcDeleteEmail(clsMailInfo pclsMailInfo);
        /// <summary>
        /// Moving a message needs the destination folder name as well as the message.
        /// </summary>
        bool funcMoveEmail(clsMailInfo pclsMailInfo, string pFolderDestination);
    }
}
