/*
 * Groups DownloadItems created with this set as their owner and counts how many have finished,
 * raising DownloadComplete when that count reaches the number of items.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Core
{
    public class DownloadSet
    {
        public delegate void DownloadCompleteHandler(DownloadSet downloadSet);
        public event DownloadCompleteHandler DownloadComplete;

        List<DownloadItem> items = new List<DownloadItem>();

        System.Action<DownloadSet> downloadFailedCallback;

        int downloadCount = 0;
        
        public void AddDownloadItem(string url, DownloadItem.DownloadObjectTypes downloadObjectType)
        {
            DownloadItem downloadItem = new DownloadItem(this, downloadObjectType, url);
            items.Add(downloadItem);
        }
        
        /// <summary>
        /// Counts calls, not distinct items, so each item must be reported exactly once.
        /// </summary>
        public void MarkDownloadItemComplete(DownloadItem item)
        {
            ++downloadCount;
            if (downloadCount == items.Count && DownloadComplete != null)
            {
                DownloadComplete(this);
            }
        }
        
        public void Complete()
        {
            if (DownloadComplete != null) 
            {
                DownloadComplete(this);
            }
        }
        
        public List<DownloadItem> Items
        {
            get { return items; }
        }

        /// <summary>
        /// An empty set counts as finished immediately, since 0 equals 0.
        /// </summary>
        public bool AllItemsDownloaded
        {
            get { return downloadCount == items.Count; }
        }
    }
}
