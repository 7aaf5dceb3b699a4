/*
 * Thread entry delegate that takes a single object argument and returns nothing.
 */
namespace LegacySystem
{
    public delegate void ParameterizedThreadStart(object obj);
}
