// Stand-in for the Limilabs.Client.IMAP namespace of the Mail.dll e-mail library (Imap,
// FolderInfo, FolderStatus), which no package registry serves. The protocol work is handed to
// MailKit's ImapClient. Only what the program uses is here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;

namespace Limilabs.Client.IMAP
{
    /// <summary>State of a folder when it is selected.</summary>
    public class FolderStatus
    {
        internal FolderStatus(int messageCount)
        {
            MessageCount = messageCount;
        }

        public int MessageCount { get; }
    }

    /// <summary>A folder on the server.</summary>
    public class FolderInfo
    {
        internal FolderInfo(string name)
        {
            Name = name;
        }

        /// <summary>The folder's full name with the server's separator, e.g. "INBOX.Processados"
        /// (or "INBOX/Processados"), the name that CreateFolder and MoveByUID take.</summary>
        public string Name { get; }

        public override string ToString() => Name;
    }

    /// <summary>
    /// IMAP client. Messages are named by their IMAP UID (a 32-bit value carried as a long), which
    /// is meaningful only within the folder selected at the time.
    /// </summary>
    public class Imap : ClientBase
    {
        private readonly ImapClient _client = new ImapClient();
        private IMailFolder _selected;

        public Imap()
        {
            Init();
        }

        internal override MailService Service => _client;

        /// <summary>Logs in with the user name and password.</summary>
        public void Login(string user, string password)
        {
            EnsureConnected();
            _client.Authenticate(user, password);
        }

        /// <summary>Selects INBOX for reading and writing.</summary>
        public FolderStatus SelectInbox()
        {
            EnsureConnected();
            return Select(_client.Inbox);
        }

        /// <summary>UIDs of every message in the selected folder, oldest first.</summary>
        public List<long> GetAll()
        {
            IMailFolder folder = Selected();
            return folder.Search(SearchQuery.All).Select(uid => (long)uid.Id).ToList();
        }

        /// <summary>The whole message, as the server stores it (eml bytes).</summary>
        public byte[] GetMessageByUID(long uid)
        {
            IMailFolder folder = Selected();
            using (Stream stream = folder.GetStream(ToUniqueId(uid)))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        /// <summary>Every folder of the personal namespace, INBOX included.</summary>
        public List<FolderInfo> GetFolders()
        {
            EnsureConnected();
            var result = new List<FolderInfo>();
            foreach (IMailFolder folder in _client.GetFolders(_client.PersonalNamespaces[0]))
            {
                result.Add(new FolderInfo(folder.FullName));
            }
            if (!result.Any(f => f.Name.Equals("INBOX", StringComparison.OrdinalIgnoreCase)))
                result.Insert(0, new FolderInfo(_client.Inbox.FullName));
            return result;
        }

        /// <summary>Creates a folder from its full name; a name containing the server's separator
        /// (e.g. "Inbox.Processados" where the separator is '.') is created under its parent.</summary>
        public void CreateFolder(string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
                throw new ArgumentException("The folder name is empty.", nameof(folderName));
            EnsureConnected();

            FolderNamespace personal = _client.PersonalNamespaces[0];
            char separator = personal.DirectorySeparator;
            int cut = separator == '\0' ? -1 : folderName.LastIndexOf(separator);

            IMailFolder parent;
            string leaf;
            if (cut > 0)
            {
                parent = _client.GetFolder(folderName.Substring(0, cut));
                leaf = folderName.Substring(cut + 1);
            }
            else
            {
                parent = _client.GetFolder(personal);
                leaf = folderName;
            }
            parent.Create(leaf, true);
        }

        /// <summary>Moves a message of the selected folder to the folder with this full name.
        /// Returns the message's UID in the destination when the server tells it.</summary>
        public long? MoveByUID(long uid, string folderName)
        {
            IMailFolder folder = Selected();
            IMailFolder destination = _client.GetFolder(folderName);
            UniqueId? moved = folder.MoveTo(ToUniqueId(uid), destination);
            return moved.HasValue ? (long?)moved.Value.Id : null;
        }

        /// <summary>Flags a message of the selected folder as deleted and expunges it.</summary>
        public void DeleteMessageByUID(long uid)
        {
            IMailFolder folder = Selected();
            UniqueId id = ToUniqueId(uid);
            folder.AddFlags(id, MessageFlags.Deleted, true);
            if ((_client.Capabilities & ImapCapabilities.UidPlus) != 0)
                folder.Expunge(new[] { id });
            else
                folder.Expunge();
        }

        private FolderStatus Select(IMailFolder folder)
        {
            folder.Open(FolderAccess.ReadWrite);
            _selected = folder;
            return new FolderStatus(folder.Count);
        }

        private IMailFolder Selected()
        {
            EnsureConnected();
            if (_selected == null || !_selected.IsOpen)
                throw new InvalidOperationException("No folder is selected: call SelectInbox first.");
            return _selected;
        }

        private static UniqueId ToUniqueId(long uid)
        {
            if (uid <= 0 || uid > uint.MaxValue)
                throw new ArgumentOutOfRangeException(nameof(uid), uid, "An IMAP UID is between 1 and 4294967295.");
            return new UniqueId((uint)uid);
        }
    }
}
