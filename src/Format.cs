using System;
using System.Globalization;
using System.Runtime.InteropServices;

using ProperSave;
using RoR2;
using UnityEngine;

namespace ProperSaveMultiSave
{
    // Text to write in the UI.
    internal static class Format
    {
        // The name shown for a save: its note, or else the scene it was made on.
        public static string SaveName(ProperSave.SaveFileMetadata save)
        {
            // With no note and no header this is null, because SceneName hands back whatever name
            // it was given.
            return SaveLibrary.GetNote(save) ?? SceneName(save.Header?.SceneName);
        }

        // The date of the save in the format of the user's language (7/27/2024 0:37), in local time.
        public static string Date(DateTime utc)
        {
            // "g" is the culture's short date plus short time, so the order of day and month
            // follows DateCulture.
            return utc.ToLocalTime().ToString("g", DateCulture);
        }

        // A name with 's after it, or only ' when it ends in an s.
        public static string Possessive(string name)
        {
            // "Commando" becomes "Commando's" and "Chris" becomes "Chris'"; a trailing capital S
            // counts too.
            return name.EndsWith("s", StringComparison.OrdinalIgnoreCase) ? name + "'" : name + "'s";
        }

        // The culture the user has set in Windows, or the game's own if it can't be read.
        private static CultureInfo DateCulture
        {
            get
            {
                // Read once and cached; the game's culture is set first so it stays whenever
                // reading fails.
                if (dateCulture == null)
                {
                    dateCulture = CultureInfo.CurrentCulture;
                    try
                    {
                        char[] name = new char[85];  // LOCALE_NAME_MAX_LENGTH
                        // The returned length counts the closing null character, and 0 means the
                        // call failed.
                        int length = GetUserDefaultLocaleName(name, name.Length);
                        // More than 1 skips both a failure and an empty name; the null character
                        // is cut off below.
                        if (length > 1)
                        {
                            dateCulture = new CultureInfo(new string(name, 0, length - 1));
                        }
                    }
                    catch (Exception e)
                    {
                        // This also catches a missing kernel32 and a name CultureInfo does not
                        // know.
                        Log.Debug($"Using the date format of the game: {e.Message}");
                    }
                }
                return dateCulture;
            }
        }
        private static CultureInfo dateCulture;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetUserDefaultLocaleName([Out] char[] name, int length);

        // The name of a scene in the language of the game (Abandoned Aqueduct), falling back to its
        // name in the save (st2) if the scene is not in the game's catalog.
        public static string SceneName(string sceneName)
        {
            // A null or empty name is never looked up and comes back as it is.
            SceneDef scene = string.IsNullOrEmpty(sceneName) ? null : SceneCatalog.GetSceneDefFromSceneName(sceneName);
            return scene ? Language.GetString(scene.nameToken) : sceneName;
        }

        // The name of a survivor in the language of the game (Commando), or ? if the body is not in
        // the game's catalog.
        public static string SurvivorName(BodyIndex body)
        {
            SurvivorDef survivor = SurvivorCatalog.FindSurvivorDefFromBody(BodyCatalog.GetBodyPrefab(body));
            return survivor ? Language.GetString(survivor.displayNameToken) : "?";
        }

        // The time of a run in H:MM:SS, or MM:SS under an hour.
        public static string RunTime(int seconds)
        {
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            // TotalHours runs past a day: 3725 gives "1:02:05", 125 gives "02:05", 90000 gives
            // "25:00:00".
            return span.TotalHours >= 1
                ? $"{(int)span.TotalHours}:{span.Minutes:00}:{span.Seconds:00}"
                : $"{span.Minutes:00}:{span.Seconds:00}";
        }

        // Suffixes for big numbers: 45,700,000 becomes 45.7M.
        private static readonly string[] SUFFIXES = { "", "K", "M", "B", "T", "Qa", "Qi" };

        // A big number shortened to three digits and a suffix.
        public static string Short(double value)
        {
            // Log10 and the formats below would give nonsense for these.
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return "?";
            }
            // Zero and negative numbers also land here, so Log10 never sees them: 9999 gives
            // "9,999".
            if (value < 10000)
            {
                return value.ToString("N0");
            }

            // For 45,700,000 the power is 7 and digits is 4.57.
            int power = (int)Math.Floor(Math.Log10(value));
            double digits = Math.Round(value / Math.Pow(10, power), 2);
            // Rounding can reach 10: 9,996,000 gives 9.996, which rounds to 10.00, so it becomes
            // 1.00 at power 7, shown as "10.0M".
            if (digits >= 10)
            {
                digits /= 10;
                power += 1;
            }

            int group = power / 3;
            // From power 21 up there is no suffix, so it falls back to "1.23e21".
            if (group >= SUFFIXES.Length)
            {
                return digits.ToString("F2", CultureInfo.InvariantCulture) + "e" + power;
            }

            // Three digits in all: 4.57M, 45.7M or 457M.
            int rest = power % 3;
            // For power 7, rest is 1, so 4.57 becomes 45.7 and is shown with one decimal.
            double rounded = digits * Math.Pow(10, rest);
            return rounded.ToString("F" + (2 - rest), CultureInfo.InvariantCulture) + SUFFIXES[group];
        }
    }
}
