/*
 * Forwards Unity's visibility callbacks as Culled messages keyed by Name. RegisterName adds the
 * component only when it is absent, so a second call just replaces the key.
 */
using UnityEngine;
using Melvezo;

namespace Melvezo {
public class CullListener : MonoBehaviour {
    public class Culled : MessageBase {
        public bool IsVisible;
    }
    
    public object Name;
    
    void OnBecameVisible() {
        GameSystem.Dispatch( new Culled{ IsVisible = true }, Name, this );
    }
    
    void OnBecameInvisible() {
        GameSystem.Dispatch( new Culled{ IsVisible = false }, Name, this );             
    }
    
    static public void RegisterName( GameObject obj, object name ){
        CullListener listener = obj.GetComponent<CullListener>();
        if ( listener == null ){
            listener = obj.AddComponent<CullListener>();
        }
        
        listener.Name = name;
    }
}

}
