/*
 * Handles one file, given by path and pFilialId, synchronously, returning a clsReturn.
 */
namespace Monitor
{
    public interface intInterfaceType
    {
        clsReturn funcExecute(string pFilePath, string pFilialId);
    }
}
