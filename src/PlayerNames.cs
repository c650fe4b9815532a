using System.Collections.Generic;
using System.Linq;
using ProperSave;
using ProperSave.Data;
using RoR2;
using UnityEngine;

namespace ProperSaveMultiSave
{
    // The name of someone read from what we know of their id, in the right order.
    internal static class PlayerNames
    {
        private static readonly string[] UNKNOWN = { "??", "???", "[unknown]", "[Unknown]" };

        // Names the platform resolved, by id.
        private static readonly Dictionary<string, string> resolved = new Dictionary<string, string>();

        // A player whose name isn't one of the placeholders.
        public static bool IsKnown(string name) => !string.IsNullOrWhiteSpace(name) && !UNKNOWN.Contains(name.Trim());

        // The name of a player of that save: the name the save kept for their id, the name someone in
        // the game has, or which player of the save they are.
        public static string Of(ProperSave.SaveFileMetadata save, HeaderUserData user, int number)
        {
            NetworkUserId id = user.UserId.Load();

            // What the save kept.
            string name = SaveLibrary.GetInfo(save)?.Find(id)?.Name;

            // A player in the game with that id.
            if (!IsKnown(name))
            {
                name = NetworkUser.readOnlyInstancesList.FirstOrDefault(other => other.id.Equals(id))?.userName;
            }

            // The name the platform has for that id.
            if (!IsKnown(name))
            {
                name = FromPlatform(id);
            }

            if (!IsKnown(name))
            {
                return $"Player {number}";
            }
            return id.subId > 0 ? $"{name} ({id.subId + 1})" : name;  // Split screen players after the first one.
        }

        // The name of a player of this game: the name it sent, or the one the platform has for them.
        public static string Of(NetworkUser user)
        {
            if (!user)
            {
                return null;
            }
            if (IsKnown(user.userName))
            {
                return user.userName;
            }

            string name = FromPlatform(user.id);
            return IsKnown(name) ? name : null;
        }

        // The name the platform has for that player, remembered for their id once it is known.
        private static string FromPlatform(NetworkUserId id)
        {
            string key = SaveInfo.IdOf(id);
            if (resolved.TryGetValue(key, out string cached))
            {
                return cached;
            }

            string name;
            try
            {
                NetworkPlayerName source = default;
                if (id.value != 0)
                {
                    source.playerId = id.steamId;
                }
                else if (!string.IsNullOrEmpty(id.strValue) && PlatformSystems.ShouldUseEpicOnlineSystems)
                {
                    source.nameOverride = id.strValue;
                }
                else
                {
                    return null;  // Other ids can't be resolved.
                }
                name = source.GetResolvedName();
            }
            catch (System.Exception e)
            {
                Log.Debug($"Could not get the name of {key}: {e.Message}");
                return null;
            }

            if (IsKnown(name))
            {
                resolved[key] = name;
            }
            return name;
        }
    }
}
