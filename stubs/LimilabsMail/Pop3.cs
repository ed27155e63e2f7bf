// Stand-in for the Limilabs.Client.POP3 namespace of the Mail.dll e-mail library (Pop3), which no
// package registry serves. The protocol work is handed to MailKit's Pop3Client. Only what the
// program uses is here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MailKit;
using MailKit.Net.Pop3;

namespace Limilabs.Client.POP3
{
    /// <summary>
    /// POP3 client. Messages are named by their UIDL string; the stand-in maps it to the message's
    /// index in the session. Deletions take effect when the session ends with <c>Close</c>.
    /// </summary>
    public class Pop3 : ClientBase
    {
        private readonly Pop3Client _client = new Pop3Client();
        private List<string> _uids; // UIDL list of this session, by message index

        public Pop3()
        {
            Init();
        }

        internal override MailService Service => _client;

        /// <summary>Logs in with the user name and password.</summary>
        public void Login(string user, string password)
        {
            EnsureConnected();
            _client.Authenticate(user, password);
            _uids = null;
        }

        /// <summary>UIDs (UIDL) of every message in the mailbox.</summary>
        public List<string> GetAll()
        {
            EnsureConnected();
            _uids = _client.GetMessageUids().ToList();
            return new List<string>(_uids);
        }

        /// <summary>The whole message (eml bytes).</summary>
        public byte[] GetMessageByUID(string uid)
        {
            int index = IndexOf(uid);
            using (Stream stream = _client.GetStream(index))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        /// <summary>Marks the message for deletion; the server removes it when Close ends the session.</summary>
        public void DeleteMessageByUID(string uid)
        {
            int index = IndexOf(uid);
            _client.DeleteMessage(index);
        }

        private int IndexOf(string uid)
        {
            if (uid == null)
                throw new ArgumentNullException(nameof(uid));
            EnsureConnected();

            // Indexes stay fixed for the whole POP3 session (deleted messages keep theirs), so the
            // list is fetched again only for a UID it does not know.
            int index = _uids == null ? -1 : _uids.IndexOf(uid);
            if (index < 0)
            {
                _uids = _client.GetMessageUids().ToList();
                index = _uids.IndexOf(uid);
            }
            if (index < 0)
                throw new InvalidOperationException("There is no message with UID '" + uid + "' in the mailbox.");
            return index;
        }
    }
}
