/*
 * Plays each of the plugin's jobs through whole frames and checks the control lines that the GUI
 * recorded in the last repaint pass. Each test opens a Session, optionally with a language or an
 * action on the Player, and disposes of it so the next test starts anew. Press, Click and Frame
 * each run a frame and return its lines, with an empty result meaning the window is closed;
 * HoldShortcut keeps the keys down. The world is the one GameWorld builds, so the counts below
 * follow from its items, recipes and what its player knows.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace WaitWhat.Tests;

/// <summary>One test a job of the plugin, played in frames as the game plays them.</summary>
public class JobTests
{
    /// <summary>
    /// Meadows selects Wood, Resin, ResinLump and Stone, plus the Workbench that Wood needs;
    /// together they lose Club, Forge, Hammer, Torch, Wood wall, Workbench and Wood shield, so
    /// seven recipes.
    /// </summary>
    private const string MeadowsSelection = "Selected 4 ingredients and 1 crafting station -> forget 7 known recipes";

    [Fact]
    public void Load_BindsTheShortcutAndPatchesTheInputChecksUntilDestroyed()
    {
        using Session game = new Session();
        // The default shortcut is Ctrl+Alt+F.
        Assert.Equal(KeyCode.F, game.Shortcut.MainKey);
        Assert.Equal(new[] { KeyCode.LeftControl, KeyCode.LeftAlt }, game.Shortcut.Modifiers);

        // While the shortcut is held, the patched Menu check reports the game's input as blocked;
        // once the plugin is destroyed, the check follows only m_visible again.
        game.HoldShortcut();
        Assert.True(Menu.IsVisible());
        UnityEngine.Object.Destroy(game.Plugin);
        Assert.False(Menu.IsVisible());
    }

    [Fact]
    public void Toggle_OpensAndClosesOnlyWhereTheGameLetsIt()
    {
        using (Session game = new Session())
        {
            // Opening must close every game window and shrink the large map to the small one; a
            // second press closes the plugin's window again.
            InventoryGui.instance.m_visible = StoreGui.instance.m_visible = TextViewer.instance.m_visible = true;
            Hud.m_pieceSelectionVisible = true;
            Minimap.instance.m_mode = Minimap.MapMode.Large;
            Assert.Equal("Wait what?", game.Press()[0]);
            Assert.False(InventoryGui.IsVisible() || StoreGui.IsVisible() || TextViewer.instance.IsVisible() || Hud.IsPieceSelectionVisible());
            Assert.Equal(Minimap.MapMode.Small, Minimap.instance.m_mode);
            Assert.Empty(game.Press());

            game.Press();
            // A player who dies while the window is open has it closed in the next frame.
            game.Player.m_dead = true;
            Assert.Empty(game.Frame());
        }

        foreach (Action<Player> blocker in new Action<Player>[]
        {
            p => Menu.m_visible = true, p => global::Console.m_visible = true, p => TextInput.m_visible = true,
            p => Minimap.instance.m_inTextInput = true, p => Chat.instance.m_hasFocus = true,
            p => p.m_dead = true, p => Player.m_localPlayer = null,
        })
        {
            using Session game = new Session(beforeLoad: blocker);
            // Each blocker is set before the plugin loads, and any one of them keeps the shortcut
            // from opening the window.
            Assert.Empty(game.Press());
        }
    }

    [Fact]
    public void InputBlocking_HoldsWhileOpenInTheClosingFrameAndWhileTheShortcutIsHeld()
    {
        using Session game = new Session();
        BlockProbe probe = new GameObject("probe").AddComponent<BlockProbe>();
        Assert.False(Menu.IsVisible() || TextInput.IsVisible());
        Menu.m_visible = true;
        Assert.True(Menu.IsVisible());
        Menu.m_visible = false;

        // Input is already blocked while the keys are held, before any frame has opened the
        // window, so the game never sees the shortcut.
        game.HoldShortcut();
        Assert.True(Menu.IsVisible() && TextInput.IsVisible());
        game.Press();
        Assert.True(Menu.IsVisible() && TextInput.IsVisible());

        // The probe is added after the plugin, so its OnGUI runs later in the same pass and must
        // still see input blocked in the frame that closes the window; only the next frame is
        // free.
        game.Click("Close");
        Assert.True(probe.Blocked);
        game.Frame();
        Assert.False(probe.Blocked || Menu.IsVisible() || TextInput.IsVisible());
    }

    [Fact]
    public void Cursor_IsFreeAndShownWhileOpen()
    {
        using Session game = new Session();
        // The first frame lets GameFrame lock the cursor; opening the window must leave it free
        // and shown.
        game.Frame();
        Assert.Equal(CursorLockMode.Locked, ZCursor.LockState);
        game.Press();
        Assert.Equal(CursorLockMode.None, ZCursor.LockState);
        Assert.True(ZCursor.m_visible);
    }

    [Fact]
    public void View_ListsBiomesStationsAndIngredientsFiltersThemAndCloses()
    {
        using (Session game = new Session())
        {
            var lines = game.Press();
            Assert.Equal(new[] { "[ ] Meadows (4)", "[ ] Black Forest (2)" },
                Session.Between(lines, "Forget all from biome", "Forget all with crafting station"));
            Assert.Equal(new[] { "[ ] Forge", "[ ] Workbench" },
                Session.Between(lines, "Forget all with crafting station", "Forget all with ingredient"));
            // Ingredients are sorted by display name; the two resin prefabs share a name and so
            // show their prefab names, and Honey is disabled because the only recipe using it is
            // unknown.
            Assert.Equal(new[] { "[ ] Fine wood", "[ ] Honey (disabled)", "[ ] Resin (Resin)", "[ ] Resin (ResinLump)", "[ ] Stone", "[ ] Wood" },
                Session.Between(lines, Texts.SharedIngredientKnowledge, "Selected 0 ingredients -> forget 0 known recipes with these ingredients"));
            Assert.Contains("Search ingredients", lines);
            Assert.Contains("<Preview selection> (disabled)", lines);

            // The search is trimmed and case-insensitive: " RESIN " keeps exactly the two resin
            // entries and hides the placeholder.
            GUI.QueueText(" RESIN ");
            lines = game.Frame();
            Assert.DoesNotContain("Search ingredients", lines);
            Assert.Equal(new[] { "[ ] Resin (Resin)", "[ ] Resin (ResinLump)" }, lines.Where(l => l.StartsWith("[ ] Res")));
            Assert.DoesNotContain("[ ] Wood", lines);
            GUI.QueueText("dragon");
            Assert.Contains("No matching ingredients.", game.Frame());

            // Both Escape and the Close button close the window.
            GUI.QueueKey(KeyCode.Escape);
            Assert.Empty(game.Frame());
            game.Press();
            Assert.Empty(game.Click("Close"));
        }

        // A player with no known materials gets all three empty-state messages and no
        // shared-knowledge note.
        using (Session game = new Session(beforeLoad: p => p.m_knownMaterial.Clear()))
        {
            var lines = game.Press();
            Assert.Contains("No known ingredients assigned to a biome.", lines);
            Assert.Contains("No known crafting stations used by discoverable recipes.", lines);
            Assert.Contains("This character knows no ingredients.", lines);
            Assert.DoesNotContain(Texts.SharedIngredientKnowledge, lines);
        }
    }

    [Fact]
    public void Selection_CoversSelectAllBiomesAndHandPicks()
    {
        using Session game = new Session();
        game.Press();
        // Selecting all takes five ingredients (Honey stays disabled) and both stations, losing
        // all eight known recipes; the biome toggles then show checked and locked.
        var lines = game.Click("Forget all known recipes");
        Assert.Contains("Selected 5 ingredients and 2 crafting stations -> forget 8 known recipes", lines);
        Assert.Contains("[x] Meadows (4) (disabled)", lines);
        Assert.Contains("[ ] Honey (disabled)", lines);
        game.Click("Forget all known recipes");

        lines = game.Click("Meadows");
        Assert.Contains(MeadowsSelection, lines);
        Assert.Contains("[x] Workbench (disabled)", lines);
        Assert.Contains("[x] Wood (disabled)", lines);
        game.Click("Meadows");

        // Workbench loses Forge, Hammer and Wood wall, and Fine wood loses Wood shield and Fine
        // wood bow, so five recipes.
        game.Click("Workbench");
        lines = game.Click("Fine wood");
        Assert.Contains("Selected 1 ingredient and 1 crafting station -> forget 5 known recipes", lines);
        Assert.Contains("<Preview selection>", lines);
        // Clicking the disabled Honey changes neither its toggle nor the counts.
        lines = game.Click("Honey");
        Assert.Contains("[ ] Honey (disabled)", lines);
        Assert.Contains("Selected 1 ingredient and 1 crafting station -> forget 5 known recipes", lines);
    }

    [Fact]
    public void Preview_ListsTheRelearnedFirstAndReturnsToTheList()
    {
        using Session game = new Session();
        game.Press();
        game.Click("Meadows");
        // What would be relearned at once comes first, then one header per station or ingredient
        // with the recipes it loses; the Workbench is nearby and Wood is in the inventory.
        var lines = game.Click("Preview");
        Assert.Equal(new[]
        {
            "Crafting station nearby, would be instantly relearned: Workbench",
            "In inventory, would be instantly relearned: Wood",
            "Workbench (via Meadows) (nearby):", "Forge", "Hammer", "Wood wall",
            "Wood (via Meadows) (in inventory):", "Club", "Forge", "Hammer", "Torch", "Wood wall", "Workbench",
            "Resin (Resin) (via Meadows):", "Torch", "Wood shield",
            "Resin (ResinLump):", "Torch", "Wood shield",
            "Stone (via Meadows):", "Forge", "Hammer",
        }, Session.Between(lines, Texts.SharedIngredientKnowledge, Texts.Relearn));
        Assert.Contains("Forget 4 ingredients, 1 crafting station and 7 recipes?", lines);

        // Back and Escape both return from the preview to the list with the selection kept.
        Assert.Contains(MeadowsSelection, game.Click("Back"));
        game.Click("Preview");
        GUI.QueueKey(KeyCode.Escape);
        Assert.Contains(MeadowsSelection, game.Frame());
    }

    [Fact]
    public void Forget_RemovesTheSelectionAndThePreviewedRecipes()
    {
        using Session game = new Session();
        var recipesBefore = game.Player.m_knownRecipes.ToList();
        game.Press();
        game.Click("Meadows");
        var preview = game.Click("Preview");
        var lines = game.Click("Forget 7 recipes");

        // Fine wood and Honey stay known; the Workbench is forgotten while the Forge keeps its
        // value of 1.
        Assert.Equal(new[] { "$item_finewood", "$item_honey" }, game.Player.m_knownMaterial.OrderBy(k => k));
        Assert.Equal(new[] { "$piece_forge" }, game.Player.m_knownStations.Keys);
        Assert.Equal(1, game.Player.m_knownStations["$piece_forge"]);
        var previewed = recipesBefore.Where(k => preview.Contains(Localization.instance.Localize(k)));
        // The recipes still known are exactly those whose names the preview did not list.
        Assert.Equal(recipesBefore.Except(previewed).OrderBy(k => k), game.Player.m_knownRecipes.OrderBy(k => k));
        Assert.Equal(new[] { "[ ] Black Forest (2)" },
            Session.Between(lines, "Forget all from biome", "Forget all with crafting station"));
        Assert.Equal(new[] { "[ ] Forge" },
            Session.Between(lines, "Forget all with crafting station", "Forget all with ingredient"));
    }

    [Fact]
    public void Language_FollowsTheGameAndFallsBackToTheFileName()
    {
        using Session game = new Session("German", p =>
        {
            ObjectDB db = ObjectDB.instance;
            ItemDrop guck = GameWorld.Item(db, "Guck", "$item_guck", "Guck", "Glibber");
            GameWorld.Recipe(db, GameWorld.Item(db, "Tankard", "$item_tankard", "Tankard", "Krug"), null, GameWorld.Needs(guck, 1));
            p.m_knownMaterial.Add("$item_guck");
            p.m_knownRecipes.Add("$item_tankard");
        });
        var lines = game.Press();
        // Swamp comes from the added Guck and has no German word, so it appears as the file spells
        // it.
        Assert.Equal(new[] { "[ ] Wiesen (4)", "[ ] Schwarzwald (2)", "[ ] Swamp (1)" },
            Session.Between(lines, "Alles aus Biom vergessen", "Alles mit Handwerksstation vergessen"));
        Assert.Contains("[ ] Holz", lines);
        Assert.Contains("<Schließen>", lines);
    }

    /// <summary>The game's part reading its input state after the plugin's OnGUI.</summary>
    private sealed class BlockProbe : MonoBehaviour
    {
        public bool Blocked;

        /// <summary>
        /// Reads the input flags during its own OnGUI, after the plugin's OnGUI in the same pass.
        /// </summary>
        private void OnGUI() => Blocked = Menu.IsVisible() || TextInput.IsVisible();
    }
}
