// Stand-in for NetServ.Net.Json's JsonObject (only the type is used in src).
namespace NetServ.Net.Json
{
    public class JsonObject
    {
    }
}
