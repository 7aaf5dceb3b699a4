using UnityEngine;
using Melvezo;

/// <summary>
/// Signs the player in to Game Center and opens its achievements and leaderboards when the
/// settings buttons ask for them.
/// </summary>
public class GameCenterController : Module
{
	/// <summary>
	/// Sent once the local player is signed in; the settings screen enables its Game Center
	/// buttons then.
	/// </summary>
	public class GameCenterLogged : MessageBase
	{
	}

	public GameCenterController()
	{
	}

	public override void OnRegistered()
	{
		Authenticate(null);
	}

	#region Handler

	[Handler]
	public void Handler_SettingUIController_PressedGCAchievement(SettingUIController.PressedGCAchievement message)
	{
		Authenticate(Social.ShowAchievementsUI);
	}

	[Handler]
	public void Handler_SettingUIController_PressedGCLeaderboard(SettingUIController.PressedGCLeaderboard message)
	{
		Authenticate(Social.ShowLeaderboardUI);
	}

	#endregion

	/// <summary>
	/// A signed-in player goes straight on to show; otherwise the sign-in is asked for first, and
	/// nothing is shown when it fails.
	/// </summary>
	private void Authenticate(System.Action show)
	{
		if (Social.localUser.authenticated)
		{
			if (show != null) show();
			return;
		}

		Social.localUser.Authenticate(success =>
		{
			if (!success) return;

			GameSystem.Dispatch(new GameCenterLogged());
			if (show != null) show();
		});
	}
}
