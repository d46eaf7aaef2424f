/*
 * Client side of a framed TCP connection. TryConnect connects asynchronously and, on success,
 * starts a background thread that reads frames until the stream ends or Close is called. Send only
 * builds and queues frames. The owner must keep calling CheckSend, which first runs the callbacks
 * queued by the other threads and then writes queued frames while connected. Decoded messages are
 * taken out with DequeueCommand, and the closed flag is the state both threads act on.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace GameModel.Net
{
    // Frame layout, both ways: int32 little-endian N (the bytes after it), int16 LE opcode, int32 LE id, then N - 6
    // bytes of payload. A received frame becomes a ProtoMessage through GetProtoObject on the receive thread and waits
    // in ByteCommands; the callbacks run on the main thread from CheckSend.
    public class SocketClient
    {
        /// <summary>
        /// Called on the receive thread for every frame; anything it throws, including a
        /// NullReferenceException while it is unset, is reported through OnShowError and that frame
        /// is dropped.
        /// </summary>
        public static Func<int, short, byte[], int, int, ProtoMessage> GetProtoObject;
        public static Action<string> OnShowError;

        public Action ConnectedCallback;
        public Action DisconnectedCallback;
        public Action<SocketError> ConnectErrorCallback;

        private readonly string ip;
        private readonly int port;
        private TcpClient client;
        private NetworkStream stream;
        /// <summary>
        /// Volatile because Close writes it on the caller's thread while the receive thread polls
        /// it.
        /// </summary>
        private volatile bool closed;
        private int sendID;
        /// <summary>
        /// Work from the connect continuation and the receive thread waits here, so the callbacks
        /// run on whichever thread calls CheckSend.
        /// </summary>
        private readonly ConcurrentQueue<Action> mainThreadActions = new ConcurrentQueue<Action>();
        /// <summary>
        /// Built frames wait here until CheckSend finds the connection up, so frames sent before
        /// connecting are kept.
        /// </summary>
        private readonly ConcurrentQueue<byte[]> sendFrames = new ConcurrentQueue<byte[]>();

        public ConcurrentQueue<ProtoMessage> ByteCommands { get; } = new ConcurrentQueue<ProtoMessage>();

        public bool IsConnecting { get; private set; }

        public bool IsConnected
        {
            get { return client != null && client.Connected && !closed; }
        }

        public SocketClient(string ip, int port)
        {
            this.ip = ip;
            this.port = port;
        }

        public void TryConnect()
        {
            IsConnecting = true;
            client = new TcpClient();
            client.ConnectAsync(ip, port).ContinueWith(t =>
            {
                IsConnecting = false;
                if (t.IsFaulted)
                {
                    // GetBaseException unwraps the AggregateException; a failure that is not a
                    // SocketException is reported as SocketError.SocketError.
                    SocketException se = t.Exception.GetBaseException() as SocketException;
                    SocketError error = se != null ? se.SocketErrorCode : SocketError.SocketError;
                    mainThreadActions.Enqueue(() => ConnectErrorCallback?.Invoke(error));
                    return;
                }
                stream = client.GetStream();
                mainThreadActions.Enqueue(() => ConnectedCallback?.Invoke());
                new Thread(Receive) { IsBackground = true }.Start();
            });
        }

        private void Receive()
        {
            byte[] head = new byte[4];
            try
            {
                while (!closed)
                {
                    stream.ReadExactly(head, 0, 4);
                    byte[] frame = new byte[BinaryPrimitives.ReadInt32LittleEndian(head)];
                    stream.ReadExactly(frame, 0, frame.Length);
                    short opcode = BinaryPrimitives.ReadInt16LittleEndian(frame);
                    int id = BinaryPrimitives.ReadInt32LittleEndian(frame.AsSpan(2));
                    // The whole frame is already read, so a decode failure costs only this message
                    // and the stream stays aligned for the next one.
                    try
                    {
                        ByteCommands.Enqueue(GetProtoObject(id, opcode, frame, 6, frame.Length - 6));
                    }
                    catch (Exception e)
                    {
                        string message = "opcode " + opcode + ": " + e.Message;
                        mainThreadActions.Enqueue(() => OnShowError?.Invoke(message));
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is EndOfStreamException)
            {
            }
            // When Close set closed first, no DisconnectedCallback is queued; only a caught read
            // failure, such as the peer closing, raises it.
            if (!closed)
            {
                closed = true;
                client.Close();
                mainThreadActions.Enqueue(() => DisconnectedCallback?.Invoke());
            }
        }

        public void Send(short opcode, byte[] data)
        {
            // Example: a 3-byte payload makes a 13-byte frame whose length field is 9.
            byte[] frame = new byte[10 + data.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, 6 + data.Length);
            BinaryPrimitives.WriteInt16LittleEndian(frame.AsSpan(4), opcode);
            BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(6), Interlocked.Increment(ref sendID));
            data.CopyTo(frame, 10);
            sendFrames.Enqueue(frame);
        }

        public void CheckSend()
        {
            // Callbacks run before writes, so a ConnectedCallback queued this tick fires before
            // any frame is written.
            while (mainThreadActions.TryDequeue(out Action action))
                action();
            while (IsConnected && sendFrames.TryDequeue(out byte[] frame))
                stream.Write(frame, 0, frame.Length);
        }

        public ProtoMessage DequeueCommand()
        {
            ProtoMessage command;
            ByteCommands.TryDequeue(out command);
            return command;
        }

        public void Close(string reason)
        {
            GameUtility.Debugger.LogWarning(() => "SocketClient Close " + ip + ":" + port + " " + reason, 0);
            closed = true;
            if (client != null)
                client.Close();
        }
    }
}
