// Stand-in for the Steam user-stats API (not Valve's code): stats and achievements kept in memory, written from the calls SteamAchievementMain makes.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        static readonly Dictionary<string, int> stored = new Dictionary<string, int>();
        static readonly List<string> changed = new List<string>();
        static readonly HashSet<string> achievements = new HashSet<string>();

        // unknown stats read as 0
        public static bool GetStat(string name, out int value)
        {
            stats.TryGetValue(name, out value);
            return true;
        }

        public static bool SetStat(string name, int value)
        {
            stats[name] = value;
            if (!changed.Contains(name))
            {
                changed.Add(name);
            }
            return true;
        }

        public static bool SetAchievement(string name)
        {
            if (achievements.Add(name))
            {
                UnityEngine.Debug.Log("[steam] achievement " + name);
            }
            return true;
        }

        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = achievements.Contains(name);
            return true;
        }

        // one line listing the stats whose value differs from the last store
        public static bool StoreStats()
        {
            List<string> parts = new List<string>();
            foreach (string name in changed)
            {
                int old;
                stored.TryGetValue(name, out old);
                if (old != stats[name])
                {
                    stored[name] = stats[name];
                    parts.Add(name + "=" + stats[name]);
                }
            }
            changed.Clear();

            if (parts.Count > 0)
            {
                UnityEngine.Debug.Log("[steam] stored " + string.Join(", ", parts.ToArray()));
            }
            return true;
        }

        public static void Reset()
        {
            stats.Clear();
            stored.Clear();
            changed.Clear();
            achievements.Clear();
        }
    }
}
