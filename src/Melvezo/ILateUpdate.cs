namespace Melvezo
{
    /// <summary>
    /// LateUpdate가 필요한 오브젝트의 인터페이스입니다.
    /// </summary>
    public interface ILateUpdate
    {
        /// <summary>
        /// LateUpdate 순서
        /// </summary>
        int Order { get; }

        /// <summary>
        /// LateUpdate 처리
        /// </summary>
        void LateUpdate();
    }
}
