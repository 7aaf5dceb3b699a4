/*
 * One-method listener that is handed an NPResult when invoked.
 */
namespace WELVIVIK
{
    public interface INPListener
    {
        void OnResult (NPResult npResult);
    }
}
