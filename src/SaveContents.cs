/*
 * Reads a summary of a ProperSave save: how many loops it has, the team level, the next scene, its
 * artifacts and, for each player, money, items, equipment and six run stats. The body already
 * loaded on the save is used when there is one, otherwise it is read from the file. Each result,
 * null included, is cached by file name together with the header's save date, so a save is read
 * again only when its date changes or Forget drops the entry.
 */
using ProperSave;
using ProperSave.Data;
using ProperSave.SaveData;
using RoR2;
using RoR2.Stats;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProperSaveMultiSave
{
    /// <summary>
    /// What a save holds, read out of the file itself and kept for as long as the save's date stays the same.
    /// </summary>
    sealed class SaveContents
    {
        public int Loops;
        public uint Level;
        public string NextScene;

        public readonly List<ArtifactIndex> Artifacts = new List<ArtifactIndex>();

        public readonly List<PlayerContents> Players = new List<PlayerContents>();

        /// <summary>
        /// Null when no player in the save has this id.
        /// </summary>
        public PlayerContents Find(NetworkUserId id) => Players.FirstOrDefault(player => player.Id.Equals(id));

        public sealed class PlayerContents
        {
            public NetworkUserId Id;
            public uint Money;
            public uint VoidCoins;
            public uint LunarCoins;
            /// <summary>
            /// Sum of the counts in Items, so hidden items and items without a definition don't
            /// count.
            /// </summary>
            public int ItemCount;
            public readonly List<(ItemIndex item, int count)> Items = new List<(ItemIndex, int)>();
            public readonly List<EquipmentIndex> Equipment = new List<EquipmentIndex>();
            public ulong Kills;
            public ulong EliteKills;
            public ulong DamageDealt;
            public ulong DamageTaken;
            public ulong GoldCollected;
            public ulong Purchases;
        }

        /// <summary>
        /// Keyed by file name; the stored date decides whether the entry is still valid.
        /// </summary>
        private readonly static Dictionary<string, (DateTime date, SaveContents contents)> cache = new Dictionary<string, (DateTime, SaveContents)>();

        /// <summary>
        /// <see langword="null"/> when the save's body can't be read.
        /// </summary>
        public static SaveContents Of(SaveFileMetadata save)
        {
            // Nothing is cached here, because there is no file name to key on.
            if (save?.FileName == null || save.Header == null)
            {
                return null;
            }

            var date = save.Header.SaveDate;
            // Any other date, earlier or later, falls through and reads the save again.
            if (cache.TryGetValue(save.FileName, out var cached) && cached.date == date)
            {
                return cached.contents;
            }

            SaveContents contents = null;
            try
            {
                // A body ProperSave has already loaded is used without going to disk.
                var body = save.Body ?? ReadBody(save);
                if (body != null)
                {
                    contents = From(body);
                }
            }
            catch (Exception exception)
            {
                // A read that fails leaves contents null, and that null is cached below.
                Log.Warning($"Could not read what is in save {save.FileName}: {exception.Message}");
            }
            // Caching the null as well keeps a broken save from being read again on every call,
            // until its date changes or it is forgotten.
            cache[save.FileName] = (date, contents);
            return contents;
        }

        /// <summary>
        /// Drops whatever was read for a save whose file is about to be replaced or deleted.
        /// </summary>
        public static void Forget(SaveFileMetadata save)
        {
            if (save?.FileName != null)
            {
                cache.Remove(save.FileName);
            }
        }

        private static SaveFile ReadBody(SaveFileMetadata save)
        {
            // With no path, or no file at the path, this returns null and Of caches that as the
            // save's contents.
            if (save.FilePath == null || !ProperSavePlugin.SavesFileSystem.FileExists(save.FilePath.Value))
            {
                return null;
            }

            try
            {
                using (var stream = ProperSavePlugin.SavesFileSystem.OpenFile(save.FilePath.Value, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var reader = new BinaryReader(stream))
                {
                    // The header is read only to move the stream past it to the body.
                    SaveFileHeader.Read(reader);
                    return SaveFile.Read(reader);
                }
            }
            finally
            {
                // The buffer is cleared in finally, so this happens whether the read succeeds or
                // throws.
                ProperSave.Utils.ObjectBuffer.Clear();
            }
        }

        private static SaveContents From(SaveFile body)
        {
            var contents = new SaveContents();

            var run = body.RunData;
            if (run != null)
            {
                contents.Loops = run.loopClearCount;
                contents.NextScene = run.nextSceneName;
            }

            var team = body.TeamData;
            if (team != null)
            {
                // Negative experience is clamped to 0 before the cast, because casting a negative
                // long to ulong would wrap it to a very large value.
                contents.Level = TeamManager.FindLevelForExperience((ulong)Math.Max(0L, team.experience));
            }

            var artifacts = body.RunArtifactsData;
            if (artifacts?.artifacts != null)
            {
                // Artifacts the catalog has no definition for are left out.
                contents.Artifacts.AddRange(artifacts.artifacts.Where(artifact => ArtifactCatalog.GetArtifactDef(artifact) != null));
            }

            foreach (var data in body.PlayersData)
            {
                contents.Players.Add(FromPlayer(data));
            }
            return contents;
        }

        private static SaveContents.PlayerContents FromPlayer(PlayerData data)
        {
            var player = new SaveContents.PlayerContents
            {
                Id = data.userId?.Load() ?? default,
                LunarCoins = data.lunarCoins
            };

            var master = data.master;
            if (master != null)
            {
                player.Money = master.money;
                player.VoidCoins = master.voidCoins;

                var inventory = master.inventory;
                if (inventory != null)
                {
                    foreach (var item in inventory.items)
                    {
                        var index = item.itemIndex;
                        var def = ItemCatalog.GetItemDef(index);
                        // Permanent and temporary stacks are added together, for example 3 plus 2
                        // gives 5; items that are hidden, have no definition or total 0 are
                        // skipped.
                        var count = item.count + item.tempCount;
                        if (def && !def.hidden && count > 0)
                        {
                            player.Items.Add((index, count));
                            player.ItemCount += count;
                        }
                    }

                    var equipments = inventory.equipments;
                    if (equipments != null)
                    {
                        // Every valid set in every slot is added, so one player can have several
                        // entries in Equipment.
                        foreach (var slot in equipments)
                        {
                            var sets = slot?.sets;
                            if (sets == null) continue;

                            foreach (var set in sets)
                            {
                                if (set != null && EquipmentCatalog.GetEquipmentDef(set.index))
                                {
                                    player.Equipment.Add(set.index);
                                }
                            }
                        }
                    }
                }
            }

            var stats = data.statsFields;
            foreach (var field in stats)
            {
                // Indexes outside the range of the stat definitions are skipped, so the lookup
                // below can't throw.
                if (field.index < 0 || field.index >= StatDef.allStatDefs.Count) continue;

                var stat = StatDef.allStatDefs[field.index];
                // Only these six stats are kept and the rest are ignored; if a stat appears twice,
                // the later value replaces the earlier one.
                if (stat == StatDef.totalKills) player.Kills = field.value;
                else if (stat == StatDef.totalEliteKills) player.EliteKills = field.value;
                else if (stat == StatDef.totalDamageDealt) player.DamageDealt = field.value;
                else if (stat == StatDef.totalDamageTaken) player.DamageTaken = field.value;
                else if (stat == StatDef.goldCollected) player.GoldCollected = field.value;
                else if (stat == StatDef.totalPurchases) player.Purchases = field.value;
            }
            return player;
        }
    }
}
