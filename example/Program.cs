// Loads the plugin as BepInEx does in the game and plays the game's part from the terminal: one
// command a line, one frame each. See README.md.
using System;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using WaitWhat;

// "--lang" must be followed by a language name; without it the world is English.
int lang = Array.IndexOf(args, "--lang");
Player player = GameWorld.Build(lang >= 0 ? args[lang + 1] : "English");
WaitWhatPlugin plugin = new GameObject("BepInEx_Manager").AddComponent<WaitWhatPlugin>();
// The key is read back from the plugin's bound config entry, so "press" holds whatever shortcut
// the config holds.
KeyboardShortcut shortcut = ((ConfigEntry<KeyboardShortcut>)plugin.Config["General", "ToggleKey"]).Value;

string line;
while ((line = System.Console.ReadLine()) != null)
{
    // A pressed shortcut is released in the next frame.
    Input.Held.Clear();
    // Splits at the first space only: "click Fine wood" gives the command "click" and the text
    // "Fine wood".
    string[] words = line.Trim().Split(' ', 2);
    string text = words.Length > 1 ? words[1] : "";
    switch (words[0])
    {
        // Main key and modifiers go down together, so GetKeyDown sees the main key only in this
        // frame.
        case "press": Input.Held.Add(shortcut.MainKey); Input.Held.UnionWith(shortcut.Modifiers); break;
        case "click": GUI.QueueClick(text); break;
        case "type": GUI.QueueText(text); break;
        case "escape": GUI.QueueKey(KeyCode.Escape); break;
        case "menu": Menu.m_visible = !Menu.m_visible; break;
        case "die": player.m_dead = true; break;
        case "known": PrintKnowledge(); break;
        case "": break;
        default: System.Console.WriteLine("Commands: press, click TEXT, type TEXT, escape, menu, die, known, or an empty line."); break;
    }
    // Every line runs exactly one frame, even an empty or unknown one.
    PlayerLoop.RunFrame();
    // No recorded controls in the last repaint pass is reported as the window being closed.
    System.Console.WriteLine(GUI.Lines.Count == 0 ? "(window closed)" : "  " + string.Join("\n  ", GUI.Lines));
    System.Console.WriteLine($"-- game input blocked: {YesNo(GameFrame.InputBlocked)}, "
        + $"cursor free: {YesNo(ZCursor.LockState == CursorLockMode.None && ZCursor.m_visible)}");
}
// Destroying the plugin sends it OnDestroy before the program exits.
UnityEngine.Object.Destroy(plugin);

void PrintKnowledge()
{
    System.Console.WriteLine("Materials: " + Names(player.m_knownMaterial));
    System.Console.WriteLine("Stations: " + string.Join(", ", player.m_knownStations.Select(s => $"{Localization.instance.Localize(s.Key)} ({s.Value})")));
    System.Console.WriteLine("Recipes: " + Names(player.m_knownRecipes));
}

string Names(System.Collections.Generic.IEnumerable<string> tokens) =>
    string.Join(", ", tokens.Select(Localization.instance.Localize).OrderBy(n => n));

string YesNo(bool value) => value ? "yes" : "no";
