// Stand-in additions to UnityEngine.Social for GameCenterController: the Game Center screens (no UI on this machine;
// they open only for a signed-in player, and nobody signs in here).
namespace UnityEngine
{
    public static partial class Social
    {
        public static void ShowAchievementsUI() { Debug.Log("Social: achievements screen"); }
        public static void ShowLeaderboardUI() { Debug.Log("Social: leaderboards screen"); }
    }
}
