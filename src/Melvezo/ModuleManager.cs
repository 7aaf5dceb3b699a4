using System.Collections.Generic;

namespace Melvezo
{
    /// <summary>
    /// Runs registered modules in priority order each frame. Add and Remove may be called from
    /// inside a module's update: removal only flags the entry, and the flagged entries are dropped
    /// after the loop so indices stay stable mid-iteration.
    /// </summary>
    public class ModuleManager
    {
        /// <summary>
        /// 모듈정보
        /// </summary>
        public class ModuleInfo
        {
            /// <summary>
            /// 모듈
            /// </summary>
            public IModule module;

            /// <summary>
            /// 모듈 타입명
            /// </summary>
            public string name;

            /// <summary>
            /// 모듈 우선순위
            /// </summary>
            public int priority;

            /// <summary>
            /// 모듈 기능정지 검사
            /// </summary>
            public bool removeCheck;
        }

        /// <summary>
        /// 마지막 갱신용 모듈정보
        /// </summary>
        public class LateUpdateModuleInfo
        {
            /// <summary>
            /// 모듈
            /// </summary>
            public ILateUpdate module;

            /// <summary>
            /// 모듈 타입명
            /// </summary>
            public string name;

            /// <summary>
            /// 모듈 우선순위
            /// </summary>
            public int priority;

            /// <summary>
            /// 모듈 기능정지 검사
            /// </summary>
            public bool removeCheck;
        }

        /// <summary>
        /// 갱신 목록
        /// </summary>
        public List<ModuleInfo> updateList = new List<ModuleInfo>();

        /// <summary>
        /// 마지막 갱신 목록
        /// </summary>
        public List<LateUpdateModuleInfo> lateUpdateList = new List<LateUpdateModuleInfo>();

        /// <summary>
        /// 변경 여부
        /// </summary>
        private bool dirty = false;

        /// <summary>
        /// 추가
        /// </summary>
        public void Add(IModule module, int priority)
        {
            // Both adds set dirty, which tells a running update loop that the list may have
            // shifted under it.
            AddModule(module, priority);
            AddLateUpdateModule(module);
            dirty = true;
        }

        /// <summary>
        /// 제거
        /// </summary>
        public void Remove(IModule module)
        {
            // Removal only marks entries; they stay in the lists until RemoveUnregisteredModules
            // runs at the end of an update pass.
            RemoveLateUpdateModule(module);
            RemoveModule(module);
            dirty = true;
        }

        /// <summary>
        /// 찾기
        /// </summary>
        public int FindIndex(IModule module)
        {
            // Compares by reference, so the first entry for that module wins if it was added
            // twice. Returns -1 when absent.
            for (int i = 0; i < updateList.Count; ++i)
            {
                if (updateList[i].module == module)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// 찾기
        /// </summary>
        public TModule Find<TModule>() where TModule : class, IModule
        {
            // Returns the first module in priority order that is assignable to TModule, including
            // entries already flagged for removal.
            for (int i = 0; i < updateList.Count; ++i)
            {
                var info = updateList[i];

                var module = info.module as TModule;
                if (module != null)
                {
                    return module;
                }
            }

            return null;
        }

        /// <summary>
        /// 갱신
        /// </summary>
        public void Update()
        {
            // A change made since the last pass (e.g. a Remove outside any update) triggers the
            // sweep; dirty is then cleared so that only changes made by modules during this pass
            // re-locate the current module.
            bool removeCheck = dirty;
            dirty = false;
            for (int i = 0; i < updateList.Count; ++i)
            {
                var info = updateList[i];
                // Entries flagged by Remove are skipped for the rest of the pass even before they
                // are physically removed.
                if (info.removeCheck)
                {
                    continue;
                }

                info.module.Update();

                // A module's Update may have inserted entries before it, shifting indices.
                // Re-locating the current module keeps the loop from running a module twice or
                // skipping one.
                if (dirty)
                {
                    i = FindIndex(info.module);
                    dirty = false;
                    // Any change during the pass triggers the cleanup sweep, whether the change
                    // was an add or a remove.
                    removeCheck = true;
                }
            }

            if (removeCheck)
            {
                RemoveUnregisteredModules();
            }
        }

        /// <summary>
        /// 고정갱신
        /// </summary>
        public void FixedUpdate()
        {
            bool removeCheck = dirty;
            dirty = false;
            for (int i = 0; i < updateList.Count; ++i)
            {
                var info = updateList[i];
                if (info.removeCheck)
                {
                    continue;
                }

                info.module.FixedUpdate();

                if (dirty)
                {
                    i = FindIndex(info.module);
                    dirty = false;
                    removeCheck = true;
                }
            }

            if (removeCheck)
            {
                RemoveUnregisteredModules();
            }
        }

        /// <summary>
        /// 역순 갱신
        /// </summary>
        public void LastUpdate()
        {
            bool removeCheck = dirty;
            dirty = false;
            // Walks the same list from the highest index down, so modules run in reverse priority
            // order.
            for (int i = updateList.Count - 1; 0 <= i; --i)
            {
                var info = updateList[i];
                if (info.removeCheck)
                {
                    continue;
                }

                info.module.LastUpdate();

                if (dirty)
                {
                    // Re-locating the current module then continuing with --i resumes at the entry
                    // just before it in list order.
                    i = FindIndex(info.module);
                    dirty = false;
                    removeCheck = true;
                }
            }

            if (removeCheck)
            {
                RemoveUnregisteredModules();
            }
        }

        /// <summary>
        /// 마지막 갱신
        /// </summary>
        public void LateUpdate()
        {
            bool removeCheck = dirty;
            dirty = false;
            for (int i = 0; i < lateUpdateList.Count; ++i)
            {
                var info = lateUpdateList[i];
                if (info.removeCheck)
                {
                    continue;
                }

                info.module.LateUpdate();

                if (dirty)
                {
                    // This resolves to the ILateUpdate overload, so the index is taken from
                    // lateUpdateList, not updateList.
                    i = FindIndex(info.module);
                    dirty = false;
                    removeCheck = true;
                }
            }

            if (removeCheck)
            {
                RemoveUnregisteredModules();
            }
        }

        /// <summary>
        /// 찾기
        /// </summary>
        private int FindIndex(ILateUpdate module)
        {
            for (int i = 0; i < lateUpdateList.Count; ++i)
            {
                if (lateUpdateList[i].module == module)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// 등록 해제된 모듈 제거
        /// </summary>
        private void RemoveUnregisteredModules()
        {
            // Both lists are swept because Remove flags entries in each of them.
            updateList.RemoveAll((a) => { return a.removeCheck; });
            lateUpdateList.RemoveAll((a) => { return a.removeCheck; });
        }

        /// <summary>
        /// 모듈 추가
        /// </summary>
        private void AddModule(IModule module, int priority)
        {
            var info = new ModuleInfo();
            info.module = module;
            info.name = module.GetType().Name;
            info.priority = priority;
            // Inserts before the first entry with a strictly greater priority, so lower values run
            // first and equal priorities keep insertion order. For example, adding priority 5 to
            // [1, 5, 9] gives [1, 5, new 5, 9].
            updateList.InsertOrAdd(info, (a) => { return priority < a.priority; });

            dirty = true;
        }

        /// <summary>
        /// 마지막 갱신 모듈 추가
        /// </summary>
        private void AddLateUpdateModule(object module)
        {
            // Only modules that also implement ILateUpdate join the late list. Their order comes
            // from Order, not from the priority passed to Add.
            var lateUpdateModule = module as ILateUpdate;
            if (lateUpdateModule == null)
            {
                return;
            }

            var info = new LateUpdateModuleInfo();
            info.module = lateUpdateModule;
            info.name = module.GetType().Name;
            info.priority = lateUpdateModule.Order;
            lateUpdateList.InsertOrAdd(info, (a) => { return a.priority > info.priority; });

            dirty = true;
        }

        /// <summary>
        /// 모듈 제거
        /// </summary>
        private void RemoveModule(IModule module)
        {
            // Find returns null when the module is not registered, so the next line throws for an
            // unknown module.
            var find = updateList.Find((a) => { return a.module == module; });
            find.removeCheck = true;

            dirty = true;
        }

        /// <summary>
        /// 마지막 갱신 모듈 제거
        /// </summary>
        private void RemoveLateUpdateModule(object module)
        {
            var lateUpdateModule = module as ILateUpdate;
            if (lateUpdateModule == null)
            {
                return;
            }

            // The comparison is a reference match between the stored ILateUpdate and the original
            // object.
            var find = lateUpdateList.Find((a) => { return a.module == module; });
            find.removeCheck = true;

            dirty = true;
        }
    }
}
