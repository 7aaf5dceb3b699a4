namespace Melvezo
{
    /// <summary>
    /// 게임 엔티티.
    /// </summary>
    public interface IEntity
    {
        /// <summary>
        /// 파괴가 되었는지 여부
        /// </summary>
        bool IsDestroyed { get; }

        /// <summary>
        /// 컨테이너 객체
        /// </summary>
        IEntityContainer EntityContainer { get; }

        /// <summary>
        /// Update입니다.
        /// </summary>
        void Update();

        /// <summary>
        /// 소멸 시킵니다.
        /// </summary>
        void Destroy();

        /// <summary>
        /// 컨테이너에 등록 시엔 이 메서드를 호출해 주세요.
        /// <param name="container">엔티티가 등록된 컨테이너</param>
        /// </summary>
        void OnRegistered(IEntityContainer container);

        /// <summary>
        /// 컨테이너에서 제거 시엔 이 메서드를 호출해 주세요.
        /// </summary>
        void OnUnregistering();
    }
}
