using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using WaitWhat;
using Xunit;

// The plugin and the stand-ins keep static state, as the game does: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WaitWhat.Tests;

/// <summary>The example's world with the plugin loaded as BepInEx does; frames are played on demand.</summary>
internal sealed class Session : IDisposable
{
    public readonly Player Player;
    public readonly WaitWhatPlugin Plugin;

    public Session(string language = "English", Action<Player> beforeLoad = null)
    {
        Menu.m_visible = TextInput.m_visible = global::Console.m_visible = Hud.m_pieceSelectionVisible = false;
        CraftingStation.m_allStations.Clear();
        Input.Held.Clear();
        Player = GameWorld.Build(language);
        beforeLoad?.Invoke(Player);
        Plugin = new GameObject("BepInEx_Manager").AddComponent<WaitWhatPlugin>();
    }

    public KeyboardShortcut Shortcut => ((ConfigEntry<KeyboardShortcut>)Plugin.Config["General", "ToggleKey"]).Value;

    public void HoldShortcut()
    {
        Input.Held.Add(Shortcut.MainKey);
        Input.Held.UnionWith(Shortcut.Modifiers);
    }

    /// <summary>The shortcut held for one frame and released in the next; the window's lines after both.</summary>
    public IReadOnlyList<string> Press()
    {
        HoldShortcut();
        PlayerLoop.RunFrame();
        Input.Held.Clear();
        return Frame();
    }

    public IReadOnlyList<string> Frame()
    {
        PlayerLoop.RunFrame();
        return GUI.Lines;
    }

    public IReadOnlyList<string> Click(string text)
    {
        GUI.QueueClick(text);
        return Frame();
    }

    /// <summary>The lines between two lines, both left out.</summary>
    public static IEnumerable<string> Between(IReadOnlyList<string> lines, string first, string last) =>
        lines.SkipWhile(l => l != first).Skip(1).TakeWhile(l => l != last);

    public void Dispose()
    {
        // The window is closed and its closing frame passed, so that the next test starts unblocked.
        Input.Held.Clear();
        for (int i = 0; i < 2 && GUI.Lines.Count > 0; i++)
        {
            GUI.QueueKey(KeyCode.Escape);
            Frame();
        }
        Frame();
        UnityEngine.Object.Destroy(Plugin);
    }
}
