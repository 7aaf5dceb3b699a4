/*
 * Reports the browser sign-in round trip: OnVerified dispatches Verified and stamps the time, and
 * when the app gains focus a check 3 seconds later dispatches NotVerified unless a verification
 * arrived within the previous 10 seconds.
 */
using System;
using System.Collections;
using Melvezo;
using UnityEngine;


public class TwitterListener : MonoBehaviour
{
	public class Verified : MessageBase
	{
		public string access_token;
	}

	public class NotVerified : MessageBase
	{
	}

	private DateTime startDateTime;

	private Chore domain;

	public void OnVerified(string url)
	{
		GameSystem.Dispatch(new Verified
		{
			access_token = url
		}, null, null);
		startDateTime = DateTime.Now;
	}

	public void OnApplicationFocus(bool isPause)
	{
		if (isPause)
		{
			if (domain != null)
			{
				domain.Cancel();
			}
			// Cancelling first keeps a single pending check, so repeated focus changes don't
			// stack.
			domain = Chore.Execute(CheckVerify);
		}
	}

	private IEnumerator CheckVerify()
	{
		yield return WaitFor.Seconds(3f);
		// If OnVerified never ran, startDateTime keeps its default far in the past, so NotVerified
		// is always sent.
		if (DateTime.Now.CompareTo(startDateTime.AddSeconds(10.0)) >= 0)
		{
			GameSystem.Dispatch(new NotVerified(), null, null);
		}
	}
}
