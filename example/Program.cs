/*
 * Drives the game from standard input. Main takes a scene name and an optional discovery address
 * from its arguments, registers the scene builders, loads that scene and runs one frame, then
 * handles each input line as a command until input ends. Commands hold keys, set stick axes and
 * press buttons over a run of frames, call named buttons, fill the current input field or print
 * the running objects. Each frame is run with a fixed step of 1/60 second.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

/// <summary>
/// Plays the engine's part: loads the scenes, runs the frames and feeds the input read from standard input.
/// </summary>
public static class Host
{
    /// <summary>
    /// Named actions for the click command; each scene builder clears and refills it, so only the
    /// current scene's buttons answer.
    /// </summary>
    public static readonly Dictionary<string, Action> buttons = new Dictionary<string, Action>();
    public static InputField inputField;
    /// <summary>
    /// Only Main turns this on; Start and Run called from elsewhere leave it false, so frames then
    /// run back to back without sleeping.
    /// </summary>
    public static bool realTime;

    public static void Main(string[] args)
    {
        realTime = true;
        Scenes.discoveryAddress = args.Length > 1 ? args[1] : null;
        Start(args[0]);
        string line;
        while ((line = Console.ReadLine()) != null) Run(line);
    }

    public static void Start(string scene)
    {
        Scenes.Register();
        SceneManager.LoadScene(scene);
        Frame();
    }

    public static void Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        switch (words[0])
        {
            case "frames":
                var keys = new List<KeyCode>();
                var axes = new List<string>();
                var presses = new List<string>();
                // Words after the count: NAME=VALUE sets an axis, a KeyCode name is held, anything
                // else is a button press. For "frames 30 Horizontal=-1 Space fire", Horizontal
                // stays -1 and Space is held for 30 frames, while fire is down in the first frame
                // only.
                foreach (string word in words.Skip(2))
                {
                    string[] axis = word.Split('=');
                    if (axis.Length == 2)
                    {
                        CrossPlatformInputManager.SetAxis(axis[0], float.Parse(axis[1], CultureInfo.InvariantCulture));
                        axes.Add(axis[0]);
                    }
                    else if (Enum.TryParse(word, out KeyCode key)) keys.Add(key);
                    else presses.Add(word);
                }
                for (int i = int.Parse(words[1]); i > 0; i--)
                {
                    // Passing the same set every frame makes GetKeyDown true only in the first
                    // frame, because the input stub marks as down only keys not held before.
                    Input.SetKeys(keys);
                    if (presses.Count > 0) presses.ForEach(CrossPlatformInputManager.SetButtonDown);
                    // Cleared after the first frame so each press is sent once, not once per
                    // frame.
                    presses.Clear();
                    Frame();
                }
                Input.SetKeys(new KeyCode[0]);
                axes.ForEach(axis => CrossPlatformInputManager.SetAxis(axis, 0));
                break;
            case "click":
                if (buttons.TryGetValue(words[1], out Action click)) click();
                else Console.WriteLine("No button " + words[1]);
                Frame();
                break;
            case "type":
                // Takes the raw line after the first space, so the text keeps its inner spaces; no
                // frame runs until the next command.
                inputField.text = line.Substring(line.IndexOf(' ') + 1);
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine("Commands: frames N [INPUT...], click NAME, type TEXT, show");
                break;
        }
    }

    private static void Frame()
    {
        var clock = Stopwatch.StartNew();
        PlayerLoop.RunFrame(1 / 60f);
        // 1000 / 60 is integer division, 16 ms: a frame that took 5 ms sleeps 11, and one over 16
        // ms doesn't sleep.
        int left = 1000 / 60 - (int)clock.ElapsedMilliseconds;
        if (realTime && left > 0) Thread.Sleep(left);
    }

    // Each running object: its name, position, and the sprite, text or line it shows.
    public static void Show()
    {
        foreach (GameObject go in Running())
        {
            string shown = go.name + " " + go.transform.position;
            var sprite = go.GetComponent<SpriteRenderer>();
            if (sprite != null && sprite.sprite != null) shown += " sprite " + sprite.sprite.name;
            if (go.GetComponent<Rigidbody2D>() != null) shown += " facing " + go.transform.up;
            // The first non-null text among Text, TextMeshPro and InputField, in that order.
            string text = go.GetComponent<Text>()?.text ?? go.GetComponent<TextMeshPro>()?.text ?? go.GetComponent<InputField>()?.text;
            if (text != null) shown += " \"" + text.Replace(Environment.NewLine, "|") + "\"";
            var line = go.GetComponent<LineRenderer>();
            for (int i = 0; line != null && i < line.positionCount; i++) shown += (i == 0 ? " line " : " ") + line.GetPosition(i);
            Console.WriteLine(shown);
        }
    }

    public static List<GameObject> Running()
    {
        return PlayerLoop.Running<Transform>().Select(t => t.gameObject).ToList();
    }
}
