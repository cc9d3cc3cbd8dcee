// Stand-in for the Facebook sign-in and sharing wrapper: never logged in, every request is refused.
using System;

public class FacebookManager
{
	public event Action OnLoginReady;
	public event Action OnLoginCancel;
	public event Action<bool> OnInviteReady;

	public bool ScreenShotReady { get; set; }

	public bool IsConnected()
	{
		return false;
	}

	/// <summary>
	/// Signing in cannot succeed, so the login is reported as cancelled.
	/// </summary>
	public void Login()
	{
		if (OnLoginCancel != null)
			OnLoginCancel();
	}

	public void Logout()
	{
	}

	public void EnableFacebook()
	{
	}

	public string GetUserId()
	{
		return string.Empty;
	}

	public void TryInvitingFriends()
	{
		if (OnInviteReady != null)
			OnInviteReady(false);
	}

	public void GetOwnProfileImageAuto(string id, Action<string, string> callback)
	{
	}

	public void GetProfileImageAuto(string id, string facebookId, Action<string, string> callback)
	{
	}

	/// <summary>
	/// Nothing is shared; the screenshot is released at once.
	/// </summary>
	public void ShareNative(byte[] png)
	{
		ScreenShotReady = true;
	}
}
