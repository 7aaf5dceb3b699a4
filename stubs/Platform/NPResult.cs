// Stand-in for the WELVIVIK publisher SDK's NPResult, the result object its listeners (src/WELVIVIK/INP*Listener) receive.
// No WELVIVIK SDK call is made by src/, so nothing here produces one; the callers read no member of it.
namespace WELVIVIK
{
	public class NPResult
	{
	}
}
