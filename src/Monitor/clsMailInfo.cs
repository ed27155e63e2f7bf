/*
 * Pairs a message uid string with its parsed IMail message.
 */
using Limilabs.Mail;

namespace Monitor {
    public class clsMailInfo {
        public string Uid;
        public IMail Email;
    }
}
