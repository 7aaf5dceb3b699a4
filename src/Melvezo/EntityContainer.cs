/*
 * Holds a typed list of entities and calls Update on each one in list order. Register adds the
 * entity first, then calls its OnRegistered hook, then raises Registered. Unregister does the
 * reverse: it raises Unregistering and calls OnUnregistering before SwitchingRemove takes the
 * entity out.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Melvezo {
    public class EntityContainer<T> : IEntityContainer where T : class, IEntity {
        List<T> entities;

        public event Action<T> Registered;
        public event Action<T> Unregistering;

        List<IEntity> IEntityContainer.Entities {
            get {
                // Builds a new list on each read, so changes to it leave the container unchanged.
                return entities.Cast<IEntity>().ToList();
            }
        }

        public List<T> Items {
            get {
                return entities;
            }
        }

        public int Count { get { return entities.Count; } }

        public EntityContainer() {
            entities = new List<T>();
        }

        public void Update() {
            for (int i = 0; i < Items.Count; i++) {
                T current = Items[i];
                current.Update();
                // If current.Update changed the list so that slot i now holds another item, i
                // steps back so that item is still updated in this pass.
                if (i < Items.Count && Items[i] != current) {
                    i--;
                }
            }
        }

        public void Register(IEntity obj) {
            T entity = obj as T;
            entities.Add(entity);
            obj.OnRegistered(this);
            if (Registered != null) {
                Registered(entity);
            }
        }

        public void Unregister(IEntity obj) {
            T entity = obj as T;

            if (Unregistering != null) {
                Unregistering(entity);
            }
            obj.OnUnregistering();

            entities.SwitchingRemove(entity);
        }
    }
}   //namespace end
