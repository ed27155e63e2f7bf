/*
 * One async operation, funcExecuteAsync, whose outcome comes back as a clsReturn.
 */
using System.Threading.Tasks;

namespace Monitor
{
    public interface intDocStatus
    {
        Task<clsReturn> funcExecuteAsync();
    }
}
