/*
 * Downloads files in sets through one component instance, saving each fetched file under
 * Application.temporaryCachePath and serving later requests for the same URL from there.
 * QueueDownloadSet registers a set, pushes its items onto a stack and enables the component.
 * Update then pops items and either loads a cached file at once or starts a WWW request, which the
 * PerformDownload coroutine carries through. Each finished item is reported to its owning
 * DownloadSet, and Update completes and removes every set whose items are all done.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Core
{
    /// <summary>
    /// Download of text files
    /// 
    /// Usage:
    /// 
    /// DownloadSet downloadSet = new DownloadSet();
    /// downloadSet.AddDownloadItem(url, DownloadItem.DownloadObjectTypes.Text);
    /// downloadSet.DownloadComplete += OnDownloadComplete;
    /// Download.Instance.QueueDownloadSet(downloadSet);
    /// 
    /// void OnDownloadComplete(DownloadSet downloadSet)
    /// {
    ///     Logger.Log(downloadSet.Items[0].DownloadObject);
    /// }
    /// 
    /// </summary>
    public class Download : MonoBehaviour
    {
        public const string LOG_CATEGORY = "Download";
        /// <summary>
        /// Set in Awake, so each newly awoken component replaces the previous one as the shared
        /// instance.
        /// </summary>
        public static Download Instance;

        private List<DownloadSet> downloadSets = new List<DownloadSet>();
        private Stack<DownloadItem> queuedDownloadItems = new Stack<DownloadItem>();
        private List<DownloadItem> activeDownloadItems = new List<DownloadItem>();
        private int maxConcurrentDownloads = 6;


        public void Awake()
        {
            Instance = this;
            // Update stays off until the first set is queued.
            enabled = false;
        }

        public void Start()
        {
        }

        public void Update()
        {
            // If possible, start processing downloads.
            while (activeDownloadItems.Count < maxConcurrentDownloads && queuedDownloadItems.Count > 0)
            {
                // Items come off a stack, so the last item pushed is the first one handled.
                DownloadItem downloadItem = queuedDownloadItems.Pop();
                FileInfo cacheFileInfo = CheckCache(downloadItem.URL);
                // Cache hits finish synchronously within this frame and never get a WWW Request.
                if (cacheFileInfo != null)
                {
                    string filename = GetCacheFilename(downloadItem.URL);
                    switch (downloadItem.DownloadObjectType)
                    {
                        case DownloadItem.DownloadObjectTypes.Text:
                            StreamReader streamReader = new StreamReader(filename);
                            string text = streamReader.ReadToEnd();
                            streamReader.Close();
                            downloadItem.DownloadObject = text;
                            break;
                        case DownloadItem.DownloadObjectTypes.AssetBundle:
                            downloadItem.DownloadObject = AssetBundle.CreateFromFile(filename);
                            break;
                    }
                    downloadItem.Owner.MarkDownloadItemComplete(downloadItem);
                }
                else
                {
                    Logger.Log(LOG_CATEGORY, "Downloading starting for : " + downloadItem.URL);

                    WWW www = new WWW(downloadItem.URL);
                    Logger.Log(LOG_CATEGORY, "Downloading to " + Application.dataPath);
                    downloadItem.Request = www;

                    DALVEROConsole.Log("dl:" + downloadItem.URL);
                    // The coroutine is started by name as a string, so renaming PerformDownload
                    // breaks this call without any compile error.
                    StartCoroutine("PerformDownload", downloadItem);
                }
            }

            // Walks backwards so that removing a set doesn't shift the indices still to be
            // visited.
            for (int downloadSetIndex = downloadSets.Count - 1; downloadSetIndex >= 0; --downloadSetIndex)
            {
                DownloadSet downloadSet = downloadSets[downloadSetIndex];

                if (downloadSet.AllItemsDownloaded)
                {
                    downloadSet.Complete();
                    downloadSets.Remove(downloadSet);
                }
            }
        }

        IEnumerator PerformDownload(DownloadItem downloadItem)
        {
            // Waits for the end of the frame, then yields the WWW, which resumes the coroutine
            // once the request has finished.
            yield return new WaitForEndOfFrame();
            yield return downloadItem.Request;

            if (!string.IsNullOrEmpty(downloadItem.Request.error))
            {
                Logger.LogError(LOG_CATEGORY, "Download failed for " + downloadItem.URL + " (" + downloadItem.Request.error+")");
                // A failed item is never marked complete, so its set never reaches
                // AllItemsDownloaded.
                yield break;
            }

            Logger.Log(LOG_CATEGORY, "Download complete : " + downloadItem.URL);

            // Cache out the file.
            string cacheFilename = GetCacheFilename(downloadItem.URL);
            Logger.Log(LOG_CATEGORY, "Writing to cache at " + cacheFilename + " (size " + downloadItem.Request.bytes.Length + " bytes");

            File.WriteAllBytes(cacheFilename, downloadItem.Request.bytes);

            switch (downloadItem.DownloadObjectType)
            {
                case DownloadItem.DownloadObjectTypes.Text:
                    downloadItem.DownloadObject = downloadItem.Request.text;
                    break;

                case DownloadItem.DownloadObjectTypes.AssetBundle:
                    downloadItem.DownloadObject = AssetBundle.CreateFromFile(cacheFilename);
                    break;
            }
            downloadItem.Owner.MarkDownloadItemComplete(downloadItem);

            yield return null;
        }

        /// <summary>
        /// Queues the download set.
        /// </summary>
        /// <param name="downloadSet">Download set.</param>
        public void QueueDownloadSet(DownloadSet downloadSet)
        {
            // Queuing the same set twice is ignored. The items are copied onto the stack here, so
            // items added to the set later are not fetched.
            if (downloadSets.Contains(downloadSet))
                return;

            downloadSets.Add(downloadSet);
            
            foreach (DownloadItem item in downloadSet.Items)
            {
                queuedDownloadItems.Push(item);
            }

            enabled = true;
        }


        public static string GetCacheFilename(string url)
        {
	        // The whole URL, escaped into one file name, names the cache file, so two URLs ending in
	        // the same file name are cached apart. A string with no slash comes back unchanged, as
	        // a relative path.
	        int index = url.LastIndexOf('/');
	        if (index == -1)
	        {
	            return url;
	        }

	        string filename = System.Uri.EscapeDataString(url);
	        return Application.temporaryCachePath + "/" + filename;
        }

        public static FileInfo CheckCache(string url)
        {
	        string filename = GetCacheFilename(url);
	
	        if (!File.Exists(filename))
	            return null;
	        
	        return new FileInfo(filename);
        }
    }
}
