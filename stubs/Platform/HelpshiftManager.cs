// Stand-in for the Helpshift help desk and rating prompts: nothing is shown.
public class HelpshiftManager
{
	public void ShowAlertToRateApp()
	{
	}

	public void ShowSingleFAQ(string id)
	{
	}

	public void ShowFAQSection(string id)
	{
	}

	public void ShowFAQs()
	{
	}

	public void GetNotifications()
	{
	}
}
