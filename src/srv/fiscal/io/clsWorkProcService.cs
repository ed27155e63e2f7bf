using System;
using System.Threading.Tasks;
using Monitor;

namespace srv.fiscal.io
{
    /// <summary>
    /// Which machine is the fiscal server: the one that runs the channels marked "run on server"
    /// for every workstation sharing the database. Its name is kept in the shared Parameter table.
    /// </summary>
    public class clsWorkProcService
    {
        public const string consParFiscalServer = "FISCAL-SERVER";

        private readonly clsDataParameter _clsDataParameter = new clsDataParameter();

        /// <summary>The fiscal server's machine name, or empty when none is set.</summary>
        public Task<string> funcGetFiscalServerAsync()
        {
            return Task.Run(() => _clsDataParameter.funcGet(consParFiscalServer));
        }

        /// <summary>Makes the machine the fiscal server; an empty name removes it.</summary>
        public Task<bool> funcSetFiscalServerAsync(string pMachineName)
        {
            return Task.Run(() => _clsDataParameter.funcSet(consParFiscalServer, pMachineName ?? string.Empty));
        }

        public async Task<bool> funcHasFiscalServerAsync()
        {
            return !clsFunction.IsEmpty(await funcGetFiscalServerAsync());
        }

        public async Task<bool> funcIsServerAsync(string pMachineName)
        {
            return string.Equals(await funcGetFiscalServerAsync(), pMachineName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Whether this machine is the fiscal server.</summary>
        public Task<bool> funcIsFiscalServerAsync()
        {
            return funcIsServerAsync(Environment.MachineName);
        }

        /// <summary>
        /// Whether the fiscal work of this workstation is done by the fiscal server: one is set and
        /// it is another machine, which runs the tasks for all from the shared database.
        /// </summary>
        public async Task<bool> funcHasFiscalLocalAsync()
        {
            return await funcHasFiscalServerAsync() && !await funcIsFiscalServerAsync();
        }
    }
}
