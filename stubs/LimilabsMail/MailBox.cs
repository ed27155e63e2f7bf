// Stand-in for the Limilabs.Mail.Headers namespace of the Mail.dll e-mail library (MailBox),
// which no package registry serves. Only what the program uses is here.
namespace Limilabs.Mail.Headers
{
    /// <summary>An e-mail address with an optional display name.</summary>
    public class MailBox
    {
        public MailBox(string address)
            : this(address, null)
        {
        }

        public MailBox(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; }

        public string Name { get; }

        public override string ToString() => string.IsNullOrEmpty(Name) ? Address : Name + " <" + Address + ">";
    }
}
