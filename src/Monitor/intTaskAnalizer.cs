/*
 * Takes one Document and synchronously returns the outcome as a clsReturn.
 */
namespace Monitor
{
    public interface intTaskAnalizer
    {
        clsReturn funcExecute(Document pDocument);
    }
}
