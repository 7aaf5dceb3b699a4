/*
 * Brings one local file up to date with its web copy. Execute builds the task and starts it at
 * once. When the file already exists, a HEAD request compares the server's last-modified time with
 * the local write time, and the file is downloaded only if the server copy is newer; otherwise a
 * GET fetches it directly. Failed requests are resent after RetryDelay. The result is reported
 * once through Callback with IsSuccess and AlreadyDownloaded set. A downloaded file gets the
 * server's time as its write time, which keeps later comparisons consistent.
 */
using System;
using System.IO;
using BestHTTP;
using UnityEngine;

namespace Melvezo
{
    public class DownloadTask
    {
        /// <summary>
        /// Allowed difference between web and local times before a file counts as stale.
        /// </summary>
        private const int SameFileToleranceSeconds = 2;
        private const float RetryDelay = 1.0f;

        public bool Exists;    // exist

        public bool IsSuccess;
        public bool AlreadyDownloaded;

        public string LocalPath;    // localPath
        public Uri WebUri;    // uri

        public DateTime LocalLastModified;    // localLastModified
        public DateTime WebLastModified;    // webLastModified

        public int FileSize;    // file size (download if web file size is changed.)

        public int RetryCount = 0;
        public int MaxRetryCount = 3;
        /// <summary>
        /// Invoked without a null check, so it must be set for every task.
        /// </summary>
        public Action<DownloadTask, HTTPRequest, HTTPResponse> Callback; // callback

        private DownloadTask(string localPath, string url, Action<DownloadTask, HTTPRequest, HTTPResponse> callback)
        {
            this.LocalPath = PathEx.UnifySeperator(localPath, false);
            this.WebUri = new Uri(PathEx.UnifySeperator(url, false));
            this.Callback = callback;
        }

        public static DownloadTask Execute(string localPath, string url, Action<DownloadTask, HTTPRequest, HTTPResponse> callback)
        {
            var webUrl = new DownloadTask(localPath, url, callback);
            webUrl.Run();
            return webUrl;
        }

        private void Run()
        {
            if (File.Exists(LocalPath))
            {
                this.Exists = true;
                LocalLastModified = File.GetLastWriteTimeUtc(LocalPath);
            }

            // An existing file only needs its headers checked first; a missing one is fetched
            // outright.
            var webRequest = Exists
                ? new HTTPRequest(WebUri, HTTPMethods.Head, HeadCallback)
                : new HTTPRequest(WebUri, HTTPMethods.Get, GetCallback);

            webRequest.DisableCache = true;
            webRequest.Send();
        }

        private void HeadCallback(HTTPRequest request, HTTPResponse response)
        {
            var headRequest = request;
            if (response == null || response.StatusCode != 200 || headRequest.Exception != null)
            {
                Debug.Log("DownloadTask.HeadCallback(): " + (response != null ? response.StatusCode : 0) + " / " + headRequest.Exception + " / " + RetryCount);
                // RetryCount is shared by the HEAD and GET stages and is tested before it grows.
                // With MaxRetryCount 3, a task resends up to four times across both stages before
                // reporting failure.
                if (RetryCount <= MaxRetryCount)
                {
                    RetryCount++;
                    DPCModule.Reserve(RetryDelay, () => { headRequest.Send(); });
                    return;
                }
                IsSuccess = false;
                Callback.Invoke(this, headRequest, response);
                return;
            }

            WebLastModified = response.GetLastModified();
            FileSize = response.GetContentLength();

            // Only the timestamps decide here. Example: a local time T with a web time of T plus 2
            // seconds counts as current, while T plus 3 seconds triggers a download.
            if (LocalLastModified + TimeSpan.FromSeconds(SameFileToleranceSeconds) < WebLastModified)    // Web이 Storage보다 SameFileToleranceSeconds초 이상 뒤인 경우, 다운로드 필요
            {
                var getRequest = new HTTPRequest(WebUri, HTTPMethods.Get, GetCallback);
                getRequest.Send();
            }
            else                                        // Web 파일과 Storage 파일이 최대 SameFileToleranceSeconds초 차이가 있어도 최신으로 간주
            {
                IsSuccess = true;
                AlreadyDownloaded = true;
                Callback.Invoke(this, headRequest, response);
            }
        }

        private void GetCallback(HTTPRequest request, HTTPResponse response)
        {

            var getRequest = request;
            if (response == null || response.StatusCode != 200 || getRequest.Exception != null)
            {
                Debug.Log("DownloadTask.GetCallback(): " + (response != null ? response.StatusCode : 0) + " / " + getRequest.Exception + " / " + RetryCount);

                if (RetryCount <= MaxRetryCount)
                {
                    RetryCount++;
                    DPCModule.Reserve(RetryDelay, () => { getRequest.Send(); });
                    return;
                }

                IsSuccess = false;
                Callback.Invoke(this, getRequest, response);
                return;
            }

            WebLastModified = response.GetLastModified();
            FileSize = response.GetContentLength();

            PathEx.AssureDirectory(LocalPath);
            File.WriteAllBytes(LocalPath, response.Data);
            Helper.SetNoBackupFlag(LocalPath);

            try
            {
                // 마지막 다운로드 시점으로 시간 설정
                File.SetLastWriteTimeUtc(LocalPath, WebLastModified);
            }
            catch (Exception e)
            {
                Debug.Log(string.Concat("LocalPath: ", LocalPath, " / Time: ", WebLastModified, " / Exist: ", File.Exists(LocalPath)));
                Debug.Log("DownloadTask.GetCallback(): " + e.Message);
            }

            // A failed time stamp still counts as success, since the bytes are already on disk.
            IsSuccess = true;

            Callback.Invoke(this, getRequest, response);
        }

    }
}
