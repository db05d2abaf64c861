// Stand-in for Google Play Games' PlayGamesPlatform and PlayGamesClientConfiguration (GooglePlayGames,
// GooglePlayGames.BasicApi) (plain: records that it was configured and activated; signs in nothing).
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static PlayGamesPlatform instance;

        public static bool DebugLogEnabled { get; set; }

        // Host-side: what the game did, for the host and tests to read.
        public static bool Activated;
        public static PlayGamesClientConfiguration Configuration;

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) => Configuration = configuration;

        public static PlayGamesPlatform Activate()
        {
            Activated = true;
            return instance ?? (instance = new PlayGamesPlatform());
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}
