/*
 * Runs a Unity server that accepts up to four clients, records each connection's id and later its
 * player name, and relays move and fire messages to callbacks keyed by the client's position in
 * the connection list. Alongside it, a background thread answers UDP datagrams on port 60000 with
 * this host's IPv4 address on the sender's subnet, so clients can find the server. Discovery runs
 * while seats are free, stops when the list is full or the game starts, and restarts on a
 * disconnect. Clear tears down the server, handlers, callbacks and state so that Init can start
 * everything again.
 */
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Net;
using System;
using System.Threading;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

public partial class NetworkLobby : NetworkManager {
    /// <summary>
    /// Set in Awake to the latest lobby; other scripts reach the lobby through it.
    /// </summary>
    public static NetworkLobby Instance;

    /// <summary>
    /// Custom message ids, cast to short when handlers are registered; clients must send the same
    /// numbers.
    /// </summary>
    private enum MsgType {
        MOVE = 1001,
        FIRE = 1002,
        NAME = 1003
    }

    /// <summary>
    /// One entry per connected client, in connection order: t1 is the connection id and t2 the
    /// player name, which stays null until the NAME message arrives. The list index is the player
    /// index passed to every callback, so removing an entry shifts every later player down by one.
    /// </summary>
    private List<Pair<int, string>> clientIds = new List<Pair<int, string>>();


    /// <summary>
    /// Each callback receives the list index, not the connection id; each is checked for null
    /// before use and is cleared by Clear.
    /// </summary>
    public Action<int, string> onConnect;
    public Action<int> onDisconnect;
    public Action<int> fireCallback;
    public Action<int, Vector2> moveCallback;

    /*public player number*/
    public int pNumber;

    /// <summary>
    /// The current discovery socket; null means no loop should be running, and the loop compares
    /// its own socket with this field to know when to quit.
    /// </summary>
    private UdpClient autodiscoveryServer = null;
    private bool end = false; 

    /// <summary>
    /// Address and IPv4 mask of each interface GetDefaultInterfaces accepts, read once in Init.
    /// </summary>
    private Pair<IPAddress, IPAddress>[] ipAddresses;

    private void Awake() {
        DontDestroyOnLoad(this);
        Instance = this;
        Init();
    }

    /// <summary>
    /// NetworkSpawner calls this again after Clear; only the NAME handler is registered here, while
    /// MOVE and FIRE wait for StartGame.
    /// </summary>
    public void Init() {
        ipAddresses = GetDefaultInterfaces().ToArray();
        maxConnections = 4;
        StartServer();
        NetworkServer.RegisterHandler((short)MsgType.NAME, OnPlayerName);
        StartAutodiscovery();
    }

    public override void OnServerConnect(NetworkConnection conn) {
        base.OnServerConnect(conn);
        // Discovery stops once maxConnections clients are connected.
        lock(clientIds) {
            clientIds.Add(new Pair<int, string>(conn.connectionId, null));
            if(clientIds.Count == maxConnections) {
                StopAutodiscovery();
            }
        }
    }

    public override void OnServerDisconnect(NetworkConnection conn) {
        base.OnServerDisconnect(conn);
        lock(clientIds) {
            for(int i = 0; i < clientIds.Count; i++) {
                if(clientIds[i].t1 == conn.connectionId) {
                    clientIds.RemoveAt(i);
                    if(onDisconnect != null) {
                        // The index passed is the removed entry's position, which later entries
                        // now occupy.
                        onDisconnect(i);   
                    }
                    break;
                }
            }
        }
        // Reopens discovery because a seat is free; this does nothing if a loop is already
        // running.
        StartAutodiscovery();
    }


    /// <summary>
    /// Before this call, move and fire messages have no handler on the server.
    /// </summary>
    public void StartGame() {
        StopAutodiscovery();

        NetworkServer.RegisterHandler((short) MsgType.MOVE, OnMoveChangeReceived);
        NetworkServer.RegisterHandler((short) MsgType.FIRE, OnFireReceived);
    }

    private void OnPlayerName(NetworkMessage msg) {
        StringMessage m = msg.ReadMessage<StringMessage>();
        int connectionId = -1;
        lock(clientIds) {
            // The connection is expected to be in the list already from OnServerConnect; the index
            // found becomes the player index.
            connectionId = clientIds.FindIndex(id => msg.conn.connectionId == id.t1);
            clientIds[connectionId].t2 = m.value;
            if(onConnect != null) {
                onConnect(connectionId, m.value); 
            }
        }
    }

    private void OnMoveChangeReceived(NetworkMessage msg) {
        MoveMessage m = msg.ReadMessage<MoveMessage>();
        int connectionId = clientIds.FindIndex(id => msg.conn.connectionId == id.t1);
        if(moveCallback != null) {
            moveCallback(connectionId, m.Direction);
        }
    }
    private void OnFireReceived(NetworkMessage msg) {
        // The integer payload is read, but only the sender's player index is passed on.
        IntegerMessage m = msg.ReadMessage<IntegerMessage>();
        int connectionId = clientIds.FindIndex(id => msg.conn.connectionId == id.t1);
        if(fireCallback != null) {
            fireCallback(connectionId);
        }
    }

    public void OnDestroy() {
        Clear();
    }

    public void Clear() {
        StopAutodiscovery();
        // Any exception from StopServer is swallowed so that the handlers, callbacks and lists are
        // still reset.
        try {
            StopServer();
        } catch {}
        NetworkServer.UnregisterHandler((short) MsgType.MOVE);
        NetworkServer.UnregisterHandler((short) MsgType.FIRE);
        NetworkServer.UnregisterHandler((short) MsgType.NAME);
        onConnect = null;
        onDisconnect = null;
        fireCallback = null;
        moveCallback = null;
        clientIds.Clear();
        pNumber = 0;
    }

    private void StartAutodiscovery() {
        // Guards against a second loop while one is running; the socket is bound here, before the
        // new thread runs, and handed to it.
        if(autodiscoveryServer == null) {
            end = false;
            // UdpClient binds port 60000 here and throws if that port is already taken.
            autodiscoveryServer = new UdpClient(60000);
            Thread th = new Thread(AutodiscoveryLoop);
            // A background thread does not keep the process alive when it exits.
            th.IsBackground = true;
            th.Start(autodiscoveryServer);
        }
    }

    private void StopAutodiscovery() {
        end = true;
        // Closing the socket makes a blocked Receive in the loop throw; the loop then sees the
        // null field and stops. When no socket exists, the resulting NullReferenceException is
        // swallowed.
        try {
            autodiscoveryServer.Close();
        } catch {}
        autodiscoveryServer = null;
    }

    /// <summary>
    /// Runs on a background thread; answers each datagram on UDP port 60000 with the host's
    /// address, as UTF-8 text, on the network the sender shares; it ends once its own socket is no
    /// longer the current one, so a stop and restart never leaves two loops.
    /// </summary>
    private void AutodiscoveryLoop(object socket) {
        UdpClient server = (UdpClient)socket;

        while(!end && server == autodiscoveryServer) {
            try {
                IPEndPoint autodiscoveryClient = new IPEndPoint(IPAddress.Any, 0);
                // Blocks until a datagram arrives; the payload is ignored and only the sender's
                // endpoint is used.
                server.Receive(ref autodiscoveryClient);
                // Picks the first local network whose subnet contains the sender; if none does,
                // net is null, the next line throws, the exception is caught and no reply is sent.
                Pair<IPAddress, IPAddress> net = Array.Find<Pair<IPAddress, IPAddress>>(ipAddresses, ips => autodiscoveryClient.Address.IsInSameSubnet(ips.t1, ips.t2));
                byte[] strIp = Encoding.UTF8.GetBytes(net.t1.ToString());
                server.Send(strIp, strIp.Length, autodiscoveryClient);
            } catch(Exception) {
                
            }

        }
    }

    /// <summary>
    /// Only interfaces that are up and of type Ethernet, Wi-Fi or loopback count, and of those only
    /// the IPv4 addresses with their masks.
    /// </summary>
    private static List<Pair<IPAddress, IPAddress>> GetDefaultInterfaces() {
        List<Pair<IPAddress, IPAddress>> addresses = new List<Pair<IPAddress, IPAddress>>();
        NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

        foreach (NetworkInterface network in interfaces) {
            if (network.OperationalStatus == OperationalStatus.Up) {
                if(network.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                || network.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
                || network.NetworkInterfaceType == NetworkInterfaceType.Loopback) {
                    IPInterfaceProperties IPproperties = network.GetIPProperties();
                    foreach (UnicastIPAddressInformation IP in IPproperties.UnicastAddresses) {
                        if (IP.Address.AddressFamily == AddressFamily.InterNetwork) {
                            addresses.Add(new Pair<IPAddress, IPAddress>(IP.Address, IP.IPv4Mask));
                        }
                    }
                }
            }
        }

        return addresses;
    }
}
