// Stand-in for the Limilabs.Mail namespace of the Mail.dll e-mail library (IMail, MailBuilder),
// which no package registry serves. Messages are built and parsed by MimeKit. Only what the
// program uses is here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Limilabs.Mail.Headers;
using Limilabs.Mail.MIME;
using MimeKit;
using MimeKit.Utils;

namespace Limilabs.Mail
{
    /// <summary>A received or built e-mail message.</summary>
    public interface IMail
    {
        string Subject { get; }

        /// <summary>Every file the message carries: parts marked as attachments and any other
        /// non-body part (a named part without a disposition, an inline image, ...).</summary>
        IList<MimeData> Attachments { get; }
    }

    /// <summary>Builds a message to send, or parses a received one (<see cref="CreateFromEml"/>).</summary>
    public class MailBuilder
    {
        private readonly List<MimeData> _attachments = new List<MimeData>();

        public string Subject { get; set; }

        /// <summary>Plain-text body.</summary>
        public string Text { get; set; }

        /// <summary>HTML body.</summary>
        public string Html { get; set; }

        public IList<MailBox> From { get; } = new List<MailBox>();

        public IList<MailBox> To { get; } = new List<MailBox>();

        public IList<MailBox> Cc { get; } = new List<MailBox>();

        public IList<MailBox> ReplyTo { get; } = new List<MailBox>();

        /// <summary>Reads the file now and attaches it under its file name, with the content
        /// type its extension suggests.</summary>
        public MimeData AddAttachment(string path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            var data = new MimeData(Path.GetFileName(path), File.ReadAllBytes(path), MimeTypes.GetMimeType(path));
            _attachments.Add(data);
            return data;
        }

        /// <summary>Builds the message. Addresses left empty are skipped.</summary>
        public IMail Create()
        {
            var message = new MimeMessage();
            AddAddresses(message.From, From);
            AddAddresses(message.To, To);
            AddAddresses(message.Cc, Cc);
            AddAddresses(message.ReplyTo, ReplyTo);
            message.Subject = Subject ?? string.Empty;
            message.Date = DateTimeOffset.Now;
            message.MessageId = MimeUtils.GenerateMessageId();

            var body = new BodyBuilder { TextBody = Text, HtmlBody = Html };
            foreach (MimeData attachment in _attachments)
            {
                var part = new MimePart(ContentType.Parse(attachment.ContentType ?? "application/octet-stream"))
                {
                    Content = new MimeContent(new MemoryStream(attachment.Data, false)),
                    ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                    ContentTransferEncoding = ContentEncoding.Base64,
                    FileName = attachment.FileName,
                };
                body.Attachments.Add(part);
            }
            message.Body = body.ToMessageBody();

            return new MimeMail(message);
        }

        /// <summary>Parses a whole message (eml bytes, as GetMessageByUID returns them).</summary>
        public IMail CreateFromEml(byte[] eml)
        {
            if (eml == null)
                throw new ArgumentNullException(nameof(eml));
            using (var stream = new MemoryStream(eml, false))
            {
                return new MimeMail(MimeMessage.Load(stream));
            }
        }

        private static void AddAddresses(InternetAddressList target, IEnumerable<MailBox> source)
        {
            foreach (MailBox box in source)
            {
                if (box == null || string.IsNullOrWhiteSpace(box.Address))
                    continue;
                target.Add(new MailboxAddress(box.Name ?? string.Empty, box.Address));
            }
        }
    }

    /// <summary>The IMail of this stand-in: a MimeKit message.</summary>
    internal sealed class MimeMail : IMail
    {
        internal MimeMail(MimeMessage message)
        {
            Message = message;
            Attachments = new ReadOnlyCollection<MimeData>(CollectAttachments(message));
        }

        internal MimeMessage Message { get; }

        public string Subject => Message.Subject;

        public IList<MimeData> Attachments { get; }

        internal static MimeMessage ToMimeMessage(IMail mail)
        {
            if (mail is MimeMail mime)
                return mime.Message;
            throw new ArgumentException("The message was not made by MailBuilder.", nameof(mail));
        }

        private static List<MimeData> CollectAttachments(MimeMessage message)
        {
            var result = new List<MimeData>();
            foreach (MimeEntity entity in message.BodyParts)
            {
                if (entity is MessagePart attachedMessage)
                {
                    // An attached e-mail counts when it is marked or named as a file.
                    string name = attachedMessage.ContentDisposition?.FileName ?? attachedMessage.ContentType.Name;
                    if (!attachedMessage.IsAttachment && string.IsNullOrEmpty(name))
                        continue;
                    using (var buffer = new MemoryStream())
                    {
                        attachedMessage.Message?.WriteTo(buffer);
                        result.Add(new MimeData(name, buffer.ToArray(), attachedMessage.ContentType.MimeType));
                    }
                    continue;
                }

                if (!(entity is MimePart part))
                    continue;

                // The text and HTML bodies are the unnamed, undisposed text parts.
                if (part is TextPart && !part.IsAttachment && string.IsNullOrEmpty(part.FileName))
                    continue;

                using (var buffer = new MemoryStream())
                {
                    part.Content?.DecodeTo(buffer);
                    result.Add(new MimeData(part.FileName, buffer.ToArray(), part.ContentType.MimeType));
                }
            }
            return result;
        }
    }
}
