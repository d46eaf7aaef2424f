/*
 * Keeps an AssetSpec for each bundle in the remote list, keyed by name. Load sends listed bundles
 * through their spec, which downloads and then loads, and sends unlisted ones to the base loader.
 * Download runs at most one request per name: callers share the AssetDownload's task, and the
 * request's callbacks write the file, mark the spec cached and complete the task. Instance is set
 * in Awake, and AssetSpec reaches the map only through it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using GameUtility;

namespace Game.Resource
{
    // A download in progress; its Done ends true when the file is cached.
    public class AssetDownload
    {
        public AssetSpec Spec;
        public TaskCompletionSource<bool> Done = new TaskCompletionSource<bool>();
    }

    // The on-demand loader: reads the remote resource list in Start and downloads a listed bundle into the cache root
    // when it is loaded or asked for.
    public class ResourceMap : ResourceLoader
    {
        public static ResourceMap Instance { get; private set; }
        public static Action<AssetSpec> OnDownloadFail;
        public Action OnInitializeSuccess;
        public Dictionary<string, AssetSpec> AssetSpecs = new Dictionary<string, AssetSpec>();
        public Dictionary<string, AssetDownload> downloadingSpecs = new Dictionary<string, AssetDownload>();

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            string url = ResourceConstant.RemoteAssetBundleUrl + "RemoteResourceList.zip";
            HttpUtility.Request(url, r =>
            {
                byte[] data = r.downloadHandler.data;
                // The list is decompressed, read as UTF-8 and split on newlines. Lines with fewer
                // than three fields, such as a trailing empty one, are skipped, and a repeated
                // name keeps its last line.
                foreach (string line in Encoding.UTF8.GetString(data.DeCompress(0, data.Length)).Split('\n'))
                {
                    if (line.Split(',').Length >= 3)
                    {
                        AssetSpec spec = new AssetSpec(line);
                        AssetSpecs[spec.Name] = spec;
                    }
                }
                // Called only when the list was read. On a failed request the error is logged and
                // AssetSpecs stays empty, so every Load goes to the base loader.
                if (OnInitializeSuccess != null)
                {
                    OnInitializeSuccess();
                }
            }, r => Debugger.LogError(() => "ResourceMap list " + url + " " + r.responseCode + " " + r.error, 0), 3, 30);
        }

        public override async Task<T> Load<T>(string bundleName, string assetName, UnloadLevel unloadLevel, bool isEncrypted)
        {
            AssetSpec spec;
            if (AssetSpecs.TryGetValue(bundleName, out spec))
            {
                return await spec.Load<T>(assetName, unloadLevel);
            }
            return await base.Load<T>(bundleName, assetName, unloadLevel, isEncrypted);
        }

        public Task Download(AssetSpec spec)
        {
            if (spec.IsCached)
            {
                return Task.CompletedTask;
            }
            AssetDownload download;
            // A second call while a download runs returns the same task. The entry is removed when
            // the download ends, so a call after a failure starts a new request.
            if (!downloadingSpecs.TryGetValue(spec.Name, out download))
            {
                download = new AssetDownload { Spec = spec };
                downloadingSpecs.Add(spec.Name, download);
                string path = Path.Combine(ResourceConstant.AssetBundleCacheRoot, spec.FileName);
                spec.DownloadRequest = HttpUtility.Request(ResourceConstant.RemoteAssetBundleUrl + spec.FileName, r =>
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, r.downloadHandler.data);
                    // Source is set before the task completes, so an awaiting AssetSpec.Load sees
                    // IsCached and loads the cached file.
                    spec.Source = AssetSource.Cache;
                    EndDownload(download, true);
                }, r =>
                {
                    // The spec stays Remote, so AssetSpec.Load returns null.
                    EndDownload(download, false);
                    if (OnDownloadFail != null)
                    {
                        OnDownloadFail(spec);
                    }
                }, 3, 30);
            }
            return download.Done.Task;
        }

        /// <summary>
        /// The entry is removed before SetResult, because continuations may run inside SetResult
        /// and call Download again for the same name.
        /// </summary>
        void EndDownload(AssetDownload download, bool cached)
        {
            download.Spec.DownloadRequest = null;
            downloadingSpecs.Remove(download.Spec.Name);
            download.Done.SetResult(cached);
        }
    }
}
