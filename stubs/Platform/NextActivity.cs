// Stand-in for the Android activity bridge: no signed-in user, no auto-login; file hashes are computed here.
using System;
using System.IO;
using System.Security.Cryptography;

public class NextActivity
{
	private static NextActivity instance;

	public static NextActivity Instance
	{
		get
		{
			if (instance == null)
				instance = new NextActivity();
			return instance;
		}
	}

	public string getUserID()
	{
		return string.Empty;
	}

	public bool isAutoLoginEnabled()
	{
		return false;
	}

	public void showAchievements()
	{
	}

	public string GetSHA1FromFile(string path)
	{
		using (SHA1 sha1 = SHA1.Create())
		using (FileStream stream = File.OpenRead(path))
		{
			return BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
		}
	}
}
