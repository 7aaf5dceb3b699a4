using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// 엔티티들을 가지고 있는 컨테이너 인터페이스
    /// </summary>
    public interface IEntityContainer
    {
        /// <summary>
        /// 등록된 엔티티 목록입니다.
        /// </summary>
        List<IEntity> Entities { get; }

        /// <summary>
        /// Update입니다.
        /// </summary>
        void Update();

        /// <summary>
        /// 컨테이너에 엔티티를 등록합니다.
        /// <param name="entity">새로 등록할 엔티티</param>
        /// </summary>
        void Register(IEntity entity);

        /// <summary>
        /// 컨테이너에 있는 엔티티를 지웁니다.
        /// <param name="entity">지울 엔티티</param>
        /// </summary>
        void Unregister(IEntity entity);
    }
}
