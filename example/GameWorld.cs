/*
 * Builds a small game world in the given language and returns its local player, whose statics the
 * plugin then reads. Build installs a fresh Localization first, because every helper here writes
 * its words into Localization.instance. It then puts the game's singletons on one object, adds
 * stations, items, recipes and hammer pieces through the helpers, and fills in what the player
 * knows. Tests call Item, Needs and Recipe again on ObjectDB.instance to add to the world.
 * GameFrame stands in for the game's per-frame input and cursor handling, which the plugin must
 * work around.
 */
using UnityEngine;

/// <summary>
/// The game's part: a small world named as in the game, so that WaitWhat.ingredients.txt groups
/// its prefabs by biome, with a local player who knows some of it.
/// </summary>
public static class GameWorld
{
    public static Player Build(string language)
    {
        // A new instance holds none of the words a previous Build added, so every world starts
        // with only its own words.
        Localization.instance = new Localization();
        Localization.instance.SetLanguage(language);
        Word("$biome_meadows", "Meadows", "Wiesen");
        Word("$biome_blackforest", "Black Forest", "Schwarzwald");

        GameObject game = new GameObject("_GameMain");
        // The ObjectDB is kept in db because every item and recipe below is registered in its
        // lists.
        ObjectDB db = game.AddComponent<ObjectDB>();
        game.AddComponent<Minimap>();
        game.AddComponent<Chat>();
        game.AddComponent<InventoryGui>();
        game.AddComponent<StoreGui>();
        game.AddComponent<TextViewer>();
        game.AddComponent<GameFrame>();

        // Station gives both a 20-unit discover range; the player's transform stays at the origin,
        // so only the workbench, 5 units away, is within range, while the forge, 100 units away,
        // is not.
        CraftingStation workbench = Station("piece_workbench", "$piece_workbench", "Workbench", "Werkbank", new Vector3(0f, 0f, 5f));
        CraftingStation forge = Station("forge", "$piece_forge", "Forge", "Schmiede", new Vector3(100f, 0f, 0f));

        ItemDrop wood = Item(db, "Wood", "$item_wood", "Wood", "Holz");
        ItemDrop stone = Item(db, "Stone", "$item_stone", "Stone", "Stein");
        ItemDrop resin = Item(db, "Resin", "$item_resin", "Resin", "Harz");
        // A second prefab under the same item name, as another mod might add one.
        ItemDrop resinLump = Item(db, "ResinLump", "$item_resin", "Resin", "Harz");
        ItemDrop honey = Item(db, "Honey", "$item_honey", "Honey", "Honig");
        ItemDrop fineWood = Item(db, "FineWood", "$item_finewood", "Fine wood", "Feines Holz");

        Recipe(db, Item(db, "Club", "$item_club", "Club", "Keule"), null, Needs(wood, 6));
        Recipe(db, Item(db, "Torch", "$item_torch", "Torch", "Fackel"), null, Needs(wood, 1), Needs(resin, 2));
        // Honey's only use is this mead base, whose token is left out of the player's known
        // recipes below.
        Recipe(db, Item(db, "MeadBaseTasty", "$item_meadbasetasty", "Tasty mead base", "Schmackhafte Met-Grundlage"), null, Needs(honey, 10));
        // The shield takes ResinLump while the torch takes Resin; both prefabs carry $item_resin,
        // so the player's one known resin token covers both.
        Recipe(db, Item(db, "ShieldWood", "$item_shield_wood", "Wood shield", "Holzschild"), forge, Needs(fineWood, 10), Needs(resinLump, 4));
        Recipe(db, Item(db, "BowFineWood", "$item_bow_finewood", "Fine wood bow", "Feinholzbogen"), forge, Needs(fineWood, 8));

        // Pieces go into the hammer's piece table, not into db.m_recipes, so they are reached only
        // through the hammer's m_buildPieces.
        PieceTable hammerPieces = new GameObject("_HammerPieceTable").AddComponent<PieceTable>();
        ItemDrop hammer = Item(db, "Hammer", "$item_hammer", "Hammer", "Hammer");
        hammer.m_itemData.m_shared.m_buildPieces = hammerPieces;
        Recipe(db, hammer, workbench, Needs(wood, 3), Needs(stone, 2));
        Piece(hammerPieces, "piece_workbench", "$piece_workbench", null, Needs(wood, 10));
        Piece(hammerPieces, "wood_wall", "$piece_woodwall", workbench, Needs(wood, 2));
        Piece(hammerPieces, "forge", "$piece_forge", workbench, Needs(stone, 4), Needs(wood, 4));
        // Piece adds no words, so the wall's token gets its words here; the workbench and forge
        // tokens already got theirs from Station.
        Word("$piece_woodwall", "Wood wall", "Holzwand");

        // The player is also stored in the static m_localPlayer, where the plugin and tests find
        // it.
        Player player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        player.m_knownMaterial.UnionWith(new[] { "$item_wood", "$item_stone", "$item_resin", "$item_honey", "$item_finewood" });
        player.m_knownStations["$piece_workbench"] = 2;
        player.m_knownStations["$piece_forge"] = 1;
        // Piece tokens sit in the same set as item tokens; the mead base is the one recipe left
        // unknown.
        player.m_knownRecipes.UnionWith(new[] { "$item_club", "$item_torch", "$item_shield_wood", "$item_bow_finewood",
            "$item_hammer", "$piece_workbench", "$piece_woodwall", "$piece_forge" });
        // Wood is the only item put in the inventory.
        player.GetInventory().GetAllItems().Add(wood.m_itemData);
        return player;
    }

    /// <summary>
    /// Every token gets exactly two entries, under the language names "English" and "German".
    /// </summary>
    private static void Word(string token, string english, string german)
    {
        Localization.instance.AddWord("English", token, english);
        Localization.instance.AddWord("German", token, german);
    }

    /// <summary>
    /// The prefab name becomes the GameObject's name and the token the shared item name, so two
    /// prefabs may share one token; m_items holds GameObjects, so callers reach the ItemDrop
    /// through GetComponent.
    /// </summary>
    public static ItemDrop Item(ObjectDB db, string prefab, string token, string english, string german)
    {
        GameObject item = new GameObject(prefab);
        ItemDrop drop = item.AddComponent<ItemDrop>();
        drop.m_itemData.m_shared.m_name = token;
        Word(token, english, german);
        db.m_items.Add(item);
        return drop;
    }

    /// <summary>
    /// The amount is stored as given, zero included.
    /// </summary>
    public static Piece.Requirement Needs(ItemDrop item, int amount) =>
        new Piece.Requirement { m_resItem = item, m_amount = amount };

    /// <summary>
    /// Recipes are appended, so one item may get several recipes, each with its own station and
    /// resources.
    /// </summary>
    public static void Recipe(ObjectDB db, ItemDrop item, CraftingStation station, params Piece.Requirement[] resources) =>
        db.m_recipes.Add(new Recipe { m_item = item, m_craftingStation = station, m_resources = resources });

    private static void Piece(PieceTable table, string prefab, string token, CraftingStation station, params Piece.Requirement[] resources)
    {
        GameObject piece = new GameObject(prefab);
        Piece component = piece.AddComponent<Piece>();
        (component.m_name, component.m_craftingStation, component.m_resources) = (token, station, resources);
        table.m_pieces.Add(piece);
    }

    /// <summary>
    /// Every station gets the same 20-unit discover range.
    /// </summary>
    private static CraftingStation Station(string prefab, string token, string english, string german, Vector3 position)
    {
        CraftingStation station = new GameObject(prefab).AddComponent<CraftingStation>();
        (station.m_name, station.m_discoverRange) = (token, 20f);
        station.transform.position = position;
        Word(token, english, german);
        return station;
    }
}

/// <summary>The game's own Update: it reads whether its input is blocked, then relocks and hides the cursor.</summary>
public class GameFrame : MonoBehaviour
{
    /// <summary>
    /// Written in Update, which RunFrame sends before OnGUI, so a change made during a frame's
    /// OnGUI shows here only after the next frame's Update.
    /// </summary>
    public static bool InputBlocked;

    private void Update()
    {
        InputBlocked = Menu.IsVisible() || TextInput.IsVisible();
        // The cursor is relocked and hidden every frame, so a free cursor at the end of a frame
        // means something unlocked it after this Update.
        ZCursor.LockState = CursorLockMode.Locked;
        ZCursor.m_visible = false;
    }
}
