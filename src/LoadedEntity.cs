/*
 * On Awake, a loaded object can log itself, deactivate its children, activate listed objects, and
 * move itself or its children under a target found by ID, name or path. It then dispatches a
 * Loaded message about itself. Start can destroy the object afterwards, so handlers of that
 * message still find it alive. Attach and HandOver exclude each other: with both set, the
 * hand-over step logs an error and moves nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using Melvezo;

public class LoadedEntity : MonoBehaviour {
	public class Loaded : MessageBase{
		public GameObject LoadedObject;
	}
	
	public string Name;
	public bool IsDestroyAfterNotify = false;
	public bool DisableChildren = false;	
	public bool ActivateChildren = false;
	public bool Attach = false;
	public bool HandOver = false;
	public string TargetInstanceID;
	public string TargetName;
	public string TargetPath;
	public List<GameObject> PostActivation = new List<GameObject>();
    public bool Dispatch = true;
    public bool DebugLog = false;

	/// <summary>
	/// Children are deactivated before PostActivation runs, so a listed child ends up active.
	/// Reparenting happens before the dispatch, so handlers see the final hierarchy.
	/// </summary>
	void Awake(){
        Process_DebugLog();
		Process_DisableChildren();
		Process_Activate();
		Process_Attach();
		Process_HandOverChildren();
		Process_LoadedEvent();
	}
	
	void Start(){
		if( IsDestroyAfterNotify == true ) // avoid to be destroyed in Awake() since it can be called by Finalize()
			Destroy( gameObject );
	}
    
    void Process_DebugLog(){
        if( !DebugLog ) 
            return;
        Debug.Log( "LoadedEntity.Awake(): " + transform.GetFullName() );
    }

	void Process_LoadedEvent(){
        if( !Dispatch )
            return;
		Loaded loaded = new Loaded{ LoadedObject = gameObject };
		// An empty Name falls back to the GameObject's own name as the dispatch key.
		string name = Name.IsNullOrEmpty() ? this.name : Name;
		GameSystem.Dispatch( loaded, name, this );
	}
	
	void Process_DisableChildren(){
		if( !DisableChildren )
			return;
		
		Transform me = transform;
		for( int i = 0 ; i < me.childCount ; ++i ){
			me.GetChild(i).gameObject.SetActive(false);
		}
	}
	
	void Process_Activate(){
		if( !ActivateChildren )
			return;
		
		for( int i = 0 ; i < PostActivation.Count ; ++i ){
			PostActivation[i].SetActive(true);
		}
	}
	
	void Process_Attach(){
		if( !Attach )
			return;
		
		GameObject target = FindTarget();
		if( target != null ){
			target.transform.AttachChild( transform );
		} else {
			Debug.LogError( "LoadedEntity.Process_Attach(): Can't find the target: " + TargetInstanceID + " / " + TargetName + "/" + TargetPath );
		}
	}
	
	void Process_HandOverChildren(){
		if( !HandOver )
			return;
		
		if( Attach ){
			Debug.LogError("LoadedEntity.Process_HandOverChildren(): Attach & HandOver shouldn't be true simultaneously");
			return;
		}
		
		GameObject target = FindTarget();
		if( target != null ){
			Transform parent = target.transform;
			Transform me = transform;
			// Walks from the last child down, so indices of the children not yet moved stay valid
			// as each one leaves this transform.
			for( int i = me.childCount - 1 ; i >= 0 ; --i ){
				Transform child = me.GetChild(i);
				parent.AttachChild( child );
			}
		} else {
			Debug.LogError( "LoadedEntity.Process_HandOverChildren(): Can't find the target: " + TargetInstanceID + " / " + TargetName + "/" + TargetPath );
		}
	}
    
	/// <summary>
	/// The first non-empty field picks the lookup. An instance ID is used together with name and
	/// path, a name together with path, or a bare scene path. The method returns null when all
	/// three are empty.
	/// </summary>
	GameObject FindTarget(){
		if( !TargetInstanceID.IsNullOrEmpty() ){
			return GameObjectEx.Find( TargetInstanceID, TargetName, TargetPath );
		} else if( !TargetName.IsNullOrEmpty() ){
			return GameObjectEx.Find( TargetName, TargetPath );
		} else if( !TargetPath.IsNullOrEmpty() ){
			return GameObject.Find(TargetPath);
		}
		return null;
	}
}
