/*
 * Watches a ParticleSystem on the same object. After the effect has been seen playing and its time
 * reaches its duration, the object is either despawned to the pool named by mode or a
 * PlayCompleted message is dispatched.
 */
using UnityEngine;
using Melvezo;
using PathologicalGames;

public class ParticleListener : MonoBehaviour {
	public class PlayCompleted : MessageBase {
	}
    
    public bool despawnOnPlayEnd = true;
    public string mode = "All";

	ParticleSystem mParticle;
    bool IsMotionDetected;
    
	void Awake() {
		mParticle = GetComponent<ParticleSystem>();
	}
	
	void Update() {
		if( mParticle == null ){
			return;
		}
        
        // A two-state check. With duration 2, a playing effect at time 0.1 arms the flag. Time 2
        // then triggers the end action once and disarms it.
        if( IsMotionDetected == false ){
            if ( mParticle.isPlaying && mParticle.time < mParticle.duration ){
                IsMotionDetected = true;
            }
        } else {
            if ( mParticle.time >= mParticle.duration){
                if( despawnOnPlayEnd == true ){
                    PoolManager.Pools[mode].Despawn(transform);
                } else {
				   GameSystem.Dispatch( new PlayCompleted(), null, this );
                }
                IsMotionDetected = false;
            }
        }
	}
}
