/*
 * Base modules for GameSystem, where every hook does nothing until a subclass overrides it;
 * LateModule adds a late-update hook with an ordering value.
 */
using UnityEngine;

namespace Melvezo
{
    public class Module : IModule
    {
        private MonoBehaviour coroutineProcessor;
        
        public Module()
        {
        }
        
        public MonoBehaviour componentProc
        {
            // Allocated from GameSystem on first access and reused on every later access for this
            // module.
            get { return coroutineProcessor ?? (coroutineProcessor = GameSystem.AllocateCoroutineProcessor()); }
        }

        public virtual void Update()
        {
        }
         
        public virtual void FixedUpdate()
        {
        }
         
        public virtual void LastUpdate()
        {
        }

        public virtual void OnRegistered()
        {
        }
 
        public virtual void OnUnregistering()
        {
        }
    }

    public class LateModule : Module, ILateUpdate
    {
        public virtual int Order
        {
            get { return 3000; }
        }

        public virtual void LateUpdate()
        {
        }
    }
}
