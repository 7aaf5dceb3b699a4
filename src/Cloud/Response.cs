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
