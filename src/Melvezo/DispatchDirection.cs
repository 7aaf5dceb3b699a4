using System;

namespace Melvezo
{
    /// <summary>
    /// 메세지의 방향을 향하고 있는지 명시한다.
    /// Request 방향과 Reply 방향으로 나뉜다. Both는 이 둘의 합이다.
    /// </summary>
    [Flags]
    public enum DispatchDirection
    {
        None = 0, //!< 방향 없음. 메세지가 가질 수 없는 값이다.
        Request = 1, //!< 불리 비트(0001): 요청 방향
        Reply = 2, //!< 불리 비트(0010): 응답 방향
        /// <summary>
        /// 255 is 0xFF, so both (Both &amp; Request) and (Both &amp; Reply) are nonzero.
        /// </summary>
        Both = 255, //!< 불리 비트(1111): 양 방향

        Default = Both // by default
    }
}
