// Stand-in for the Unity engine's networking (UNET): a TCP transport, a message being its length, its type
// and its payload. Socket threads only queue; the player loop hands the events to the scripts.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class NetworkWriter
    {
        internal readonly BinaryWriter writer = new BinaryWriter(new MemoryStream(), Encoding.UTF8);

        public void Write(int value) { writer.Write(value); }
        /// <summary>
        /// BinaryWriter prefixes the string with a variable-length byte count and throws on null,
        /// unlike UNET, which writes a two-byte length and sends null as empty.
        /// </summary>
        public void Write(string value) { writer.Write(value); }
        public void Write(Vector2 value) { writer.Write(value.x); writer.Write(value.y); }
    }

    public class NetworkReader
    {
        private readonly BinaryReader reader;

        internal NetworkReader(byte[] payload) { reader = new BinaryReader(new MemoryStream(payload), Encoding.UTF8); }

        public int ReadInt32() { return reader.ReadInt32(); }
        public string ReadString() { return reader.ReadString(); }
        public Vector2 ReadVector2() { return new Vector2(reader.ReadSingle(), reader.ReadSingle()); }
    }

    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    public class NetworkMessage
    {
        public NetworkConnection conn;
        internal NetworkReader reader;

        public T ReadMessage<T>() where T : MessageBase, new()
        {
            var message = new T();
            message.Deserialize(reader);
            return message;
        }
    }

    public class NetworkConnection
    {
        public int connectionId;
        internal TcpClient socket;

        internal bool Send(short msgType, MessageBase msg)
        {
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            byte[] payload = ((MemoryStream)writer.writer.BaseStream).ToArray();
            var frame = new MemoryStream();
            var w = new BinaryWriter(frame);
            w.Write((ushort)payload.Length);
            w.Write(msgType);
            w.Write(payload);
            try
            {
                socket.GetStream().Write(frame.ToArray());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Runs on its own thread until the connection closes.
        internal void Receive(Action<NetworkMessage, short> onMessage, Action onClose)
        {
            try
            {
                var reader = new BinaryReader(socket.GetStream());
                while (true)
                {
                    ushort length = reader.ReadUInt16();
                    short msgType = reader.ReadInt16();
                    var message = new NetworkMessage { conn = this, reader = new NetworkReader(reader.ReadBytes(length)) };
                    onMessage(message, msgType);
                }
            }
            catch (Exception)
            {
                onClose();
            }
        }

        internal void Start(Action<NetworkMessage, short> onMessage, Action onClose)
        {
            new Thread(() => Receive(onMessage, onClose)) { IsBackground = true }.Start();
        }
    }

    public class NetworkClient
    {
        internal NetworkConnection connection;

        public bool Send(short msgType, MessageBase msg) { return connection != null && connection.Send(msgType, msg); }
    }

    public static class NetworkServer
    {
        internal static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) { handlers[msgType] = handler; }

        public static void UnregisterHandler(short msgType) { handlers.Remove(msgType); }
    }

    public class NetworkManager : MonoBehaviour
    {
        private static readonly ConcurrentQueue<Action> events = new ConcurrentQueue<Action>();

        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public int maxConnections = 4;
        public NetworkClient client;
        private TcpListener listener;
        private readonly List<NetworkConnection> connections = new List<NetworkConnection>();

        internal static void DeliverEvents()
        {
            while (events.TryDequeue(out Action e)) e();
        }

        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) { }
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) { }

        /// <summary>
        /// Returns nothing, unlike UNET's StartServer, which reports success as a bool.
        /// </summary>
        public void StartServer()
        {
            var server = new TcpListener(IPAddress.Any, networkPort);
            server.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            server.Start();
            listener = server;
            new Thread(() => Accept(server)) { IsBackground = true }.Start();
        }

        private void Accept(TcpListener server)
        {
            try
            {
                for (int id = 1; ; id++)
                {
                    var conn = new NetworkConnection { connectionId = id, socket = server.AcceptTcpClient() };
                    events.Enqueue(() =>
                    {
                        if (listener != server) return;
                        if (connections.Count >= maxConnections)
                        {
                            conn.socket.Close();
                            return;
                        }
                        connections.Add(conn);
                        OnServerConnect(conn);
                    });
                    conn.Start((message, msgType) => events.Enqueue(() =>
                    {
                        if (listener == server && NetworkServer.handlers.TryGetValue(msgType, out NetworkMessageDelegate handler)) handler(message);
                    }), () => events.Enqueue(() =>
                    {
                        if (listener == server && connections.Remove(conn)) OnServerDisconnect(conn);
                    }));
                }
            }
            catch (Exception)
            {
            }
        }

        public void StopServer()
        {
            if (listener == null) return;
            listener.Stop();
            listener = null;
            foreach (NetworkConnection conn in connections) conn.socket.Close();
            connections.Clear();
        }

        public NetworkClient StartClient()
        {
            var started = new NetworkClient();
            client = started;
            string address = networkAddress;
            new Thread(() =>
            {
                var conn = new NetworkConnection { connectionId = 0, socket = new TcpClient() };
                try
                {
                    conn.socket.Connect(address, networkPort);
                }
                catch (Exception)
                {
                    events.Enqueue(() => { if (client == started) OnClientDisconnect(conn); });
                    return;
                }
                events.Enqueue(() =>
                {
                    if (client != started) return;
                    started.connection = conn;
                    OnClientConnect(conn);
                });
                // Messages from the server to a client are dropped, where UNET would pass them to
                // handlers registered on the client.
                conn.Start((message, msgType) => { }, () => events.Enqueue(() => { if (client == started) OnClientDisconnect(conn); }));
            }) { IsBackground = true }.Start();
            return started;
        }

        public void StopClient()
        {
            if (client != null && client.connection != null) client.connection.socket.Close();
            client = null;
        }
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class StringMessage : MessageBase
    {
        public string value;

        public override void Serialize(NetworkWriter writer) { writer.Write(value); }
        public override void Deserialize(NetworkReader reader) { value = reader.ReadString(); }
    }

    public class IntegerMessage : MessageBase
    {
        public int value;

        public override void Serialize(NetworkWriter writer) { writer.Write(value); }
        public override void Deserialize(NetworkReader reader) { value = reader.ReadInt32(); }
    }
}
