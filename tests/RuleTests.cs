/*
 * Tests the rules under the jobs: how IngredientBiomeFile reads its sections, how Knowledge
 * collects ingredients, counts and forgets recipes, and how Texts chooses singular and plural
 * wording. Knowledge is checked directly against a Session's player, with recipes added before
 * loading to cover alternative recipes and requirements that take no item.
 */
using System.IO;
using System.Linq;
using BepInEx.Logging;
using Xunit;

namespace WaitWhat.Tests;

/// <summary>The rules that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void IngredientBiomeFile_SkipsCommentsBlankAndBareHeadersAndKeepsTheFirstBiome()
    {
        string path = Path.GetTempFileName();
        // Lines before any section and after a bare "[ ]" get no biome, lines starting with '#'
        // are skipped even when indented, headers are trimmed, and a later "#" on a line stays
        // part of the name; "WOOD" under Black Forest loses to the earlier Wood in Meadows, and a
        // repeated Meadows section adds Stone to it.
        File.WriteAllLines(path, new[]
        {
            "BeforeAnySection", "# [Swamp]", "[Meadows]", "Wood", "", "  # Stone", "[ ]", "AfterBareHeader",
            "[ Black Forest ]", "WOOD", "Resin # sticky", "[Meadows]", "Stone",
        });
        IngredientBiomeFile file = IngredientBiomeFile.Load(path, new ManualLogSource("test"));
        // The file is deleted here so that the second Load meets a missing path.
        File.Delete(path);

        Assert.Equal(new[] { "Meadows", "Black Forest" }, file.Biomes);
        Assert.Equal("Meadows", file.GetBiome("wood"));
        Assert.Equal("Black Forest", file.GetBiome("Resin # sticky"));
        Assert.Equal("Meadows", file.GetBiome("Stone"));
        Assert.Null(file.GetBiome("BeforeAnySection"));
        Assert.Null(file.GetBiome("AfterBareHeader"));
        Assert.Null(file.GetBiome("# Stone"));

        // The missing file's warning is read from Console.Out, so the writer is swapped in and put
        // back in finally even when the assertion throws.
        TextWriter console = System.Console.Out;
        StringWriter output = new StringWriter();
        System.Console.SetOut(output);
        try
        {
            Assert.Empty(IngredientBiomeFile.Load(path, new ManualLogSource("test")).Biomes);
        }
        finally
        {
            System.Console.SetOut(console);
        }
        Assert.StartsWith("[Warning: test] Ingredient biome file not found: " + path, output.ToString());
    }

    [Fact]
    public void Knowledge_KeepsSharedResultsAndRestoresThePlayer()
    {
        using Session game = new Session(beforeLoad: p =>
        {
            ObjectDB db = ObjectDB.instance;
            ItemDrop flint = GameWorld.Item(db, "Flint", "$item_flint", "Flint", "Feuerstein");
            ItemDrop scraps = GameWorld.Item(db, "LeatherScraps", "$item_leatherscraps", "Leather scraps", "Lederfetzen");
            ItemDrop club = db.m_items.Single(i => i.name == "Club").GetComponent<ItemDrop>();
            ItemDrop fineWood = db.m_items.Single(i => i.name == "FineWood").GetComponent<ItemDrop>();
            // A second club recipe, and requirements that take no item: none amount, upgrade only.
            Piece.Requirement upgrade = GameWorld.Needs(scraps, 2);
            upgrade.m_upgraderResource = true;
            GameWorld.Recipe(db, club, null, GameWorld.Needs(fineWood, 2), GameWorld.Needs(flint, 0), upgrade);
            p.m_knownMaterial.UnionWith(new[] { "$item_flint", "$item_leatherscraps" });
        });
        Player player = game.Player;
        var ingredients = Knowledge.CollectIngredients(player, new IngredientBiomeFile());
        // Flint, which is needed with amount 0, and Leather scraps, which are needed only for an
        // upgrade, are not listed although the player knows them.
        Assert.Equal(new[] { "Fine wood", "Honey", "Resin (Resin)", "Resin (ResinLump)", "Stone", "Wood" },
            ingredients.Select(i => i.DisplayName));
        Assert.True(ingredients.Single(i => i.PrefabName == "ResinLump").SharesKnowledge);

        var materials = player.m_knownMaterial.ToList();
        // Unknown tokens are ignored; the club survives losing wood and the workbench because its
        // second recipe needs only fine wood.
        var lost = Knowledge.RecipesLostWithout(player, new[] { "$item_wood", "$item_unknown" }, new[] { "$piece_workbench", "$piece_unknown" });
        Assert.Equal(new[] { "$item_hammer", "$item_torch", "$piece_forge", "$piece_woodwall", "$piece_workbench" },
            lost.Select(r => r.Key).OrderBy(k => k));
        // Counting the lost recipes must leave the player's materials and station values as they
        // were.
        Assert.Equal(materials.OrderBy(k => k), player.m_knownMaterial.OrderBy(k => k));
        Assert.Equal(new[] { "$piece_forge", "$piece_workbench" }, player.m_knownStations.Keys.OrderBy(k => k));
        Assert.Equal(2, player.m_knownStations["$piece_workbench"]);

        // Forgetting wood drops the torch but keeps the club, which its other recipe still allows.
        Knowledge.Forget(player, new[] { "$item_wood" });
        Assert.Contains("$item_club", player.m_knownRecipes);
        Assert.DoesNotContain("$item_torch", player.m_knownRecipes);
    }

    [Fact]
    public void Texts_UseTheSingularForOneAndTheStationClauseAboveZero()
    {
        Localization.instance = new Localization();
        // The arguments are ingredients, stations and recipes: 1, 0, 1 is all singular with no
        // station clause, and 0, 2, 0 adds the station clause.
        Assert.Equal("Selected 1 ingredient -> forget 1 known recipe with this ingredient", Texts.Selection(1, 0, 1));
        Assert.Equal("Selected 0 ingredients and 2 crafting stations -> forget 0 known recipes", Texts.Selection(0, 2, 0));
        Assert.Equal("Forget 2 ingredients and 1 recipe?", Texts.ConfirmQuestion(2, 0, 1));
        Assert.Equal("Forget 1 ingredient, 1 crafting station and 2 recipes?", Texts.ConfirmQuestion(1, 1, 2));
        Assert.Equal("Forget 1 recipe", Texts.ForgetRecipes(1));
    }
}
