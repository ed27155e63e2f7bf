/*
 * Certificate type codes numbered 0 to 10 by position; Indefinido is 10.
 */
namespace Monitor
{
    public enum ETipoCertificado
    {
        A1, A2, A3, A4, S1, S2, S3, S4, T3, T4, Indefinido
    }
}
