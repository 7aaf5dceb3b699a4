/*
 * Downloads DLC content through a queue that handles one DLC at a time. Load registers a DLC by
 * name, refreshes its local state and, when asked to download one that is not both loaded and
 * completed, appends a task; Update starts only the head task. A started task fetches the DLC's
 * list file, then downloads its files one after another by advancing the DLC's m_index in the
 * completion callback, dispatching Downloading progress between files. FinishDownload records the
 * result, removes the head task and dispatches DownloadCompleted. Every callback reads m_tasks[0],
 * relying on only the head task being active.
 */
using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using BestHTTP;

namespace Melvezo
{
	/// <summary>
	/// DLC管理模块。
	/// </summary>
	public class DLCModule : Module
	{
		/// <summary>
		/// DLC下载完成消息。
		/// </summary>
		public class DownloadCompleted : MessageBase
		{
			/// <summary>
			/// 是否成功。
			/// </summary>
			public bool Result;

			/// <summary>
			/// 下载的DLC。
			/// </summary>
			public DLC Dlc;
		}

		/// <summary>
		/// DLC下载进度消息。
		/// </summary>
		public class Downloading : MessageBase
		{
			/// <summary>
			/// 正在下载的DLC。
			/// </summary>
			public DLC Dlc;

			/// <summary>
			/// 当前下载文件索引。
			/// </summary>
			public int Cur;

			/// <summary>
			/// 总文件个数。
			/// </summary>
			public int Total;
		}

		/// <summary>
		/// DLC下载任务。
		/// </summary>
		private class DLCDownloadTask
		{
			/// <summary>
			/// 待下载的DLC。
			/// </summary>
			public DLC dlc;

			/// <summary>
			/// 是否已开始。
			/// </summary>
			public bool started;
		}

		private string m_webBasePath;

		public List<DLC> m_dlcs = new List<DLC>();

		/// <summary>
		/// First-in, first-out queue; only index 0 is ever started, and it is removed only by
		/// FinishDownload.
		/// </summary>
		private List<DLCDownloadTask> m_tasks = new List<DLCDownloadTask>();

		public string WebBasePath
		{
			get
			{
				return m_webBasePath;
			}

			set
			{
				m_webBasePath = value;
			}
		}

		public override void Update()
		{
            // 没有下载任务，退出
            if (m_tasks.Count == 0)
			{
				return;
			}

            DLCDownloadTask task = m_tasks[0];
            if (!task.started)
			{
				StartTask(task);
			}
		}

		public override void OnRegistered()
		{
            // Turns off BestHTTP's response cache globally, for every request made through
            // HTTPManager, not only DLC downloads.
            HTTPManager.IsCachingDisabled = true;
		}

		[Handler]
		public void Handler_DownloadProgress(Downloading msg)
		{ }

		[Handler]
		public void Handler_DownloadCompleted(DownloadCompleted msg)
		{ }

        private void ListFileDownloaded(DownloadTask downloadTask,HTTPRequest request,HTTPResponse response)
		{
			DLCDownloadTask task = m_tasks[0];
			if (!downloadTask.IsSuccess)
			{
				FinishDownload(false);
				return;
			}

			// A list file reported as already downloaded, for a DLC that is already loaded, ends
			// the task as a success without fetching any content files.
			if (downloadTask.AlreadyDownloaded && task.dlc.IsLoaded)
			{
				FinishDownload(true);
				return;
			}

			//reload listfile
			task.dlc.Load(true);
			// An empty list file is logged but still finishes with result true, so the DLC is
			// marked completed with no files.
			if (task.dlc.Files.Count == 0)
			{
				Debug.LogError("DLCModule.ListFileDownloaded(): ListFile is Empty. Something Wrong");
				FinishDownload(true);
				return;
			}

			task.dlc.m_index = 0;
			string localPath = task.dlc.GetFileLocalPath(task.dlc.m_index);
			string webPath = task.dlc.GetFileWebPath(task.dlc.m_index);
			DownloadTask.Execute(localPath, webPath, FileDownloaded);
		}

        private void FileDownloaded(DownloadTask downloadTask, HTTPRequest request, HTTPResponse response)
		{
			DLCDownloadTask task = m_tasks[0];

			if (!downloadTask.IsSuccess)
			{
				FinishDownload(false);
				return;
			}

			// With 3 files, index 0 sends progress Cur 1 of 3 and index 1 sends Cur 2 of 3; index
			// 2 is the last, so it marks the DLC loaded and finishes without a progress message.
			if (task.dlc.m_index == task.dlc.Files.Count - 1)
			{
				task.dlc.IsLoaded = true;
				FinishDownload(true);
				return;
			}

            // 还有文件
            Downloading progmsg = new Downloading();
            progmsg.Dlc = task.dlc;
            progmsg.Cur = task.dlc.m_index + 1;
            progmsg.Total = task.dlc.Files.Count;
            GameSystem.Dispatch(progmsg);

            // 下载下一个文件
            task.dlc.m_index++;
			string localPath = task.dlc.GetFileLocalPath(task.dlc.m_index);
			string webPath = task.dlc.GetFileWebPath(task.dlc.m_index);
            DownloadTask.Execute(localPath, webPath, FileDownloaded);
		}

		public DLC FindDLC(string dlcPath)
		{
			for (int i = 0; i < m_dlcs.Count; i++)
			{
				if (m_dlcs[i].Name == dlcPath)
				{
					return m_dlcs[i];
				}
			}

			return null;
		}

		// 下载/更新指定DLC
		public DLC Load(string webPath, bool download = false)
		{
            // BasePath为空
            if (WebBasePath.IsNullOrEmpty())
			{
				Debug.LogError("DLCModule.Load(): Invalid WebBasePath: " + WebBasePath);
				return null;
			}

            // 已下载或正在下载
            DLC dlc = FindDLC(webPath);
			if (dlc == null)
			{
				// The base path is captured when the DLC is created, so changing WebBasePath later
				// does not affect DLCs already in m_dlcs.
				dlc = new DLC(webPath, m_webBasePath);
                // 添加到DLC列表
                m_dlcs.Add(dlc);
			}

            // 加载，刷新状态（下载队列中，是否已下载过）
            dlc.Load(false);

            // 已经下载过
			if (dlc.IsLoaded && dlc.IsCompleted)
			{
				return dlc;
			}

            // 开始下载
            if (download)
			{
				// No check is made for a task already queued for this DLC, so repeated calls with
				// download true add one task per call.
				DLCDownloadTask task = new DLCDownloadTask();
				task.dlc = dlc;
				m_tasks.Add(task);
			}

			return dlc;
		}

        public void DeleteAllDLC()
        {
            for (int i=0; i<m_dlcs.Count; i++)
            {
                // Calls Delete on each DLC but leaves them in m_dlcs, so FindDLC and Load still
                // return the same objects.
                m_dlcs[i].Delete();
            }
        }

        private void StartTask(DLCDownloadTask task)
		{
            // task已开始
            if (task.started)
			{
				return;
			}

            // 下载列表文件
            DownloadTask.Execute(task.dlc.LocalListPath, task.dlc.WebListPath, ListFileDownloaded);

            // 标记为已开始
			task.started = true;
		}

		private void FinishDownload(bool result)
		{
			DLCDownloadTask task = m_tasks[0];
			task.dlc.IsCompleted = result;

			// The head is removed before the message is dispatched, so handlers already see the
			// queue advanced and the next Update starts the following task.
			m_tasks.RemoveAt(0);

            // 下载完成消息
            DownloadCompleted msg = new DownloadCompleted();
			msg.Result = result;
			msg.Dlc = task.dlc;
			GameSystem.Dispatch(msg);
		}
	}
}
