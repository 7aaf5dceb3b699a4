using System;

namespace Melvezo
{
    /// <summary>
    /// Filter를 이용하여 핸들러를 등록하거나 해지할 때 필터에 일치하는 핸들러를
    /// 찾은 후 동작을 서술한다.
    /// </summary>
    public enum ChoreScheme
    {
        Single, //!< 가장 먼저 찾은 것 하나에 대해서만 동작한다.
        SingleReboot, //!< 가장 먼저 찾은 것 하나에 대해서만 동작하고 초기화된다.
        Multiple, //!< 일치하는 핸들러 모두에 대해 동작한다.

        /// <summary>
        /// Default equals Multiple; Enum.ToString may print either name for that value.
        /// </summary>
        Default = Multiple // by default
    }
}
