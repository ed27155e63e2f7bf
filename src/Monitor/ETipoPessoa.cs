/*
 * Explicit values 1 and 2 leave zero, the enum default, unnamed.
 */
namespace Monitor
{
    public enum ETipoPessoa
    {
        PessoaFisica=1, PessoaJuridica=2
    }
}
