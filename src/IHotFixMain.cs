using GameModel.Net;

/// <summary>
/// The hot-fix module as GameApplication uses it, whichever way it runs.
/// </summary>
public interface IHotFixMain
{
    string GameModelVersion { get; }

    ProtoMessage GetProtoObject(int id, short opcode, byte[] data, int startIndex, int length);

    void InvokeScriptMethod(ProtoMessage pm);

    object DoStaticMethod(string type, string method);
}

/// <summary>
/// A GameModel.CommandHandle handler found for an opcode.
/// </summary>
public interface IHotFixMethodCache
{
    int ParametersCount { get; }

    object GetProtoObject(byte[] data, int startIndex, int length);

    void Invoke(ProtoMessage pm);
}

public enum HotFixType
{
    Reflector,
    ILRunTime,
}
