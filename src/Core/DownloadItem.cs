/*
 * Describes one file to fetch: its URL, the expected kind of result, the WWW request while it
 * downloads, the finished object, and the DownloadSet that owns it and is told when it completes.
 */
using UnityEngine;

namespace Core
{
    public class DownloadItem
    {
        public const string LOG_CATEGORY = "Download Item";

        public enum States
        {
            Unloaded,
            Downloaded,
            FailedDownload,
        }

        public enum DownloadObjectTypes
        {
            Unknown,
            Text,
            AssetBundle,
        }

        DownloadSet owner;
        DownloadObjectTypes downloadedObjectType;

        object downloadObject;

        string url = null;
        WWW request;



        /// <summary>
        /// Initializes a new instance of the <see cref="Core.DownloadItem"/> class.
        /// </summary>
        /// <param name="owner">Owner.</param>
        /// <param name="url">URL.</param>
        public DownloadItem(DownloadSet owner, DownloadObjectTypes downloadObjectType, string url)
        {
            this.owner = owner;
            this.downloadedObjectType = downloadObjectType;
            this.url = url;
        }
        
		/// <summary>
		/// Builds the result from the WWW request rather than from DownloadObject, so cache-served
		/// items, which have no Request, log an error and return null. Asking for the wrong T also
		/// gives null through the as cast.
		/// </summary>
		public T GetDownloadedObject<T>()
			where T : class
		{
			if (request == null)
			{
                Logger.LogError(LOG_CATEGORY, "No request to refresh downloaded object from");
				return (T)(object)null;			
			}

			switch (downloadedObjectType)
			{
				case DownloadObjectTypes.AssetBundle:   return request.assetBundle as T;
				case DownloadObjectTypes.Text:          return request.text as T;
			}

            Logger.LogError(LOG_CATEGORY, "Type not supported for download object " + downloadedObjectType.ToString());
			return (T)(object)null;
		}
        
        
        public string URL
        {
            get { return url; }
        }
        
        public WWW Request
        {
            get { return request; }
            set { request = value; }
        }
        
        public DownloadSet Owner
        {
            get { return owner; }
            set { owner = value; }
        }
        
        public DownloadObjectTypes DownloadObjectType
        {
            get { return downloadedObjectType; }
        }
        
        /// <summary>
        /// Holds the loaded string or AssetBundle; Download fills it on a cache hit or after a
        /// successful request.
        /// </summary>
        public object DownloadObject
        {
            get { return downloadObject; }
            set { downloadObject = value; }
        }
    }
}
