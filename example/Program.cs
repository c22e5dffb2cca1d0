/*
 * Runs the game from the console. Main sets the scene builder, loads scene 0, and then, for each
 * typed line, calls Run and prints the one-line summary from Describe. Run parses the whole line
 * into a frame count, keys, axes, button names and slider values, invokes the UIManager buttons,
 * and then steps the engine. Input ends on a quit request, or at end of input when ReadLine gives
 * null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: does the engine's part on the stand-in. It loads scene 0 and runs frames at 60 a
/// second on typed input, a line a frame, and after each line prints what a player would see.
/// </summary>
public static class Program
{
    /// <summary>
    /// Maps the names typed without spaces to the engine's axis names; any other name=value token
    /// is taken as a slider.
    /// </summary>
    static readonly Dictionary<string, string> axisNames = new Dictionary<string, string>
    {
        ["Horizontal"] = "Horizontal", ["Vertical"] = "Vertical", ["MouseX"] = "Mouse X", ["MouseY"] = "Mouse Y"
    };

    public static void Main()
    {
        Console.WriteLine("Type per line: keys (F Escape Space Mouse0), axes (Horizontal=1 Vertical=-1 MouseX=30 MouseY=-10),");
        Console.WriteLine("a button (StartGame ResumeGame OpenAudioSettings ...), a slider (master=0.5 sfx= music=),");
        Console.WriteLine("and a number N to run N frames (axes held, keys in the first). An empty line runs one frame.");
        Engine.sceneBuilder = Scenes.Build;
        Engine.LoadScene(0);
        Console.WriteLine(Describe());
        string line;
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
        {
            try
            {
                Run(line);
            }
            catch (Exception e) when (e is ArgumentException or FormatException or MissingMethodException)
            {
                // Nothing is printed after a failed line. Sliders are assigned while parsing, so a
                // slider value set before the bad token stays set, while the keys, axes and frames
                // of that line never run.
                Console.WriteLine("Not understood: " + e.Message);
                continue;
            }
            Console.WriteLine(Describe());
        }
    }

    static void Run(string line)
    {
        int frames = 1;
        var keys = new List<KeyCode>();
        var axes = new Dictionary<string, float>();
        var buttons = new List<string>();
        foreach (var token in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = token.IndexOf('=');
            // A bare integer sets the frame count, and the last one given wins; 0 or a negative
            // number runs no frame. It is tried before the key names, so "3" never reaches
            // Enum.TryParse.
            if (int.TryParse(token, out int n)) frames = n;
            else if (eq > 0)
            {
                string name = token.Substring(0, eq);
                // A non-numeric value such as master=x throws FormatException, which Main reports
                // as not understood.
                float value = float.Parse(token.Substring(eq + 1), CultureInfo.InvariantCulture);
                // A known axis is held for all frames of the line. Otherwise the UI field named
                // name + "Slider" is looked up, and a missing one throws ArgumentException naming
                // the token.
                if (axisNames.TryGetValue(name, out string axis)) axes[axis] = value;
                else ((Slider)Scenes.FieldOf(Scenes.ui, name + "Slider")?.GetValue(Scenes.ui)
                        ?? throw new ArgumentException(name)).value = value;
            }
            else if (Enum.TryParse(token, out KeyCode key)) keys.Add(key);
            else buttons.Add(token);
        }
        // A button is clicked before the frame, as the UI's events come in it.
        foreach (var button in buttons)
            (typeof(UIManager).GetMethod(button) ?? throw new ArgumentException(button)).Invoke(Scenes.ui, null);
        // Axes are set again every frame, while keys go in only on the first, so "F 30" presses F
        // once and then runs 30 frames.
        for (int i = 0; i < frames && !Engine.quitRequested; i++)
        {
            foreach (var axis in axes) Input.SetAxis(axis.Key, axis.Value);
            if (i == 0) keys.ForEach(Input.PressKey);
            Engine.RunFrame();
        }
    }

    static string Describe()
    {
        // Only scene 1 has the HUD and player, so that part of the summary is read only there;
        // panels and time scale are read in every scene.
        var parts = new List<string> { "scene " + Engine.sceneIndex };
        if (Engine.sceneIndex == 1)
        {
            var inv = Scenes.inventory;
            parts.Add(Scenes.seedText.text);
            parts.Add(Scenes.fpsText.text);
            // Health is read back from the bar's fill: a fill of 0.55 prints 5.5, since the 0.#
            // format keeps at most one decimal.
            parts.Add($"health {Scenes.healthBar.fillAmount * 10:0.#}/{inv.maxHealth}");
            parts.Add("keys " + Scenes.keyIcons.FindAll(k => k.activeSelf).Count);
            parts.Add("money " + Scenes.moneyText.text);
            // Without an object tagged Player, the position part is left out.
            var player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
                parts.Add($"player {player.transform.position} facing {player.transform.rotation.eulerAngles.y:0}");
            parts.Add("crosshair " + ColourName(Scenes.crosshair.color));
            if (Scenes.interactText.gameObject.activeSelf) parts.Add("\"" + Scenes.interactText.text + "\"");
        }
        // activeInHierarchy is used, so a panel whose parent is inactive is not listed even if the
        // panel itself is active.
        var open = Scenes.panels.FindAll(panel => panel.activeInHierarchy).ConvertAll(panel => panel.name);
        parts.Add("panels " + (open.Count == 0 ? "-" : string.Join(",", open)));
        // Invariant culture keeps the decimal point a dot whatever the machine's locale.
        parts.Add("time " + Time.timeScale.ToString(CultureInfo.InvariantCulture));
        return string.Join(" | ", parts);
    }

    /// <summary>
    /// Compares exactly with the four named colours; any other colour, such as one blended between
    /// them, prints as its RGBA string.
    /// </summary>
    static string ColourName(Color c) =>
        c == Color.green ? "green" : c == Color.yellow ? "yellow" : c == Color.red ? "red" : c == Color.white ? "white" : c.ToString();
}
