/*
 * Tests asset loading, on-demand remote resources with their debug panel, and the texture download
 * scene. Bundles are zip archives written under ResourceConstant's shipped and cache roots, while
 * remote files are served by LoopbackServer from an in-memory table. ResourceManager loads through
 * the ResourceLoader installed by LocalBundles. DebugPanel points ResourceConstant.WebRoot at the
 * server and waits until ResourceMap has read the remote list. The server counts the requests for
 * each path so that retries can be checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Game.Resource;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 8 to 10: asset loading, on-demand resources with their debug panel, the texture download scene.
public class ResourceTests : EngineTest
{
    /// <summary>
    /// Each test instance has its own server, and Dispose closes it before the base class deletes
    /// the temp folder.
    /// </summary>
    readonly LoopbackServer server = new LoopbackServer();

    public override void Dispose()
    {
        server.Dispose();
        base.Dispose();
    }

    static byte[] Zip(string entryName, string text)
    {
        var data = new MemoryStream();
        // Both using blocks must close before ToArray, because ZipArchive only finishes writing
        // the archive when it is disposed.
        using (var zip = new ZipArchive(data, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry(entryName).Open()))
        {
            writer.Write(text);
        }
        return data.ToArray();
    }

    static void Save(string path, byte[] data)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, data);
    }

    Game.Resource.ResourceLoader LocalBundles()
    {
        Save(Path.Combine(ResourceConstant.AssetBundleRoot, "ui/panel.ab"), Zip("panel.prefab", ".: RectTransform\ntitle: Text"));
        Save(Path.Combine(ResourceConstant.AssetBundleRoot, "notes.ab"), Zip("notes.txt", "shipped"));
        // The same bundle name exists in the shipped root and in the cache root with different
        // text, so the "updated" result shows that the cache copy is used.
        Save(Path.Combine(ResourceConstant.AssetBundleCacheRoot, "notes.ab"), Zip("notes.txt", "updated"));
        var loader = Add<Game.Resource.ResourceLoader>();
        ResourceManager.Loader = loader;
        return loader;
    }

    [Fact]
    public void LoadAndInstantiateFromStreamingBundleWithTheCacheCopyWinning()
    {
        LocalBundles();
        Assert.Equal("updated", ResourceManager.Load<TextAsset>("notes", "notes").Result.text);
        GameObject panel = ResourceManager.Instantiate("ui/panel", "panel").Result;
        Assert.NotNull(panel.FindChildByName("title").GetComponent<Text>());
        // An instantiated panel is placed at the scene root.
        Assert.Contains(panel.transform, Engine.Roots());
    }

    [Fact]
    public void UnloadLevelKeepsOrUnloadsTheBundle()
    {
        LocalBundles();
        string cached = Path.Combine(ResourceConstant.AssetBundleCacheRoot, "notes.ab");
        TextAsset kept = ResourceManager.Load<TextAsset>("notes", "notes", UnloadLevel.UnloadIfNotUsed).Result;
        // Overwriting the cache file tests whether a later load reuses the open bundle or reads
        // the file again.
        File.WriteAllBytes(cached, Zip("notes.txt", "v2"));
        // The kept bundle still answers, and UnloadReference then lets it go.
        Assert.Equal("updated", ResourceManager.Load<TextAsset>("notes", "notes").Result.text);
        Assert.Equal("v2", ResourceManager.Load<TextAsset>("notes", "notes").Result.text);
        // The asset loaded with UnloadIfNotUsed stays alive after its bundle has been read again.
        Assert.True(kept != null);
        TextAsset released = ResourceManager.Load<TextAsset>("notes", "notes", UnloadLevel.UnloadIfNotUsed).Result;
        // Unloading with true destroys the asset loaded at UnloadIfNotUsed, while the panel
        // instantiated with ReleaseInstance survives.
        ResourceManager.Unload("notes", true);
        Assert.True(released == null);
        GameObject panel = ResourceManager.Instantiate("ui/panel", "panel", UnloadLevel.ReleaseInstance).Result;
        Assert.True(panel != null);
    }

    [Fact]
    public void HttpUtilityRetriesThenCallsOnFailOnce()
    {
        int fails = 0, successes = 0;
        // With a retry count of 2, the missing file is requested three times: one try plus two
        // retries.
        HttpUtility.Request(server.Root + "missing", r => successes++, r => fails++, 2, 5);
        Assert.True(RunUntil(() => fails > 0));
        // Extra frames after the first failure confirm that onFail is not called a second time.
        Run(5);
        Assert.Equal(1, fails);
        Assert.Equal(0, successes);
        Assert.Equal(3, server.Hits("missing"));
    }

    ResourceMapDebug DebugPanel()
    {
        byte[] small = Zip("small.prefab", ".: RectTransform");
        server.Files["AssetBundles/small.ab"] = small;
        server.Files["AssetBundles/big.ab"] = Zip("big.prefab", ".: RectTransform");
        server.Files["AssetBundles/RemoteResourceList.zip"] = Zip("RemoteResourceList.txt",
            "big.ab,0123456789abcdef0123456789abcdef,2500000\nsmall.ab," + CryptoHelp.MD5(small, 0, small.Length) + ",1024\ngone.ab,00,10\n");
        ResourceConstant.WebRoot = server.Root;
        var map = Add<ResourceMap>();
        var panel = map.gameObject.AddComponent<ResourceMapDebug>();
        panel.allassetGrid = Add<DelayLoadGrid>("all");
        panel.loadingAssetGrid = Add<DelayLoadGrid>("loading");
        panel.allassetGrid.itemView = panel.loadingAssetGrid.itemView = Resources.Load<GameObject>("ResourceMapCell");
        panel.summaryText = Add<TextMeshProUGUI>("summary");
        // Waits until all three entries of the remote list have been read into AssetSpecs.
        Assert.True(RunUntil(() => map.AssetSpecs.Count == 3));
        return panel;
    }

    static string Text(GameObject cell, string child)
    {
        return cell.FindChildByName(child).GetComponent<TextMeshProUGUI>().text;
    }

    [Fact]
    public void ResourceMapDebugListsLargestFirstWithTotals()
    {
        ResourceMapDebug panel = DebugPanel();
        panel.ShowAll();
        // The total is 2,500,000 + 1,024 + 10 = 2,501,034 bytes, or 2,442 KB after integer
        // division by 1024. All three entries are uncached, so the uncached figures match the
        // totals.
        Assert.Equal("TC:3\nTB:002,442KB\n\nUC:3\nUB:002,442KB", panel.summaryText.text);
        Transform grid = panel.allassetGrid.transform;
        // Cells are ordered by listed size, largest first.
        Assert.Equal(new[] { "itembig", "itemsmall", "itemgone" }, Enumerable.Range(0, 3).Select(i => grid.GetChild(i).name));
        GameObject big = grid.GetChild(0).gameObject;
        Assert.Equal("big", Text(big, "name"));
        Assert.Equal("Remote", Text(big, "source"));
        Assert.Equal("0123456789abcdef0123456789abcdef", Text(big, "content"));
        // 2,500,000 / 1024 ≈ 2441.41 KB; an uncached cell is red, and each cell sits 100 units
        // below the one before it.
        Assert.Equal("2441.41 KB", Text(big, "length"));
        Assert.Equal(Color.red, big.GetComponent<Image>().color);
        Assert.Equal(new Vector3(0, -100, 0), grid.GetChild(1).localPosition);
    }

    [Fact]
    public void CellDownloadAndLoadButtonsCacheTheFileAndTurnTheCellWhite()
    {
        ResourceMapDebug panel = DebugPanel();
        panel.ShowAll();
        Transform grid = panel.allassetGrid.transform;
        grid.Find("itemsmall").gameObject.FindChildByName("DownloadButton").GetComponent<Button>().onClick.Invoke();
        grid.Find("itembig").gameObject.FindChildByName("LoadButton").GetComponent<Button>().onClick.Invoke();
        Dictionary<string, AssetSpec> specs = ResourceMap.Instance.AssetSpecs;
        Assert.True(RunUntil(() => specs["small"].IsCached && specs["big"].IsCached));
        // The cached file holds exactly the bytes the server returned.
        Assert.Equal(server.Files["AssetBundles/small.ab"], File.ReadAllBytes(Path.Combine(ResourceConstant.AssetBundleCacheRoot, "small.ab")));
        panel.ShowAll();
        Run(1);
        Assert.Equal(Color.white, grid.Find("itemsmall").GetComponent<Image>().color);
        Assert.Equal("Cache", Text(grid.Find("itembig").gameObject, "source"));
        // Only gone.ab is still uncached, and its 10 bytes round down to 000,000KB.
        Assert.Equal("TC:3\nTB:002,442KB\n\nUC:1\nUB:000,000KB", panel.summaryText.text);
        Assert.DoesNotContain(Engine.Log, l => l.StartsWith("Error") || l.StartsWith("Exception"));
    }

    [Fact]
    public void ResourceMapCallsOnDownloadFailForAMissingFile()
    {
        DebugPanel();
        AssetSpec failed = null;
        ResourceMap.OnDownloadFail = spec => failed = spec;
        AssetSpec gone = ResourceMap.Instance.AssetSpecs["gone"];
        Task download = gone.Download();
        // While the download is running, the spec is registered in downloadingSpecs.
        Assert.Same(gone, ResourceMap.Instance.downloadingSpecs["gone"].Spec);
        // The 404 answer triggers OnDownloadFail with the same spec, completes the task, and
        // removes the spec from downloadingSpecs.
        Assert.True(RunUntil(() => failed != null));
        Assert.Same(gone, failed);
        Assert.True(download.IsCompleted);
        Assert.False(gone.IsCached);
        Assert.Empty(ResourceMap.Instance.downloadingSpecs);
    }

    [Fact]
    public void DynamicResourceManagerTestLaysOutTenCopiesAndLogsTheBadHost()
    {
        // A PNG header: 40 x 30 pixels.
        byte[] png = new byte[33];
        new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 40, 0, 0, 0, 30 }.CopyTo(png, 0);
        server.Files["az/hprichbg/rb/HubbleSaturn_ZH-CN12020278371_1920x1080.jpg"] = png;
        Engine.WebHosts = "cn.bing.com=" + server.Root.Substring(7).TrimEnd('/') + " cn.bingccc.com=127.0.0.1:1";
        var canvas = new GameObject("canvas", typeof(RectTransform));
        var template = new GameObject("template", typeof(RectTransform)).AddComponent<RawImage>();
        template.transform.SetParent(canvas.transform, false);
        template.transform.localPosition = new Vector3(5, 7, 0);
        var scene = Add<DynamicResourceManagerTest>();
        scene.image = template;
        // The canvas ends with 11 children: the template plus ten copies.
        Assert.True(RunUntil(() => canvas.transform.childCount == 11));
        for (int i = 0; i < 10; i++)
        {
            var copy = canvas.transform.GetChild(i + 1).GetComponent<RawImage>();
            Assert.Equal(40, copy.texture.width);
            // Copy i sits at y 7 + 30·i, a step of 30, which equals the texture's height, so the
            // first copy shares the template's position.
            Assert.Equal(new Vector3(5, 7 + 30 * i, 0), copy.transform.localPosition);
        }
        // Error requests the unreachable host; the request logs an Exception naming it and adds no
        // children.
        scene.Error();
        Assert.True(RunUntil(() => Engine.Log.Any(l => l.StartsWith("Exception") && l.Contains("cn.bingccc.com"))));
        Assert.Equal(11, canvas.transform.childCount);
    }
}

// A loopback HTTP server of in-memory files that counts the requests for each path.
sealed class LoopbackServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    /// <summary>
    /// Guarded by its own lock because Serve updates it on a background task while tests read it
    /// through Hits.
    /// </summary>
    readonly Dictionary<string, int> hits = new Dictionary<string, int>();
    public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
    public readonly string Root;

    public LoopbackServer()
    {
        // Listening on port 0 lets the system pick a free port, which is read back and then
        // released so that HttpListener can bind to it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        listener.Prefixes.Add(Root);
        listener.Start();
        // Runs on a background task; Dispose closes the listener, so the pending GetContextAsync
        // throws and the loop returns.
        Task.Run(Serve);
    }

    public int Hits(string path)
    {
        lock (hits)
        {
            // Also called from Serve while that method already holds the lock, which works because
            // C# locks are re-entrant on the same thread.
            return hits.TryGetValue(path, out int n) ? n : 0;
        }
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            // Removing the leading slash makes request paths match Files keys such as
            // "AssetBundles/small.ab".
            string path = context.Request.Url.AbsolutePath.TrimStart('/');
            lock (hits)
            {
                hits[path] = Hits(path) + 1;
            }
            byte[] data;
            lock (Files)
            {
                Files.TryGetValue(path, out data);
            }
            // A path with no entry in Files is answered with 404 and an empty body.
            context.Response.StatusCode = data == null ? 404 : 200;
            if (data != null)
            {
                context.Response.OutputStream.Write(data, 0, data.Length);
            }
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        listener.Close();
    }
}
