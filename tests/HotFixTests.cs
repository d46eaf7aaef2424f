using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GameModel.Net;
using ILRuntime.Runtime.Intepreter;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 3 and 4: GameApplication starts the hot-fix module of the config's HotFixType; the module connects to the main
/// server the remote config names, and a frame from it reaches the module's handler through the hot-fix.
/// </summary>
public class HotFixTests : EngineTest
{
    private HttpListener configServer = new HttpListener();
    private TcpListener gameServer = new TcpListener(IPAddress.Loopback, 0);

    [Theory]
    [InlineData(HotFixType.Reflector)]
    [InlineData(HotFixType.ILRunTime)]
    public void ModuleHandlesAFrameFromTheMainServerAndDropsAnUnknownOpcode(HotFixType hotFixType)
    {
        byte[] module = PackModule();
        StartServers(hotFixType, Frame(999, "{}"), Frame(1001, "{\"text\":\"hello\"}"));
        GameApplication app = Add<GameApplication>();
        List<string> received = new List<string>();
        app.OnReceiveMessage += (name, parameter) => received.Add(name + " " + ((object[])parameter)[0]);

        Assert.True(RunUntil(() => received.Count > 0, 15000), string.Join("\n", Engine.Log));
        Run(5);
        app.HotFix.InvokeScriptMethod(new ProtoMessage() { Opcode = 999 });

        Assert.Equal(new[] { "ShowText {\"text\":\"hello\"}" }, received);
        Assert.Equal(CryptoHelp.MD5(module, 0, module.Length), app.GameModelVersion);
        Assert.IsType(hotFixType == HotFixType.Reflector ? typeof(HotFixReflector) : typeof(HotFixILRunTime), app.HotFix);
        app.MainSocketClient.Close("test over");
    }

    [Fact]
    public void ILRunTimeCreatesAndFillsModuleObjects()
    {
        PackModule();
        StartServers(HotFixType.ILRunTime);
        GameApplication app = Add<GameApplication>();
        Assert.True(RunUntil(() => app.HotFix != null && app.HotFix.GameModelVersion != "", 15000), string.Join("\n", Engine.Log));
        HotFixILRunTime hotFix = (HotFixILRunTime)app.HotFix;

        object message = hotFix.CreateInstance("GameModel.TextMessage");
        System.Json.JsonObject json = new System.Json.JsonObject();
        json["Text"] = "filled";
        json["Unknown"] = "skipped";
        hotFix.DeserializeObject(json, message);

        Assert.Equal("filled", ((ILTypeInstance)message).CLRInstance.ToString());
        Assert.Null(hotFix.CreateInstance("GameModel.NoSuchType"));
        app.MainSocketClient.Close("test over");
    }

    /// <summary>
    /// The module that the test project builds beside it, packed as the bundle ResourceConstant.gameResourceName in the
    /// streaming assets.
    /// </summary>
    private static byte[] PackModule()
    {
        byte[] module = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "GameModel.dll"));
        Directory.CreateDirectory(Application.streamingAssetsPath);
        using (ZipArchive zip = ZipFile.Open(Path.Combine(Application.streamingAssetsPath, ResourceConstant.gameResourceName + ".ab"), ZipArchiveMode.Create))
        using (Stream entry = zip.CreateEntry(ResourceConstant.gameResourceName).Open())
        {
            entry.Write(module, 0, module.Length);
        }
        return module;
    }

    /// <summary>
    /// A config server whose remote config names the game server, which sends the frames to the first client.
    /// </summary>
    private void StartServers(HotFixType hotFixType, params byte[][] frames)
    {
        gameServer.Start();
        int gamePort = ((IPEndPoint)gameServer.LocalEndpoint).Port;
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        string configRoot = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "ClientConfig.txt"),
            "{\"ClientVersion\":1,\"HotFixType\":" + (int)hotFixType + ",\"ConfigURL\":[\"" + configRoot + "api/getclientconfig\",\"" + configRoot + "api/getclientconfig\"]}");
        byte[] answer = Encoding.UTF8.GetBytes("{\"data\":{\"WebRoot\":\"" + configRoot + "\",\"PublishVersion\":0,\"MainServerIP\":\"127.0.0.1\",\"MainServerPort\":" + gamePort + "}}");
        configServer.Prefixes.Add(configRoot);
        configServer.Start();
        Task.Run(async () =>
        {
            HttpListenerContext context = await configServer.GetContextAsync();
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        });
        Task.Run(async () =>
        {
            TcpClient client = await gameServer.AcceptTcpClientAsync();
            foreach (byte[] frame in frames)
            {
                client.GetStream().Write(frame, 0, frame.Length);
            }
        });
    }

    /// <summary>
    /// SocketClient's frame: length of the rest, opcode, id, payload (little-endian).
    /// </summary>
    private static byte[] Frame(short opcode, string payload)
    {
        byte[] body = Encoding.UTF8.GetBytes(payload);
        MemoryStream frame = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(frame);
        writer.Write(body.Length + 6);
        writer.Write(opcode);
        writer.Write(1);
        writer.Write(body);
        return frame.ToArray();
    }

    public override void Dispose()
    {
        configServer.Close();
        gameServer.Stop();
        base.Dispose();
    }
}
