/*
 * Indexes assets by name. The instance not flagged NotRepository becomes the static Instance
 * during the FirstAwake pass. Flagged ones merge their entities into it in Awake and destroy
 * themselves. Arrange rebuilds the name dictionary from Entities, including members of ObjectList
 * entries, and runs again in Update whenever Modified is set. The static lookups read Instance
 * directly, so they need a live primary repository.
 */
using UnityEngine;
using System.Collections.Generic;
using Melvezo;
using System.Linq;

namespace Melvezo {
public class Repository : MonoBehaviour, IFirstAwake {
	public static Repository Instance;
	public bool Modified = false;
	public bool NotRepository = false;
    public List<Object> Entities;
	public Dictionary<string, Object> DatabaseByName = new Dictionary<string, Object>();

    /// <summary>
    /// The primary ranks 3000 and flagged ones 3001, so in the FirstAwake pass the primary runs
    /// before flagged ones.
    /// </summary>
    int IFirstAwake.FirstAwakePriority{ get{ return 3000 + (NotRepository ? 1 : 0); } }

	void IFirstAwake.FirstAwake(){
		Arrange();
		if( NotRepository ){
			// do nothing
			return;
		}
		
		if( Instance != null ){
			Debug.LogError("Repository: Repository component duplicated!!");
		}
		Instance = this;
	}
	
	/// <summary>
	/// A flagged repository merges into Instance when one exists. With none, it keeps itself and
	/// warns only outside play mode.
	/// </summary>
	void Awake(){
		if( NotRepository ){
			if( Instance == null ){ // Executed AssetBundle case
				if( !Application.isPlaying ){
					Debug.LogWarning("Repository.Awake(): Can't fine the Repository to combine: " + name);
				}
				return;
			}
			
			Instance.CombineFrom(this);
			Destroy(gameObject);
		}
	}
	
	void Update(){
		if( Modified ){
			Modified = false;
			Arrange();
		}
	}
	
	void OnDestroy(){
		if( !NotRepository )
			Instance = null;
	}
	
	static public bool Contains( string key ){			
		return Instance.DatabaseByName.GetOrDefault(key) != null;
	}
	
	static public Object Find( string name ){
		Object elem = Instance.DatabaseByName.GetOrDefault(name);
		if( elem == null )
			Debug.LogError("Repository.Find(): FAIL: " + name);
        return elem;
	}
	
	static public T Find<T>( string name ) where T : class {
		Object elem = Instance.DatabaseByName.GetOrDefault(name);
		if( elem == null )
			Debug.LogError("Repository.Find<T>(): FAIL: " + name );
		// Returns null both for a missing name and for an object that is not a T, but logs only in
		// the first case.
		return elem as T;
	}

	static public T FindComponentOf<T>( string name ) where T : Component {
		GameObject prefab = Instance.DatabaseByName.GetOrDefault(name) as GameObject;
		if( prefab == null ){
			Debug.LogError("Repository.FindComponentOf<T>(): FAIL: " + name );
			return null;
		}
		
		return prefab.GetComponent<T>();
	}
	
	static public GameObject Instantiate( string name ){
		GameObject prefab = Find<GameObject>(name);
		if( prefab == null ){
			Debug.LogError("Repository.Instantate(): Can't fine the name(" + name + ")" );
			return null;
		}
		return Object.Instantiate(prefab) as GameObject;
	}
	
	static public GameObject Instantiate( string name, Vector3 pos, Quaternion rot ){
		GameObject prefab = Find<GameObject>(name);
		if( prefab == null ){
			Debug.LogError("Repository.Instantate(): Can't fine the name(" + name + ")" );
			return null;
		}
		
		return Object.Instantiate( prefab, pos, rot ) as GameObject;
	}
	
	static public void ReplacePrefabToInstance( string name, Object newObj ){
		Dictionary<string, Object> database = Repository.Instance.DatabaseByName;
		if( database.ContainsKey(name) == false ){
			Debug.LogError("Repository.ReplacePrefabToInstance(): Can't fine the name(" + name + ")" );
			return;
		}
		// Only replaces an existing key. The next Arrange rebuilds the dictionary from Entities
		// and discards this replacement.
		database[name] = newObj;
	}
	
	/// <summary>
	/// Drops null and repeated entries, then sorts ordinally by type name plus object name, so a
	/// GameObject "Box" ("GameObjectBox") precedes a Material "Box". When two objects share a name,
	/// the one earlier in this order is kept.
	/// </summary>
	void Arrange(){
		Entities.RemoveAll( x => x == null );		
		Entities = Entities.Distinct().ToList();
		
		Entities.Sort( (Object ax, Object bx) => { 
			string aname = ax.GetType().Name + ax.name;
			string bname = bx.GetType().Name + bx.name;
			return string.CompareOrdinal(aname, bname);
		} );
		
		DatabaseByName.Clear();
		for( int i = 0 ; i < Entities.Count ; ++i ){
			Object elem = Entities[i];
			AddName( elem );
		}
	}
    
    /// <summary>
    /// Recurses into ObjectList members so nested objects are findable by name. A duplicate name
    /// logs an error and skips that object along with its nested members.
    /// </summary>
    bool AddName( Object obj ){
		if( DatabaseByName.ContainsKey(obj.name) ){
			Debug.LogError( "Repository: Resource.name(" + obj.name + ") is duplicated");
			return false;
		}
		DatabaseByName.Add( obj.name, obj );
		
		ObjectList optional = obj as ObjectList;
		if( optional != null ){
			for( int i = 0 ; i < optional.objList.Count ; ++i ){
				Object elem = optional.objList[i];
				AddName( elem );
			}
		}
		return true;
	}
	
	void CombineFrom( Repository combine ){
		// Merging always ends in a full rebuild, so the sort and the duplicate checks cover both
		// sets.
		Entities.AddRange( combine.Entities );
		Arrange();
	}
}

}
