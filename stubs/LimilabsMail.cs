// Stand-in for the Limilabs.Mail namespace of the Mail.dll e-mail library, which no package
// registry serves. Only the members the program calls are here.
namespace Limilabs.Mail
{
    /// <summary>A received or built e-mail message.</summary>
    public interface IMail
    {
    }
}
