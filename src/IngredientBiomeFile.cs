using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Logging;

namespace WaitWhat
{
    /// <summary>
    /// Parses the ingredient biome file. Sections like "[Meadows]" introduce a biome;
    /// each non-empty line beneath a section is a prefab name that belongs to it.
    /// Blank lines and "# comments" are ignored.
    /// </summary>
    internal sealed class IngredientBiomeFile
    {
        /// <summary>Biomes in file order, for seeding the group filter.</summary>
        public readonly List<string> Biomes = new List<string>();
        /// <summary>Prefab name -> biome, compared case-insensitively.</summary>
        private readonly Dictionary<string, string> _biomeByPrefab =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The ingredient's biome, or null when it was never mapped.</summary>
        public string GetBiome(string prefabName)
        {
            // The prefab name must not be null, because the dictionary lookup throws on a null
            // key.
            string biome;
            return _biomeByPrefab.TryGetValue(prefabName, out biome) ? biome : null;
        }

        public static IngredientBiomeFile Load(string path, ManualLogSource logger)
        {
            IngredientBiomeFile file = new IngredientBiomeFile();
            // A missing or unreadable file yields an empty result, so GetBiome returns null for
            // every prefab.
            if (!File.Exists(path))
            {
                logger.LogWarning("Ingredient biome file not found: " + path
                    + ". Biome groups are unavailable.");
                return file;
            }

            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (IOException ex)
            {
                logger.LogWarning("Ingredient biome file could not be read: " + path + " ("
                    + ex.Message + "). Biome groups are unavailable.");
                return file;
            }
            catch (UnauthorizedAccessException ex)
            {
                logger.LogWarning("Ingredient biome file could not be read: " + path + " ("
                    + ex.Message + "). Biome groups are unavailable.");
                return file;
            }

            string current = null;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                // Only lines that start with "#" after trimming are comments. A "#" later in a
                // line stays part of the prefab name.
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // A header that trims to nothing, such as "[ ]", clears the current biome, so
                    // following names are dropped until the next valid section. For example, "[
                    // Meadows ]" becomes "Meadows".
                    current = line.Substring(1, line.Length - 2).Trim();
                    if (current.Length == 0)
                    {
                        current = null;
                    }
                    else if (!file.Biomes.Contains(current))
                    {
                        file.Biomes.Add(current);
                    }
                    continue;
                }
                // Names before any section are skipped. When a name appears twice, even in another
                // case or biome, only its first mapping is kept.
                if (current == null || file._biomeByPrefab.ContainsKey(line))
                    continue;
                file._biomeByPrefab.Add(line, current);
            }
            return file;
        }
    }
}
