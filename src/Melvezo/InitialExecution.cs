/*
 * Bootstraps the game in Awake: it sets up the game and debug systems, runs every IFirstAwake
 * component in priority order, then relays Unity lifecycle events as messages with no name or
 * sender. It pairs with LastExecution, which it adds to the same object. This component calls
 * GameSystem's begin and update hooks, and LastExecution calls the later update, late-update,
 * end-of-frame and display hooks. It also hands out coroutine-host components on a "Coroutines"
 * child: one default host and one per tag.
 */
using System;
using System.Collections;
using UnityEngine;
using Melvezo;

using System.Collections.Generic;
using System.Linq;

namespace Melvezo {

public class InitialExecution : MonoBehaviour {
	public class Awaked : MessageBase{}
	public class Started : MessageBase{}
	public class Destroying : MessageBase{}
	public class Paused : MessageBase{ public bool pause; }
	public class Focused : MessageBase{ public bool focus; }
	public class Quitting : MessageBase{}

    GameObject CoroutineProcessorCenter;
    MonoBehaviour DefaultCoroutineProcessor;
    Dictionary<string, MonoBehaviour> Coroutines = new Dictionary<string, MonoBehaviour>();

    private class CoroutineProcessor : MonoBehaviour {}

    public MonoBehaviour AllocateCoroutineProcessor(){
        if( CoroutineProcessorCenter == null ){
            CoroutineProcessorCenter = gameObject.CreateChild("Coroutines");
        }
        // Every call adds a new component to the shared child, so callers that want reuse go
        // through GetCoroutineProcessor.
        return CoroutineProcessorCenter.AddComponent<CoroutineProcessor>();
    }
    
    public MonoBehaviour GetCoroutineProcessor( string tag ){
        if( tag.IsNullOrEmpty() ){
            if( DefaultCoroutineProcessor == null ){
                DefaultCoroutineProcessor = AllocateCoroutineProcessor();
            }
            return DefaultCoroutineProcessor;
        }
        
        // A missing tag, or a processor Unity has destroyed, compares equal to null and gets a
        // fresh processor stored under that tag.
        MonoBehaviour proc = Coroutines.GetOrDefault(tag);
        if( proc == null ){
            proc = AllocateCoroutineProcessor();
            Coroutines[tag] = proc;
        }
        return proc;
    }
    
	/// <summary>
	/// The start time is stamped first. Systems are initialized before the FirstAwake pass so those
	/// components can use GameSystem. Awaked is dispatched only after all setup.
	/// </summary>
	public virtual void Awake(){
		InitializeExecution();
		InitializeSystem();
		InitializeWatcher();
		InitializeFirstAwake();
		InitializeModule();

		GameSystem.Dispatch( new Awaked(), null, null );
	}
	
	protected virtual void Start(){
		GameSystem.Dispatch( new Started(), null, null );
	}
	
    protected virtual void FixedUpdate(){
        GameSystem.BeginFixedUpdate();   
    }
    
	protected virtual void Update(){
		GameSystem.Update();
	}
    
	protected virtual void OnDestroy(){
		GameSystem.Dispatch( new Destroying(), null, null );
	}
	
	protected virtual void OnApplicationPause( bool pause ){
		GameSystem.Dispatch( new Paused(){ pause = pause }, null, null );
	}
	
	protected virtual void OnApplicationFocus( bool focus ){
		GameSystem.Dispatch( new Focused(){ focus = focus }, null, null );
	}
	
	protected virtual void OnApplicationQuit(){
		GameSystem.Dispatch( new Quitting(), null, null );
		// Quitting goes out before cleanup, so its handlers run while the systems still exist.
		GameSystem.Cleanup();
		DebugSystem.Cleanup();		
	}
    
    /***************************
     * Initialization routines
     ***************************/
    
	protected virtual void InitializeExecution(){
		LastExecution last = GetComponent<LastExecution>();
		if( last == null ){
			last = gameObject.AddComponent<LastExecution>();
		}
		last.BawStartTime = Time.realtimeSinceStartup;
	}
	
	protected virtual void InitializeSystem(){
		GameSystem.Initialize(this);
		DebugSystem.Initialize();
	}
	
	protected virtual void InitializeWatcher(){
	}
    
	protected virtual void InitializeFirstAwake(){
		var components = FindObjectsOfType( typeof(MonoBehaviour) );
        List<IFirstAwake> sorted = components.Castable<IFirstAwake>().ToList();
        // Sorts ascending by subtraction. Priorities 3000 and 3001 give -1, so the 3000
        // component's FirstAwake runs first.
        sorted.Sort( (IFirstAwake a, IFirstAwake b) => { return a.FirstAwakePriority - b.FirstAwakePriority; } );
        foreach( IFirstAwake comp in sorted ){
			comp.FirstAwake();
		}
	}
	
	protected virtual void InitializeModule(){
		// Add initialization procedures here that should be invoked after this awakened
	}
}

public class LastExecution : MonoBehaviour {
	public float BawStartTime;
	
	void Awake(){
		// The coroutine never exits on its own. It calls OnDisplaying once per frame after
		// rendering for as long as this component runs coroutines.
		StartCoroutine( ExecutionInEndOfFrame() );
		float awakeTime = Time.realtimeSinceStartup - BawStartTime;
		Debug.Log( "LastExecution.Awake(): Entire AwakeTime: " + awakeTime + "s Elapsed" );
	}
    
    void FixedUpdate(){
        GameSystem.EndFixedUpdate();
    }
    
	void Update(){
		GameSystem.LastUpdate();
	}
	
	void LateUpdate(){
		GameSystem.LateUpdate();
		DebugSystem.LateUpdate();
        // EndFrame follows both late-update hooks within the same LateUpdate.
        GameSystem.EndFrame();
	}
	
	IEnumerator ExecutionInEndOfFrame(){
		WaitForEndOfFrame wait = new WaitForEndOfFrame();
		while(true){
			yield return wait;
			GameSystem.OnDisplaying();
		}
	}
}

}
