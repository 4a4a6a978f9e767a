/*
 * Draws a centred IMGUI window where the player picks biomes, crafting stations and ingredients to
 * forget, and shows which known recipes would be lost. Open loads the biome file, clears the
 * selection and collects entries through Refresh. Every change to a toggle calls UpdateSelection,
 * which rebuilds the biome-derived key sets, the affected lists and the lost-recipe list from the
 * shared selection sets. Draw is meant to run from an OnGUI callback each frame, and _confirming
 * switches DrawWindow between the selection view and the confirm view. BuildPreview fills the
 * confirm view once, when it opens, and Forget runs only from the confirm view's button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;


namespace WaitWhat;


internal sealed class RecipeWindow
{
    /// <summary>
    /// Passed to GUILayout.Window, which uses it to recognise the same window on each frame.
    /// </summary>
    private const int WindowId = 358935;
    /// <summary>
    /// Screen height that the fixed Width and Height are laid out for. Draw scales everything by
    /// the screen height divided by this value.
    /// </summary>
    private const float ReferenceHeight = 1080f;
    private const float Width = 620f;
    private const float Height = 700f;
    private const float TitleGap = 18f;
    private const float IconSize = 24f;
    private const float IngredientGap = 18f;


    private readonly string _ingredientFile;
    private readonly ManualLogSource _logger;

    /// <summary>
    /// Reloaded on each Open, so changes to the file show up the next time the window opens.
    /// </summary>
    private IngredientBiomeFile _biomes;
    private List<KnownIngredient> _ingredients = new();
    private List<KnownStation> _stations = new();
    /// <summary>
    /// Keys ticked by hand, kept apart for ingredients and stations because the two kinds may share
    /// key strings.
    /// </summary>
    private readonly HashSet<string> _selectedKeys = new();
    private readonly HashSet<string> _selectedStationKeys = new();
    private readonly HashSet<string> _selectedBiomes = new();
    /// <summary>
    /// Filled only by UpdateSelection from _selectedBiomes. The other code only reads these two
    /// sets.
    /// </summary>
    private readonly HashSet<string> _biomeSelectedKeys = new();
    private readonly HashSet<string> _biomeSelectedStationKeys = new();
    /// <summary>
    /// When set, this overrides both biome and manual selection.
    /// </summary>
    private bool _selectAll;
    private string _search = "";
    private Vector2 _scroll;

    private List<KnownIngredient> _affected = new();
    private List<KnownStation> _affectedStations = new();
    private List<LostRecipe> _lost = new();
    /// <summary>
    /// A snapshot built by BuildPreview. It is not refreshed while the confirm view stays open.
    /// </summary>
    private List<PreviewRow> _preview = new();
    private bool _confirming;
    private Vector2 _confirmScroll;
    /// <summary>
    /// Null when no entry matches, and DrawConfirm then leaves that line out.
    /// </summary>
    private string _carriedSummary;
    private string _inRangeSummary;

    /// <summary>
    /// Built once by EnsureStyles on the first Draw. A null _window means the styles are not built
    /// yet.
    /// </summary>
    private GUIStyle _window, _label, _header, _toggle, _headerToggle, _button, _textField, _placeholder;
    private Texture2D _background;


    public bool IsOpen { get; private set; }


    public RecipeWindow(string ingredientFile, ManualLogSource logger)
    {
        _ingredientFile = ingredientFile;
        _logger = logger;
    }


    /// <summary>
    /// The biomes must load before Refresh, because collecting entries reads _biomes.
    /// </summary>
    public void Open()
    {
        _biomes = IngredientBiomeFile.Load(_ingredientFile, _logger);
        ClearSelection();
        _search = "";
        _scroll = Vector2.zero;
        _confirming = false;
        Refresh();
        IsOpen = true;
        InputBlockPatches.SetOpen(true);
    }


    /// <summary>
    /// Leaves the selection as it is. The next Open clears it.
    /// </summary>
    public void Close()
    {
        IsOpen = false;
        _confirming = false;
        InputBlockPatches.SetOpen(false);
    }


    /// <summary>
    /// Leaves the biome-derived sets alone. Callers follow this with Refresh, which rebuilds those
    /// sets through UpdateSelection.
    /// </summary>
    private void ClearSelection()
    {
        _selectedKeys.Clear();
        _selectedStationKeys.Clear();
        _selectedBiomes.Clear();
        _selectAll = false;
    }


    private void Refresh()
    {
        _ingredients = Knowledge.CollectIngredients(Player.m_localPlayer, _biomes);
        _stations = Knowledge.CollectStations(Player.m_localPlayer, _biomes);
        UpdateSelection();
    }


    /// <summary>
    /// Entries with no known uses are never selected. When Select All is on, IsBiomeSelected is
    /// true even for entries with a null biome, so every entry with known uses is added.
    /// </summary>
    private void UpdateSelection()
    {
        _biomeSelectedKeys.Clear();
        foreach (var ingredient in _ingredients)
            if (ingredient.HasKnownUses && IsBiomeSelected(ingredient.Biome))
                _biomeSelectedKeys.Add(ingredient.Key);

        _biomeSelectedStationKeys.Clear();
        foreach (var station in _stations)
            if (station.HasKnownUses && IsBiomeSelected(station.Biome))
                _biomeSelectedStationKeys.Add(station.Key);

        _affected = _ingredients.Where(IsSelected).ToList();
        _affectedStations = _stations.Where(IsSelected).ToList();
        // The lost recipes are always worked out from the current selection, so the counts shown
        // match what Forget would remove.
        _lost = Knowledge.RecipesLostWithout(Player.m_localPlayer, IngredientKeys(), StationKeys());
    }


    /// <summary>
    /// Distinct drops repeated keys, since several ingredient entries may carry the same key.
    /// </summary>
    private List<string> IngredientKeys() => _affected.Select(i => i.Key).Distinct().ToList();


    private List<string> StationKeys() => _affectedStations.Select(s => s.Key).ToList();


    /// <summary>
    /// An ingredient with known uses whose biome is unticked but whose key is in _selectedKeys
    /// counts as selected through the manual branch.
    /// </summary>
    private bool IsSelected(KnownEntry entry) => entry.HasKnownUses && (IsSelectedByBiome(entry) || ManualSelection(entry).Contains(entry.Key));


    /// <summary>
    /// The entry's runtime type picks which biome-derived set to check.
    /// </summary>
    private bool IsSelectedByBiome(KnownEntry entry) => _selectAll || (entry is KnownStation ? _biomeSelectedStationKeys : _biomeSelectedKeys).Contains(entry.Key);


    private HashSet<string> ManualSelection(KnownEntry entry) => entry is KnownStation ? _selectedStationKeys : _selectedKeys;


    /// <summary>
    /// An entry with no biome can only be picked up by Select All, never by a biome toggle.
    /// </summary>
    private bool IsBiomeSelected(string biome) => _selectAll || (biome != null && _selectedBiomes.Contains(biome));


    public void Draw()
    {
        if (!IsOpen)
            return;

        EnsureStyles();

        // The first Escape backs out of the confirm view and the second closes the window. Use()
        // stops the key from reaching other GUI code.
        if (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Escape)
        {
            Event.current.Use();
            if (_confirming)
                _confirming = false;
            else
            {
                Close();
                return;
            }
        }

        // Example: a 2160-pixel screen gives a scale of 2. A 480-pixel screen would give about
        // 0.44, so it is clamped to 0.5.
        float scale = Mathf.Max(0.5f, Screen.height / ReferenceHeight);
        var oldMatrix = GUI.matrix;
        GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));

        // The screen size is divided by the scale, so the rect is centred in scaled coordinates.
        // At 1920x1080 this gives x=650 and y=190.
        var rect = new Rect(Screen.width / scale / 2f - Width / 2f, Screen.height / scale / 2f - Height / 2f, Width, Height);
        GUILayout.Window(WindowId, rect, DrawWindow, "Wait what?", _window);

        // Restores the matrix so later OnGUI drawing is not scaled.
        GUI.matrix = oldMatrix;
    }


    private void DrawWindow(int id)
    {
        GUILayout.Space(TitleGap);

        if (_confirming)
        {
            DrawConfirm();
            return;
        }

        // Toggle returns the displayed state. The field only changes when that state differs, and
        // the derived sets are rebuilt then.
        bool selectAll = GUILayout.Toggle(_selectAll, " " + Texts.ForgetAll, _headerToggle);
        if (selectAll != _selectAll)
        {
            _selectAll = !_selectAll;
            UpdateSelection();
        }

        GUILayout.Space(8f);
        GUILayout.Label(Texts.Intro, _label);

        GUILayout.Space(8f);
        GUILayout.Label(Texts.Biomes, _header);
        DrawBiomes();

        GUILayout.Space(8f);
        GUILayout.Label(Texts.Stations, _header);
        DrawStations();

        GUILayout.Space(8f);
        GUILayout.Label(Texts.Ingredients, _header);
        _search = GUILayout.TextField(_search, _textField);
        // The placeholder is drawn over the text field's own rect, with a style that has no
        // background, so the hint appears inside the empty field.
        if (_search.Length == 0)
            GUI.Label(GUILayoutUtility.GetLastRect(), Texts.SearchPlaceholder, _placeholder);

        if (_ingredients.Any(i => i.SharesKnowledge))
            GUILayout.Label(Texts.SharedIngredientKnowledge, _label);

        DrawIngredientList();

        GUILayout.Space(8f);
        GUILayout.Label(Texts.Selection(_affected.Count, _affectedStations.Count, _lost.Count), _label);

        GUILayout.BeginHorizontal();

        // Preview stays disabled while nothing is selected. GUI.enabled is reset afterwards so the
        // Close button still works.
        GUI.enabled = _affected.Count + _affectedStations.Count > 0;
        if (GUILayout.Button(Texts.PreviewSelection, _button))
        {
            BuildPreview();
            _confirmScroll = Vector2.zero;
            _confirming = true;
        }
        GUI.enabled = true;

        GUILayout.FlexibleSpace();

        if (GUILayout.Button(Texts.Close, _button))
            Close();

        GUILayout.EndHorizontal();
    }


    private void DrawBiomes()
    {
        // Counts the entries with known uses in each biome. These counts label the toggles and
        // decide which biomes appear.
        var biomeEntries = _ingredients.Cast<KnownEntry>()
            .Concat(_stations)
            .Where(e => e.Biome != null && e.HasKnownUses)
            .GroupBy(e => e.Biome)
            .ToDictionary(g => g.Key, g => g.Count());

        // Keeps the order of the biome file and hides biomes that have nothing to forget.
        var shown = _biomes.Biomes.Where(biomeEntries.ContainsKey).ToList();
        if (shown.Count == 0)
        {
            GUILayout.Label(Texts.NoBiomeIngredients, _label);
            return;
        }

        // Three columns over the padded width, each (620-40)/3 ≈ 193 units wide.
        const float columnWidth = (Width - 40f) / 3f;
        for (int i = 0; i < shown.Count; i += 3)
        {
            GUILayout.BeginHorizontal();
            foreach (var biome in shown.Skip(i).Take(3))
            {
                bool was = IsBiomeSelected(biome);
                GUI.enabled = !_selectAll;
                bool now = GUILayout.Toggle(was, $" {Texts.Biome(biome)} ({biomeEntries[biome]})", _toggle, GUILayout.Width(columnWidth));
                GUI.enabled = true;

                // The toggle is disabled under Select All. The extra check also ignores any change
                // that still comes through while it is on.
                if (now != was && !_selectAll)
                {
                    if (was) _selectedBiomes.Remove(biome); else _selectedBiomes.Add(biome);
                    UpdateSelection();
                }
            }
            GUILayout.EndHorizontal();
        }
    }


    private void DrawStations()
    {
        if (_stations.Count == 0)
        {
            GUILayout.Label(Texts.NoStations, _label);
            return;
        }

        // Two columns, each (620-40)/2 = 290 units wide.
        const float columnWidth = (Width - 40f) / 2f;
        for (int i = 0; i < _stations.Count; i += 2)
        {
            GUILayout.BeginHorizontal();
            foreach (var station in _stations.Skip(i).Take(2))
                DrawEntryToggle(station, GUILayout.Width(columnWidth));
            GUILayout.EndHorizontal();
        }
    }


    private void DrawEntryToggle(KnownEntry entry, params GUILayoutOption[] options)
    {
        bool was = IsSelected(entry);
        // The toggle is locked when a biome or Select All already covers the entry, or when the
        // entry has no uses. A key ticked by hand stays in its set while locked, so it comes back
        // selected once its biome is unticked.
        bool byBiome = IsSelectedByBiome(entry) || !entry.HasKnownUses;
        GUI.enabled = !byBiome;
        bool now = GUILayout.Toggle(was, " " + entry.DisplayName, _toggle, options);
        if (now != was && !byBiome)
        {
            if (was)
                ManualSelection(entry).Remove(entry.Key);
            else
                ManualSelection(entry).Add(entry.Key);
            UpdateSelection();
        }
        GUI.enabled = true;
    }


    private void DrawIngredientList()
    {
        // Trimmed and lowercased once per frame, then handed to each entry's Matches.
        string filter = _search.Trim().ToLowerInvariant();
        _scroll = GUILayout.BeginScrollView(_scroll, GUILayout.ExpandHeight(true));
        int shown = 0;
        foreach (var ingredient in _ingredients)
        {
            if (!ingredient.Matches(filter))
                continue;
            shown++;
            DrawEntryToggle(ingredient);
        }
        if (shown == 0)
            GUILayout.Label(_ingredients.Count == 0 ? Texts.NoIngredients : Texts.NoMatches, _label);
        GUILayout.EndScrollView();
    }


    /// <summary>
    /// Splits the selection into stations within discover range and ingredients that are carried,
    /// which are marked and listed first. The rest of the stations and then the rest of the
    /// ingredients follow.
    /// </summary>
    private void BuildPreview()
    {
        var carried = Knowledge.CarriedItemKeys(Player.m_localPlayer);
        var inRange = StationKeysInDiscoverRange(Player.m_localPlayer);
        var stations = _affectedStations.Where(s => inRange.Contains(s.Key)).ToList();
        var ingredients = _affected.Where(i => carried.Contains(i.Key)).ToList();

        _preview = stations.Select(s => PreviewRowFor(s, true, Texts.InRange, r => r.StationKeys))
            .Concat(ingredients.Select(i => PreviewRowFor(i, true, Texts.InInventory, r => r.IngredientKeys)))
            .Concat(_affectedStations.Except(stations).Select(s => PreviewRowFor(s, false, null, r => r.StationKeys)))
            .Concat(_affected.Except(ingredients).Select(i => PreviewRowFor(i, false, null, r => r.IngredientKeys)))
            .ToList();

        _inRangeSummary = RelearnSummary(Texts.InRangeSummary, stations);
        _carriedSummary = RelearnSummary(Texts.CarriedSummary, ingredients);
    }


    private PreviewRow PreviewRowFor(KnownEntry entry, bool relearned, string marker, Func<LostRecipe, HashSet<string>> keys)
    {
        // The biome note is added only when a biome ticked by hand brought the entry in, not under
        // Select All.
        string name = !_selectAll && entry.Biome != null && _selectedBiomes.Contains(entry.Biome)
            ? entry.DisplayName + " " + Texts.ViaBiome(Texts.Biome(entry.Biome))
            : entry.DisplayName;
        return new PreviewRow
        {
            Entry = entry,
            Header = (relearned ? $"<color=#ff5a4a>{name}</color> {marker}" : name) + ":",
            Recipes = _lost.Where(r => keys(r).Contains(entry.Key)).OrderBy(r => r.DisplayName).ToList(),
        };
    }


    private static string RelearnSummary(string text, IEnumerable<KnownEntry> entries)
    {
        var names = entries.Select(e => e.DisplayName).ToList();
        // Returns null for an empty list, so DrawConfirm can skip the line.
        return names.Count == 0 ? null : $"<color=#ff5a4a>{text}: {string.Join(", ", names)}</color>";
    }


    private static HashSet<string> StationKeysInDiscoverRange(Player player)
    {
        var position = player.transform.position;
        // The Unity bool check on s skips destroyed stations. The distance must be strictly below
        // m_discoverRange, and m_name is the value compared against station keys.
        return new HashSet<string>(CraftingStation.m_allStations
            .Where(s => s && Vector3.Distance(s.transform.position, position) < s.m_discoverRange)
            .Select(s => s.m_name));
    }


    private void DrawConfirm()
    {
        GUILayout.Label(Texts.ConfirmQuestion(_affected.Count, _affectedStations.Count, _lost.Count), _header);
        if (_affected.Any(i => i.SharesKnowledge))
            GUILayout.Label(Texts.SharedIngredientKnowledge, _label);

        if (_inRangeSummary != null)
            GUILayout.Label(_inRangeSummary, _header);

        if (_carriedSummary != null)
            GUILayout.Label(_carriedSummary, _header);

        GUILayout.Space(8f);
        _confirmScroll = GUILayout.BeginScrollView(_confirmScroll, GUILayout.ExpandHeight(true));
        foreach (var row in _preview)
        {
            GUILayout.BeginHorizontal();
            DrawSprite(GUILayoutUtility.GetRect(IconSize, IconSize, GUILayout.Width(IconSize), GUILayout.Height(IconSize)), row.Entry.Icon);
            GUILayout.Label(row.Header, _header);
            GUILayout.EndHorizontal();

            if (row.Recipes.Count == 0)
                GUILayout.Label(Texts.NoKnownRecipes, _label);

            foreach (var recipe in row.Recipes)
            {
                GUILayout.BeginHorizontal();
                DrawSprite(GUILayoutUtility.GetRect(IconSize, IconSize, GUILayout.Width(IconSize), GUILayout.Height(IconSize)), recipe.Icon);
                GUILayout.Label(recipe.DisplayName, _label);
                GUILayout.EndHorizontal();
            }

            GUILayout.Space(IngredientGap);
        }
        GUILayout.EndScrollView();

        GUILayout.Space(8f);
        GUILayout.Label(Texts.Relearn, _label);
        GUILayout.BeginHorizontal();
        // The button label counts the recipes lost under the selection at the time the preview
        // opened.
        if (GUILayout.Button(Texts.ForgetRecipes(_lost.Count), _button))
        {
            // Keys are rebuilt from the current affected lists. Afterwards the selection is
            // cleared and the entries are collected again, so the window shows the new state.
            Knowledge.Forget(Player.m_localPlayer, IngredientKeys(), StationKeys());
            ClearSelection();
            _confirming = false;
            Refresh();
        }
        GUILayout.FlexibleSpace();
        if (GUILayout.Button(Texts.Back, _button))
            _confirming = false;
        GUILayout.EndHorizontal();
    }


    private static void DrawSprite(Rect rect, Sprite sprite)
    {
        // A null or destroyed sprite or texture draws nothing and leaves an empty icon slot.
        if (!sprite || !sprite.texture)
            return;

        var texture = sprite.texture;
        Rect r = sprite.textureRect;
        // Turns the sprite's pixel rect in its atlas into 0–1 texture coordinates. For example,
        // x=64 in a 256-wide texture becomes 0.25.
        var coords = new Rect(r.x / texture.width, r.y / texture.height, r.width / texture.width, r.height / texture.height);
        GUI.DrawTextureWithTexCoords(rect, texture, coords);
    }


    private void EnsureStyles()
    {
        if (_window != null)
            return;


        var textColor = new Color(0.93f, 0.87f, 0.75f);
        var headerColor = new Color(1f, 0.78f, 0.38f);

        // If the font lookup fails, the null font makes every style fall back to the skin's
        // default font.
        var font = Resources.FindObjectsOfTypeAll<Font>().FirstOrDefault(f => f.name == "AveriaSerifLibre-Bold");
        if (!font)
            _logger.LogInfo("Valheim font AveriaSerifLibre-Bold not found, using the default font.");

        // A single tinted pixel, stretched by GUIStyle into the window background.
        _background = new Texture2D(1, 1);
        _background.SetPixel(0, 0, new Color(0.11f, 0.08f, 0.06f, 0.95f));
        _background.Apply();

        _window = new GUIStyle(GUI.skin.window)
        {
            font = font, fontSize = 22,
            padding = new RectOffset(16, 16, 40, 16),
        };
        _window.normal.background = _window.onNormal.background = _background;
        _window.normal.textColor = _window.onNormal.textColor = headerColor;

        _header = new GUIStyle(GUI.skin.label) { font = font, fontSize = 18, wordWrap = true, richText = true };
        _header.normal.textColor = headerColor;

        _label = new GUIStyle(GUI.skin.label) { font = font, fontSize = 16, wordWrap = true };
        _label.normal.textColor = textColor;

        _toggle = new GUIStyle(GUI.skin.toggle) { font = font, fontSize = 16 };
        _toggle.normal.textColor = _toggle.onNormal.textColor = _toggle.hover.textColor = _toggle.onHover.textColor = textColor;

        _headerToggle = new GUIStyle(_toggle) { fontSize = _header.fontSize };
        _headerToggle.normal.textColor = _headerToggle.onNormal.textColor = _headerToggle.hover.textColor = _headerToggle.onHover.textColor = headerColor;

        _button = new GUIStyle(GUI.skin.button) { font = font, fontSize = 16, padding = new RectOffset(14, 14, 6, 6) };

        _textField = new GUIStyle(GUI.skin.textField) { font = font, fontSize = 16 };
        _placeholder = new GUIStyle(_textField);
        // With no background, the placeholder draws only faded text over the field.
        _placeholder.normal.background = null;
        _placeholder.normal.textColor = new Color(textColor.r, textColor.g, textColor.b, 0.45f);
    }


    /// <summary>
    /// One block of the confirm view: the entry's icon, its header line and the recipes it takes
    /// with it.
    /// </summary>
    private sealed class PreviewRow
    {
        public KnownEntry Entry;
        public string Header;
        public List<LostRecipe> Recipes;
    }
}
