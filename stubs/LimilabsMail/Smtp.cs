// Stand-in for the Limilabs.Client.SMTP namespace of the Mail.dll e-mail library (Smtp), which no
// package registry serves. The protocol work is handed to MailKit's SmtpClient. Only what the
// program uses is here.
using System;
using Limilabs.Mail;
using MailKit;
using MailKit.Net.Smtp;

namespace Limilabs.Client.SMTP
{
    /// <summary>SMTP client.</summary>
    public class Smtp : ClientBase
    {
        private readonly SmtpClient _client = new SmtpClient();

        public Smtp()
        {
            Init();
        }

        internal override MailService Service => _client;

        /// <summary>Logs in with the strongest mechanism the server offers (SASL), falling back
        /// through weaker ones. A server that offers no authentication at all (a relay that
        /// trusts the client) is used without logging in.</summary>
        public void UseBestLogin(string user, string password)
        {
            EnsureConnected();
            if ((_client.Capabilities & SmtpCapabilities.Authentication) == 0)
                return;
            _client.Authenticate(user, password);
        }

        /// <summary>Sends the message to all its To, Cc and Bcc recipients, from its From/Sender.</summary>
        public void SendMessage(IMail message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            EnsureConnected();
            _client.Send(MimeMail.ToMimeMessage(message));
        }
    }
}
