/*
 * Builds the player's lists of discovered ingredients and crafting stations, and removes chosen
 * ones from the player's knowledge along with the recipes that depend on them. AllUnlocks turns
 * every ObjectDB recipe and every build piece reachable from an item's piece table into an Unlock
 * record. The collectors and the loss report all scan those records. RecipesLostWithout removes
 * the targeted materials and stations for a moment, compares discoverability before and after, and
 * restores them in a finally block. Forget calls it first, then removes the keys and the lost
 * recipes for good.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WaitWhat
{
    /// <summary>A discovered ingredient and whether a known recipe consumes it.</summary>
    internal sealed class KnownIngredient : KnownEntry
    {
        /// <summary>
        /// Set when two or more prefabs share one item name, so forgetting either one forgets both;
        /// their DisplayName also gets the prefab name appended.
        /// </summary>
        public bool SharesKnowledge;
    }

    /// <summary>A discovered crafting station and whether any known recipe uses it.</summary>
    internal sealed class KnownStation : KnownEntry { }

    /// <summary>Common display data shared by ingredient and station summaries.</summary>
    internal abstract class KnownEntry
    {
        /// <summary>
        /// Shared game name that the player's known sets store, and the token passed to Localize
        /// for DisplayName.
        /// </summary>
        public string Key;
        public string PrefabName;
        public string DisplayName;
        public string Biome;
        /// <summary>
        /// Display name, key and prefab name, joined by newlines and lowercased, so one Contains
        /// call searches all three.
        /// </summary>
        public string SearchText;
        public Sprite Icon;
        public bool HasKnownUses;

        /// <summary>True when the entry's pre-lowercased SearchText contains the query.</summary>
        public bool Matches(string lowerQuery)
        {
            // An empty query matches every entry. The caller must lowercase the query first,
            // because string.Contains compares ordinally and case-sensitively.
            return lowerQuery.Length == 0 || SearchText.Contains(lowerQuery);
        }
    }

    /// <summary>
    /// A known recipe that the player could no longer discover after removing
    /// the named ingredients or stations.
    /// </summary>
    internal sealed class LostRecipe
    {
        public string Key;
        public string DisplayName;
        public Sprite Icon;
        /// <summary>
        /// The requested ingredient keys that this recipe actually consumes, not the whole request.
        /// </summary>
        public HashSet<string> IngredientKeys;
        public HashSet<string> StationKeys;
    }

    /// <summary>Collector and forget operation for discovered materials and stations.</summary>
    internal static class Knowledge
    {
        /// <summary>
        /// Runs in two passes: first decides which item names count as discovered and used, then
        /// builds one entry per prefab that carries such a name.
        /// </summary>
        public static List<KnownIngredient> CollectIngredients(Player player, IngredientBiomeFile biomes)
        {
            List<Unlock> unlocks = AllUnlocks();
            // Gets a key only for a known material that is an ingredient of a currently
            // discoverable unlock; the value records whether any known recipe among those uses it.
            Dictionary<string, bool> state = new Dictionary<string, bool>();
            foreach (Unlock unlock in unlocks)
            {
                if (!IsDiscoverable(player, unlock))
                    continue;
                bool hasKnownUses = player.m_knownRecipes.Contains(unlock.Key);
                foreach (Piece.Requirement req in unlock.Resources)
                {
                    if (!IsIngredient(req))
                        continue;
                    string itemKey = req.m_resItem.m_itemData.m_shared.m_name;
                    if (player.m_knownMaterial.Contains(itemKey))
                    {
                        bool existing;
                        // TryGetValue leaves existing false when the key is missing, so the OR
                        // makes the result independent of order: an unknown recipe (false)
                        // followed by a known one (true) gives true.
                        state.TryGetValue(itemKey, out existing);  // any use qualifies
                        state[itemKey] = existing || hasKnownUses;
                    }
                }
            }

            // Scans every unlock, including undiscoverable ones, so every prefab carrying a
            // qualifying name gets an entry; prefab names are compared case-insensitively, giving
            // one entry each.
            Dictionary<string, KnownIngredient> entries =
                new Dictionary<string, KnownIngredient>(StringComparer.OrdinalIgnoreCase);
            foreach (Unlock unlock in unlocks)
            {
                foreach (Piece.Requirement req in unlock.Resources)
                {
                    if (!IsIngredient(req))
                        continue;
                    string itemKey = req.m_resItem.m_itemData.m_shared.m_name;
                    bool hasKnownUses;
                    if (!state.TryGetValue(itemKey, out hasKnownUses))
                        continue;
                    string prefabName = req.m_resItem.name;
                    if (!entries.ContainsKey(prefabName))
                    {
                        string displayName = Localization.instance.Localize(itemKey);
                        entries.Add(prefabName, new KnownIngredient
                        {
                            Key = itemKey,
                            PrefabName = prefabName,
                            DisplayName = displayName,
                            Biome = biomes.GetBiome(prefabName),
                            SearchText =
                                (displayName + "\n" + itemKey + "\n" + prefabName)
                                    .ToLowerInvariant(),
                            Icon = req.m_resItem.m_itemData.GetIcon(),
                            HasKnownUses = hasKnownUses
                        });
                    }
                }
            }

            // For example, two prefabs with the same shared name both get flagged and become "Name
            // (PrefabA)" and "Name (PrefabB)", telling them apart in the list.
            foreach (IGrouping<string, KnownIngredient> collision in entries.Values
                .GroupBy(i => i.Key)
                .Where(g => g.Count() > 1))
            {
                foreach (KnownIngredient ingredient in collision)
                {
                    ingredient.SharesKnowledge = true;
                    ingredient.DisplayName += " (" + ingredient.PrefabName + ")";
                }
            }

            return entries.Values.OrderBy(i => i.DisplayName).ThenBy(i => i.PrefabName).ToList();
        }

        /// <summary>
        /// Discovered crafting stations, one entry per shared station name.
        /// HasKnownUses mirrors the ingredient dim cue: true when a known recipe needs it.
        /// </summary>
        public static List<KnownStation> CollectStations(Player player, IngredientBiomeFile biomes)
        {
            // Keyed by station name with the default case-sensitive comparer, so each shared
            // station name yields one entry.
            Dictionary<string, KnownStation> entries =
                new Dictionary<string, KnownStation>();
            foreach (Unlock unlock in AllUnlocks())
            {
                if (unlock.Station == null || !IsDiscoverable(player, unlock))
                    continue;
                string stationKey = unlock.Station.m_name;
                bool hasKnownUses = player.m_knownRecipes.Contains(unlock.Key);
                KnownStation existing;
                if (entries.TryGetValue(stationKey, out existing))
                {
                    // The first unlock seen for a station fixes its prefab name and icon; later
                    // ones only add to HasKnownUses.
                    existing.HasKnownUses |= hasKnownUses;
                    continue;
                }
                string prefabName = unlock.Station.name;
                string displayName = Localization.instance.Localize(stationKey);
                entries.Add(stationKey, new KnownStation
                {
                    Key = stationKey,
                    PrefabName = prefabName,
                    DisplayName = displayName,
                    Biome = biomes.GetBiome(prefabName),
                    SearchText =
                        (displayName + "\n" + stationKey + "\n" + prefabName).ToLowerInvariant(),
                    Icon = unlock.Station.m_icon,
                    HasKnownUses = hasKnownUses
                });
            }
            return entries.Values.OrderBy(s => s.DisplayName).ThenBy(s => s.PrefabName).ToList();
        }

        /// <summary>
        /// Known recipes that are currently discoverable but would no longer be
        /// if the named ingredients were forgotten. This is a report only.
        /// </summary>
        public static List<LostRecipe> RecipesLostWithout(
            Player player,
            ICollection<string> ingredientKeys)
        {
            return RecipesLostWithout(player, ingredientKeys, new string[0]);
        }

        /// <summary>
        /// Known recipes that are currently discoverable but would no longer be
        /// if the named ingredients or stations were forgotten.
        /// </summary>
        public static List<LostRecipe> RecipesLostWithout(
            Player player,
            ICollection<string> ingredientKeys,
            ICollection<string> stationKeys)
        {
            List<LostRecipe> lost = new List<LostRecipe>();
            // With nothing targeted, no recipe can be lost, so the player's state is never
            // touched.
            if (ingredientKeys.Count == 0 && stationKeys.Count == 0)
                return lost;

            // Groups unlocks by result name because several recipes or pieces can share one; a
            // recipe counts as available while any of its unlocks is discoverable.
            Dictionary<string, List<Unlock>> knownRecipes = new Dictionary<string, List<Unlock>>();
            foreach (Unlock unlock in AllUnlocks())
            {
                if (!player.m_knownRecipes.Contains(unlock.Key))
                    continue;
                List<Unlock> recipeUnlocks;
                if (!knownRecipes.TryGetValue(unlock.Key, out recipeUnlocks))
                {
                    recipeUnlocks = new List<Unlock>();
                    knownRecipes.Add(unlock.Key, recipeUnlocks);
                }
                recipeUnlocks.Add(unlock);
            }

            // Only materials the player actually knows are removed and later restored, so the
            // finally block never adds a material the player never had.
            List<string> targetedKeys = ingredientKeys.Distinct()
                .Where(player.m_knownMaterial.Contains)
                .ToList();
            // Saves each station's current level so the restore puts back the exact value.
            Dictionary<string, int> targetedStationLevels = new Dictionary<string, int>();
            foreach (string stationKey in stationKeys.Distinct())
            {
                int level;
                if (player.m_knownStations.TryGetValue(stationKey, out level))
                    targetedStationLevels.Add(stationKey, level);
            }

            // Snapshot taken before any change. Unlock does not override equality, so the
            // dictionary keys on object identity.
            Dictionary<Unlock, bool> discoverableBefore = new Dictionary<Unlock, bool>();
            foreach (List<Unlock> recipeUnlocks in knownRecipes.Values)
            {
                foreach (Unlock unlock in recipeUnlocks)
                    discoverableBefore[unlock] = IsDiscoverable(player, unlock);
            }

            // Changes the player's own sets so that IsDiscoverable sees the world without the
            // targets.
            foreach (string key in targetedKeys)
                player.m_knownMaterial.Remove(key);
            foreach (string key in targetedStationLevels.Keys)
                player.m_knownStations.Remove(key);
            // The finally block restores the removed keys even if a check throws, keeping the
            // report free of side effects.
            try
            {
                foreach (KeyValuePair<string, List<Unlock>> known in knownRecipes)
                {
                    // Filters against the requested keys as passed in, not just the ones the
                    // player knew.
                    HashSet<string> used = new HashSet<string>(known.Value
                        .SelectMany(u => u.Resources)
                        .Where(IsIngredient)
                        .Select(req => req.m_resItem.m_itemData.m_shared.m_name)
                        .Where(ingredientKeys.Contains));
                    HashSet<string> usedStations = new HashSet<string>(known.Value
                        .Where(u => u.Station != null)
                        .Select(u => u.Station.m_name)
                        .Where(stationKeys.Contains));
                    // Recipes that use none of the targeted ingredients or stations are not
                    // checked.
                    if (used.Count == 0 && usedStations.Count == 0)
                        continue;

                    // Reported only when some unlock was discoverable before and none is after; a
                    // recipe that was already undiscoverable is never listed.
                    bool wasAvailable = known.Value.Any(u => discoverableBefore[u]);
                    bool available = known.Value.Any(u => IsDiscoverable(player, u));
                    if (wasAvailable && !available)
                    {
                        lost.Add(new LostRecipe
                        {
                            Key = known.Key,
                            DisplayName = Localization.instance.Localize(known.Key),
                            Icon = known.Value[0].Icon,
                            IngredientKeys = used,
                            StationKeys = usedStations
                        });
                    }
                }
            }
            finally
            {
                foreach (string key in targetedKeys)
                    player.m_knownMaterial.Add(key);
                // The indexer puts back the saved level for each station that was removed.
                foreach (KeyValuePair<string, int> entry in targetedStationLevels)
                    player.m_knownStations[entry.Key] = entry.Value;
            }
            return lost;
        }

        /// <summary>
        /// Forgets the named raw materials and crafting stations, along with the known
        /// recipes that would no longer be discoverable without them.
        /// </summary>
        public static void Forget(Player player, ICollection<string> ingredientKeys)
        {
            Forget(player, ingredientKeys, new string[0]);
        }

        /// <summary>
        /// Forgets the named raw materials and crafting stations, along with the known
        /// recipes that would no longer be discoverable without them.
        /// </summary>
        public static void Forget(
            Player player,
            ICollection<string> ingredientKeys,
            ICollection<string> stationKeys)
        {
            // The report must be computed first, while the knowledge it tests against is still in
            // place.
            List<LostRecipe> lost = RecipesLostWithout(player, ingredientKeys, stationKeys);
            // Removes every requested key, including any the report skipped because the player did
            // not know it.
            foreach (string key in ingredientKeys.Distinct())
                player.m_knownMaterial.Remove(key);
            foreach (string key in stationKeys.Distinct())
                player.m_knownStations.Remove(key);
            foreach (LostRecipe recipe in lost)
                player.m_knownRecipes.Remove(recipe.Key);

            // Refreshes the player's derived piece list and events so they reflect the removed
            // knowledge.
            player.UpdateAvailablePiecesList();
            player.UpdateEvents();
        }

        /// <summary>Item names in the player's inventory.</summary>
        public static HashSet<string> CarriedItemKeys(Player player)
        {
            // Returns shared item names, the same form as KnownIngredient.Key; several stacks of
            // one item collapse into one entry.
            Inventory inventory = player.GetInventory();
            return new HashSet<string>(
                inventory.GetAllItems().Select(i => i.m_shared.m_name));
        }

        /// <summary>
        /// Flattens crafting recipes and build pieces into one list, in that order.
        /// </summary>
        private static List<Unlock> AllUnlocks()
        {
            List<Unlock> unlocks = new List<Unlock>();
            foreach (Recipe recipe in ObjectDB.instance.m_recipes)
            {
                // Recipes without a result item or resource list are skipped, so later code can
                // read both without null checks.
                if (recipe == null || recipe.m_item == null || recipe.m_resources == null)
                    continue;
                ItemDrop.ItemData result = recipe.m_item.m_itemData;
                unlocks.Add(new Unlock
                {
                    Key = result.m_shared.m_name,
                    Icon = result.GetIcon(),
                    Resources = recipe.m_resources,
                    Station = recipe.m_craftingStation,
                    Recipe = recipe
                });
            }
            // A piece can sit in several tools' tables; HashSet.Add returns false on a repeat, so
            // each piece is listed once.
            HashSet<Piece> seenPieces = new HashSet<Piece>();
            foreach (GameObject item in ObjectDB.instance.m_items)
            {
                ItemDrop drop = item != null ? item.GetComponent<ItemDrop>() : null;
                // Only items that have a build piece table add pieces.
                PieceTable table = drop != null ? drop.m_itemData.m_shared.m_buildPieces : null;
                if (table == null)
                    continue;
                foreach (GameObject pieceObject in table.m_pieces)
                {
                    Piece piece = pieceObject != null ? pieceObject.GetComponent<Piece>() : null;
                    if (piece == null || piece.m_resources == null || !seenPieces.Add(piece))
                        continue;
                    unlocks.Add(new Unlock
                    {
                        Key = piece.m_name,
                        Icon = piece.m_icon,
                        Resources = piece.m_resources,
                        Station = piece.m_craftingStation,
                        Piece = piece
                    });
                }
            }
            return unlocks;
        }

        /// <summary>
        /// m_resItem uses Unity's object truth test, so a missing or destroyed item is rejected.
        /// </summary>
        private static bool IsIngredient(Piece.Requirement requirement)
        {
            // Zero quantities and upgrade-only resources are never exposed as ingredients.
            return requirement.m_resItem && requirement.m_amount > 0 && !requirement.m_upgraderResource;
        }

        /// <summary>
        /// Recipes and pieces go through different HaveRequirements overloads; which one is used
        /// depends on whether Recipe is set.
        /// </summary>
        private static bool IsDiscoverable(Player player, Unlock unlock)
        {
            return unlock.Recipe
                ? player.HaveRequirements(unlock.Recipe, true, 0, 1)
                : player.HaveRequirements(unlock.Piece, Player.RequirementMode.IsKnown);
        }

        /// <summary>
        /// One source of knowledge: AllUnlocks sets either Recipe or Piece, never both, and
        /// IsDiscoverable branches on that.
        /// </summary>
        private sealed class Unlock
        {
            public string Key;
            public Sprite Icon;
            public Piece.Requirement[] Resources;
            public CraftingStation Station;
            public Recipe Recipe;
            public Piece Piece;
        }
    }
}
