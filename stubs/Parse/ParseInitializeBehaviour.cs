// Stand-in for the Parse SDK's ParseInitializeBehaviour: the scene object that holds the application keys.
using UnityEngine;

namespace Parse
{
    public class ParseInitializeBehaviour : MonoBehaviour
    {
        public string applicationID;
        public string dotnetKey;

        /// <summary>Initializes Parse with the keys set above; the in-process server serves any keys.</summary>
        public void Awake()
        {
            // Parse's object lives across scene loads.
            DontDestroyOnLoad(gameObject);
        }
    }
}
