/*
 * Finds a game server on the local network and then acts as a network client that sends joystick
 * input to it. DiscoverServerIP sends an empty UDP datagram to port 60000, takes the reply text as
 * the server address, starts the client and loads the controller scene. After that, Update sends a
 * move message whenever the stick direction changes and a fire message when the button is pressed.
 * On connect, the stored player name is sent. On disconnect, the main menu is loaded and this
 * object is destroyed, and destroying it stops the client.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.SceneManagement;
using UnityStandardAssets.CrossPlatformInput;
public partial class NetworkScan : NetworkManager
{

    // Client Message Types
    enum MsgType
    {
        MOVE = 1001,
        FIRE = 1002,
        NAME = 1003
    }
    public Text stateText;

    public UnityEngine.UI.InputField playerName;
    //Where the discovery datagram goes
    public string discoveryAddress = IPAddress.Broadcast.ToString();
    /// <summary>
    /// Update checks this flag, so no message is sent before the client exists.
    /// </summary>
    private bool inputEnabled = false;
    private string playerNameText;
    /// <summary>
    /// This starts at zero, so a stick at rest sends no move message on the first frame.
    /// </summary>
    private Vector2 prevDir;

    public NetworkScan()
    {
        prevDir = Vector2.zero;
    }

    void Awake()
    {
        // The manager stays alive when the controller scene replaces the menu, so the client and
        // the stored name survive the switch.
        DontDestroyOnLoad(this);
    }
    public void Update()
    {
        float h = CrossPlatformInputManager.GetAxis("HorizontalJoy");
        float v = CrossPlatformInputManager.GetAxis("VerticalJoy");


        Debug.Log(v);
        // Nothing is sent until DiscoverServerIP has started the client.
        if (!inputEnabled) return;
        Vector2 dir = new Vector2(h, v);
        // Only the direction counts here. For example, (0.3, 0.4) and (0.6, 0.8) both normalize to
        // (0.6, 0.8), so pushing the stick further the same way sends nothing.
        dir.Normalize();
        
        if(dir != prevDir)
        {
            SendMove(dir);
            prevDir = dir;
        }

        if(CrossPlatformInputManager.GetButtonDown("Fire"))
        {
            SendFire();
        }
    }

    public void SendMove(Vector2 move)
    {
        MoveMessage msg = new MoveMessage(move);
        client.Send((short)MsgType.MOVE, msg);
    }

    public void SendFire()
    {
        IntegerMessage msg = new IntegerMessage();
        client.Send((short)MsgType.FIRE, msg);
    }

    public override void OnClientConnect(NetworkConnection conn)
    {
        base.OnClientConnect(conn);

        StringMessage msg = new StringMessage();
        // This is null if the client connected without DiscoverServerIP, and an empty name is sent
        // instead.
        if (playerNameText != null)
        {
            msg.value = playerNameText;
        }
        else
        {
            msg.value = string.Empty;
        }
        client.Send((short)MsgType.NAME, msg);
    }

    public override void OnClientDisconnect(NetworkConnection conn)
    {
        base.OnClientDisconnect(conn);

        SceneManager.LoadScene("main_menu", LoadSceneMode.Single);

        // Destroying the object runs OnDestroy, which calls StopClient.
        Destroy(this.gameObject);
    }

    void OnDestroy()
    {
        StopClient();
    }

    public void DiscoverServerIP()
    {
        // Discovery Variables
        UdpClient udpClient = new UdpClient();
        string serverIP = string.Empty;

        // Printing
        stateText.text = "Searching...";

        try
        {
            // Create Data To Send
            var requestData = new byte[0];

            // Set Up To Receive From Anyone
            IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);

            // Send To The Discovery Address (Broadcast By Default) On Port 60000
            udpClient.EnableBroadcast = true;
            udpClient.Send(requestData, requestData.Length, new IPEndPoint(IPAddress.Parse(discoveryAddress), 60000));
            // If no reply arrives within 5000 ms, Receive throws. The catch then sees an empty
            // serverIP and reports that no server was found.
            udpClient.Client.ReceiveTimeout = 5000; // So We Don't Wait Forever If No Reply

            // Wait To Receive 
            var serverResponseData = udpClient.Receive(ref RemoteIpEndPoint);

            // Convert To Sring
            serverIP = Encoding.UTF8.GetString(serverResponseData);

            stateText.text = "Connecting to " + serverIP;

            // Set Client IP
            networkAddress = serverIP;

            // Start Game
            StartClient();
            inputEnabled = true;
            // The name is read here, before the scene change, because OnClientConnect sends it
            // later.
            playerNameText = playerName.text;

            // Set Scene 
            SceneManager.LoadScene("controller", LoadSceneMode.Single);
        }
        catch (Exception)
        {
            // serverIP is empty only if the failure happened before a reply was decoded.
            if (string.IsNullOrEmpty(serverIP))
            {
                stateText.text = "No server found!";
            }
            else
            {
                stateText.text = "Failed to connect to " + serverIP;
            }
        }
        finally
        {
            // Cleanup UDP Connection  
            udpClient.Close();
        }
    }
}
