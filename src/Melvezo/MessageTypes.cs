/*
 * Message payloads carry a subject and a property, and queries add a Success flag.
 */
namespace Melvezo {
    public class MessageBase {
        public System.Object Subject;
        public System.Object Property;
    }

    public class QueryBase : MessageBase {
        /// <summary>
        /// 결과에 해당하면 true
        /// </summary>
        public bool Success;
    }
}
