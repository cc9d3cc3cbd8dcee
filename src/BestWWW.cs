/*
 * The constructor sends the request with caching off. BestHTTP's callback fills text on success or
 * error otherwise, and sets done last, so a poller that sees isDone finds the result already set.
 */
using System;
using BestHTTP;

/// <summary>
/// WWW-style text download over BestHTTP: poll isDone, then read text or error.
/// </summary>
public class BestWWW
{
	private volatile bool done;

	public BestWWW(string url)
	{
		HTTPRequest request = new HTTPRequest(new Uri(url), OnFinished);
		request.DisableCache = true;
		request.Send();
	}

	public bool isDone { get { return done; } }
	public string text { get; private set; }
	public string error { get; private set; }

	private void OnFinished(HTTPRequest request, HTTPResponse response)
	{
		if (request.State == HTTPRequestStates.Finished && response != null && response.IsSuccess)
		{
			text = response.DataAsText;
		}
		else if (request.State == HTTPRequestStates.Finished && response != null)
		{
			// The request finished with a failing status; error holds the code and the message.
			error = response.StatusCode + " " + response.Message;
		}
		else
		{
			// No response: the exception message, or else the request's final state name.
			error = request.Exception != null ? request.Exception.Message : request.State.ToString();
		}
		done = true;
	}
}
