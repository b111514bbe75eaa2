/*
 * Maps logical font names to TextMesh Pro fonts for the current language. Init fills a
 * name-to-entry map from a font manifest, given either as JSON text or as a FontManifest.
 * UpdateFonts then picks each entry's asset key for the active language. Keys containing a slash
 * load through Resources and the rest through AssetManager, filling currentFontMap, which GetFont
 * reads. Once the new fonts are in place, it releases the previous load handle and fires
 * FontsChangedEvent.
 */
using UnityEngine;
using System.Collections.Generic;
using Core.Assets;
using Core.Font;

namespace Core
{
    public static class FontManager
    {
        private static FontManifest fontManifest = null;

        public static void Init(Object data)
        {
			      // Clears the previous state first, since fontAssetKeyMap.Add below throws on a
			      // name that is already present.
			      Dispose();
            TimerUtils.Mark("Loading Fonts");

            TextAsset fontAsset = data as TextAsset;
            if (fontAsset != null) {
                JSONObject json = new JSONObject(fontAsset.text);
                fontManifest = ScriptableObject.CreateInstance<FontManifest>();
                fontManifest.Init(new List<JSONObject>(){json});
            } else {
                fontManifest = data as FontManifest;
            }

            foreach (FontMapEntry entry in fontManifest.FontMapEntries) {
                fontAssetKeyMap.Add(entry.Name, entry);
            }

            TimerUtils.Record();
        }

        #region Font Assignment
        public static event System.Action FontsChangedEvent;

        private static string LOCALIZED_FONT_PREFIX = "loc_";
        
        private static Dictionary<string, FontMapEntry> fontAssetKeyMap = new Dictionary<string, FontMapEntry>();

        public static TMPro.TextMeshProFont GetFont(string fontName)
        {
          if (fontName.IndexOf(LOCALIZED_FONT_PREFIX) == 0) {
            // Example: "loc_Title" becomes "Title"; names without the prefix at the start are
            // looked up unchanged.
            fontName = fontName.Replace(LOCALIZED_FONT_PREFIX, string.Empty);
          }

          if (currentFontMap.ContainsKey(fontName)) {
            return currentFontMap[fontName];
          }

          return null;
        }

        private static Dictionary<string, TMPro.TextMeshProFont> currentFontMap = new Dictionary<string, TMPro.TextMeshProFont>();
        private static string lastUpdatedLanguageCode = null;
        private static AssetManager.AssetLoadProxy assetLoadProxy = null;

        public static void UpdateFonts(System.Action onComplete)
        {
          string languageCode = LanguageSupport.ActualLanguageCode;

          // Already loaded with the right language code
          if (lastUpdatedLanguageCode == languageCode) {
            onComplete();
            return;
          }

          currentFontMap.Clear();

          StringList assetKeys = new StringList();
          StringStringMap assetKeyMap = new StringStringMap();

          foreach (FontMapEntry entry in fontAssetKeyMap.Values) {
            string assetKey = fontAssetKeyMap[entry.Name].GetFontAssetKey(languageCode);
            if (assetKey == null) {
              // Falls back to the default language's key when an entry has none for the current
              // language.
              assetKey = fontAssetKeyMap[entry.Name].GetFontAssetKey(LanguageSupport.DefaultLanguageCode);
            }

            // A slash marks a Resources path, which loads synchronously. Other keys are asset keys
            // batched into one PreloadAssets call, with assetKeyMap mapping each key back to its
            // font name.
            if (assetKey.Contains("/")) {
              currentFontMap.Add(entry.Name, Resources.Load<TMPro.TextMeshProFont>(assetKey) as TMPro.TextMeshProFont);
            } else {
              assetKeys.Add(assetKey);
              assetKeyMap.Add(assetKey, entry.Name);
            }
          }

          if (assetKeys.Count > 0) {
            // Captured before reassignment because the callback can run inside PreloadAssets,
            // before assetLoadProxy is set, when every key is already cached.
            AssetManager.AssetLoadProxy oldLoadProxy = assetLoadProxy;
            assetLoadProxy = AssetManager.PreloadAssets(assetKeys, delegate(AssetManager.AssetLoadProxy newAssetLoadProxy) {
                    foreach (string assetKey in assetKeys) {
                      currentFontMap.Add(assetKeyMap[assetKey], AssetManager.GetObject(assetKey) as TMPro.TextMeshProFont);
                    }

                    LoadingComplete(onComplete);

                    if (oldLoadProxy != null) {
                        // The old handle is released only after the new one holds its keys, so
                        // fonts used by both languages stay loaded. UnloadUnusedAssets then frees
                        // whatever is no longer referenced.
                        AssetManager.UnloadAssets(oldLoadProxy.LoadHandle);
                    }

                    Resources.UnloadUnusedAssets();
                });
          } else {
            LoadingComplete(onComplete);

            if (assetLoadProxy != null) {
              AssetManager.UnloadAssets(assetLoadProxy.LoadHandle);

            }
            assetLoadProxy = null;
          }
        }

        private static void LoadingComplete(System.Action onComplete)
        {
          loaded = true;
          if (onComplete != null) {
            // The caller's callback runs before the FontsChangedEvent listeners.
            onComplete();
          }

          if (FontsChangedEvent != null) {
            FontsChangedEvent();
          }
        }

        private static bool loaded = false;
  
        public static bool Loaded
        {
          get { return loaded; }
        }

        public static void Dispose()
        {
			fontAssetKeyMap.Clear();
			currentFontMap.Clear();
			fontManifest = null;
          assetLoadProxy = null;
          loaded = false;
        }
        #endregion
    }
}
