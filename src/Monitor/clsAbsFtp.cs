using FluentFTP;
using MySql.Data.MySqlClient;
using System.Threading;

namespace Monitor
{
    /// <summary>
    /// Classe abstrata para a implementação de interface.
    /// </summary>
    public abstract class clsAbsFtp
    {
        /// <summary>
        /// Objeto contendo as configurações do sistema.
        /// </summary>
        protected Configuration varclsConfig;

        /// <summary>
        /// Objeto contendo as configurações do canal de digital.
        /// </summary>
        protected Channel varclsChannel;

        /// <summary>
        /// Shared tracer for FTP channel implementations, set by the derived classes.
        /// </summary>
        protected clsTraceService varclsTracer;
    }
}
