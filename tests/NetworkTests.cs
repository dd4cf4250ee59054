using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The lobby, discovery and phone-controlled games: the PC game runs here, each phone is the example's
/// phone program in its own process, on 127.0.0.1 only.
/// </summary>
public class NetworkTests
{
    private sealed class Phone : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();

        public Phone(string name)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            foreach (string arg in new[] { typeof(Host).Assembly.Location, "main_menu", "127.0.0.1" }) start.ArgumentList.Add(arg);
            process = Process.Start(start);
            process.OutputDataReceived += (sender, line) => { lock (output) output.AppendLine(line.Data); };
            process.BeginOutputReadLine();
            Send("type " + name, "click connect", "frames 60");
        }

        public string Output { get { lock (output) return output.ToString(); } }

        public void Send(params string[] lines)
        {
            foreach (string line in lines) process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        // The end of its input: the phone program ends.
        public void Dispose()
        {
            process.StandardInput.Close();
            process.WaitForExit(10000);
        }
    }

    // Runs the PC's frames, about in real time, until the condition holds.
    private static void Until(Func<bool> condition, int seconds = 20)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
            GameTests.Run("frames 1");
            Thread.Sleep(15);
        }
    }

    private static string Ready()
    {
        return GameTests.Find("PlayersReady").GetComponent<TextMeshPro>().text.Replace(Environment.NewLine, "|");
    }

    private static Phone[] PhoneLobby()
    {
        Host.Start("menu_scene");
        GameTests.Run("click play", "click phones");
        var ann = new Phone("Ann");
        Until(() => Ready() == "P0_Ann|");
        var bob = new Phone("Bob");
        Until(() => Ready() == "P0_Ann|P1_Bob|");
        return new[] { ann, bob };
    }

    [Fact]
    public void PhonesJoinTheLobby()
    {
        Phone[] phones = PhoneLobby();
        Until(() => GameTests.Find("Start") != null);
        phones[0].Send("show");
        Until(() => phones[0].Output.Contains("NetworkScan (0.00, 0.00)"));
        Assert.DoesNotContain("State", phones[0].Output);
        foreach (Phone phone in phones) phone.Dispose();
    }

    [Fact]
    public void PhoneThatLeavesLosesItsLine()
    {
        Phone[] phones = PhoneLobby();
        phones[0].Dispose();
        Until(() => Ready() == "P0_Bob|");
        Assert.Null(GameTests.Find("Start"));
        phones[1].Dispose();
    }

    [Fact]
    public void PhonesMoveAndFireTheirPlayers()
    {
        Phone[] phones = PhoneLobby();
        GameTests.Run("click start", "frames 1");
        Player p1 = GameTests.Player(PlayerIdentifier.P1), p2 = GameTests.Player(PlayerIdentifier.P2);
        phones[0].Send("frames 60 HorizontalJoy=1", "frames 1");
        Until(() => p1.transform.position.x > 3.5f);
        var clock = Stopwatch.StartNew();
        Until(() => clock.Elapsed.TotalSeconds > 2);
        Assert.InRange(p1.transform.position.x, 5, 7);
        phones[0].Send("frames 1 Fire");
        Until(() => PlayerLoop.Running<Link>().Count == 1);
        GameTests.Run("frames 30 D", "frames 30 UpArrow");
        Assert.Equal(new Vector2(-3, 2), (Vector2)p2.transform.position);
        foreach (Phone phone in phones) phone.Dispose();
    }

    [Fact]
    public void PhoneFindsNoServer()
    {
        if (NetworkLobby.Instance != null) NetworkLobby.Instance.Clear();
        using (var phone = new Phone("Ann"))
        {
            phone.Send("show");
            Until(() => phone.Output.Contains("State (0.00, 1.00) \"No server found!\""));
        }
    }

    [Fact]
    public void GameEndSendsThePhonesBackToTheirMenu()
    {
        Phone[] phones = PhoneLobby();
        GameTests.Run("click start", "frames 1");
        phones[0].Send("frames 150 HorizontalJoy=1");
        Until(() => GameTests.Find("EndPanel") != null);
        GameTests.Run("click back");
        Until(() => GameTests.Find("Title") != null);
        Assert.Equal(0, NetworkLobby.Instance.pNumber);
        foreach (Phone phone in phones)
        {
            phone.Send("frames 30", "show");
            Until(() => phone.Output.Contains("State (0.00, 1.00)"));
            phone.Dispose();
        }
    }

    [Fact]
    public void LobbyAnswersDiscoveryWithItsAddress()
    {
        Host.Start("menu_scene");
        using (var udp = new UdpClient())
        {
            udp.Client.ReceiveTimeout = 500;
            var from = new IPEndPoint(IPAddress.Any, 0);
            for (int i = 0; ; i++)
            {
                udp.Send(new byte[0], 0, new IPEndPoint(IPAddress.Loopback, 60000));
                try
                {
                    Assert.Equal("127.0.0.1", Encoding.UTF8.GetString(udp.Receive(ref from)));
                    return;
                }
                catch (SocketException) when (i < 10)
                {
                }
            }
        }
    }
}
