using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The jobs of the PC game, run through the example's scenes and commands as a user runs them.
/// </summary>
public class GameTests
{
    internal static void Run(params string[] lines)
    {
        foreach (string line in lines) Host.Run(line);
    }

    internal static GameObject Find(string name)
    {
        return Host.Running().FirstOrDefault(go => go.name == name);
    }

    internal static Player Player(PlayerIdentifier id)
    {
        return PlayerLoop.Running<Player>().First(p => p.id == id);
    }

    internal static Vector2 Position(Component c)
    {
        return c.transform.position;
    }

    // The menu, then a keyboard game; only the bonus named, if any, is spawned.
    internal static void KeyboardGame(string onlyBonus = null)
    {
        Host.Start("menu_scene");
        Run("click play", "click start");
        if (onlyBonus != null)
        {
            var list = (List<Transform>)typeof(BonusManager).GetField("bonusesList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(BonusManager.Instance);
            list.RemoveAll(prefab => prefab.name != onlyBonus);
        }
        Run("frames 1");
    }

    // The player steps onto the bonus spawn point for one frame.
    private static void Collect(Player player, float x, float y)
    {
        player.transform.position = new Vector2(x, y);
        Run("frames 1");
    }

    private static List<Vector2> Line(LineRenderer line)
    {
        return Enumerable.Range(0, line.positionCount).Select(i => (Vector2)line.GetPosition(i)).ToList();
    }

    private static List<Vector2> LinkLine()
    {
        return Line(PlayerLoop.Running<Link>().Single().GetComponent<LineRenderer>());
    }

    private static void AssertNear(Vector2 expected, Vector2 actual)
    {
        Assert.True(Vector2.Distance(expected, actual) < 0.01f, "expected " + expected + ", was " + actual);
    }

    // The link is gone and P1 can fire again.
    private static void AssertLinkGoneAndFiresAgain()
    {
        Assert.Empty(PlayerLoop.Running<Link>());
        Run("frames 1 Space");
        Assert.Single(PlayerLoop.Running<Link>());
    }

    [Fact]
    public void KeyboardGameStartsFromTheMenu()
    {
        KeyboardGame();
        Assert.Equal(2, GameHandler.Instance.PlayerNumber);
        AssertNear(new Vector2(3, 2), Position(Player(PlayerIdentifier.P1)));
        AssertNear(new Vector2(-3, 2), Position(Player(PlayerIdentifier.P2)));
        Assert.Equal(new[] { "P1", "P2" }, PlayerLoop.Running<Player>().Select(p => p.GetComponent<SpriteRenderer>().sprite.name));
        Assert.Equal(new[] { "UI P1", "UI P2" }, PlayerLoop.Running<UIPlayer>().Select(ui => ui.name));
        List<Bonus> bonuses = PlayerLoop.Running<Bonus>();
        Assert.Equal(GameHandler.Instance.maxActiveBonus, bonuses.Count);
        Assert.All(bonuses, b => Assert.Contains(GameHandler.Instance.bonusSpawnPoints, p => (Vector2)p.position == Position(b)));
        Assert.Equal(bonuses.Count, bonuses.Select(b => Position(b)).Distinct().Count());
    }

    [Fact]
    public void KeysMoveTheirPlayer()
    {
        KeyboardGame();
        Player p1 = Player(PlayerIdentifier.P1), p2 = Player(PlayerIdentifier.P2);
        Run("frames 60 D");
        AssertNear(new Vector2(3 + p1.speed * 1 / p1.Weight, 2), Position(p1));
        AssertNear(new Vector2(1, 0), p1.transform.up);
        AssertNear(new Vector2(-3, 2), Position(p2));
        Run("frames 60 UpArrow");
        AssertNear(new Vector2(-3, 2 + p2.speed * 1 / p2.Weight), Position(p2));
        AssertNear(new Vector2(6, 2), Position(p1));
    }

    [Fact]
    public void IPAddressExtensionsMaskAddresses()
    {
        IPAddress address = IPAddress.Parse("192.168.1.10"), mask = IPAddress.Parse("255.255.255.0");
        Assert.Equal(IPAddress.Parse("192.168.1.255"), address.GetBroadcastAddress(mask));
        Assert.Equal(IPAddress.Parse("192.168.1.0"), address.GetNetworkAddress(mask));
        Assert.True(IPAddress.Parse("192.168.1.200").IsInSameSubnet(address, mask));
        Assert.False(IPAddress.Parse("192.168.2.10").IsInSameSubnet(address, mask));
        Assert.Throws<ArgumentException>(() => address.GetNetworkAddress(IPAddress.IPv6Loopback));
        Assert.Throws<ArgumentException>(() => address.GetBroadcastAddress(IPAddress.IPv6Loopback));
    }

    [Fact]
    public void LinkAtAWallStopsThereRetractsAndExpires()
    {
        KeyboardGame();
        Run("frames 60 S", "frames 1 A", "frames 1 Space");
        float tip = float.MaxValue;
        for (int i = 0; i < 60 && PlayerLoop.Running<Link>().Count > 0; i++)
        {
            Run("frames 1");
            if (PlayerLoop.Running<Link>().Count > 0) tip = Math.Min(tip, LinkLine().Last().x);
        }
        Assert.InRange(tip, 0, 0.5f);
        AssertLinkGoneAndFiresAgain();
    }

    [Fact]
    public void LinkAtAPlayerPassesTheOldestBonuses()
    {
        KeyboardGame("Speed");
        Player p1 = Player(PlayerIdentifier.P1), p2 = Player(PlayerIdentifier.P2);
        Collect(p1, 0, 4);
        Collect(p1, -6, 4);
        Assert.Equal(12, p1.speed);
        p1.transform.position = new Vector2(3, 2);
        Run("frames 1 A", "frames 1 Space", "frames 270");
        Assert.Equal(3, p1.speed);
        Assert.Equal(12, p2.speed);
        Assert.DoesNotContain(PlayerLoop.Running<UIBonusContainer>(), c => c.transform.parent.name == "UI P1");
        List<UIBonusContainer> shown = PlayerLoop.Running<UIBonusContainer>().Where(c => c.transform.parent.name == "UI P2").ToList();
        Assert.Equal(2, shown.Count);
        Assert.All(shown, c => Assert.True(float.Parse(c.timeText.text) > 5));
        Run("frames 40");
        AssertLinkGoneAndFiresAgain();
    }

    [Fact]
    public void LinkBendsAtTheWallAndStraightensAgain()
    {
        KeyboardGame();
        Run("frames 1 A", "frames 1 Space", "frames 20", "frames 100 DownArrow");
        Assert.Equal(new Vector2(-0.5f, 0), LinkLine()[1]);
        Assert.Equal(3, LinkLine().Count);
        Run("frames 60 RightArrow");
        Assert.Equal(new[] { new Vector2(-0.5f, 0), new Vector2(-0.5f, -2) }, LinkLine().Skip(1).Take(2));
        Run("frames 60 LeftArrow");
        Assert.Equal(3, LinkLine().Count);
        Run("frames 50 UpArrow");
        Assert.Equal(2, LinkLine().Count);
    }

    [Fact]
    public void OverstretchedLinkBreaksInTheMiddle()
    {
        KeyboardGame();
        Player p1 = Player(PlayerIdentifier.P1), p2 = Player(PlayerIdentifier.P2);
        Run("frames 1 A", "frames 1 Space", "frames 20");
        for (int i = 0; i < 120 && PlayerLoop.Running<LineRenderer>().Count < 2; i++) Run("frames 1 LeftArrow");
        Run("frames 1");
        List<List<Vector2>> halves = PlayerLoop.Running<LineRenderer>().Select(Line).ToList();
        Assert.Equal(2, halves.Count);
        AssertNear(Position(p1), halves[0][0]);
        AssertNear(Position(p2), halves[1][0]);
        Assert.InRange(Vector2.Distance(halves[0].Last(), halves[1].Last()), 0.01f, 1);
        Run("frames 40");
        Assert.Empty(PlayerLoop.Running<LineRenderer>());
        AssertLinkGoneAndFiresAgain();
    }

    [Theory]
    [InlineData("Speed", 6)]
    [InlineData("Weight", 1.5)]
    [InlineData("Stop", 0)]
    public void BonusChangesTheStepUntilItExpires(string bonus, float distance)
    {
        KeyboardGame(bonus);
        Player p1 = Player(PlayerIdentifier.P1);
        Collect(p1, 0, 4);
        UIBonusContainer shown = PlayerLoop.Running<UIBonusContainer>().Single();
        Assert.Equal(bonus, shown.bonusImage.sprite.name);
        Assert.DoesNotContain(PlayerLoop.Running<Bonus>(), b => !b.collected && Position(b) == new Vector2(0, 4));
        p1.transform.position = new Vector2(0, 2);
        Run("frames 60 D");
        AssertNear(new Vector2(distance, 2), Position(p1));
        Assert.True(float.Parse(shown.timeText.text) < 5.1f);
        Run("frames 300");
        Assert.Contains(PlayerLoop.Running<Bonus>(), b => !b.collected && Position(b) == new Vector2(0, 4));
        Run("frames 60 A");
        AssertNear(new Vector2(distance - 3, 2), Position(p1));
        Assert.Empty(PlayerLoop.Running<UIBonusContainer>());
    }

    [Fact]
    public void ImmunePlayerRefusesTheLink()
    {
        KeyboardGame("Immunity");
        Player p2 = Player(PlayerIdentifier.P2);
        Collect(p2, 0, 4);
        p2.transform.position = new Vector2(-3, 2);
        Assert.True(p2.isImmune);
        Run("frames 1 A", "frames 1 Space", "frames 60");
        AssertLinkGoneAndFiresAgain();
    }

    [Fact]
    public void LastPlayerAliveWinsAndBackGoesToTheMenu()
    {
        KeyboardGame();
        Run("frames 120 D", "frames 60");
        Assert.Equal(new[] { PlayerIdentifier.P2 }, PlayerLoop.Running<Player>().Select(p => p.id));
        Assert.Equal("P2", Find("EndPanel").GetComponent<TextMeshPro>().text);
        Run("click back", "frames 3");
        Assert.NotNull(Find("Title"));
        Run("click play", "click start", "frames 1");
        Assert.Equal(2, PlayerLoop.Running<Player>().Count);
    }

    [Fact]
    public void LobbyPanelShowsAndHidesItsObjects()
    {
        Host.Start("menu_scene");
        Run("click play");
        Assert.Null(Find("Title"));
        Assert.Null(Find("Play"));
        Run("click phones");
        Assert.NotNull(Find("PhoneDescription"));
        Assert.NotNull(Find("PlayersReady"));
        Run("click keyboard");
        Assert.Null(Find("PlayersReady"));
        Run("click back", "frames 2");
        Assert.NotNull(Find("Title"));
        Assert.NotNull(Find("Play"));
    }

    [Fact]
    public void LinkExpanderBreaksShrinksAndBends()
    {
        var expander = new LinkExpander(new Vector2(0, 0), new Vector2(4, 0));
        LinkExpander other = expander.MiddleBreak();
        Assert.Equal(new[] { new Vector2(0, 0), new Vector2(2, 0) }, expander.UpdateMiddleBroken(new Vector2(0, 0), 1, 0, 0.1f));
        Assert.Equal(new[] { new Vector2(4, 0), new Vector2(2, 0) }, other.UpdateMiddleBroken(new Vector2(4, 0), 1, 0, 0.1f));
        Assert.Equal(new[] { new Vector2(0, 0), new Vector2(0.5f, 0) }, expander.UpdateMiddleBroken(new Vector2(0, 0), 1, 0.5f, 0.1f));

        KeyboardGame();
        var linked = new LinkExpander(new Vector2(3, 2), new Vector2(-3, 2));
        Assert.Equal(new[] { new Vector2(3, 2), new Vector2(-0.5f, 0), new Vector2(-3, -2.5f) }, linked.UpdateLinked(new Vector2(3, 2), new Vector2(-3, -2.5f)));
    }

    [Fact]
    public void RemoveBonusesGivesAtMostTheTwoOldestUnexpired()
    {
        KeyboardGame();
        Player p1 = Player(PlayerIdentifier.P1);
        Bonus[] held = Enumerable.Range(0, 4).Select(i => BonusManager.Instance.InstantiateNewBonus(new Vector2(-8, -5))).ToArray();
        foreach (Bonus b in held) p1.EnqueueBonus(b);
        p1.DequeueBonus(held[0]);
        Assert.Equal(held.Skip(1).Take(2), p1.RemoveBonuses());
        Assert.Equal(held.Skip(3), p1.RemoveBonuses());
        Assert.Empty(p1.RemoveBonuses());
    }

    [Fact]
    public void PlayerAlreadyKilledIsNotKilledAgain()
    {
        KeyboardGame();
        GameObject border = Find("Border");
        GameHandler.Instance.HandlePlayerCollision(PlayerIdentifier.P1, border);
        GameHandler.Instance.HandlePlayerCollision(PlayerIdentifier.P1, border);
        Run("frames 60");
        Assert.Equal("P2", Find("EndPanel").GetComponent<TextMeshPro>().text);
        Assert.Equal(new[] { PlayerIdentifier.P2 }, PlayerLoop.Running<Player>().Select(p => p.id));
    }
}
