// Stand-in for the game's own classes (global namespace, as in the game's assembly), which can't be
// had here: only the members that the plugin calls, plus the state a host sets to play the game.
// Recipes and pieces are discovered by the rule in Player.Knows; the panels only keep their state.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Humanoid : MonoBehaviour
{
    private readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;
}

public class Player : Humanoid
{
    public enum RequirementMode { IsKnown }

    public static Player m_localPlayer;
    public HashSet<string> m_knownRecipes = new HashSet<string>();
    public HashSet<string> m_knownMaterial = new HashSet<string>();
    /// <summary>Station name -> level.</summary>
    public Dictionary<string, int> m_knownStations = new Dictionary<string, int>();
    public bool m_dead;

    public bool IsDead() => m_dead;

    /// <summary>
    /// The discover, qualityLevel and amount arguments are ignored in this stub, which always
    /// applies the known-material and station rule in Knows; in the game, discover chooses between
    /// checking known materials and checking carried item counts for the given quality and amount.
    /// </summary>
    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel, int amount) =>
        Knows(recipe.m_resources, recipe.m_craftingStation);

    public bool HaveRequirements(Piece piece, RequirementMode mode) => Knows(piece.m_resources, piece.m_craftingStation);

    /// <summary>
    /// Both of these methods do nothing in this stub; the game's UpdateAvailablePiecesList rebuilds
    /// the player's buildable pieces from their current knowledge.
    /// </summary>
    public void UpdateAvailablePiecesList() { }
    public void UpdateEvents() { }

    /// <summary>
    /// Discovered when the player knows the material of every requirement that takes an item (an
    /// amount above 0, not upgrade-only) and the crafting station, where there is one.
    /// </summary>
    private bool Knows(Piece.Requirement[] resources, CraftingStation station) =>
        resources.All(r => !r.m_resItem || r.m_amount <= 0 || r.m_upgraderResource
                || m_knownMaterial.Contains(r.m_resItem.m_itemData.m_shared.m_name))
            && (!station || m_knownStations.ContainsKey(station.m_name));
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public Sprite GetIcon() => m_shared.m_icons.FirstOrDefault();

        public class SharedData
        {
            public string m_name;
            public Sprite[] m_icons = new Sprite[0];
            public PieceTable m_buildPieces;
        }
    }
}

public class Recipe : Object
{
    public ItemDrop m_item;
    public Piece.Requirement[] m_resources;
    public CraftingStation m_craftingStation;
}

public class Piece : MonoBehaviour
{
    public string m_name;
    public Sprite m_icon;
    public Requirement[] m_resources;
    public CraftingStation m_craftingStation;

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount;
        public bool m_upgraderResource;
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class CraftingStation : MonoBehaviour
{
    public static List<CraftingStation> m_allStations = new List<CraftingStation>();
    public string m_name;
    public Sprite m_icon;
    public float m_discoverRange;

    private void Awake() => m_allStations.Add(this);
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<GameObject> m_items = new List<GameObject>();

    private void Awake() => instance = this;
}

/// <summary>Answers from a table that the host fills, in the language the host selects.</summary>
public class Localization
{
    public static Localization instance = new Localization();
    private readonly Dictionary<(string, string), string> m_words = new Dictionary<(string, string), string>();
    private string m_language = "English";

    public void AddWord(string language, string token, string text) => m_words[(language, token)] = text;
    public void SetLanguage(string language) => m_language = language;
    public string GetSelectedLanguage() => m_language;

    /// <summary>A token without a text in the selected language shows as "[token]".</summary>
    public string Localize(string token) =>
        m_words.TryGetValue((m_language, token), out string text) ? text
            : token.StartsWith("$") ? "[" + token.Substring(1) + "]" : token;
}

public static class Menu
{
    public static bool m_visible;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsVisible() => m_visible;
}

public static class TextInput
{
    public static bool m_visible;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsVisible() => m_visible;
}

public static class Console
{
    public static bool m_visible;

    public static bool IsVisible() => m_visible;
}

public static class Hud
{
    public static bool m_pieceSelectionVisible;

    public static bool IsPieceSelectionVisible() => m_pieceSelectionVisible;
    public static void HidePieceSelection() => m_pieceSelectionVisible = false;
}

public static class ZCursor
{
    public static bool m_visible;

    public static CursorLockMode LockState { get; set; }

    public static void Show() => m_visible = true;
}

public class Minimap : MonoBehaviour
{
    public enum MapMode { None, Small, Large }

    public static Minimap instance;
    public MapMode m_mode = MapMode.Small;
    public bool m_inTextInput;

    private void Awake() => instance = this;

    public static bool IsOpen() => instance && instance.m_mode == MapMode.Large;
    public static bool InTextInput() => instance && instance.m_inTextInput;
    public void SetMapMode(MapMode mode) => m_mode = mode;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_hasFocus;

    private void Awake() => instance = this;

    public bool HasFocus() => m_hasFocus;
}

/// <summary>A game panel that the host shows by setting m_visible.</summary>
public class Panel : MonoBehaviour
{
    public bool m_visible;

    public void Hide() => m_visible = false;
}

public class InventoryGui : Panel
{
    public static InventoryGui instance;

    private void Awake() => instance = this;

    public static bool IsVisible() => instance && instance.m_visible;
}

public class StoreGui : Panel
{
    public static StoreGui instance;

    private void Awake() => instance = this;

    public static bool IsVisible() => instance && instance.m_visible;
}

public class TextViewer : Panel
{
    public static TextViewer instance;

    private void Awake() => instance = this;

    public bool IsVisible() => m_visible;
}
