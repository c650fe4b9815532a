using Newtonsoft.Json;
using ProperSave;
using ProperSave.Data;
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProperSaveMultiSave
{
    /// <summary>
    /// What this mod keeps about a save next to ProperSave's own data, stored as JSON.
    /// </summary>
    sealed class SaveInfo
    {
        public uint Level;
        public float MonsterLevel;
        public string RunId;
        public bool Favorite;
        public string Folder;
        public string Note;

        public List<PlayerInfo> Players = new List<PlayerInfo>();

        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// A copy of this info with another run id and favorite mark.
        /// </summary>
        public SaveInfo CopyAs(string runId, bool favorite = false)
        {
            var info = Copy();
            info.RunId = runId;
            info.Favorite = favorite;
            return info;
        }

        /// <summary>
        /// Also clones <see cref="Players"/>, so the copy can change names without touching this one.
        /// </summary>
        public SaveInfo Copy() => FromJson(ToJson()) ?? new SaveInfo();

        public static string NewRunId() => Guid.NewGuid().ToString("N");

        public static SaveInfo FromJson(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<SaveInfo>(json);
            }
            catch (Exception exception)
            {
                Log.Warning($"Could not read the info of a save: {exception.Message}");
                return null;
            }
        }

        /// <summary>
        /// What is needed to describe the save at the moment it's put — how far the run is, which
        /// players are in it and what each of them has. <paramref name="before"/> carries over the favorite
        /// mark, folder, note and the names of players that can't be named now.
        /// </summary>
        public static SaveInfo FromCurrentRun(SaveInfo before, string runId)
        {
            var info = new SaveInfo
            {
                RunId = runId,
                Favorite = before?.Favorite ?? false,
                Folder = before?.Folder,
                Note = before?.Note
            };

            if (TeamManager.instance)
            {
                info.Level = TeamManager.instance.GetTeamLevel(TeamIndex.Player);
            }

            if (Run.instance)
            {
                info.MonsterLevel = float.IsNaN(Run.instance.ambientLevel) ? 0 : Math.Min(Run.instance.ambientLevel, float.MaxValue);
            }

            // the same ids ProperSave gives them when it writes the players
            foreach (var controller in PlayerCharacterMasterController.instances)
            {
                var user = HeaderUserData.Create(controller);
                if (user == null)
                {
                    continue;
                }

                var id = IdOf(user.UserId.Load());
                var master = controller.master;
                info.Players.Add(new PlayerInfo
                {
                    Id = id,
                    Name = PlayerNames.Of(controller.networkUser) ?? before?.Players.FirstOrDefault(other => other.Id == id)?.Name,
                    Items = master && master.inventory ? CountItems(master.inventory) : 0,
                    Gold = (uint)(master ? master.money : 0)
                });
            }
            return info;
        }

        public PlayerInfo Find(NetworkUserId id)
        {
            var key = IdOf(id);
            return Players.FirstOrDefault(player => player.Id == key);
        }

        public static string IdOf(NetworkUserId id) => $"{id.value}|{id.strValue}|{id.subId}";

        private static int CountItems(Inventory inventory)
        {
            var items = 0;
            foreach (var item in inventory.itemAcquisitionOrder)
            {
                items += inventory.GetItemCountPermanent(item);
            }
            return items;
        }

        public sealed class PlayerInfo
        {
            public string Id;
            public string Name;
            public int Items;
            public ulong Gold;
        }
    }
}
