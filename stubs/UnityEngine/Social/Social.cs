// Stand-in for UnityEngine's Social and UnityEngine.SocialPlatforms.ILocalUser (plain: the local user
// signs in when asked; ReportProgress keeps the reported ids and answers true).
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        class LocalUser : ILocalUser
        {
            public bool authenticated { get; set; }
            public void Authenticate(Action<bool> callback) { authenticated = true; callback?.Invoke(true); }
        }

        static LocalUser user = new LocalUser();

        // Host-side: the achievement ids reported, in order.
        public static readonly List<string> reportedIds = new List<string>();
        // Host-side: how many times the achievements UI was asked for.
        public static int achievementsUIShown;

        public static ILocalUser localUser => user;

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            reportedIds.Add(achievementID);
            callback?.Invoke(true);
        }

        public static void ShowAchievementsUI() { achievementsUIShown++; }

        // Host-side: signed out, nothing reported (between tests).
        public static void Reset() { user = new LocalUser(); reportedIds.Clear(); achievementsUIShown = 0; }
    }
}
