/*
 * Registers a BepInEx plugin that binds a configurable shortcut, builds the recipe window from an
 * ingredient file beside the plugin DLL, and applies this assembly's Harmony patches. Every frame,
 * Update closes the window once there is no living local player and otherwise toggles it on the
 * shortcut press. LateUpdate keeps the cursor free while the window is open, and OnGUI draws it.
 * Awake must run first, because _window and _toggleKey stay unset until then.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using UnityEngine;

namespace WaitWhat;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public class WaitWhatPlugin : BaseUnityPlugin
{
    public const string PluginGuid = "de.ixtafen.valheim.waitwhat";
    public const string PluginName = "Wait What?";
    public const string PluginVersion = "1.1.0";
    private const string IngredientFileName = "WaitWhat.ingredients.txt";

    private ConfigEntry<KeyboardShortcut> _toggleKey = null!;
    private Harmony? _harmony;
    private RecipeWindow _window = null!;

    private void Awake()
    {
        // The default shortcut is F with Left Control and Left Alt held.
        _toggleKey = Config.Bind("General", "ToggleKey",
            new KeyboardShortcut(KeyCode.F, KeyCode.LeftControl, KeyCode.LeftAlt),
            "Opens and closes the Wait What? window.");

        // The ingredient list path is resolved relative to the folder holding the plugin assembly.
        var ingredientFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Info.Location), IngredientFileName);
        _window = new RecipeWindow(ingredientFile, Logger);
        // True on any frame the shortcut is pressed, held or released.
        InputBlockPatches.ShortcutActive = () => _toggleKey.Value.IsDown() || _toggleKey.Value.IsPressed() || _toggleKey.Value.IsUp();
        _harmony = new Harmony(PluginGuid);
        _harmony.PatchAll(typeof(WaitWhatPlugin).Assembly);
    }

    private void OnDestroy() => _harmony?.UnpatchSelf();

    private void Update()
    {
        // This runs before the key check, so the window closes without a press when the player is
        // missing or dead, and that frame's press is ignored.
        if (_window.IsOpen && !CanStayOpen())
        {
            _window.Close();
            return;
        }

        if (!_toggleKey.Value.IsDown()) return;

        if (_window.IsOpen) _window.Close();
        else if (CanOpen()) _window.Open();
    }

    private void LateUpdate()
    {
        if (!_window.IsOpen) return;

        // LateUpdate follows every Update in the frame, so this unlock and show happen after
        // cursor changes made during Update.
        ZCursor.LockState = CursorLockMode.None;
        ZCursor.Show();
    }

    private void OnGUI() => _window.Draw();

    private static bool CanStayOpen() => Player.m_localPlayer && !Player.m_localPlayer.IsDead();

    /// <summary>
    /// Refuses while a menu, console, text input, map text input or focused chat is active.
    /// Otherwise it hides open inventory, store, text viewer and piece selection panels and shrinks
    /// the map, so a true result also changes the screen.
    /// </summary>
    private bool CanOpen()
    {
        if (!CanStayOpen() || !ObjectDB.instance) return false;
        if (InputBlockPatches.Unblocked(() => Menu.IsVisible() || Console.IsVisible()
                || TextInput.IsVisible() || Minimap.InTextInput())) return false;
        if (Chat.instance && Chat.instance.HasFocus()) return false;

        if (InventoryGui.IsVisible()) InventoryGui.instance.Hide();
        if (StoreGui.IsVisible()) StoreGui.instance.Hide();
        if (TextViewer.instance && TextViewer.instance.IsVisible()) TextViewer.instance.Hide();
        if (Hud.IsPieceSelectionVisible()) Hud.HidePieceSelection();
        if (Minimap.IsOpen()) Minimap.instance.SetMapMode(Minimap.MapMode.Small);

        return true;
    }
}
