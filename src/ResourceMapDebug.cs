/*
 * Debug screen for the asset map. One grid lists every AssetSpec held by ResourceMap.Instance and
 * another lists the specs being downloaded, largest first, and DownloadAll fetches every spec.
 * Each grid row gets a ResourceMapCell that hooks its own callbacks into the row, so the grid
 * decides when the cell's view is built and torn down. If no ResourceMap exists at Awake, one is
 * added here with a web root, and the loading list is shown once the map reports successful
 * initialization.
 */
using UnityEngine;
using Game.Resource;
using System.Threading.Tasks;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using TMPro;

public class ResourceMapDebug : MonoBehaviour
{
    public DelayLoadGrid allassetGrid;
    public DelayLoadGrid loadingAssetGrid;
    public TextMeshProUGUI summaryText;
    void Awake()
    {
        if (ResourceMap.Instance == null)
        {
            // The root is set before the map component is added, so it is already in place when
            // that component's Awake runs.
            ResourceConstant.WebRoot = "http://203.0.113.10/new/";
            var rm = gameObject.AddComponent<ResourceMap>();
            rm.OnInitializeSuccess += OnResourceMapInitializeSuccess;
        }

        GameUtility.Debugger.debugLevel = 10;
    }

    void OnResourceMapInitializeSuccess()
    {
        ShowLoading();
    }


    public void ShowAll()
    {
        allassetGrid.gameObject.DeleteAllChildren();
        var listItem = new List<DelayLoadGrid.GridItem>();
        var specs = ResourceMap.Instance.AssetSpecs.Values.OrderByDescending(p => p.Length);
        int cached = 0;
        int count = ResourceMap.Instance.AssetSpecs.Count;
        long bytes = 0;
        long uncachedBytes = 0;
        foreach (var p in specs)
        {
            var item = new DelayLoadGrid.GridItem();
            listItem.Add(item);
            item.Name = "item" + p.Name;
            // The cell is not stored because its constructor registers its methods on item, and
            // those delegates keep it reachable.
            new ResourceMapCell(item, p);

            if (p.IsCached)
            {
                cached++;
            }
            else
            {
                uncachedBytes += p.Length;
            }
            bytes += p.Length;
        }

        allassetGrid.InitializeItems(listItem);

        var summary = "TC:" + count;
        // Sizes are shown in KB, zero-padded to six digits with a grouping separator. For example,
        // 1,536,000 bytes is 1500 KB, which shows as 001,500 under comma grouping.
        summary += "\nTB:" + ((float)bytes / 1024f).ToString("000,000") + "KB";
        summary += "\n";
        summary += "\nUC:" + (count - cached);
        summary += "\nUB:" + ((float)uncachedBytes / 1024f).ToString("000,000") + "KB";
        summaryText.text = summary;
    }

    public void ShowLoading()
    {
        loadingAssetGrid.gameObject.DeleteAllChildren();
        var listItem = new List<DelayLoadGrid.GridItem>();
        // Unlike ShowAll, this only rebuilds the loading grid and writes no summary.
        var specs = ResourceMap.Instance.downloadingSpecs.Values.OrderByDescending(p => p.Spec.Length).Select(p => p.Spec);
        int cached = 0;
        int count = ResourceMap.Instance.AssetSpecs.Count;
        long bytes = 0;
        long uncachedBytes = 0;
        foreach (var p in specs)
        {
            var item = new DelayLoadGrid.GridItem();
            listItem.Add(item);
            item.Name = "item" + p.Name;
            new ResourceMapCell(item, p);

            if (p.IsCached)
            {
                cached++;
            }
            else
            {
                uncachedBytes += p.Length;
            }
            bytes += p.Length;
        }

        loadingAssetGrid.InitializeItems(listItem);
    }

    public async void DownloadAll()
    {
        // Downloads one spec at a time, largest first, and awaits each download before the next
        // starts.
        var specs = ResourceMap.Instance.AssetSpecs.Values.OrderByDescending(p => p.Length);
        foreach (var p in specs)
        {
            await p.Download();
        }
    }
}
/// <summary>
/// Binds one AssetSpec to one grid row. It shows the spec's name, source, MD5, size and cache
/// state, offers download and load buttons, and polls download progress onto a slider.
/// </summary>
public class ResourceMapCell
{
    public AssetSpec Data { get; private set; }
    public DelayLoadGrid.GridItem Item { get; protected set; }

    protected GameObject Root;

    public TextMeshProUGUI nameText;
    public TextMeshProUGUI sourceText;
    public TextMeshProUGUI contentText;
    public TextMeshProUGUI lengthText;
    public Slider downloadProgress;
    public Image statusImage;

    private Button downloadButton;
    private Button loadButton;

    private TimerBehaviour tb;

    public ResourceMapCell(DelayLoadGrid.GridItem _item, AssetSpec _data)
    {
        Item = _item;
        Data = _data;

        _item.OnShow = Show;
        _item.OnCreateInstance = CreateInstance;
        _item.OnHide = Hide;
    }

    #region implement interface
    protected virtual void Update()
    {
        
    }
    /// <summary>
    /// Called by the grid with the row's GameObject, which must have every child name looked up
    /// here. A spec that is still downloading gets a progress timer if none is attached yet.
    /// </summary>
    public virtual void Show(GameObject go)
    {
        Root = go;
        nameText = go.FindChildByName("name").GetComponent<TextMeshProUGUI>();
        sourceText = go.FindChildByName("source").GetComponent<TextMeshProUGUI>();
        contentText = go.FindChildByName("content").GetComponent<TextMeshProUGUI>();
        lengthText = go.FindChildByName("length").GetComponent<TextMeshProUGUI>();
        statusImage = go.GetComponent<Image>();
        downloadProgress = go.FindChildByName("downloadProgress").GetComponent<Slider>();

        nameText.text = Data.Name;
        sourceText.text = Data.Source.ToString();
        contentText.text = Data.MD5;
        // Length is shown in KB with two decimals, so 2048 bytes gives 2.00 KB. A white background
        // marks a cached asset and red an uncached one.
        lengthText.text = (((float)Data.Length) / 1024f).ToString("0.00") + " KB";
        statusImage.color = Data.IsCached ? Color.white : Color.red;

        downloadButton = go.FindChildByName("DownloadButton").GetComponent<Button>();
        downloadButton.onClick.AddListener(Download);

        loadButton = go.FindChildByName("LoadButton").GetComponent<Button>();
        loadButton.onClick.AddListener(Load);

        if (Data.DownloadRequest != null && tb == null)
        {
            tb = TimerBehaviour.AddBehaviour(ShowDownloadProgress, 0f, 0f, null, Root);
        }
    }

    /// <summary>
    /// Starts progress polling on Root before awaiting, so the slider moves while the download
    /// runs.
    /// </summary>
    public async void Download()
    {
        if (tb == null)
            tb = TimerBehaviour.AddBehaviour(ShowDownloadProgress, 0f, 0f, null, Root);
        await Data.Download();

    }

    void ShowDownloadProgress(float f)
    {
        // With no request, the slider keeps its last value.
        if (Data.DownloadRequest != null)
        {
            downloadProgress.value = Data.DownloadRequest.downloadProgress;
        }
    }

    void Load()
    {
        DoLoad().WrapErrors();
    }

    async Task DoLoad()
    {
        // Loads the spec's asset as a GameObject under its own name with
        // UnloadLevel.ReleaseInstance.
        await Data.Load<GameObject>(Data.Name, UnloadLevel.ReleaseInstance);
    }

    GameObject CreateInstance(GameObject prefab)
    {
        return GameObject.Instantiate(prefab);
    }

    /// <summary>
    /// Destroys the row GameObject that Show received.
    /// </summary>
    void Hide()
    {
        GameObject.Destroy(Root);
    }
    #endregion


}
