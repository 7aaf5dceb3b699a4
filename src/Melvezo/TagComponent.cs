/*
 * Unity component that attaches one untyped value to a GameObject.
 */
namespace Melvezo
{
    public class TagComponent : UnityEngine.MonoBehaviour
    {

        /// <summary>
        /// Typed as object, so readers must cast to the stored type.
        /// </summary>
        public object atr;
    }
}
