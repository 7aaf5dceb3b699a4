using Melvezo;

namespace Cloud
{
    public class Response : MessageBase
    {
        public bool isError;
        public object errorCode;
        /// <summary>
        /// -9999 is the value before Serialize or a subclass sets response.
        /// </summary>
        public int response = -9999;

        /// <summary>
        /// The filter and the sender the response is dispatched with, so a caller's handler named
        /// by ResponseMessageId is the one that receives it.
        /// </summary>
        public object ResponseMessageId;
        public object ResponseFailedMessageId;

        /// <summary>
        /// Whatever the caller hangs on the call to get back with its response.
        /// </summary>
        public object cookie;

        public bool hasNoError
        {
            get { return !isError; }
        }

        /// <summary>
        /// Empty here; subclasses fill their fields from the reply.
        /// </summary>
        public virtual void Serialize(Json json) { }
    }
}
