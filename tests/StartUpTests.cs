/*
 * These tests drive GameApplication through start-up against a LoopbackServer, which serves the
 * client config, the resource list and the resource files, and against TcpListener game servers on
 * loopback ports. StartApp copies the project's streaming assets and writes DebugConfig.txt with
 * the config URLs and hot-fix type. It then puts the remote config on the server, builds the start
 * UI and activates GameApplication. Each test advances the engine with Run or RunUntil and checks
 * UI text, files in the asset-bundle cache, server hit counts and Engine.Log. ServeResources has
 * to run before StartApp so the lists already exist when the update check asks for them.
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
using GameModel.Net;
using ILRuntime.Runtime.Intepreter;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 1 to 7: GameApplication's start-up, the resource hot update, the hot-fix module (by reflection and by ILRuntime),
// the sockets, the command loggers and the app services, against loopback servers.
public class StartUpTests : EngineTest
{
    /// <summary>
    /// Each test builds its own instance of this class, so every test gets a fresh server and app.
    /// </summary>
    readonly LoopbackServer server = new LoopbackServer();
    GameApplication app;
    GameObject ui;

    public override void Dispose()
    {
        // The null-conditional calls cover tests where StartApp never ran or a socket client was
        // never created. The sockets close before the server is disposed.
        app?.MainSocketClient?.Close("test over");
        app?.SceneSocketClient?.Close("test over");
        server.Dispose();
        base.Dispose();
    }

    static void Save(string path, byte[] data)
    {
        // File.WriteAllBytes does not create missing folders, so the parent directory is created
        // first.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, data);
    }

    /// <summary>
    /// Arguments come in name/text pairs, so the count must be even. For example, Zip("a.txt", "x",
    /// "b/c.txt", "y") gives two entries.
    /// </summary>
    static byte[] Zip(params string[] nameThenText)
    {
        var data = new MemoryStream();
        // The archive has to be disposed before ToArray so its central directory is written.
        // MemoryStream.ToArray still works after the stream is closed.
        using (var zip = new ZipArchive(data, ZipArchiveMode.Create))
        {
            for (int i = 0; i < nameThenText.Length; i += 2)
            {
                using (var writer = new StreamWriter(zip.CreateEntry(nameThenText[i]).Open()))
                    writer.Write(nameThenText[i + 1]);
            }
        }
        return data.ToArray();
    }

    /// <summary>
    /// Binding to port 0 lets the OS pick a free port. Stopping the listener leaves nothing there,
    /// so a later connect to that port is refused.
    /// </summary>
    static int ClosedPort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    // The shipped streaming assets, DebugConfig.txt naming the config URLs, the remote config on the server, the start
    // UI, then GameApplication woken as the scene loads.
    GameApplication StartApp(string remoteConfig, string firstConfigUrl = null, bool module = false, HotFixType hotFixType = HotFixType.Reflector)
    {
        // Climbs from the test output folder until it finds src/GameClient.csproj, so the real
        // shipped StreamingAssets are copied whatever the build folder depth.
        string src = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(src, "src", "GameClient.csproj")))
            src = Path.GetDirectoryName(src);
        foreach (string file in Directory.GetFiles(Path.Combine(src, "src", "StreamingAssets"), "*", SearchOption.AllDirectories))
            Save(Path.Combine(Application.streamingAssetsPath, Path.GetRelativePath(Path.Combine(src, "src", "StreamingAssets"), file)), File.ReadAllBytes(file));
        // With module set, GameModel.dll is packed as the entry "gamemodel" inside gamemodel.ab,
        // so start-up has a module to load and hash.
        if (module)
        {
            using (ZipArchive zip = ZipFile.Open(Path.Combine(Application.streamingAssetsPath, "gamemodel.ab"), ZipArchiveMode.Create))
                zip.CreateEntryFromFile(Path.Combine(AppContext.BaseDirectory, "GameModel.dll"), "gamemodel");
        }
        string url = server.Root + "api/getclientconfig";
        // ConfigURL lists firstConfigUrl and then the real URL. Passing a closed-port URL first
        // makes start-up fail once and fall back to the second entry. HotFixType is written as its
        // integer value.
        Save(Path.Combine(ResourceConstant.AssetBundleCacheRoot, "DebugConfig.txt"), Encoding.UTF8.GetBytes("{\"HotFixType\": " + (int)hotFixType + ", \"ConfigURL\": [\"" + (firstConfigUrl ?? url) + "\", \"" + url + "\"]}"));
        // remoteConfig is spliced in as raw JSON members after WebRoot. For example,
        // "\"PublishVersion\": 1" yields {"data": {"WebRoot": "<root>", "PublishVersion": 1}}.
        server.Files["api/getclientconfig"] = Encoding.UTF8.GetBytes("{\"data\": {\"WebRoot\": \"" + server.Root + "\", " + remoteConfig + "}}");

        // The spec builds a Canvas with an Error child holding Message, Quit and Retry, plus
        // Retry's Label. The Find paths below depend on these exact names.
        ui = UnityEngine.Object.Instantiate(View.Build(".: Canvas\nError/Message: Text\nError/Quit: Button\nError/Retry: Button\nError/Retry/Label: Text", "StartUI"));
        var go = new GameObject("Start");
        // The object stays inactive while the UI fields are assigned, so GameApplication only
        // wakes at SetActive(true) with every reference already set.
        go.SetActive(false);
        app = go.AddComponent<GameApplication>();
        app.startUIRoot = ui.GetComponent<Canvas>();
        app.startErrorRoot = ui.transform.Find("Error").gameObject;
        app.startErrorText = ui.transform.Find("Error/Message").GetComponent<Text>();
        app.quitButton = ui.transform.Find("Error/Quit").GetComponent<Button>();
        app.retryButton = ui.transform.Find("Error/Retry").GetComponent<Button>();
        app.retryButtonText = ui.transform.Find("Error/Retry/Label").GetComponent<Text>();
        go.SetActive(true);
        return app;
    }

    void Click(Button button)
    {
        // Two engine steps let the click handlers and anything they schedule act before the caller
        // asserts.
        Engine.PointerClick(button.gameObject, Vector2.zero);
        Run(2);
    }

    // server's resource list (lines name,md5,length), its zip and its MD5, and the files it names.
    void ServeResources(params string[] nameThenData)
    {
        // Each pair becomes a server file under AssetBundles/ and a list line of name, MD5 and
        // length. For a ".zip" name the value is split on '=' into entry pairs, so
        // "inner/b.txt=packed" makes one entry inner/b.txt holding "packed".
        var lines = new List<string>();
        for (int i = 0; i < nameThenData.Length; i += 2)
        {
            byte[] data = nameThenData[i].EndsWith(".zip") ? Zip(nameThenData[i + 1].Split('=')) : Encoding.UTF8.GetBytes(nameThenData[i + 1]);
            server.Files["AssetBundles/" + nameThenData[i]] = data;
            lines.Add(nameThenData[i] + "," + CryptoHelp.MD5(data, 0, data.Length) + "," + data.Length);
        }
        string list = string.Join("\n", lines);
        server.Files["AssetBundles/RemoteResourceList.zip"] = Zip("RemoteResourceList.txt", list);
        // ResourceListMD5.txt holds the MD5 of the list text, which the client compares with its
        // saved copy before deciding whether to download RemoteResourceList.zip.
        server.Files["AssetBundles/ResourceListMD5.txt"] = Encoding.UTF8.GetBytes(CryptoHelp.MD5(Encoding.UTF8.GetBytes(list), 0, list.Length));
    }

    CheckUpdate WaitForSizePrompt()
    {
        // The prompt counts as shown once downloadListInfo has text. The engine log is the failure
        // message, so a timeout shows what start-up did.
        Assert.True(RunUntil(() => ui.GetComponent<CheckUpdate>()?.downloadListInfo?.text.Length > 0), string.Join("\n", Engine.Log));
        return ui.GetComponent<CheckUpdate>();
    }

    [Fact]
    public void StartUpTakesTheNextConfigUrlWhenOneFailsAndAddsCheckUpdate()
    {
        // The first config URL points at a closed port. The run has to log that failure and still
        // load the config from the second URL.
        StartApp("\"PublishVersion\": 1, \"MinClientVersion\": 1", "http://127.0.0.1:" + ClosedPort() + "/api/getclientconfig");

        Assert.True(RunUntil(() => ui.GetComponent<CheckUpdate>() != null), string.Join("\n", Engine.Log));

        Assert.Equal(1, (int)app.RemoteConfig["PublishVersion"]);
        Assert.Equal(server.Root, ResourceConstant.WebRoot);
        Assert.IsType<Game.Resource.ResourceLoader>(ResourceManager.Loader);
        Assert.Contains(Engine.Log, l => l.StartsWith("Error: CheckDownloadClientConfig fail"));
        Assert.Equal(3, GameUtility.Debugger.debugLevel);
    }

    [Fact]
    public void ClientBelowMinClientVersionIsSentToTheNewVersion()
    {
        // MinClientVersion 2 is above the client's version in this test. After the error appears,
        // clicking quit must open NewVersionURL, and no resource loader may be added.
        StartApp("\"PublishVersion\": 3, \"MinClientVersion\": 2, \"NewVersionURL\": \"http://127.0.0.1/new\"");
        Assert.True(RunUntil(() => app.startErrorText.text.Length > 0));

        Click(app.quitButton);

        Assert.Contains("过低", app.startErrorText.text);
        Assert.Equal("立即更新", app.retryButtonText.text);
        Assert.Contains("Log: OpenURL http://127.0.0.1/new", Engine.Log);
        Assert.Null(app.GetComponent<ResourceLoaderBase>());
    }

    [Fact]
    public void HotUpdateDownloadsTheChangedFilesUnzipsThemAndStartsTheHotFix()
    {
        ServeResources("same.txt", "old", "notes.txt", "new notes", "pack.zip", "inner/b.txt=packed");
        // The local list already has same.txt with the MD5 and length of "old", which match the
        // server. Only notes.txt and pack.zip differ, so same.txt is never requested.
        Save(Path.Combine(Application.streamingAssetsPath, "ResourceList.txt"), Encoding.UTF8.GetBytes("same.txt," + CryptoHelp.MD5(Encoding.UTF8.GetBytes("old"), 0, 3) + ",3"));
        StartApp("\"PublishVersion\": 1");
        CheckUpdate checkUpdate = WaitForSizePrompt();
        // The two downloads total only some bytes, so the size prompt rounds them to 0.00MB.
        Assert.Contains("0.00MB", checkUpdate.downloadListInfo.text);

        Click(checkUpdate.buttonsRoot.FindChildByName("downloadButton").GetComponent<Button>());
        Assert.True(RunUntil(() => app.HotFix != null), string.Join("\n", Engine.Log));

        string cache = ResourceConstant.AssetBundleCacheRoot;
        Assert.Equal("new notes", File.ReadAllText(Path.Combine(cache, "notes.txt")));
        Assert.Equal("packed", File.ReadAllText(Path.Combine(cache, "inner/b.txt")));
        // After extraction the downloaded pack.zip is removed from the cache, and HotFixList.txt
        // records the downloaded names in list order.
        Assert.False(File.Exists(Path.Combine(cache, "pack.zip")));
        Assert.Equal(new[] { "notes.txt", "pack.zip" }, File.ReadAllLines(Path.Combine(cache, "HotFixList.txt")).Select(l => l.Split(',')[0]));
        Assert.Equal(0, server.Hits("AssetBundles/same.txt"));
        Assert.IsType<HotFixReflector>(app.HotFix);
        Assert.False(checkUpdate.downloadRoot.activeSelf);
    }

    [Fact]
    public void UnchangedListMd5ReusesTheSavedListAndCancelAsksBeforeQuitting()
    {
        ServeResources("notes.txt", "n");
        // With the list zip gone from the server and the saved MD5 equal to the served one, the
        // client must use the saved list. The zero hit count below confirms this. The saved
        // entry's MD5 differs from the server file, so a download is still offered.
        server.Files.Remove("AssetBundles/RemoteResourceList.zip");
        FileHelp.SaveString("ResourceListMD5.txt", Encoding.UTF8.GetString(server.Files["AssetBundles/ResourceListMD5.txt"]));
        FileHelp.SaveString("RemoteResourceList.txt", "notes.txt,0123,1");
        StartApp("\"PublishVersion\": 1");
        CheckUpdate checkUpdate = WaitForSizePrompt();
        Button cancel = checkUpdate.buttonsRoot.FindChildByName("cancelButton").GetComponent<Button>();

        // Cancel asks for confirmation first. Retry only hides the question, and only cancel
        // followed by quit ends the game.
        Click(cancel);
        Assert.Equal("是否确认退出游戏？", app.startErrorText.text);
        Click(app.retryButton);
        Assert.False(app.startErrorRoot.activeSelf);
        Assert.False(Engine.QuitRequested);
        Click(cancel);
        Click(app.quitButton);

        Assert.True(Engine.QuitRequested);
        Assert.Contains("Warning: GameApplication Dispose 1", Engine.Log);
        Assert.Equal(0, server.Hits("AssetBundles/RemoteResourceList.zip"));
    }

    [Fact]
    public void ABadResourceListZipOffersQuitAndKeepsTheOldListMd5()
    {
        ServeResources("notes.txt", "n");
        // The list zip is unreadable. The error names the file, and the new list MD5 is not saved,
        // so ResourceListMD5.txt reads as it did before start-up.
        server.Files["AssetBundles/RemoteResourceList.zip"] = Encoding.UTF8.GetBytes("not a zip");
        StartApp("\"PublishVersion\": 1");

        Assert.True(RunUntil(() => app.startErrorText.text.Contains("RemoteResourceList.zip")), string.Join("\n", Engine.Log));
        Assert.Equal("", FileHelp.ReadString("ResourceListMD5.txt"));
    }

    /// <summary>
    /// BinaryWriter writes little-endian: an int32 length, an int16 opcode, the int32 1, then the
    /// UTF-8 payload. The length counts the 6 bytes after it plus the payload, so "{}" gives length
    /// 8 and a 12-byte frame.
    /// </summary>
    static byte[] Frame(short opcode, string text)
    {
        byte[] payload = Encoding.UTF8.GetBytes(text);
        var frame = new MemoryStream();
        var writer = new BinaryWriter(frame);
        writer.Write(6 + payload.Length);
        writer.Write(opcode);
        writer.Write(1);
        writer.Write(payload);
        return frame.ToArray();
    }

    [Theory]
    [InlineData(HotFixType.Reflector)]
    [InlineData(HotFixType.ILRunTime)]
    public void ModuleHandlesAFrameFromTheMainServerAndDropsAnUnknownOpcode(HotFixType hotFixType)
    {
        var gameServer = new TcpListener(IPAddress.Loopback, 0);
        gameServer.Start();
        // The fake main server sends an unknown opcode 999, then a 1001 frame. It holds the
        // connection for five seconds so the client can read both frames before the socket closes.
        Task.Run(async () =>
        {
            using (TcpClient client = await gameServer.AcceptTcpClientAsync())
            {
                client.GetStream().Write(Frame(999, "{}"));
                client.GetStream().Write(Frame(1001, "{\"text\":\"hello\"}"));
                await Task.Delay(5000);
            }
        });
        StartApp("\"PublishVersion\": 0, \"MainServerIP\": \"127.0.0.1\", \"MainServerPort\": " + ((IPEndPoint)gameServer.LocalEndpoint).Port, module: true, hotFixType: hotFixType);
        var received = new List<string>();
        app.OnReceiveMessage += (name, parameter) => received.Add(name + " " + ((object[])parameter)[0]);

        Assert.True(RunUntil(() => received.Count > 0), string.Join("\n", Engine.Log));
        Run(5);
        // Calling the module directly with opcode 999 must not add anything to received. The
        // single expected entry shows that only the 1001 frame reached OnReceiveMessage, as
        // ShowText.
        app.HotFix.InvokeScriptMethod(new ProtoMessage() { Opcode = 999 });
        gameServer.Stop();

        byte[] module = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "GameModel.dll"));
        Assert.Equal(new[] { "ShowText {\"text\":\"hello\"}" }, received);
        // GameModelVersion must equal the MD5 of the module bytes that were packed into
        // gamemodel.ab.
        Assert.Equal(CryptoHelp.MD5(module, 0, module.Length), app.GameModelVersion);
        Assert.IsType(hotFixType == HotFixType.Reflector ? typeof(HotFixReflector) : typeof(HotFixILRunTime), app.HotFix);
    }

    [Fact]
    public void ILRunTimeCreatesAndFillsModuleObjects()
    {
        StartApp("\"PublishVersion\": 0", module: true, hotFixType: HotFixType.ILRunTime);
        Assert.True(RunUntil(() => app.HotFix != null && app.HotFix.GameModelVersion != ""), string.Join("\n", Engine.Log));
        HotFixILRunTime hotFix = (HotFixILRunTime)app.HotFix;

        // Under ILRuntime the created object is an ILTypeInstance. DeserializeObject sets the Text
        // and Size fields, turns the double 2.5 into the float 2.5f, and skips the unknown key.
        object message = hotFix.CreateInstance("GameModel.TextMessage");
        var json = new System.Json.JsonObject();
        json["Text"] = "filled";
        json["Unknown"] = "skipped";
        json["Size"] = new System.Json.JsonPrimitive(2.5);
        hotFix.DeserializeObject(json, message);

        object instance = ((ILTypeInstance)message).CLRInstance;
        Assert.Equal("filled", instance.ToString());
        Assert.Equal(2.5f, instance.GetType().GetField("Size").GetValue(instance));
        // Asking for a type name the module lacks gives null.
        Assert.Null(hotFix.CreateInstance("GameModel.NoSuchType"));
    }

    [Fact]
    public void SceneServerCommandIsHandledByTheModuleAndLoggedButIgnoredNames()
    {
        StartApp("\"PublishVersion\": 0", module: true);
        var net = Add<TestShowNetCommand>();
        // Both loggers get empty ignore lists, so none of the names used below are filtered by
        // these loggers.
        net.IgnoreCommand = new List<string>();
        var plain = Add<TestShowCommand>();
        plain.IgnoreCommand = new List<string>();
        Assert.True(RunUntil(() => app.HotFix != null && app.HotFix.GameModelVersion != ""), string.Join("\n", Engine.Log));
        var sceneServer = new TcpListener(IPAddress.Loopback, 0);
        sceneServer.Start();
        bool connected = false, disconnected = false;
        app.OnSceneSocketConnected = () => connected = true;
        app.OnSceneSocketDisconnected = () => disconnected = true;

        app.ConnectSceneService("127.0.0.1", ((IPEndPoint)sceneServer.LocalEndpoint).Port);
        using (TcpClient client = sceneServer.AcceptTcpClient())
            client.GetStream().Write(Frame(1001, "{\"a\":[1,2]}"));
        // The client is already disposed by the using block. Stopping the listener too, the test
        // then waits until the app reports the scene socket as disconnected.
        sceneServer.Stop();
        Assert.True(RunUntil(() => disconnected), string.Join("\n", Engine.Log));
        // In the asserted order, Ping adds no line and MoveTo adds only its Send line. Login adds
        // both a Send line and a detail line, and Chat adds at least a Rec line. The seventh
        // logged line is counted but not checked.
        app.OnReceiveMessage("Ping", new object[] { "{}" });
        app.OnSendMessage("MoveTo", "{}");
        app.OnSendMessage("Login", "{\"id\":7}");
        app.OnReceiveMessage("Chat", "hi");

        Assert.True(connected);
        string[] logged = Engine.Log.Where(l => l.Contains("==") || l.Contains("--")).ToArray();
        Assert.Equal(7, logged.Length);
        // The received ShowText payload is logged as JSON indented by four spaces, after a time
        // stamp of two digits, two digits and four digits.
        Assert.Matches(@"^Log: Rec<=====ShowText T:\d\d:\d\d:\d{4}\n\{\n    ""a"": \[\n        1,\n        2\n    \]\n\}$", logged[0]);
        Assert.StartsWith("Log: ---> ShowText:{\"a\":[1,2]} T: ", logged[1]);
        Assert.StartsWith("Log: Send=====>MoveTo T:", logged[2]);
        Assert.StartsWith("Log: Send=====>Login T:", logged[3]);
        Assert.StartsWith("Log: <------- Login:{\"id\":7} T: ", logged[4]);
        Assert.StartsWith("Log: Rec<=====Chat T:", logged[5]);
    }

    [Fact]
    public void RefusedConnectionReachesOnMainSocketConnectError()
    {
        StartApp("\"PublishVersion\": 0");
        string error = null;
        app.OnMainSocketConnectError = (code, message) => error = code + " " + message;

        // Connecting to the freed port fails. The callback gets the numeric SocketError code and
        // its name, and the client stays unconnected.
        app.TryConnect("127.0.0.1", ClosedPort());

        Assert.True(RunUntil(() => error != null));
        Assert.Equal((int)SocketError.ConnectionRefused + " ConnectionRefused", error);
        Assert.False(app.MainSocketClient.IsConnected);
    }

    [Fact]
    public void AppServicesRunOnTheLoop()
    {
        StartApp("\"PublishVersion\": 0");
        var calls = new List<string>();
        app.OnShowMessageBox = (message, ok, cancel, okText) => calls.Add("box " + message + " " + okText);
        // The cap at nine entries keeps the per-frame update callback from filling the list while
        // the test runs four steps.
        app.OnUpdate = () => { if (calls.Count < 9) calls.Add("update"); };
        app.GetSpeak = text => calls.Add("speak " + text);
        app.ShowMessageBox("hello");
        // The throwing action must only be logged as an error. The order below shows the next
        // delayed action still runs.
        app.AddDelayAction(() => throw new InvalidOperationException("bad action"));
        app.AddDelayAction(() => calls.Add("delayed"));
        app.GetTextFromEditText("hi");
        // Protobuf fields 1 = 150 and 2 = 3, read one a frame.
        app.StartReadCoroutine(new byte[] { 0, 0x08, 0x96, 0x01, 0x10, 0x03 }, 1, 5, 1, (reader, field) => calls.Add("field " + field + "=" + reader.ReadInt32()), times => calls.Add("times " + times), () => calls.Add("read over"));
        Run(4);

        // The edit-text callback runs at once. After that, one protobuf field is read per frame,
        // with the box, the update, the delayed action and the read-over callback interleaved
        // across the four steps.
        Assert.Equal(new[] { "speak hi", "field 1=150", "times 1", "box hello 确定", "update", "field 2=3", "times 2", "delayed", "update", "read over" }, calls.Take(10));
        Assert.Contains("Error: bad action", Engine.Log);
        var rect = new GameObject("Rect").AddComponent<RectTransform>();
        rect.position = new Vector3(100, 50, 0);
        // With a null camera and the rect at (100, 50), the screen point (120, 40) maps to (20,
        // -10), which is the point minus the rect's position.
        Assert.Equal(new Vector2(20, -10), app.ScreenPointToLocalPointInRectangle(rect, new Vector2(120, 40), null));
    }

    [Fact]
    public void UnZipDirSkipsAnEntryClimbingOutOfItsRoot()
    {
        StartApp("\"PublishVersion\": 0");
        string zip = Path.Combine(TempFolder, "a.zip");
        // The entry "../out.txt" would resolve to TempFolder itself, outside root. Only ok/in.txt
        // may be written.
        Save(zip, Zip("ok/in.txt", "in", "../out.txt", "out"));

        app.UnZipDir(zip, Path.Combine(TempFolder, "root"), true);

        Assert.Equal("in", File.ReadAllText(Path.Combine(TempFolder, "root/ok/in.txt")));
        Assert.False(File.Exists(Path.Combine(TempFolder, "out.txt")));
    }
}
