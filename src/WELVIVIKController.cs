using Melvezo;

/// <summary>
/// Publisher services of the KR and global builds; here the game's share, which goes to the
/// system share sheet.
/// </summary>
public class WELVIVIKController : Module
{
    public class RequestShare : MessageBase
    {
        public string title;
        public string link;
        public string message;
    }

    [Handler]
    public void Handler_RequestShare(RequestShare request)
    {
        NativeCall.Share(request.title, request.message, request.link);
    }
}
