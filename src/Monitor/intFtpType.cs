/*
 * Synchronous FTP contract where each operation reports by bool except funcGetFileList, which
 * returns a list of strings. The remote directory is passed on each call, not held. Sending and
 * deleting also take pFilialId, while moving and receiving do not.
 */
using System.Collections.Generic;

namespace Monitor
{
    public interface intFtpType
    {
        bool funcTestConnection();
        bool funcTestDirectory(string pFtpDirectory);
        bool funcDisconnect();

        bool funcSendFile(string pFtpDirectory, string pFilePath, string pFilialId);
        bool funcDeleteFile(string pFtpDirectory, string pFileName, string pFilialId);
        bool funcMoveFile(string pFtpDirectory, string pFileName, string pFtpDestination);
        bool funcReceiveFile(string pFtpDirectory, string pFilePath);

        List<string> funcGetFileList(string pFtpDirectory);
    }
}
