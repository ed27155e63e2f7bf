/*
 * Pairs an async run returning clsReturn with an EventStatusProcess event for status updates, and
 * declares the sender-and-args delegates for that event and for migration status.
 */
using System.Threading.Tasks;

namespace Monitor
{
    public interface intDocScan
    {
        event EventStatusProcessHandler EventStatusProcess;
        Task<clsReturn> funcExecuteAsync();
    }

    public delegate void EventStatusProcessHandler(object sender, EventStatusProcessEventArgs e);

    public delegate void MigrationStatusProcessHandler(object sender, MigrationStatusProcessEventArgs e);

}
