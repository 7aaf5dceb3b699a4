/*
 * Supplies a set of modules driven by per-frame Update calls, whose attribute-marked handlers take
 * requests and messages and which answer through GameSystem.Reply and GameSystem.Dispatch.
 * Frame-rate sampling, key polling and network-reachability polling live here. There are two
 * download paths: one replies to a request after a HEAD or GET freshness check through BestHTTP,
 * and the other polls Unity WWW objects and keeps a file cache limited by age in days. Scene
 * loading keeps a priority queue and works only on its head task, optionally pausing at stand-by
 * until Apply releases it. A base class for three-phase step sequences advances its phases inside
 * Update and unregisters itself when done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BestHTTP;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Measures frame rate over windows of at least one second. Frames and elapsed time accumulate
    /// until the time reaches 1 s, and then rate = frames / time; for example, 61 frames over 1.01
    /// s gives about 60.4.
    /// </summary>
    public class FpsModule : Module
    {
        public float accTime;
        public int frameCount;
        public float frameRate = 0.0f;
		/// <summary>
		/// True only on the frame where frameRate was just recomputed and false on every other
		/// frame, so readers can poll it to act once per window.
		/// </summary>
		public bool updated;
 
		public override void Update()
		{
			++frameCount;
            accTime += Time.deltaTime;
            if (accTime >= 1.0f)
            {
                frameRate = frameCount / accTime;
		        frameCount = 0;
		        accTime = 0.0f;
		        updated = true;
            }
            else
            {
                updated = false;
            }
        }
    }

    public class HttpModule : Module
    {
        /// <summary>
        /// Request answered through GameSystem.Reply, with the fields marked Reply carrying the
        /// outcome back. When checkLastTime is set and a local file exists, a HEAD is sent first.
        /// useCache only affects the direct GET that runs when there is no local file.
        /// </summary>
        public class DownloadRequest : RequestBase
        {
            public string url;
            public string localPath;
            public bool checkLastTime = true;
            public bool useCache;
            
            [Reply]
            public bool success;
            
            [Reply]
            public int fileSize;
        }

        /// <summary>
        /// Holds the state of one download across the asynchronous BestHTTP callbacks. httpRequest
        /// always refers to the most recently sent request, HEAD or GET, and both callbacks check
        /// its Exception.
        /// </summary>
        private class DownloadTask
        {
            private const int DefaultRetryCount = 2;
            private DownloadRequest request;
            private Uri uri;
            private bool hasCache;
            private DateTime localLastWriteTimeUtc;
            private DateTime severLastWriteTimeUtc;
            private HTTPRequest httpRequest;

            /// <summary>
            /// Clearing the reply fields first means a reused request object starts out as a
            /// failure with size zero.
            /// </summary>
            public DownloadTask(DownloadRequest request)
            {
                this.request = request;
                this.request.success = false;
                this.request.fileSize = 0;
            }

            public void Execute()
            {
                // An empty url or localPath only logs and returns, before any HTTP request and
                // without calling Reply.
                if (string.IsNullOrEmpty(request.url) ||
                    string.IsNullOrEmpty(request.localPath))
                {
                    Debug.LogError(string.Format("DownloadTask.Execute(): Path Invalid! WebPath: {0} / LocalPath:{1}",
                        request.url, request.localPath));
                    return;
                }

                // A local file counts as a cache candidate only when checkLastTime is set;
                // otherwise the file is downloaded again and overwritten.
                if (request.checkLastTime && File.Exists(request.localPath))
                {
                    hasCache = true;
                    localLastWriteTimeUtc = File.GetLastWriteTimeUtc(request.localPath);
                }

                uri = new Uri(request.url);

                if (hasCache)
                {
                    // A HEAD fetches only the headers, so Last-Modified can be compared without
                    // transferring the body. The HTTP-layer cache is bypassed so the headers come
                    // from the server.
                    httpRequest = new HTTPRequest(uri, HTTPMethods.Head, OnHeadResponse);
                    httpRequest.DisableCache = true;
                }
                else
                {
                    httpRequest = new HTTPRequest(uri, HTTPMethods.Get, OnGetResponse);
                    httpRequest.DisableCache = !request.useCache;
                }

                httpRequest.Send();
            }

            /// <summary>
            /// A missing response, a transport exception or any status other than 200 replies
            /// failure and leaves the local file untouched.
            /// </summary>
            private void OnHeadResponse(HTTPRequest req, HTTPResponse res)
            {
                if (res == null || httpRequest.Exception != null || res.StatusCode != 200)
                {
                    Reply(false);
                    return;
                }

                severLastWriteTimeUtc = res.GetLastModified();
                request.fileSize = res.GetContentLength();
                // A server time up to 2 seconds newer than the local file still counts as current.
                // With local time t, a server time of t+1 s replies success without downloading,
                // while t+3 s triggers the GET below.
                var dt = localLastWriteTimeUtc + TimeSpan.FromSeconds(2.0);
                if (dt < severLastWriteTimeUtc)
                {
                    // The GET reuses the same uri, and OnGetResponse replies on each of its paths,
                    // so every branch of the HEAD check ends in exactly one Reply.
                    httpRequest = new HTTPRequest(uri, HTTPMethods.Get, OnGetResponse);
                    httpRequest.DisableCache = true; // <- Do not use cache.
                    httpRequest.Send();
                }
                else
                {
                    // fileSize here comes from the HEAD Content-Length, because the body is not
                    // fetched again.
                    Reply(true);
                }
            }

            private void OnGetResponse(HTTPRequest req, HTTPResponse res)
            {
                if (res == null || httpRequest.Exception != null || res.StatusCode != 200)
                {
                    Reply(false);
                    return;
                }

                PathEx.AssureDirectory(request.localPath);
                File.WriteAllBytes(request.localPath, res.Data);
                Helper.SetNoBackupFlag(request.localPath);

                request.fileSize = res.Data.Length;
                // Stamping the local file with the server's Last-Modified lets the next HEAD check
                // compare server time against server time. If the stamp fails, the error is only
                // logged and the download still counts as successful.
                severLastWriteTimeUtc = res.GetLastModified();
                
                try
                {
                    File.SetLastWriteTimeUtc(request.localPath, severLastWriteTimeUtc);
                }
                catch (Exception e)
                {
                    Debug.LogError(string.Format("LocalPath: {0} / Time: {1} / Exist: {2}",
                        request.localPath, severLastWriteTimeUtc, File.Exists(request.localPath)));
                    Debug.LogError("DownloadTask.OnGetResponse(): " + e.Message);
                }

                Reply(true);
            }

            /// <summary>
            /// This is the exit for both callbacks and the HEAD shortcut: it records the result on
            /// the request and hands the request back to GameSystem.
            /// </summary>
            private void Reply(bool result)
            {
                request.success = result;
                GameSystem.Reply(request);
            }
        }

        public HttpModule()
        {
        }

        public override void Update()
        {
        }

        public override void OnRegistered()
        {
        }

        public override void OnUnregistering()
        {
        }

        /// <summary>
        /// Returns as soon as the first HTTP request is sent; the reply arrives later from a
        /// BestHTTP callback.
        /// </summary>
        [Melvezo.RequestHandler]
        public void Handler_DownloadRequest(DownloadRequest request)
        {
            DownloadTask task = new DownloadTask(request);
            task.Execute();
        }
        
        private void SampleUsage()
        {
        }
    }

    /// <summary>
    /// Polls the registered keys every frame and network reachability on an interval, and turns
    /// what it sees into dispatched messages.
    /// </summary>
    public class InputModule : Module
    {
        public class KeyDowned : MessageBase
        {
        }

        public class KeyUpped : MessageBase
        {
        }

        public class NetworkReachabilityChanged : MessageBase
        {
            public NetworkReachability previous;
            public NetworkReachability current;
            public bool isReachable;
        }

        public class RequestSetSleepTimeout : MessageBase
        {
            public int value;
        }

        private const float CheckNetworkInterval = 1.0f;
        private float timeElapsedForCheck = 0.0f;
        /// <summary>
        /// Starts at NotReachable, so the first check on a connected device dispatches a change
        /// from NotReachable to the current state.
        /// </summary>
        private NetworkReachability netReachability = NetworkReachability.NotReachable;
        public List<KeyCode> downKeys = new List<KeyCode>();
        public List<KeyCode> upKeys = new List<KeyCode>();
        /// <summary>
        /// Seconds between reachability polls. The first poll happens once this much time has
        /// accumulated after Update starts running, not on the first frame.
        /// </summary>
        public float checkInterval = 1.0f;

        /// <summary>
        /// These message objects are created once and reused for every dispatch. The next event
        /// overwrites their fields, so receivers should copy anything they keep.
        /// </summary>
        private KeyDowned keyDowned = new KeyDowned();
        private KeyUpped keyUpped = new KeyUpped();
        private NetworkReachabilityChanged networkReachabilityChanged = new NetworkReachabilityChanged();

        public InputModule()
		{
		}
 
		public override void Update()
		{
            if (downKeys.Count > 0)
            {
                // Each key is tested on its own, so several keys pressed on the same frame each
                // produce a separate dispatch, with the key as the second argument.
                for (int i = 0; i < downKeys.Count; ++i)
                {
                    KeyCode key = downKeys[i];
                    if (Input.GetKeyDown(key))
                    {
                        GameSystem.Dispatch(keyDowned, key);
                    }
                }
            }

            if (upKeys.Count > 0)
            {
                for (int i = 0; i < upKeys.Count; ++i)
                {
                    KeyCode key = upKeys[i];
                    if (Input.GetKeyUp(key))
                    {
                        GameSystem.Dispatch(keyUpped, key);
                    }
                }
            }

            CheckNetworkReachability();
        }

        [Handler]
        public void Handler_RequestSleepTime(RequestSetSleepTimeout reqMessage)
        {
            Screen.sleepTimeout = reqMessage.value;
        }

        public bool RegisterDownKey(KeyCode key)
        {
            return downKeys.AddIfNotExist(key);
        }

        /// <summary>
        /// Returns false when the key was not in the list.
        /// </summary>
        public bool UnregisterDownKey(KeyCode key)
        {
            return downKeys.Remove(key);
        }

        public bool RegisterUpKey(KeyCode key)
        {
            return upKeys.AddIfNotExist(key);
        }

        public bool UnregisterUpKey(KeyCode key)
        {
            return upKeys.Remove(key);
        }

        private void CheckNetworkReachability()
        {
            timeElapsedForCheck += Time.deltaTime;
            if (timeElapsedForCheck < checkInterval)
                return;
            
            // The timer resets to zero instead of subtracting the interval, so leftover time is
            // dropped and polls fall slightly later than every checkInterval seconds.
            timeElapsedForCheck = 0.0f;

            var current = Application.internetReachability;
            if (netReachability != current)
            {
                networkReachabilityChanged.previous = netReachability;
                networkReachabilityChanged.current = current;
                networkReachabilityChanged.isReachable = current != NetworkReachability.NotReachable;
                GameSystem.Dispatch(networkReachabilityChanged, null);

                // The field is updated after the dispatch, so it still holds the old state while
                // handlers run; handlers read both states from the message.
                netReachability = current;
            }
        }
    }
    
    /// <summary>
    /// Queues additive scene loads by priority and runs them one at a time from the head of the
    /// list. Progress, stand-by and completion are reported both through the per-call callbacks and
    /// through dispatched messages.
    /// </summary>
    public class SceneLoadModule : Module
    {
        public class LoadCall : MessageBase
        {
            public string sceneName;
            public int priority = 0;
            public bool standBy;
            public Action<string, bool, float> cbFinish; // (sceneName, success, seconds)
            public Action<string, float> cbProgress; // (sceneName, progress[0, 1])
            public Action<string> cbStandBy; // (sceneName)
        }

        public class LoadCompleted : MessageBase
        {
            public string sceneName;
            public bool success;
            public float seconds;
        }

        public class LoadProgress : MessageBase
        {
            public string sceneName;
            public float progress;
        }

        public class LoadStandBy : MessageBase
        {
            public string sceneName;
        }
        
        public class ApplyCall : MessageBase
        {
            public string sceneName;
        }

        /// <summary>
        /// update stays false and async stays null until ProcessTask starts the load.
        /// </summary>
        private class LoadTask
        {
            public LoadCall call;
            public float beginTime;
            public bool update;
            public AsyncOperation async;
        }

        /// <summary>
        /// Holds the name of the started scene. After a task completes, it holds the next queued
        /// scene's name even before that load starts, and it becomes empty when the queue drains.
        /// </summary>
        private string currentScene;
        /// <summary>
        /// While true, no new load is started, but a load already in progress keeps advancing.
        /// </summary>
        private bool holdCurrentScene = false;
        private List<LoadTask> tasks = new List<LoadTask>();

        public SceneLoadModule()
        {
        }

        public string currentSceneName
        {
            get { return currentScene; }
            private set { currentScene = value; }
        }

        public bool isHoldCurrentScene
        {
            get { return holdCurrentScene; }
            set { holdCurrentScene = value; }
        }

        public override void Update()
        {
            ProcessTask();
        }

        public override void OnRegistered()
        {
        }

        public override void OnUnregistering()
        {
        }

        [Handler]
        public void Handler_LoadRequest(LoadCall reqMessage)
        {
            Load(reqMessage);
        }

        [Handler]
        public void Handler_ApplyRequest(ApplyCall reqMessage)
        {
            Apply(reqMessage.sceneName);
        }

        public void Load(string sceneName, int priority = 0, bool standBy = false, Action<string, bool, float> cbFinish = null, Action<string, float> cbProgress = null, Action<string> cbStandBy = null)
        {
            LoadCall call = new LoadCall();
            call.sceneName = sceneName;
            call.priority = priority;
            call.standBy = standBy;
            call.cbFinish = cbFinish;
            call.cbProgress = cbProgress;
            call.cbStandBy = cbStandBy;

            Load(call);
        }

        /// <summary>
        /// Only the head task can be applied; a name that matches a task further down the queue
        /// returns false.
        /// </summary>
        public bool Apply(string sceneName)
        {
            if (tasks.Count == 0)
            {
                return false;
            }

            LoadTask task = tasks[0];
            if (task.call.sceneName != sceneName)
            {
                Debug.Log("SceneLoadModule.Apply(): No such StandBy Scene: " + sceneName);
                return false;
            }
            
            // If the head task has not started yet, async is still null, so the load is marked to
            // activate as soon as it starts.
            if (task.async == null)
            {
                task.call.standBy = false;
                return true;
            }
            // With activation allowed, Unity lets the load run past 0.9 to completion, and
            // ProcessTask then reports LoadCompleted.
            task.async.allowSceneActivation = true;
            return true;
        }
        
        private void Load(LoadCall call)
        {
            LoadTask task = new LoadTask();
            task.call = call;
            task.update = false;
            // FindIndex returns the first task of strictly lower priority, so equal priorities
            // keep their arrival order; it returns -1 when no queued task is lower.
            int index = tasks.FindIndex(t => { return t.call.priority < call.priority; });

            // A started head task is never displaced. With queue [5 (started), 3] and a new
            // priority 7, index 0 becomes 1, giving [5, 7, 3].
            if (index == 0 && tasks[0].update)
            {
                index = 1;
            }
            
            tasks.InsertOrAdd(index, task);
        }

        /// <summary>
        /// Works on the head task only. The first frame starts its load, and later frames poll it
        /// until it is done; the task is then removed, and the next one starts on a following
        /// frame.
        /// </summary>
        private void ProcessTask()
        {
            if (tasks.Count == 0)
            {
                return;
            }

            LoadTask task = tasks[0];
            if (task.update == false)
            {
                if (holdCurrentScene)
                {
                    return;
                }

                // A null AsyncOperation counts as failure: the callback and LoadCompleted report
                // success false with 0 seconds, and the task is dropped.
                task.async = Application.LoadLevelAdditiveAsync(task.call.sceneName);
                if (task.async == null)
                {
                    if (task.call.cbFinish != null)
                    {
                        task.call.cbFinish(task.call.sceneName, false, 0.0f);
                    }

                    LoadCompleted completed = new LoadCompleted();
                    completed.sceneName = task.call.sceneName;
                    completed.success = false;
                    GameSystem.Dispatch(completed, completed.sceneName);

                    tasks.RemoveAt(0);
                    currentScene = (tasks.Count > 0) ? tasks[0].call.sceneName : string.Empty;
                    return;
                }

                task.update = true;
                task.beginTime = TimeEx.currentTime;
                // In stand-by mode activation is withheld, and Unity then holds progress at 0.9
                // until Apply sets allowSceneActivation.
                task.async.allowSceneActivation = (task.call.standBy == false);
                currentScene = task.call.sceneName;
            }
            else
            {
                if (task.async.isDone)
                {
                    float seconds = TimeEx.currentTime - task.beginTime;
                    if (task.call.cbFinish != null)
                    {
                        task.call.cbFinish(task.call.sceneName, true, seconds);
                    }

                    LoadCompleted completed = new LoadCompleted();
                    completed.sceneName = task.call.sceneName;
                    completed.success = true;
                    completed.seconds = seconds;
                    GameSystem.Dispatch(completed, task.call.sceneName);

                    tasks.RemoveAt(0);
                    currentScene = (tasks.Count > 0) ? tasks[0].call.sceneName : string.Empty;
                    return;
                }

                // While waiting in stand-by, cbStandBy and LoadStandBy fire on every frame until
                // Apply is called, and no progress message is sent on those frames.
                if (task.call.standBy && task.async.progress >= 0.9f)
                {
                    if (task.call.cbStandBy != null)
                    {
                        task.call.cbStandBy(task.call.sceneName);
                    }

                    LoadStandBy standBy = new LoadStandBy();
                    standBy.sceneName = task.call.sceneName;
                    GameSystem.Dispatch(standBy, task.call.sceneName);
                    return;
                }

                if (task.call.cbProgress != null)
                {
                    task.call.cbProgress(task.call.sceneName, task.async.progress);
                }

                LoadProgress progress = new LoadProgress();
                progress.sceneName = task.call.sceneName;
                progress.progress = task.async.progress;
                GameSystem.Dispatch(progress, task.call.sceneName);
            }
        }
    }
    
    /// <summary>
    /// Base for a one-shot sequence of three phases, each with Enter, Update and Exit hooks that
    /// subclasses override.
    /// </summary>
    public class StepModule : IModule
	{
        public enum Step
        {
			Unregistered = 0,
            PreStep,
            PeriStep,
            PostStep
        }

		/// <summary>
		/// Unregistered both before the first Update and after PostStep ends.
		/// </summary>
		public Step currentStep;
 
		public StepModule()
		{
		}
 
		void IModule.Update()
		{
            if (currentStep == Step.Unregistered)
            {
                currentStep = Step.PreStep;
                PreStep_Enter();
            }

            // The loop lets several phases finish in one frame, because each Update that returns
            // true moves straight into the next phase's Enter and Update. With the default hooks,
            // all three phases run and the module unregisters itself in its first Update.
            while (true)
            {
                switch (currentStep)
                {
                case Step.PreStep:
                    bool isNext = PreStep_Update();
                    if (isNext == false)
                        return;

                    PreStep_Exit();
                    currentStep = Step.PeriStep;
                    PeriStep_Enter();
                    break;
                case Step.PeriStep:
                    isNext = PeriStep_Update();
                    if (isNext == false)
                        return;

                    PeriStep_Exit();
                    currentStep = Step.PostStep;
                    PostStep_Enter();
                    break;
                case Step.PostStep:
                    isNext = PostStep_Update();
                    if (isNext == false)
                        return;

                    PostStep_Exit();
                    currentStep = Step.Unregistered;
                    // The module unregisters itself from inside its own Update after resetting
                    // currentStep, then returns at once.
                    GameSystem.UnregisterModule(this);
                    return;
                }
            }
		}

        void IModule.FixedUpdate() {}
        void IModule.LastUpdate() {}

		public virtual void OnRegistered()
		{
		}
 
		public virtual void OnUnregistering()
		{
		}

        protected virtual void PreStep_Enter()
        {
        }

        /// <summary>
        /// Returning false keeps the module in this phase, and Update calls it again on the next
        /// frame.
        /// </summary>
        protected virtual bool PreStep_Update()
        {
            return true;
        }

        protected virtual void PreStep_Exit()
        {
        }

        protected virtual void PeriStep_Enter()
        {
        }

        protected virtual bool PeriStep_Update()
        {
            return true;
        }

        protected virtual void PeriStep_Exit()
        {
        }

        protected virtual void PostStep_Enter()
        {
        }

        protected virtual bool PostStep_Update()
        {
            return true;
        }

        protected virtual void PostStep_Exit()
        {
        }
    }

    /// <summary>
    /// Runs WWW requests and downloads, polls them each frame, and for downloads can serve and
    /// refresh a file cache under cacheDir.
    /// </summary>
    public class WebModule : Module
    {
        public class WebRequest : MessageBase
        {
            public delegate void Callback(bool success, WWW response);
            public string url;
            public byte[] data;
            public Dictionary<string, string> headers;
            public Callback cbCompleted;
            public object userData;
            public object receiver;
        }

        /// <summary>
        /// With cache set, a cached file no older than cacheDays is read through a file URL instead
        /// of the network. With saveCache set, a successful network download is written to the
        /// cache path.
        /// </summary>
        public class DownloadRequest : WebRequest
        {
            public string cacheFileName;
            public string cachePath;     // CacheFileName's Path
            public bool cache = true;    // 캐쉬된 파일이 없을 때, 기존에 있는 캐쉬 파일을 사용(유효성 체크)합니다.
            public bool saveCache = true; // CacheFileName 파일 생성 안함.
        }

        public class DownloadResponse : MessageBase
        {
            public bool success;
            public WWW request;
            public object userData;
            public string fromUrl;
        }

        public class StopAllDownload : MessageBase
        {
        }

        /// <summary>
        /// cachePath stays null for plain requests and for downloads that have both cache and
        /// saveCache off.
        /// </summary>
        private class Task
        {
            public WebRequest req;
            public WWW www;
            public string cachePath;
            public bool stop;
        }

        public int cacheDays = 7;
        public string cacheDir = Path.Combine(Application.persistentDataPath, "Cache");
        private List<Task> tasks = new List<Task>();

        public WebModule()
        {
        }

        public override void Update()
        {
            ProcessTasks();
        }

        public override void OnRegistered()
        {
        }

        public override void OnUnregistering()
        {
        }

        public void Request(string url, WebRequest.Callback cbCompleted = null, byte[] data = null, Dictionary<string, string> headers = null)
        {
            WebRequest req = new WebRequest{url = url, cbCompleted = cbCompleted, data = data, headers = headers};
            CreateTask(req);
        }

        public void Download(string url, WebRequest.Callback cbCompleted = null, bool cache = true, bool saveCache = true, string cacheFileName = null, string cachePath = null)
        {
            DownloadRequest req = new DownloadRequest{
                url = url, cbCompleted = cbCompleted, cache = cache,
                saveCache = saveCache, cacheFileName = cacheFileName, cachePath = cachePath};
            CreateTask(req);
        }

        public void StopAll()
        {
            for (int i = 0; i < tasks.Count; ++i)
            {
                Task task = tasks[i];
                task.stop = true;
            }
        }

        public string DefaultCachePath(string cacheFileName)
        {
            return Path.Combine(cacheDir, cacheFileName);
        }

        public bool ValidateCache(string cachePath)
        {
            if (cachePath.IsNullOrEmpty())
            {
                return false;
            }

            if (File.Exists(cachePath))
            {
                var ts = DateTime.Now.Subtract(File.GetLastWriteTime(cachePath));
                // ts.Days counts whole days and truncates. With cacheDays 7, a file 7 days and 23
                // hours old is still valid, while one 8 days old is not; a null or empty path is
                // never valid.
                if (ts.Days <= cacheDays)
                {
                    return true;
                }
            }

            return false;
        }

        [Handler]
        public void Handler_DownloadRequest(DownloadRequest event_)
        {
            CreateTask(event_);
        }

        [Handler]
        public void Handler_StopAll(StopAllDownload event_)
        {
            StopAll();
        }

        /// <summary>
        /// Each finished task is reported, its WWW is disposed, and it is removed in the same pass;
        /// i-- keeps the loop on the element that slid into the freed slot. Dispose follows
        /// FinishDownload, so callbacks must read the response during the call.
        /// </summary>
        private void ProcessTasks()
        {
            for (int i = 0; i < tasks.Count; ++i)
            {
                Task task = tasks[i];
                if (task.www.isDone)
                {
                    FinishDownload(task);
                    task.www.Dispose();
                    tasks.RemoveAt(i--);
                }
            }
        }

        private void CreateTask(WebRequest req)
        {
            // An empty URL is logged and dropped, with no callback and no response message.
            if (req.url.IsNullOrEmpty())
            {
                Debug.LogError("WebModule.CreateDownloadTask(): Empty URL Request");
                return;
            }

            Task task = new Task();
            task.req = req;

            MakeCachePath(task);
            MakeWWW(task);
            tasks.Add(task);
        }

        private void MakeWWW(Task task)
        {
            string url = task.req.url;
            if (task.req is DownloadRequest)
            {
                DownloadRequest r = (task.req as DownloadRequest);
                if (r.cache && ValidateCache(task.cachePath))
                {
                    url = "file:///" + task.cachePath;
                }
                task.www = new WWW(url);
                return;
            }

            // Other requests pass data and headers, and a non-null data body makes WWW send a
            // POST.
            task.www = new WWW(url, task.req.data, task.req.headers);
        }

        private void FinishDownload(Task task)
        {
            bool success = (task.www.error == null);

            if (task.req is DownloadRequest)
            {
                DownloadRequest r = (task.req as DownloadRequest);
                if (success && r.saveCache)
                {
                    // Bytes are written only when they did not come from a still-valid cache file,
                    // so serving from the cache does not rewrite it. With cache off, every
                    // successful download overwrites the file.
                    if (r.cache == false || ValidateCache(task.cachePath) == false)
                    {
                        SaveDownloadedBytes(task.cachePath, task.www.bytes);
                    }
                }
            }

            try
            {
                // The callback runs only when its Target is non-null, so delegates to static
                // methods are not called. If the callback throws, the exception is logged and the
                // DownloadResponse dispatch is skipped.
                if (task.req.cbCompleted != null && task.req.cbCompleted.Target != null)
                {
                    task.req.cbCompleted(success, task.www);
                }

                DownloadResponse downloadInfo = new DownloadResponse();
                downloadInfo.success = success;
                downloadInfo.request = task.www;
                downloadInfo.userData = task.req.userData;
                downloadInfo.fromUrl = task.req.url;
                GameSystem.Dispatch(downloadInfo, task.req.receiver);
            }
            catch (Exception e) 
            {
                Debug.LogError("WebModule.FinishDownload(): " + e);
            }
        }

        private void MakeCachePath(Task task)
        {
            if (!(task.req is DownloadRequest))
            {
                return;
            }

            DownloadRequest req = (task.req as DownloadRequest);
            // Paths are built only for downloads that read or write the cache.
            if (!req.cache && !req.saveCache)
            {
                return;
            }

            string cacheFileName = req.cacheFileName;
            if (cacheFileName.IsNullOrEmpty())
            {
                cacheFileName = UrlToCacheFileName(task.req.url);
            }

            string cachePath = req.cachePath;
            // Without an explicit cachePath, the file goes under cacheDir.
            task.cachePath = Path.Combine(cachePath.IsNullOrEmpty() ? cacheDir : cachePath, cacheFileName);
        }
        
        /// <summary>
        /// A failed write is only logged, and the caller still reports the download as successful.
        /// </summary>
        private void SaveDownloadedBytes(string path, byte[] bytes)
        {
            try
            {
                PathEx.AssureDirectory(path);
                File.WriteAllBytes(path, bytes);
                Helper.SetNoBackupFlag(path);
            }
            catch
            {
                Debug.LogWarning("WebModule - 다운로드된 데이터를 파일로 만드는 데 실패하였습니다. -> " + path);
            }
        }

        private string UrlToCacheFileName(string url)
        {
            string fileName = url;
            fileName = fileName.Replace("http://", string.Empty);
            fileName = fileName.Replace("https://", string.Empty);
            fileName = fileName.Replace('/', '_');
            fileName = fileName.Replace('?', '_');
            return fileName;
        }
    }
}
