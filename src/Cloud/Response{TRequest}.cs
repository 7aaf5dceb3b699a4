/*
 * Derives from the non-generic Response and adds a Request field typed by the generic parameter.
 */
namespace Cloud
{
    public class Response<TRequest> : Response
    {
        public TRequest Request;
    }
}
