/*
 * Brings the local asset-bundle cache up to date with a remote server before hotfix startup. Start
 * compares a stored resource-list digest with the server's. On a mismatch it fetches and
 * decompresses the zipped list, otherwise it reuses the saved copy, and either way CheckFiles
 * builds client and server file maps and queues the server entries whose MD5 differs or is absent
 * locally. Update then acts on checkStatus: with nothing queued it finishes at once, otherwise it
 * shows the size and waits for the download button. Files download one at a time through
 * CheckDownloadAssets, TryCacheAsset and DownloadSuccess, and an empty queue triggers zip cleanup,
 * list compaction and OnUpdateOver.
 */
using GameUtility;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class CheckUpdate : MonoBehaviour
{
    string remoteResourceListMD5 = string.Empty;
    string dots = ".";

    public GameObject downloadRoot;
    public GameObject updateMask;
    public Slider downloadProgress;
    public Text progressText;
    public GameObject versionTipsRoot;
    GameObject contentRoot;
    public Text dowloadStatusInfo;
    public GameObject buttonsRoot;
    public Text downloadListInfo;
    Button downloadButton;
    Button cancelButton;
    public Text clientVersionText;
    public Text serverVersionText;
    public Text cacheText;
    float nextDotTime = 0;
    int dotCount = 0;

    string ResourceListTextOnServer;

    Dictionary<string, FileSpec> fileSpecServer = new Dictionary<string, FileSpec>();
    Dictionary<string, FileSpec> fileSpecClient = new Dictionary<string, FileSpec>();
    Queue<FileSpec> files = new Queue<FileSpec>();

    int totalCount = 1;
    long totalLength;
    long downLoadLength;
    FileSpec thisFile;
    UnityWebRequest thisRequest;

    /// <summary>
    /// Loads the mask and download prefabs asynchronously, then finds child widgets by name and
    /// attaches the button listeners. Awake does not await this method, so fields such as
    /// buttonsRoot and progressText can still be null when Start's callbacks or Update first run;
    /// the null checks in the UI helpers cover that window.
    /// </summary>
    async void InitializeHotFixUI()
    {
        Debugger.Log(() =>{return "InitializeHotFixUI";}, 5);
        
        updateMask = await ResourceManager.Instantiate("ui/updateMask", "UpdateMask");
        updateMask.transform.SetParent(transform, false);

        Debugger.Log(() => { return "LoadLoadingImageOver";}, 5);
        
        downloadRoot = await ResourceManager.Instantiate("ui/downloadRoot", "DownloadRoot");
        downloadRoot.transform.SetParent(this.transform, false);

        contentRoot = downloadRoot.FindChildByName("contentRoot", true);
        downloadProgress = contentRoot.FindChildByName("downloadProgress", true).GetComponent<Slider>();
        progressText = downloadProgress.gameObject.FindChildByName("progressText", true).GetComponent<Text>();
        clientVersionText = contentRoot.FindChildByName("ClientVersionText", true).GetComponent<Text>();
        serverVersionText = contentRoot.FindChildByName("ServerVersionText", true).GetComponent<Text>();
        clientVersionText.text = "当前版本:" + GameApplication.Instance.ClientVersion;

        // When no publish version is set (0), the displayed upgrade version falls back to the
        // client version plus one.
        if (GameApplication.Instance.showPublishVersion != 0)
        {
            serverVersionText.text = "升级版本:" + GameApplication.Instance.showPublishVersion;
        }
        else
        {
            serverVersionText.text = "升级版本:" + (GameApplication.Instance.ClientVersion + 1);
        }
       

        cacheText = contentRoot.FindChildByName("CacheText", true).GetComponent<Text>();
        buttonsRoot = downloadRoot.FindChildByName("buttonsRoot", true);
        downloadListInfo = buttonsRoot.FindChildByName("downloadListInfo", true).GetComponent<Text>();
        downloadButton = buttonsRoot.FindChildByName("downloadButton", true).GetComponent<Button>();
        downloadButton.onClick.AddListener(BeginDownload);
        
        cancelButton = buttonsRoot.FindChildByName("cancelButton", true).GetComponent<Button>();
        cancelButton.onClick.AddListener(CancelDownload);

        versionTipsRoot = downloadRoot.FindChildByName("versionTipsRoot", true);
        dowloadStatusInfo = versionTipsRoot.FindChildByName("dowloadStatusInfo", true).GetComponent<Text>();
        
    }

    void Awake()
    {
        InitializeHotFixUI();
    }

    /// <summary>
    /// Both branches end in CheckFiles with ResourceListTextOnServer filled. The stored digest is
    /// rewritten only after the new list has been saved, so if that download fails the old digest
    /// stays and the list is fetched again on the next launch.
    /// </summary>
    void Start()
    {
        string clientResourceListMD5 = FileHelp.ReadString("ResourceListMD5.txt");
        Debugger.Log(() => { return "clientResourceListMD5: " + clientResourceListMD5; },3);
        string resourceListMD5TextURL = Path.Combine(ResourceConstant.RemoteAssetBundleUrl, "ResourceListMD5.txt");
        HttpUtility.Request(resourceListMD5TextURL, request =>
        {
            // The response body is used as the digest text and compared exactly, so any
            // difference, whitespace included, counts as a change.
            remoteResourceListMD5 = request.downloadHandler.text;
            if (clientResourceListMD5 != remoteResourceListMD5)
            {
                TryDownloadRemoteResourceList(request, remoteResourceListMD5);
            }
            else
            {
                ResourceListTextOnServer = FileHelp.ReadString("RemoteResourceList.txt");
                StartCoroutine(CheckFiles());
            }
        }, 
        request =>
        {
            GameApplication.Instance.ShowQuit("[" + resourceListMD5TextURL + "]网络连接出错[" + request.responseCode + " "+ request.error + "],点击退出游戏!", null, null, "取消");
        }, 10, 3);
    }

    /// <summary>
    /// Any exception from decompressing or saving is caught and turned into a quit prompt, so
    /// CheckFiles never starts on a partly written list.
    /// </summary>
    void TryDownloadRemoteResourceList(UnityWebRequest request,string rlmd5)
    {
        string resourceListZipURL = Path.Combine(ResourceConstant.RemoteAssetBundleUrl, "RemoteResourceList.zip");
        HttpUtility.Request(resourceListZipURL, r =>
        {
            try
            {
                byte[] data = r.downloadHandler.data;

                Debugger.Log(() => { return "1=>" + data.Length; },5);
                byte[] bytes = data.DeCompress(0, data.Length);
                Debugger.Log(() => { return "3=>" + bytes.Length;},5);
                FileHelp.SaveByte("RemoteResourceList.txt", bytes, 0, bytes.Length);
                FileHelp.SaveString("ResourceListMD5.txt",rlmd5);
                ResourceListTextOnServer = Encoding.UTF8.GetString(bytes);
                StartCoroutine(CheckFiles());
            }
            catch (System.Exception e)
            {
                Debugger.LogError(() => { return "TryDownloadRemoteResourceList error " + e.Message + e.StackTrace; }, 0);
                GameApplication.Instance.ShowQuit("[" + resourceListZipURL + "]" + e.Message + ",点击退出游戏!", null, null, "取消");
            }
        }, r =>
        {
            GameApplication.Instance.ShowQuit("[" + resourceListZipURL + "]网络连接出错[" + r.responseCode + " " + r.error + "],点击退出游戏!", null, null, "取消");
        }, 10, 3);
    }

    /// <summary>
    /// Hides the buttons, shows the progress bar and starts the queue; StartUpdateFiles ignores
    /// repeat clicks.
    /// </summary>
    public void BeginDownload()
    {
        buttonsRoot.SetActive(false);
        contentRoot.SetActive(true);
        downloadProgress.gameObject.SetActive(true);
        StartUpdateFiles();
    }

    public void CancelDownload()
    {
        GameApplication.QuitGame();
    }

    public void HideUpdateMask()
    {
        if (updateMask != null)
        {
            updateMask.SetActive(false);
        }
    }

    /// <summary>
    /// Sizes are shown in MB as bytes divided by 1048576; for example, a totalLength of 5242880
    /// displays as "5.00". The prompt appears only once the UI has finished loading.
    /// </summary>
    void ShowNeedUpdateFiles(int totalCount, long totalLength)
    {
        LoggerProvider.Temp.Write("有" + totalCount + "个 " + (totalLength/(double)1048576).ToString("0.00") + "MB文件需要更新");
        if (buttonsRoot != null)
        {
            buttonsRoot.SetActive(true);
            versionTipsRoot.SetActive(false);
           string b = "有新版本咯，更新一下吧~  本次有({0}MB)需要更新 建议WIFI下载";
           downloadListInfo.text = string.Format(b, (totalLength / (double)1048576).ToString("0.00"));
        }
    }

    /// <summary>
    /// Animates a trailing dot string. Each time Time.time passes nextDotTime, the threshold moves
    /// on 0.1 s and a dot is added; after the fifth addition dotCount exceeds 4 and the string
    /// resets to a single dot. Because nextDotTime starts at 0 and grows by 0.1 per call, it
    /// catches up with Time.time only over several calls.
    /// </summary>
    void OnBeginCheckFile(FileSpec fs)
    {
        if (dowloadStatusInfo != null)
        {
             dowloadStatusInfo.text = "正在获取版本信息"+dots;
        }
        if (nextDotTime < Time.time)
        {
            nextDotTime += 0.1f;
            dots += ".";
            dotCount++;
            if (dotCount > 4)
            {
                dotCount = 0;
                dots = ".";
            }
        }
    }

    /// <summary>
    /// Pushes the percentage text, the slider value (0 to 1) and the size string to whichever
    /// widgets exist.
    /// </summary>
    void OnProgress(string m, float p,string mem)
    {
        if (progressText != null)
        {
            progressText.text = m;
        }
        if (cacheText != null)
        {
            cacheText.text = mem;
        }
        if (downloadProgress != null)
        {
            downloadProgress.value = p;
        }
    }

    /// <summary>
    /// Hands control to hotfix startup and hides the download UI; only CheckDownloadAssets calls
    /// this, once the queue is empty.
    /// </summary>
    void OnUpdateOver()
    {
        GameApplication.Instance.InitializeHotfix();
        downloadRoot.SetActive(false);
    }

    /// <summary>
    /// The resource list is read first and the hotfix list second, so an entry in HotFixList.txt
    /// replaces a same-named entry from ResourceList.txt.
    /// </summary>
    void FillFileSpecClient()
    {
        this.FillFileSpecClientByResourceList();
        this.FillFileSpecClientByHotFixList();
    }

    void FillFileSpecServer()
    {
        this.FillFileSpecCollection(this.ResourceListTextOnServer, this.fileSpecServer);
    }

    void FillFileSpecClientByResourceList()
    {
        string text = FileHelp.ReadString("ResourceList.txt");
        this.FillFileSpecCollection(text, this.fileSpecClient);
    }

    void FillFileSpecClientByHotFixList()
    {
        string text = FileHelp.ReadString("HotFixList.txt");
        this.FillFileSpecCollection(text, this.fileSpecClient);
    }

    /// <summary>
    /// Parses newline-separated "name,md5[,length]" rows. Rows with fewer than two comma fields,
    /// including blank lines, are skipped, and a later duplicate name overwrites an earlier one.
    /// Null or empty text leaves the dictionary unchanged.
    /// </summary>
    void FillFileSpecCollection(string text, Dictionary<string, FileSpec> fileSpecCollection)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        string[] lines = text.Split('\n');
        for (int i = 0,l=lines.Length; i < l; i++)
        {
            string[] fields = lines[i].Split(',');
            if (fields.Length >= 2)
            {
                FileSpec fileSpec = new FileSpec(lines[i]);
                if (!fileSpecCollection.ContainsKey(fileSpec.Name))
                {
                    fileSpecCollection.Add(fileSpec.Name, fileSpec);
                }
                else
                {
                    fileSpecCollection[fileSpec.Name] = fileSpec;
                }
            }
        }
    }

    /// <summary>
    /// Makes sure the cache folder and an empty HotFixList.txt exist before the lists are read. It
    /// then queues each server entry that needs updating and resolves inside the cache root.
    /// Setting checkStatus hands the result to Update on a later frame.
    /// </summary>
    IEnumerator CheckFiles()
    {
        if (!Directory.Exists(ResourceConstant.AssetBundleCacheRoot))
        {
            Directory.CreateDirectory(ResourceConstant.AssetBundleCacheRoot);
        }
        if (!File.Exists(ResourceConstant.AssetBundleCacheRoot + "/HotFixList.txt"))
        {
            File.Create(ResourceConstant.AssetBundleCacheRoot + "/HotFixList.txt").Close();
        }
        FillFileSpecClient();
        FillFileSpecServer();

        foreach (FileSpec fs in fileSpecServer.Values)
        {
            if (NeedUpdateFile(fs) && IsInsideCacheRoot(fs.Name))
            {
                files.Enqueue(fs);
            }
        }
        totalCount = files.Count;
        
        checkStatus = CheckStatus.CheckFilesMD5Ok;
        yield return new WaitForSeconds(0.001f);
    }
    
    /// <summary>
    /// Resolves the name against the cache root and accepts it only if the full path starts with
    /// the root plus a separator. For example, root /c with name ../x resolves to /x and is
    /// rejected. Any path exception also yields false.
    /// </summary>
    private static bool IsInsideCacheRoot(string name)
    {
        try
        {
            string baseDir = string.IsNullOrEmpty(ResourceConstant.AssetBundleCacheRoot) ? "." : ResourceConstant.AssetBundleCacheRoot;
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(baseDir, name));
            return full.StartsWith(root, System.StringComparison.Ordinal);
        }
        catch (System.Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// True when the client has no entry for the name or its MD5 string differs; the comparison is
    /// case-sensitive.
    /// </summary>
    bool NeedUpdateFile(FileSpec file)
    {
        if (fileSpecClient.ContainsKey(file.Name) &&fileSpecClient[file.Name].MD5 == file.MD5)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The status stays PrepareCheck until CheckFiles finishes, is CheckFilesMD5Ok for one Update
    /// frame, and is StartUpdate from then on.
    /// </summary>
    enum CheckStatus
    {
        PrepareCheck,
        CheckFilesMD5Ok,
        StartUpdate
    }

    CheckStatus checkStatus = CheckStatus.PrepareCheck;

    /// <summary>
    /// While a request is active, progress is the bytes already saved plus the current file's
    /// length times its fraction, divided by totalLength. For example, 2 MB done, a 4 MB file at
    /// 0.5 and 8 MB in total give 0.5, shown as "50.00%".
    /// </summary>
    void Update()
    {
        if (thisRequest != null)
        {
            float progress = (((float)downLoadLength) + thisFile.Length * thisRequest.downloadProgress) / totalLength;

            OnProgress((progress * 100).ToString("0.00")+"%", progress, ((((float) downLoadLength) + thisFile.Length * thisRequest.downloadProgress) / (double) 1048576).ToString("0.00") + "MB/" + (totalLength / (double)1048576).ToString("0.00") + "MB");
        }
        if (checkStatus == CheckStatus.CheckFilesMD5Ok)
        {
            // The status moves to StartUpdate before branching, so this block runs only once.
            checkStatus = CheckStatus.StartUpdate;
            if (totalCount == 0)
            {
                CheckDownloadAssets();
            }
            else
            {
                // The total is recomputed from the queued lengths; entries whose length field was
                // missing or unparsable count as 0.
                totalLength = 0;
                files.ToList().ForEach(p =>
                {
                    totalLength += p.Length;
                });
                ShowNeedUpdateFiles(totalCount, totalLength);
            }
        }
    }

    /// <summary>
    /// Drives the sequential download: after each successful file, DownloadSuccess calls back here.
    /// An empty queue, including the case where nothing was queued, runs cleanup and then
    /// OnUpdateOver.
    /// </summary>
    public void CheckDownloadAssets()
    {
        if (files.Count > 0)
        {
            thisFile = files.Dequeue();
            TryCacheAsset(thisFile);
        }
        else
        {
            DeleteAllZipFiles();
            CheckHotFixList();
            OnUpdateOver();
        }
    }

    /// <summary>
    /// The returned request is kept in thisRequest so that Update can read its progress.
    /// </summary>
    public  void TryCacheAsset(FileSpec fs)
    {
        string path = Path.Combine(ResourceConstant.RemoteAssetBundleUrl, fs.Name);
        thisRequest = HttpUtility.Request(path, r =>
        {
            LoggerProvider.Temp.Write("DownloadSuccess:" + path);
            StartCoroutine(DownloadSuccess(r,fs));
        }, DownloadFail, 3, 30);
    }

    /// <summary>
    /// Overwrites the cached file with the response bytes and adds the file's listed length to the
    /// running total. It then unzips if needed, records the file in HotFixList.txt, clears
    /// thisRequest and waits a frame before dequeuing the next file.
    /// </summary>
    IEnumerator  DownloadSuccess(UnityWebRequest r, FileSpec fs)
    {
        string path = Path.Combine(ResourceConstant.AssetBundleCacheRoot, fs.Name);
        string dir = Path.GetDirectoryName(path);
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        FileStream fileStream = new FileStream(path, FileMode.Create);
        byte[] downloadData = r.downloadHandler.data;
        fileStream.Write(downloadData, 0, downloadData.Length);
        fileStream.Close();
        fileStream.Dispose();
        // Adding the listed length rather than the number of bytes received keeps progress
        // consistent with totalLength.
        downLoadLength += fs.Length;
        
        LoggerProvider.Temp.Write("CacheAsset:" + path);

        CheckUnZip(path);
        AddCacheFileInfoToHotFixList(thisFile.Name);
        thisRequest = null;
        yield return new WaitForEndOfFrame();
        CheckDownloadAssets();
    }

    /// <summary>
    /// The retry action hides the error root and requests the same thisFile again; the queue is not
    /// touched, so the failed file stays current.
    /// </summary>
    void DownloadFail(UnityWebRequest r)
    {
        GameApplication.Instance.ShowQuit("网络连接出错,下载失败!请点击重试..." + r.uri,()=>
        { 
            GameApplication.Instance.startErrorRoot.SetActive(false);
            TryCacheAsset(thisFile);
        },null,"取消");
    }
    /// <summary>
    /// Only names ending in .zip are extracted; the archive itself remains until DeleteAllZipFiles
    /// removes it.
    /// </summary>
    void CheckUnZip(string zipFileName)
    {
        if (zipFileName.EndsWith(".zip"))
        {
            GameModel.Utility.SharpZip.DecompressFile(zipFileName);
        }
    }

    /// <summary>
    /// Adopts the server spec into fileSpecClient, then appends a row with the MD5 and length
    /// measured from the cached file, or an empty MD5 and -1 if the file is absent. The row is
    /// written only when HotFixList.txt exists, which CheckFiles ensures.
    /// </summary>
    void AddCacheFileInfoToHotFixList(string fileName)
    {
        if (!fileSpecClient.ContainsKey(fileName))
        {
            fileSpecClient.Add(fileName, fileSpecServer[fileName]);
        }
        else
        {
            fileSpecClient[fileName] = fileSpecServer[fileName];
        }
        string hotFixPath = ResourceConstant.AssetBundleCacheRoot + "/HotFixList.txt";
        string md5 = string.Empty;
        long fileLength = -1;
        string filePath = Path.Combine(ResourceConstant.AssetBundleCacheRoot, fileName);
        if (File.Exists(filePath))
        {
            using (Stream stream = new StreamReader(filePath).BaseStream)
            {
                md5 = CryptoHelp.MD5(stream);
                fileLength = stream.Length;
            }
        }
        string hotFixInfo = fileSpecClient[fileName].Name + "," + md5 + "," + fileLength + "\n";
        if (File.Exists(hotFixPath))
        {
            FileStream fs = new FileStream(hotFixPath, FileMode.Append);
            byte[] bytes = new UTF8Encoding().GetBytes(hotFixInfo);
            fs.Write(bytes, 0, bytes.Length);
            fs.Close();
        }
    }

    /// <summary>
    /// Deletes .zip files directly in the cache root only; subfolders are not searched.
    /// </summary>
    void DeleteAllZipFiles()
    {
        DirectoryInfo di = new DirectoryInfo(ResourceConstant.AssetBundleCacheRoot);
        FileInfo[] files = di.GetFiles();
        if (files != null)
        {
            foreach (FileInfo fi in files)
            {
                if (fi.Extension == ".zip")
                {
                    fi.Delete();
                }
            }
        }
    }

    /// <summary>
    /// Compacts HotFixList.txt: rows are read into a dictionary so the last row for each name wins,
    /// the file is recreated empty, and one row per name is written back.
    /// </summary>
    void CheckHotFixList()
    {
        string hotFixPath = ResourceConstant.AssetBundleCacheRoot + "/HotFixList.txt";
        Dictionary<string, FileSpec> hotFixList = new Dictionary<string, FileSpec>();
        string[] fileSpecTexts = File.ReadAllLines(hotFixPath);
        foreach (string fileSpecText in fileSpecTexts)
        {
            if (fileSpecText.Split(',').Length >= 2)
            {
                FileSpec fileSpec = new FileSpec(fileSpecText);
                if (!hotFixList.ContainsKey(fileSpec.Name))
                {
                    hotFixList.Add(fileSpec.Name, fileSpec);
                }
                else
                {
                    hotFixList[fileSpec.Name] = fileSpec;
                }
            }
        }
        File.Delete(hotFixPath);
        File.Create(hotFixPath).Close();
        string newFileSpecInfo = string.Empty;
        foreach (FileSpec fs in hotFixList.Values)
        {
            newFileSpecInfo += fs.Name + "," + fs.MD5 + "," + fs.Length + "\n";
        }
        if (File.Exists(hotFixPath))
        {
            FileStream fs = new FileStream(hotFixPath, FileMode.Open);
            byte[] bytes = new UTF8Encoding().GetBytes(newFileSpecInfo);
            fs.Write(bytes, 0, bytes.Length);
            fs.Close();
        }
    }
    /// <summary>
    /// Keeps the download chain from being started twice.
    /// </summary>
    public bool started = false;
    public  void StartUpdateFiles()
    {
        if (!started)
        {
            started = true;
            CheckDownloadAssets();
        }
    }
}

/// <summary>
/// Immutable record of one list row. The string constructor expects at least two comma fields and
/// trims the name and MD5. A missing or non-integer third field leaves Length at 0.
/// </summary>
public class FileSpec
{
    private readonly string name;
    private readonly string md5;
    private readonly int length;

    public string Name
    {
        get
        {
            return name;
        }
    }
    public string MD5
    {
        get
        {
            return md5;
        }
    }
    public int Length
    {
        get
        {
            return length;
        }
    }

    public FileSpec(string fileInfo)
    {
        string[] parts = fileInfo.Split(',');
        name = parts[0].Trim();
        md5 = parts[1].Trim();
        if (parts.Length > 2)
        {
            int len = 0;
            if (int.TryParse(parts[2], out len))
            {
                length = len;
            }
        }
    }

    /// <summary>
    /// Unlike the row parser, int.Parse here throws on a non-numeric length.
    /// </summary>
    public FileSpec(string name, string md5, string length)
    {
        this.name = name;
        this.md5 = md5;
        this.length =int.Parse(length);
    }
}
