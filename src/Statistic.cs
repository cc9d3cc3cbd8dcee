/*
 * Holds four settable string properties and has no behavior.
 */
using UnityEngine;

public class Statistic
{
	public string title
	{
		get;
		set;
	}

	public string icon
	{
		get;
		set;
	}

	public string value
	{
		get;
		set;
	}
	
	public string gainValue
	{
		get;
		set;
	}
}
