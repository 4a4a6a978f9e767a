/*
 * Supplies every user-facing string of the recipe window in English or German, picking German only
 * when the game's selected language is exactly "German" and English for any other language. T
 * chooses between a pair of literals, and Count attaches a number to its singular or plural noun.
 * The count-based messages build whole sentences from these pieces. Biome turns a biome name into
 * the game's localized biome label, falling back to the given name.
 */
namespace WaitWhat;

internal static class Texts
{
    /// <summary>
    /// Re-read on every property access, so changing the game language takes effect the next time a
    /// string is fetched.
    /// </summary>
    private static bool German => Localization.instance.GetSelectedLanguage() == "German";
    /// <summary>
    /// Both arguments are built before the choice is made, so interpolated strings such as ViaBiome
    /// format both languages every call.
    /// </summary>
    private static string T(string en, string de) => German ? de : en;

    /// <summary>
    /// Only exactly one takes the singular; zero and negatives use the plural, e.g. Count(0,
    /// "recipe", "recipes") gives "0 recipes".
    /// </summary>
    private static string Count(int count, string singular, string plural) =>
        $"{count} {(count == 1 ? singular : plural)}";

    public static string Intro => T(
        "Check biomes below to forget all recipes with crafting ingredients or crafting stations from this biome, or pick single crafting stations and ingredients to forget their recipes.",
        "Biome unten ankreuzen, um alle Rezepte mit Zutaten oder Handwerksstationen aus diesem Biom zu vergessen, oder einzelne Handwerksstationen und Zutaten wählen, um deren Rezepte zu vergessen.");
    public static string ForgetAll => T("Forget all known recipes", "Alle bekannten Rezepte vergessen");
    public static string CarriedSummary => T("In inventory, would be instantly relearned", "Im Inventar, würde sofort neu gelernt");
    public static string InRangeSummary => T("Crafting station nearby, would be instantly relearned", "Handwerksstation in der Nähe, würde sofort neu gelernt");
    public static string Biomes => T("Forget all from biome", "Alles aus Biom vergessen");
    public static string Stations => T("Forget all with crafting station", "Alles mit Handwerksstation vergessen");
    public static string Ingredients => T("Forget all with ingredient", "Alles mit Zutat vergessen");
    public static string SearchPlaceholder => T("Search ingredients", "Zutaten suchen");
    public static string NoBiomeIngredients => T("No known ingredients assigned to a biome.", "Keine bekannten Zutaten einem Biom zugeordnet.");
    public static string NoStations => T("No known crafting stations used by discoverable recipes.", "Keine bekannten Handwerksstationen mit entdeckbaren Rezepten.");
    public static string NoIngredients => T("This character knows no ingredients.", "Dieser Charakter kennt keine Zutaten.");
    public static string NoMatches => T("No matching ingredients.", "Keine passenden Zutaten.");
    public static string PreviewSelection => T("Preview selection", "Auswahl ansehen");
    public static string Close => T("Close", "Schließen");
    public static string Back => T("Back", "Zurück");
    public static string Relearn => T(
        "Picking up a forgotten ingredient or coming near a forgotten crafting station again discovers its recipes the normal way.",
        "Wird eine vergessene Zutat wieder aufgehoben oder eine vergessene Handwerksstation wieder aufgesucht, werden ihre Rezepte auf normalem Weg neu entdeckt.");
    public static string InInventory => T("(in inventory)", "(im Inventar)");
    public static string InRange => T("(nearby)", "(in der Nähe)");
    public static string ViaBiome(string biome) => T($"(via {biome})", $"(über {biome})");
    public static string NoKnownRecipes => T("(no known recipes)", "(keine bekannten Rezepte)");
    public static string SharedIngredientKnowledge => T(
        "Items marked with their prefab names share knowledge: selecting or forgetting one also affects the others with the same game name.",
        "Einträge mit Prefab-Namen teilen ihr Wissen: Auswahl und Vergessen betreffen auch die anderen Einträge mit dem gleichen Spielnamen.");

    /// <summary>
    /// With no stations the station clause is dropped and a trailing phrase is added instead,
    /// singular when exactly one ingredient is selected. For example, Selection(2, 0, 5) in English
    /// gives "Selected 2 ingredients -&gt; forget 5 known recipes with these ingredients".
    /// </summary>
    public static string Selection(int ingredients, int stations, int recipes)
    {
        if (stations > 0)
            return German
                ? $"{Count(ingredients, "Zutat", "Zutaten")} und {Count(stations, "Handwerksstation", "Handwerksstationen")} ausgewählt -> {Count(recipes, "bekanntes Rezept", "bekannte Rezepte")} vergessen"
                : $"Selected {Count(ingredients, "ingredient", "ingredients")} and {Count(stations, "crafting station", "crafting stations")} -> forget {Count(recipes, "known recipe", "known recipes")}";

        return German
            ? $"{Count(ingredients, "Zutat", "Zutaten")} ausgewählt -> {Count(recipes, "bekanntes Rezept", "bekannte Rezepte")} {(ingredients == 1 ? "mit dieser Zutat vergessen" : "mit diesen Zutaten vergessen")}"
            : $"Selected {Count(ingredients, "ingredient", "ingredients")} -> forget {Count(recipes, "known recipe", "known recipes")} {(ingredients == 1 ? "with this ingredient" : "with these ingredients")}";
    }

    /// <summary>
    /// ForgetRecipes(1) gives "Forget 1 recipe" and ForgetRecipes(3) gives "Forget 3 recipes".
    /// </summary>
    public static string ForgetRecipes(int recipes) =>
        German ? $"{Count(recipes, "Rezept", "Rezepte")} vergessen" : $"Forget {Count(recipes, "recipe", "recipes")}";

    /// <summary>
    /// Same split on stations as Selection. For example, ConfirmQuestion(1, 2, 3) gives "Forget 1
    /// ingredient, 2 crafting stations and 3 recipes?" and ConfirmQuestion(4, 0, 1) gives "Forget 4
    /// ingredients and 1 recipe?".
    /// </summary>
    public static string ConfirmQuestion(int ingredients, int stations, int recipes)
    {
        if (stations > 0)
            return German
                ? $"{Count(ingredients, "Zutat", "Zutaten")}, {Count(stations, "Handwerksstation", "Handwerksstationen")} und {Count(recipes, "Rezept", "Rezepte")} vergessen?"
                : $"Forget {Count(ingredients, "ingredient", "ingredients")}, {Count(stations, "crafting station", "crafting stations")} and {Count(recipes, "recipe", "recipes")}?";

        return German
            ? $"{Count(ingredients, "Zutat", "Zutaten")} und {Count(recipes, "Rezept", "Rezepte")} vergessen?"
            : $"Forget {Count(ingredients, "ingredient", "ingredients")} and {Count(recipes, "recipe", "recipes")}?";
    }

    public static string Biome(string fileName)
    {
        // Spaces are stripped and the name is lowercased, so "Black Forest" becomes the token
        // "$biome_blackforest". A null name throws here.
        var token = "$biome_" + fileName.Replace(" ", "").ToLowerInvariant();
        var text = Localization.instance.Localize(token);
        // A result that starts with "[" or comes back equal to the token is treated as
        // untranslated, and the raw name is shown instead.
        return !text.StartsWith("[") && text != token ? text : fileName;
    }
}
