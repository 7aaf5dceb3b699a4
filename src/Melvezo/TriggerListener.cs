/*
 * Relays physics trigger enter, stay and exit callbacks as messages carrying the other collider.
 * RegisterNameObj adds the component only when absent, then sets Name.
 */
using UnityEngine;
using Melvezo;

namespace Melvezo {
public class TriggerListener : MonoBehaviour {
    public class TriggerEnter : MessageBase {
        public Collider Collider;
    }
    
    public class TriggerExit : MessageBase {
        public Collider Collider;
    }
    
    public class TriggerStay : MessageBase {
        public Collider Collider;
    }
    
    public object Name;
    public string EventName;
    
    void OnTriggerEnter( Collider other ){
		TriggerEnter topic = new TriggerEnter{ Collider = other };		
		// The key is EventName if set, otherwise Name, otherwise the GameObject name. With
		// EventName empty and Name null on an object called "Door", the key is "Door".
		GameSystem.Dispatch( topic, string.IsNullOrEmpty( EventName ) ? ( Name ?? name ) : EventName, this );
    }

    void OnTriggerStay( Collider other ){
		TriggerStay topic = new TriggerStay{ Collider = other };		
		GameSystem.Dispatch( topic, string.IsNullOrEmpty( EventName ) ? ( Name ?? name ) : EventName, this );
    }
	
	void OnTriggerExit( Collider other ){
		TriggerExit topic = new TriggerExit{ Collider = other };
		GameSystem.Dispatch( topic, string.IsNullOrEmpty( EventName ) ? ( Name ?? name ) : EventName, this );
	}
	
	static public void RegisterNameObj( GameObject obj, object name ){
		TriggerListener listener = obj.GetComponent<TriggerListener>();
		if ( listener == null ){
			listener = obj.AddComponent<TriggerListener>();
		}
		
		listener.Name = name;
	}
}

}
