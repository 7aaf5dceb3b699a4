using System;

namespace Melvezo
{
    /// <summary>
    /// 메세지(MessageBase)는 타입(Type)별로 핸들러들의 목록을 IHandlerGroup으로
    /// 관리한다.
    /// </summary>
    internal interface IHandlerGroup
    {
        /// <summary>
        /// 이 핸들러 그룹이 관리하는 메세지의 Type
        /// </summary>
        Type MessageType { get; }

        /// <summary>
        /// 등록된 핸들러의 개수
        /// </summary>
        int HandlersCount { get; }
        bool Handle(MessageBase msg, DispatchDirection direction);

        bool Register(object filter, object handler, int priority, ChoreScheme scheme, DispatchDirection direction, bool once);

        /// <summary>
        /// Unlike Register, IsRegistered and Unregister take no once flag, so it cannot narrow a
        /// lookup.
        /// </summary>
        bool IsRegistered(object filter, object handler, int priority, ChoreScheme scheme, DispatchDirection direction);

        bool Unregister(object filter, object handler, int priority, ChoreScheme scheme, DispatchDirection direction);

        /// <summary>
        /// Takes only the filter; none of the other registration keys are passed.
        /// </summary>
        bool UnregisterAllByFilter(object filter);
        
        void Dump();
        void Dump(object filter);
    }
}
