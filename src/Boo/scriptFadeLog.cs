/*
 * Fades a log line out: Start and Revive set the timer to fadeOutDelay + fadeOutTime, and each
 * frame alpha is the remaining time over fadeOutTime, capped at 1. With 5 and 3, the line stays
 * opaque 5 seconds, then fades over 3.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


//a line of the log window that fades out after a while
[Serializable]
public class scriptFadeLog : MonoBehaviour
{
	public float fadeOutDelay;

	public float fadeOutTime;

	private Text myText;

	private float fadeOutTimer;

	public scriptFadeLog()
	{
		fadeOutDelay = 5f;
		fadeOutTime = 3f;
	}

	public virtual void Start()
	{
		myText = GetComponent<Text>();
		this.Revive();
	}

	public virtual void Update()
	{
		Color color;
		fadeOutTimer = Mathf.Max(0, fadeOutTimer - Time.deltaTime);
		if (myText)
		{
			color = myText.color;
			color.a = Mathf.Min(1, fadeOutTimer / fadeOutTime);
			myText.color = color;
		}
	}

	public virtual void Revive()
	{
		fadeOutTimer = fadeOutDelay + fadeOutTime;
	}
}
