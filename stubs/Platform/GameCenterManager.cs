// Stand-in for the Game Center / Google Play sign-in wrapper: never authenticated.
using System;
using System.Collections;
using UnityEngine;

public class GameCenterManager
{
	public bool GooglePlayLoggingInProcess;

	public bool Authenticated { get; protected set; }

	public void SetAuthenticated(bool authenticated)
	{
		Authenticated = authenticated;
	}

	public string getUserId()
	{
		return string.Empty;
	}

	public void GetProfilePicture(string id, string playerId, Action<string, Texture2D> callback)
	{
	}

	public void ReportProgress(string achievementId, float percent)
	{
	}

	public bool OpenSystemDefaultAchievementsUI()
	{
		return false;
	}

	public IEnumerator DoGooglePlayConnect(Action onDone)
	{
		if (onDone != null)
			onDone();
		yield break;
	}

	/// <summary>
	/// Answers "NOLOGIN": no account can be signed in.
	/// </summary>
	public void Authenticate(SignalREventHandler onResponse, Action onAlreadyLoggedIn, bool showUI)
	{
		if (onResponse != null)
			onResponse("NOLOGIN");
	}

	public void LogOut()
	{
		Authenticated = false;
	}

	public void LoggedIn(string userId)
	{
	}
}
