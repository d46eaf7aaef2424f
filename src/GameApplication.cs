/*
 * Boots the game client and hosts its process-wide services for the rest of the session. Awake
 * loads local config files, then downloads the remote config from each URL in turn. It checks the
 * client version against the remote minimum, then picks a resource loader and either runs an
 * update check or goes straight to the hot-fix layer. After that it owns the main and scene socket
 * clients, feeds their queued messages to the hot-fix layer each physics step, and runs frame
 * hooks, deferred actions and message boxes for other code. Quit requests go through a confirm
 * dialog before Dispose tears down the sockets, the hot-fix layer and the ECS worlds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Json;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GameModel.Net;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Debugger = GameUtility.Debugger;

public class GameApplication : MonoBehaviour
{
    /// <summary>
    /// Version of this build, read from the local config. GameReady compares it with
    /// PublishVersion, and CheckGameVersion compares it with MinClientVersion.
    /// </summary>
    public int ClientVersion;
    public Action<object, object> OnSendMessage;
    public Action<object, object> OnReceiveMessage;
    /// <summary>
    /// Version published by the server. When the remote config download is turned off, it is set
    /// equal to ClientVersion.
    /// </summary>
    public int PublishVersion;
    public int showPublishVersion;
    /// <summary>
    /// Lowest client version the remote config still accepts. Any ClientVersion below it stops
    /// startup with an update prompt.
    /// </summary>
    public int MinClientVersion;
    public Action OnMainSocketConnected;
    public Action<int, string> OnMainSocketConnectError;
    public Action OnMainSocketDisconnected;
    public Action OnSceneSocketConnected;
    public Action<int, string> OnSceneSocketConnectError;
    public Action OnSceneSocketDisconnected;
    public Canvas startUIRoot;
    public GameObject startErrorRoot;
    public Button quitButton;
    public Button retryButton;
    public Text startErrorText;
    public Text retryButtonText;
    /// <summary>
    /// Run by the default retry button handler (Retry). Stays null unless other code assigns it,
    /// and then the button does nothing.
    /// </summary>
    public Action retryAction;
    private CheckUpdate checkUpdate;
    public JsonObject BaseConfig;
    public JsonObject RemoteConfig;
    public bool UsePDB;
    public bool ShowErrorMessage;
    public bool LogViewReporter;
    /// <summary>
    /// Set to 1 only when ClientVersion came from a config file, otherwise 0. It is shown in the
    /// low-version message as a prefix, e.g. "1-3".
    /// </summary>
    private byte _ClientVersionSource;
    public Image startMask;
    public Action OnUpdate;
    public Action OnLateUpdate;
    public Action DrawGizmos;
    public Action DrawGUI;
    /// <summary>
    /// How many queued commands CheckByteCommands drains from one socket in the current physics
    /// step.
    /// </summary>
    private int thisByteCommandsCount;
    public Action<bool> OnGamePause;
    public Action<string, Action, Action, string> OnShowMessageBox;
    /// <summary>
    /// Pending message-box state written by ShowMessageBox and used by CheckMessageBox on the next
    /// Update. A second call before then overwrites the first, so only the last one is shown.
    /// </summary>
    private bool needShowMessageBox;
    private string message;
    private Action ok;
    private Action cancel;
    private string okText;
    public static string textFromChatActivity;
    public Action<string> GetSpeak;

    public string platform = "BelveTia";
    public HotFixType hotFixType = HotFixType.Reflector;
    public ResourceLoadMode resourceLoadMode = ResourceLoadMode.Start;
    public bool ShowGraphicsDeviceInfo = true;
    /// <summary>
    /// When true, startup waits for the remote config, and regaining focus after a long absence can
    /// trigger a reconnect check.
    /// </summary>
    private bool isDownloadClientConfig = true;
    /// <summary>
    /// Callbacks queued by AddDelayAction. Each runs once in LateUpdate, then the list is cleared.
    /// </summary>
    private List<Action> delayActions = new List<Action>();
    /// <summary>
    /// Time of the last focus loss. OnApplicationFocus compares the focus-regain time against it.
    /// </summary>
    private DateTime focusOutTime = DateTime.Now;
    public string NotificationToken = "";

    /// <summary>
    /// Index of the next config URL to try. It only advances on failure, so after a success later
    /// downloads start from the URL that last worked. It resets to 0 once every URL has failed.
    /// </summary>
    private static int configURLIndex = 0;
    /// <summary>
    /// Default config endpoints. A "ConfigURL" array in a local config file replaces them.
    /// </summary>
    public static string[] configURLs = new string[] { "https://config.example/api/getclientconfig", "https://203.0.113.10:1180/api/getclientconfig" };
    /// <summary>
    /// Set only after the user confirms the quit dialog. WantsToQuit returns it to Unity to allow
    /// or block the quit.
    /// </summary>
    private static bool quit = false;

    public IHotFixMain HotFix { get; set; }

    public static GameApplication Instance { get; set; }

    public SocketClient MainSocketClient { get; set; }

    public SocketClient SceneSocketClient { get; set; }

    [SerializeField]
    public string GameModelVersion
    {
        // Reads through HotFix, so it only has a value after CreateHotFix has assigned the hot-fix
        // component.
        get { return HotFix.GameModelVersion; }
    }

    public int DeviceType { get; set; }

    public string DeviceModel { get; set; }

    public string DeviceID { get; set; }

    public string DeviceName { get; set; }

    public string HDID { get; set; }

    public JsonArray MacAddresses { get; set; }

    public bool IsDownloadClientConfig
    {
        get { return isDownloadClientConfig; }
        set { isDownloadClientConfig = value; }
    }

    public bool IsTokenSent { get; set; }

    public static Camera GestureCamera { get; set; }

    /// <summary>
    /// Forwards a main-socket connect failure to OnMainSocketConnectError as the numeric
    /// SocketError code plus its name. If no handler is set, the failure is only logged.
    /// </summary>
    private void MainSocketConnectError(SocketError error)
    {
        Debugger.LogError(() => "MainSocketConnectError", 2);
        if (OnMainSocketConnectError != null)
        {
            Debugger.LogError(() => "MainSocketConnectError", 2);
            OnMainSocketConnectError((int)error, error.ToString());
        }
    }

    /// <summary>
    /// Replaces the main socket client with a new one for ip:port, unless the current client is
    /// still connecting. In that case the call is ignored, so repeated calls don't stack attempts.
    /// Callbacks are wired before TryConnect so that a connect that finishes at once is still
    /// reported. An exception here is only logged, and MainSocketClient keeps the new, unconnected
    /// client.
    /// </summary>
    public void TryConnect(string ip, int port)
    {
        Debugger.LogWarning(() => "tryConnect " + ip + ":" + port, 0);
        if (MainSocketClient != null)
        {
            if (MainSocketClient.IsConnecting)
                return;
            MainSocketClient.Close("");
            MainSocketClient = null;
        }
        MainSocketClient = new SocketClient(ip, port);
        try
        {
            MainSocketClient.ConnectedCallback = MainSocketConnected;
            MainSocketClient.DisconnectedCallback = MainSocketDisconnected;
            MainSocketClient.ConnectErrorCallback = MainSocketConnectError;
            MainSocketClient.TryConnect();
        }
        catch (Exception e)
        {
            Debugger.LogError(() => e.Message + e.StackTrace, 0);
        }
    }

    /// <summary>
    /// Detaches the connect and disconnect callbacks first so this client can't raise them again,
    /// then tells listeners.
    /// </summary>
    private void MainSocketDisconnected()
    {
        MainSocketClient.ConnectedCallback = null;
        MainSocketClient.DisconnectedCallback = null;
        if (OnMainSocketDisconnected != null)
            OnMainSocketDisconnected();
    }

    private void MainSocketConnected()
    {
        Debugger.Log(() => "MainSocketConnected", 3);
        if (OnMainSocketConnected != null)
        {
            Debugger.Log(() => "MainSocketBeginOnConnected", 3);
            OnMainSocketConnected();
        }
    }

    public void Retry()
    {
        if (retryAction != null)
            retryAction();
    }

    /// <summary>
    /// Shows the start error panel on top of its siblings with both buttons. Listeners are cleared
    /// and re-added on every call, so handlers from an earlier dialog never stack. Without custom
    /// actions, the quit button exits the game and the other button runs Retry. actionName only
    /// sets the label of the retry/cancel button.
    /// </summary>
    public void ShowQuit(string msg, Action okAction = null, Action cancelAction = null, string actionName = "取消")
    {
        startUIRoot.gameObject.SetActive(true);
        startErrorRoot.gameObject.SetActive(true);
        startErrorRoot.transform.SetAsLastSibling();
        quitButton.gameObject.SetActive(true);
        retryButton.gameObject.SetActive(true);
        retryButtonText.text = actionName;

        if (cancelAction != null)
        {
            retryButton.onClick.RemoveAllListeners();
            retryButton.onClick.AddListener(() => cancelAction());
        }
        else
        {
            retryButton.onClick.RemoveAllListeners();
            retryButton.onClick.AddListener(Retry);
        }

        if (okAction != null)
        {
            quitButton.onClick.RemoveAllListeners();
            quitButton.onClick.AddListener(() => okAction());
        }
        else
        {
            quitButton.onClick.RemoveAllListeners();
            quitButton.onClick.AddListener(QuitGame);
        }

        if (startErrorText != null)
            startErrorText.text = msg;
    }

    /// <summary>
    /// Fills the device identity properties and lists every network interface with a non-empty
    /// physical address. It then reads the disk serial numbers from a shell command. The header
    /// word is removed and line breaks become spaces, so output "SerialNumber\r\nABC\r\n" becomes
    /// "ABC". Awake starts this without waiting for it, so HDID is empty until the command
    /// finishes.
    /// </summary>
    private async Task GetDeviceInfo()
    {
        DeviceType = (int)SystemInfo.deviceType;
        DeviceID = SystemInfo.deviceUniqueIdentifier;
        DeviceName = SystemInfo.deviceName;
        DeviceModel = SystemInfo.deviceModel;
        MacAddresses = new JsonArray();

        foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
        {
            string address = networkInterface.GetPhysicalAddress().ToString();
            if (!string.IsNullOrEmpty(address))
            {
                JsonObject entry = new JsonObject();
                entry["Description"] = networkInterface.Description;
                entry["NetworkInterfaceType"] = networkInterface.NetworkInterfaceType.ToString();
                entry["Address"] = address;
                MacAddresses.Add(entry);
            }
        }

        LoggerProvider.Temp.Write(new StringBuilder("Type:").Append(DeviceType).Append(" Model:").Append(DeviceModel).Append(" Name:").Append(DeviceName).Append(" :ID").Append(DeviceID).ToString());

        // Adds the on-screen device info component only when the config allows it; the default is
        // on.
        if (ShowGraphicsDeviceInfo)
            gameObject.AddComponent<ShowDeviceInfo>();

        using Process process = await RunProcessAsync("wmic diskdrive get serialnumber");
        string output = process.StandardOutput.ReadToEnd();
        HDID = output.Replace("SerialNumber", "").Replace('\n', ' ').Replace('\r', ' ').Trim();
        Debugger.LogWarning(() => "HDID:" + HDID, 0);
    }

    /// <summary>
    /// Runs a command through cmd.exe synchronously and returns its ASCII stdout. On any exception
    /// it returns "error " plus the message instead of throwing.
    /// </summary>
    private string RunCmd(string command)
    {
        try
        {
            Process process = new Process();
            process.StartInfo.FileName = "cmd.exe";
            process.StartInfo.Arguments = "/c " + command;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.StandardOutputEncoding = Encoding.ASCII;
            process.StartInfo.StandardErrorEncoding = Encoding.ASCII;
            process.Start();
            string output = process.StandardOutput.ReadToEnd();
            process.Close();
            return output;
        }
        catch (Exception e)
        {
            return "error " + e.Message;
        }
    }

    /// <summary>
    /// Starts a hidden cmd.exe with the given command line and redirected ASCII output, then awaits
    /// the process. The caller owns the returned Process and must dispose it, as GetDeviceInfo does
    /// with using.
    /// </summary>
    public static async Task<Process> RunProcessAsync(string command)
    {
        Process process = new Process();
        process.StartInfo.FileName = "cmd.exe";
        process.StartInfo.Arguments = "/c " + command;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.RedirectStandardInput = true;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.RedirectStandardError = true;
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.StandardOutputEncoding = Encoding.ASCII;
        process.StartInfo.StandardErrorEncoding = Encoding.ASCII;
        process.Start();
        Debugger.LogWarning(() => "RunProcessAsync Before fc:" + Time.frameCount, 5);
        await process;
        Debugger.LogWarning(() => "RunProcessAsync After fc:" + Time.frameCount, 5);
        return process;
    }

    /// <summary>
    /// Keeps the app awake and running in the background, and routes Unity log messages to
    /// LogCallback. It then sets the frame cap: 0 in the Windows editor, 45 on Android and iOS, and
    /// 60 elsewhere.
    /// </summary>
    private void SetApplicationParams()
    {
        Application.backgroundLoadingPriority = UnityEngine.ThreadPriority.High;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.runInBackground = true;
        Application.logMessageReceived += LogCallback;

        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            Application.targetFrameRate = 0;
            return;
        }
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Application.targetFrameRate = 45;
            return;
        }
        if (SystemInfo.systemMemorySize > 10000)
        {
            Application.targetFrameRate = 60;
            return;
        }
        Application.targetFrameRate = 60;
    }

    /// <summary>
    /// Runs the action on a new background thread, so that thread doesn't keep the process alive at
    /// exit.
    /// </summary>
    public void StartThread(Action doaction)
    {
        new Thread(doaction.Invoke) { IsBackground = true }.Start();
    }

    public void OpenURL(string url)
    {
        Application.OpenURL(url);
    }

    /// <summary>
    /// Extracts every entry of a zip, which is read fully into memory, under extractLocation. An
    /// entry whose resolved full path falls outside the root's full path, such as "../x", is
    /// skipped. Directories are created even for directory-only entries. A file is written only
    /// when it doesn't exist yet, or when overWrite is true.
    /// </summary>
    public void UnZipDir(string zipFileName, string extractLocation, bool overWrite)
    {
        string root = extractLocation;
        if (!root.EndsWith("/"))
            root += "/";
        string rootFullPath = Path.GetFullPath(root);

        using ZipInputStream zipStream = new ZipInputStream(new MemoryStream(FileHelp.Read(zipFileName)));
        ZipEntry entry;
        while ((entry = zipStream.GetNextEntry()) != null)
        {
            string directoryName = "";
            string entryName = entry.Name;
            if (entryName != "")
                directoryName = Path.GetDirectoryName(entryName) + "/";

            string fileName = Path.GetFileName(entryName);
            // The trailing slash added above makes the root prefix end at a directory boundary. A
            // root of "a/" therefore doesn't also match a sibling directory "ab/".
            if (!Path.GetFullPath(root + directoryName + fileName).StartsWith(rootFullPath, StringComparison.Ordinal))
                continue;
            Directory.CreateDirectory(root + directoryName);

            if (fileName != "")
            {
                if (File.Exists(root + directoryName + fileName) & overWrite || !File.Exists(root + directoryName + fileName))
                {
                    using FileStream fileStream = File.Create(root + directoryName + fileName);
                    // Copies the current entry's data in 2048-byte chunks until Read returns 0,
                    // which marks the end of that entry.
                    int size = 2048;
                    byte[] buffer = new byte[2048];
                    while (true)
                    {
                        size = zipStream.Read(buffer, 0, buffer.Length);
                        if (size <= 0)
                            break;
                        fileStream.Write(buffer, 0, size);
                    }
                    fileStream.Close();
                }
            }
        }
        zipStream.Close();
    }

    /// <summary>
    /// Registers this instance as the process-wide singleton and keeps it alive across scene loads.
    /// The order of steps matters. Config must be loaded before LogViewReporter,
    /// IsDownloadClientConfig and the URLs are read. CheckDownloadClientConfig then starts the
    /// version check and resource setup. Any exception shows the quit dialog with its message.
    /// </summary>
    private void Awake()
    {
        try
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // Socket errors go through ShowMessageBox, so they reach OnShowMessageBox only on the
            // next Update.
            SocketClient.OnShowError = m => ShowMessageBox(m, null, null, "确定");

            if (quitButton != null)
                quitButton.onClick.AddListener(QuitGame);
            if (retryButton != null)
                retryButton.onClick.AddListener(Retry);

            LogConstant.Initialize();
            InitializeConfig();
            if (LogViewReporter)
                InitLogViewReporter();

            SetApplicationParams();
            CheckDownloadClientConfig();
            Debugger.Log(() => "BundleRoot:" + ResourceConstant.AssetBundleRoot + " CacheRoot:" + ResourceConstant.AssetBundleCacheRoot, 3);
            HideSplash();
            gameObject.AddComponent<SetScreenMode>();
            Analysis.ReportShow();
            AwaitExtensions.WrapErrors(GetDeviceInfo());
        }
        catch (Exception e)
        {
            Debugger.LogError(() => e.Message + e.StackTrace, 0);
            ShowQuit(e.Message, null, null, "取消");
        }
    }

    private void Start()
    {
    }

    private void InitLogViewReporter()
    {
        GameObject reporterObject = new GameObject();
        reporterObject.name = "LogViewReporter";
        GameExtension.GetOrAddComponent<LogViewReporter>(reporterObject);
    }

    /// <summary>
    /// Only on Android, asks the current Java activity to hide its splash screen. Other platforms
    /// skip it.
    /// </summary>
    private void HideSplash()
    {
        if (Application.platform.Equals(RuntimePlatform.Android))
        {
            using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    activity.Call("HideSplash");
                }
            }
        }
    }

    public static void QuitGame()
    {
        Debugger.Log(() => "TryQuitGame", 0);
        Application.Quit();
    }

    /// <summary>
    /// Picks the resource loader after the version check. In OnDemand mode, a resource map loader
    /// with a loading screen starts the hot-fix layer once the map initializes. In Start mode with
    /// PublishVersion &gt;= ClientVersion, e.g. 6 &gt;= 5, the update checker runs first. Otherwise
    /// the hot-fix layer starts immediately.
    /// </summary>
    private void GameReady()
    {
        Debugger.Log(() => "ResourceLoadMode " + resourceLoadMode + " " + PublishVersion + " " + ClientVersion, 0);

        if (resourceLoadMode == ResourceLoadMode.OnDemand)
        {
            CreateResourceLoader<Game.Resource.ResourceMap>().OnInitializeSuccess = InitializeHotfix;
            Instantiate(Resources.Load<GameObject>("ResourceMapLoading")).transform.SetParent(startUIRoot.transform, false);
            Game.Resource.ResourceMap.OnDownloadFail = spec => ShowQuit("加载资源出错！" + spec.Name, null, null, "取消");
        }
        else
        {
            Debugger.Log(() => "AddCheckUpdate", 5);
            CreateResourceLoader<Game.Resource.ResourceLoader>();
            if (resourceLoadMode == ResourceLoadMode.Start && PublishVersion >= ClientVersion)
            {
                checkUpdate = startUIRoot.gameObject.AddComponent<CheckUpdate>();
            }
            else
            {
                Debugger.Log(() => "InitializeHotfix", 5);
                InitializeHotfix();
            }
        }
        RegisterForNotifications();
    }

    private void RegisterForNotifications()
    {
    }

    /// <summary>
    /// Adds a loader of type T to this object and makes it the global ResourceManager.Loader, then
    /// returns it so the caller can hook its callbacks.
    /// </summary>
    private T CreateResourceLoader<T>() where T : ResourceLoaderBase
    {
        T loader = gameObject.AddComponent<T>();
        ResourceManager.Loader = loader;
        return loader;
    }

    /// <summary>
    /// Deletes every file under the directory, recursing into subdirectories. The directories
    /// themselves are left in place. Only the top-level call logs how many files and subdirectories
    /// are left directly in the root.
    /// </summary>
    private void DeleteDictAndFiles(DirectoryInfo DictInfo, bool isRoot = true)
    {
        FileInfo[] fileInfos = DictInfo.GetFiles();
        for (int count = fileInfos.Length, i = 0; i < count; i++)
            fileInfos[i].Delete();

        DirectoryInfo[] dictInfos = DictInfo.GetDirectories();
        foreach (DirectoryInfo child in dictInfos)
            DeleteDictAndFiles(child, false);

        fileInfos = DictInfo.GetFiles();
        dictInfos = DictInfo.GetDirectories();
        if (isRoot)
            Debugger.Log(() => "DeleteDictAndFiles Over. left file:" + fileInfos.Length + " direct:" + dictInfos.Length, 0);
    }

    public void LogCallback(string condition, string stackTrace, LogType type)
    {
    }

    /// <summary>
    /// Loads the base config from a local file if it is present and non-empty, then layers the
    /// debug config on top. Keys in the debug file win.
    /// </summary>
    private void InitializeConfig()
    {
        string config = FileHelp.ReadString("ClientConfig.txt");
        if (!string.IsNullOrEmpty(config))
            BaseConfig = DeserializeConfig(config);
        CheckDebugConfig();
    }

    /// <summary>
    /// Parses a config JSON object and applies each known key to static resource settings or to
    /// this instance. Missing keys leave current values unchanged. The parsed object is returned so
    /// the caller can keep or merge it.
    /// </summary>
    private JsonObject DeserializeConfig(string cs)
    {
        JsonObject config = (JsonObject)GameModel.Json.JsonSerializer.Deserialize(cs);

        if (config.ContainsKey("WebRoot"))
            ResourceConstant.WebRoot = config["WebRoot"].ToString();
        if (config.ContainsKey("CacheAsset"))
            ResourceConstant.CacheAsset = (bool)config["CacheAsset"];
        if (config.ContainsKey("HotFixType"))
            hotFixType = (HotFixType)(int)config["HotFixType"];
        if (config.ContainsKey("ResourceLoadMode"))
            resourceLoadMode = (ResourceLoadMode)(int)config["ResourceLoadMode"];
        if (config.ContainsKey("ClientVersion"))
        {
            ClientVersion = (int)config["ClientVersion"];
            _ClientVersionSource = 1;
        }
        // The config URL list replaces the defaults completely. The array is reallocated only when
        // the length differs, and every slot is then overwritten.
        if (config.ContainsKey("ConfigURL"))
        {
            JsonArray urls = config["ConfigURL"] as JsonArray;
            if (configURLs.Length != urls.Count)
                configURLs = new string[urls.Count];
            for (int i = 0; i < urls.Count; i++)
                configURLs[i] = urls[i].ToString();
        }
        if (config.ContainsKey("Platform"))
            platform = config["Platform"].ToString();
        if (config.ContainsKey("DownloadClientConfig"))
            IsDownloadClientConfig = (bool)config["DownloadClientConfig"];
        if (config.ContainsKey("UsePDB"))
            UsePDB = (bool)config["UsePDB"];
        if (config.ContainsKey("ShowErrorMessage"))
            ShowErrorMessage = (bool)config["ShowErrorMessage"];
        if (config.ContainsKey("DebugLevel"))
            Debugger.debugLevel = (int)config["DebugLevel"];
        if (config.ContainsKey("ShowGraphicsDeviceInfo"))
            ShowGraphicsDeviceInfo = (bool)config["ShowGraphicsDeviceInfo"];
        if (config.ContainsKey("IOSSuffix"))
            ResourceConstant.IOSSuffix = config["IOSSuffix"].ToString();
        if (config.ContainsKey("CryptoKey"))
            ResourceConstant.CryptoKey = config["CryptoKey"].ToString();
        if (config.ContainsKey("LogViewReporter"))
            LogViewReporter = (bool)config["LogViewReporter"];

        return config;
    }

    /// <summary>
    /// Applies the debug config through DeserializeConfig, which changes the settings, then copies
    /// its keys into BaseConfig. BaseConfig is created if the base file was missing.
    /// </summary>
    private void CheckDebugConfig()
    {
        string config = FileHelp.ReadString("DebugConfig.txt");
        if (!string.IsNullOrEmpty(config))
        {
            foreach (KeyValuePair<string, JsonValue> pair in DeserializeConfig(config))
                (BaseConfig ??= new JsonObject())[pair.Key] = pair.Value;
        }
    }

    /// <summary>
    /// With the remote config enabled, GameReady runs only after a download whose version check
    /// passes. With it disabled, PublishVersion is set equal to ClientVersion, so Start mode still
    /// adds the update checker.
    /// </summary>
    private void CheckDownloadClientConfig()
    {
        int checkedPublishVersion = PlayerPrefs.GetInt("CheckedPublishVersion");
        Debugger.LogWarning(() => string.Format("check version: checkedPublishVersion {0}, ClientVersion: {1}", checkedPublishVersion, ClientVersion), 0);

        if (IsDownloadClientConfig)
        {
            DownloadClientConfig(m =>
            {
                if (CheckGameVersion(m))
                    GameReady();
            });
            return;
        }
        PublishVersion = ClientVersion;
        GameReady();
    }

    /// <summary>
    /// Requests the config for the current platform from configURLs[configURLIndex]. On failure it
    /// advances to the next URL and calls itself again. When every URL has failed, it shows a
    /// dialog whose quit button restarts the whole check, and resets the index. Exceptions thrown
    /// by onDownloadSuccess, including parse errors in CheckGameVersion, are caught here and shown
    /// with the raw response.
    /// </summary>
    private void DownloadClientConfig(Action<string> onDownloadSuccess)
    {
        if (configURLIndex >= configURLs.Length)
        {
            ShowQuit("网络异常，是否重试?", CheckDownloadClientConfig, null, "取消");
            configURLIndex = 0;
            return;
        }

        string finalURL = configURLs[configURLIndex] + "?platform=" + platform;
        HttpUtility.Request(finalURL, (UnityWebRequest r) =>
        {
            try
            {
                string text = r.downloadHandler.text;
                Debugger.Log(() => "CheckDownloadClientConfig success " + finalURL + "=>" + r.responseCode + " " + text, 3);
                onDownloadSuccess(text);
            }
            catch (Exception e)
            {
                ShowQuit(finalURL + "解析数据出错,P:" + platform + " r:" + r.downloadHandler.text + " e:" + e.Message, CheckDownloadClientConfig, null, "取消");
            }
        }, (UnityWebRequest r) =>
        {
            Debugger.LogError(() => "CheckDownloadClientConfig fail" + finalURL + "=>" + r.responseCode + r.error, 0);
            configURLIndex++;
            DownloadClientConfig(onDownloadSuccess);
        }, 3, 15);
    }

    /// <summary>
    /// Reads the "data" object of the response as RemoteConfig and takes the web root and version
    /// numbers from it. If ClientVersion is below MinClientVersion (e.g. 3 &lt; 5), it shows the
    /// update message and returns false, which stops startup. An empty download URL gives a plain
    /// quit dialog; otherwise the main button opens that URL.
    /// </summary>
    private bool CheckGameVersion(string msg)
    {
        RemoteConfig = (JsonObject)GameModel.Json.JsonSerializer.Deserialize(msg)["data"];
        ResourceConstant.WebRoot = RemoteConfig["WebRoot"].ToString();

        if (RemoteConfig.ContainsKey("PublishVersion"))
            PublishVersion = (int)RemoteConfig["PublishVersion"];
        if (RemoteConfig.ContainsKey("MinClientVersion"))
            MinClientVersion = (int)RemoteConfig["MinClientVersion"];
        if (RemoteConfig.ContainsKey("ShowPublishVersion"))
            showPublishVersion = (int)RemoteConfig["ShowPublishVersion"];

        if (ClientVersion < MinClientVersion)
        {
            string NewVersionURL = "https://downloads.example/misc/download";
            string versionMessage = "当前客户端版本(" + _ClientVersionSource + "-" + ClientVersion + ")过低,请重新下载!";
            if (RemoteConfig.ContainsKey("NewVersionURL"))
                NewVersionURL = (string)RemoteConfig["NewVersionURL"];
            if (RemoteConfig.ContainsKey("NewVersionMessage"))
                versionMessage = (string)RemoteConfig["NewVersionMessage"];

            if (string.IsNullOrEmpty(NewVersionURL))
                ShowQuit(versionMessage, null, null, "取消");
            else
                ShowQuit(versionMessage, () => Application.OpenURL(NewVersionURL), null, "立即更新");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Removes the start mask and the update checker's mask, and hides the error panel if it is
    /// showing. Each part is skipped if it is missing.
    /// </summary>
    public void HideLoadingMask()
    {
        if (startMask != null)
            Destroy(startMask.gameObject);
        if (checkUpdate != null)
            checkUpdate.HideUpdateMask();
        if (startErrorRoot != null && startErrorRoot.activeSelf)
            startErrorRoot.SetActive(false);
    }

    public void InitializeHotfix()
    {
        LoggerProvider.Temp.Write("Start InitializeHotfix ");
        CreateHotFix();
    }

    /// <summary>
    /// On iOS the ILRuntime variant is always used, whatever the config says. Other platforms
    /// follow hotFixType. Once the component exists, SocketClient uses it to create protocol
    /// objects. A failure is only logged, and HotFix stays unset.
    /// </summary>
    private void CreateHotFix()
    {
        LoggerProvider.Temp.Write("try add HotFix " + hotFixType);
        try
        {
            if (hotFixType == HotFixType.ILRunTime || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                HotFix = gameObject.AddComponent<HotFixILRunTime>();
                LoggerProvider.Temp.Write("add HotFixILRunTime");
            }
            else
            {
                HotFix = gameObject.AddComponent<HotFixReflector>();
                LoggerProvider.Temp.Write("add HotFixReflector");
            }
            SocketClient.GetProtoObject = HotFix.GetProtoObject;
        }
        catch (Exception e)
        {
            Debugger.LogError(() => e.Message + e.StackTrace, 0);
        }
    }

    public void AddDelayAction(Action a)
    {
        delayActions.Add(a);
    }

    /// <summary>
    /// Shows any pending message box, flushes outgoing data on both sockets, then runs the OnUpdate
    /// hook.
    /// </summary>
    private void Update()
    {
        CheckMessageBox();
        if (MainSocketClient != null)
            MainSocketClient.CheckSend();
        if (SceneSocketClient != null)
            SceneSocketClient.CheckSend();
        if (OnUpdate != null)
            OnUpdate();
    }

    private void FixedUpdate()
    {
        CheckByteCommands();
    }

    /// <summary>
    /// Hands queued socket messages to the hot-fix layer, and only once it exists. For the main
    /// socket, one command is taken per physics step unless 8 or more are queued, and then all of
    /// them are drained. For example, a queue of 5 takes five steps, while a queue of 9 clears in
    /// one. The scene socket queue is always drained completely.
    /// </summary>
    private void CheckByteCommands()
    {
        if (HotFix != null)
        {
            thisByteCommandsCount = 1;
            if (MainSocketClient != null && MainSocketClient.ByteCommands.Count > 0)
            {
                if (MainSocketClient.ByteCommands.Count >= 8)
                    thisByteCommandsCount = MainSocketClient.ByteCommands.Count;
                for (int i = 0; i < thisByteCommandsCount; i++)
                {
                    ProtoMessage command = MainSocketClient.DequeueCommand();
                    HotFix.InvokeScriptMethod(command);
                }
            }

            thisByteCommandsCount = 1;
            if (SceneSocketClient != null && SceneSocketClient.ByteCommands.Count > 0)
            {
                thisByteCommandsCount = SceneSocketClient.ByteCommands.Count;
                for (int i = 0; i < thisByteCommandsCount; i++)
                {
                    ProtoMessage command = SceneSocketClient.DequeueCommand();
                    HotFix.InvokeScriptMethod(command);
                }
            }
        }
    }

    /// <summary>
    /// The loop checks Count on every pass, so an action queued by another action during this loop
    /// also runs before the list is cleared. An exception in one action is logged and doesn't stop
    /// the others.
    /// </summary>
    private void LateUpdate()
    {
        if (delayActions.Count > 0)
        {
            for (int i = 0; i < delayActions.Count; i++)
            {
                try
                {
                    delayActions[i]();
                }
                catch (Exception e)
                {
                    Debugger.LogError(() => e.Message + e.InnerException?.Message, 0);
                }
            }
            delayActions.Clear();
        }
        if (OnLateUpdate != null)
            OnLateUpdate();
    }

    private void OnDrawGizmos()
    {
        DrawGizmos?.Invoke();
    }

    public void DrawGizmosText(Vector3 position, string text)
    {
    }

    private void OnApplicationPause(bool paused)
    {
        if (OnGamePause != null)
            OnGamePause(paused);
    }

    /// <summary>
    /// Only when the remote config is enabled: it records when focus is lost and, on regaining it,
    /// measures the time away. More than 3 hours triggers a reconnect check. For example, away from
    /// 10:00 to 13:30 is 3.5 hours, so it checks.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (IsDownloadClientConfig)
        {
            if (focus)
            {
                DateTime focusInTime = DateTime.Now;
                Debugger.LogWarning(() => "focus: " + focus.ToString() + "  focusInTime: " + focusInTime + " focusOutTime: " + focusOutTime + "  focusInTime - focusOutTime: " + (focusInTime - focusOutTime), 0);
                if ((focusInTime - focusOutTime).TotalHours > 3d)
                {
                    CheckReconnect();
                    return;
                }
            }
            else
            {
                focusOutTime = DateTime.Now;
                Debugger.LogWarning(() => "focusOutTime: " + focusOutTime, 0);
            }
        }
    }

    /// <summary>
    /// Only when a main socket client exists and is not connected, it downloads the remote config
    /// again and re-checks the version. Unlike startup, a passing check doesn't call GameReady
    /// again.
    /// </summary>
    private void CheckReconnect()
    {
        Debugger.LogWarning(() => "MainSocketClient is null? " + (MainSocketClient == null).ToString(), 0);
        if (MainSocketClient != null)
            Debugger.LogWarning(() => "MainSocketClient.IsConnected: " + MainSocketClient.IsConnected.ToString(), 0);

        if (MainSocketClient != null && !MainSocketClient.IsConnected)
            DownloadClientConfig(m => CheckGameVersion(m));
    }

    private void OnApplicationQuit()
    {
        Debugger.LogWarning(() => "GameApplication OnApplicationQuit " + quit.ToString(), 0);
    }

    /// <summary>
    /// Clears the disconnect handlers before closing each socket, so listeners are not told about
    /// the intentional shutdown. It then asks the hot-fix layer to dispose the game model, and
    /// disposes all ECS worlds. The first exception ends the remaining steps and is only logged.
    /// </summary>
    internal void Dispose()
    {
        try
        {
            if (MainSocketClient != null)
            {
                OnMainSocketDisconnected = null;
                MainSocketClient.Close("Dispose");
                MainSocketClient = null;
            }
            Debugger.LogWarning(() => "GameApplication Dispose 1", 0);

            if (SceneSocketClient != null)
            {
                OnSceneSocketDisconnected = null;
                SceneSocketClient.Close("Dispose");
                SceneSocketClient = null;
            }
            HotFix.DoStaticMethod("GameModel.GameMain", "Dispose");
            Debugger.LogWarning(() => "GameApplication Dispose 2", 0);

            Unity.Entities.World.DisposeAllWorlds();
            Debugger.LogWarning(() => "GameApplication Dispose 3", 0);
            UnityEngine.Debug.LogWarning("GameApplication Dispose 4");
        }
        catch (Exception e)
        {
            Debugger.LogWarning(() => "GameApplication Dispose error " + e.Message, 0);
        }
    }

    /// <summary>
    /// Connected to Application.wantsToQuit. The first request shows a confirm dialog and returns
    /// false to cancel the quit. Confirming sets quit and calls Application.Quit again, and that
    /// time this returns true. Cancelling hides the panel.
    /// </summary>
    private static bool WantsToQuit()
    {
        Debugger.LogWarning(() => "GameApplication WantsToQuit " + quit.ToString(), 0);
        if (!quit)
        {
            Instance.ShowQuit("是否确认退出游戏？", () =>
            {
                quit = true;
                Application.Quit();
            }, () =>
            {
                quit = false;
                Instance.startErrorRoot.gameObject.SetActive(false);
            }, "取消");
        }
        return quit;
    }

    /// <summary>
    /// Runs when Unity is really quitting, after WantsToQuit has allowed it, and tears everything
    /// down.
    /// </summary>
    private static void Quitting()
    {
        Debugger.LogWarning(() => "GameApplication Quitting " + quit.ToString(), 0);
        Instance.Dispose();
    }

    /// <summary>
    /// Registers the quit hooks as soon as the runtime loads, before any scene object's Awake.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void RunOnStart()
    {
        Application.wantsToQuit += WantsToQuit;
        Application.quitting += Quitting;
    }

    /// <summary>
    /// Only records the request. CheckMessageBox shows it on the next Update through
    /// OnShowMessageBox, and if no handler is set the message is dropped.
    /// </summary>
    public void ShowMessageBox(string msg, Action onOk = null, Action onCancel = null, string okMsg = "确定")
    {
        message = msg;
        ok = onOk;
        cancel = onCancel;
        needShowMessageBox = true;
        okText = okMsg;
    }

    public void CheckMessageBox()
    {
        if (needShowMessageBox)
        {
            needShowMessageBox = false;
            if (OnShowMessageBox != null)
                OnShowMessageBox(message, ok, cancel, okText);
        }
    }

    public void UnloadUnusedAssets(Action callback)
    {
        StartCoroutine(DoMemoryCleanupCoroutine(callback));
    }

    /// <summary>
    /// Waits for the asset unload to finish, then two more frames, before calling the callback.
    /// </summary>
    protected IEnumerator DoMemoryCleanupCoroutine(Action callback)
    {
        yield return Resources.UnloadUnusedAssets();
        yield return null;
        yield return null;
        if (callback != null)
            callback();
    }

    /// <summary>
    /// Replaces any current scene socket client with a new one for ip:port. Unlike TryConnect, it
    /// doesn't wait for a connect that is still in progress. Callbacks are wired before connecting,
    /// and an exception is only logged.
    /// </summary>
    public void ConnectSceneService(string ip, int port)
    {
        Debugger.LogWarning(() => "tryConnect " + ip + ":" + port + " " + DateTime.Now.TimeOfDay, 3);
        if (SceneSocketClient != null)
        {
            SceneSocketClient.Close("");
            SceneSocketClient = null;
        }
        SceneSocketClient = new SocketClient(ip, port);
        try
        {
            SceneSocketClient.ConnectedCallback = SceneSocketConnected;
            SceneSocketClient.ConnectErrorCallback = SceneSocketConnectError;
            SceneSocketClient.DisconnectedCallback = SceneSocketDisconnected;
            SceneSocketClient.TryConnect();
        }
        catch (Exception e)
        {
            Debugger.LogError(() => e.Message + e.StackTrace, 0);
        }
    }

    private void SceneSocketConnected()
    {
        Debugger.Log(() => "SceneSocketConnected", 2);
        if (OnSceneSocketConnected != null)
        {
            Debugger.Log(() => "BeginOnSceneSocketConnected", 2);
            OnSceneSocketConnected();
        }
    }

    private void SceneSocketConnectError(SocketError error)
    {
        Debugger.LogError(() => "SceneSocketConnectError", 2);
        if (OnSceneSocketConnectError != null)
        {
            Debugger.LogError(() => "BeginSceneSocketConnectError", 2);
            OnSceneSocketConnectError((int)error, error.ToString());
        }
    }

    /// <summary>
    /// Detaches this client's connect and disconnect callbacks before telling listeners, so it
    /// can't report again.
    /// </summary>
    private void SceneSocketDisconnected()
    {
        SceneSocketClient.ConnectedCallback = null;
        SceneSocketClient.DisconnectedCallback = null;
        if (OnSceneSocketDisconnected != null)
            OnSceneSocketDisconnected();
    }

    public void StartReadCoroutine(byte[] bytes, int index, int count, int timesPerFrame, Action<ProtoBuf.ProtoReader, int> readAction, Action<int> onReadTimes, Action onReadOver)
    {
        StartCoroutine(Read(bytes, index, count, timesPerFrame, readAction, onReadTimes, onReadOver));
    }

    /// <summary>
    /// Reads protobuf fields from the given byte range until the field header is 0, passing each to
    /// readAction. After every timesPerFrame fields it reports the count and waits 0.01 s. For
    /// example, with 100 and 250 fields it pauses after 100 and 200, then calls onReadOver.
    /// timesPerFrame must be positive, since 0 would throw DivideByZeroException.
    /// </summary>
    private IEnumerator Read(byte[] bytes, int index, int count, int timesPerFrame, Action<ProtoBuf.ProtoReader, int> readAction, Action<int> onReadTimes, Action onReadOver)
    {
        using (MemoryStream ms = new MemoryStream(bytes, index, count))
        {
            ProtoBuf.ProtoReader reader = ProtoBuf.ProtoReader.Create(ms, null, null);
            int times = 0;
            int fieldNumber;
            while ((fieldNumber = reader.ReadFieldHeader()) != 0)
            {
                readAction(reader, fieldNumber);
                times++;
                if (times % timesPerFrame == 0)
                {
                    onReadTimes(times);
                    yield return new WaitForSeconds(0.01f);
                }
            }
            reader.Dispose();
            if (onReadOver != null)
                onReadOver();
        }
    }

    /// <summary>
    /// Stores the text in the static field and forwards it to GetSpeak if it is set.
    /// </summary>
    public void GetTextFromEditText(string str)
    {
        textFromChatActivity = str;
        if (GetSpeak != null)
            GetSpeak(textFromChatActivity);
    }

    /// <summary>
    /// Converts a screen point to rect-local coordinates. If the point cannot be mapped,
    /// Vector2.zero is returned, because the method's return flag is ignored.
    /// </summary>
    public Vector2 ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam)
    {
        Vector2 localPoint = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out localPoint);
        return localPoint;
    }

    private void CheckNotificationToken()
    {
    }
}
