/*
 * Keeps a scrolling log of text lines cloned from a template row and fades the window background
 * and scrollbar when idle. Revive sets a countdown of fadeOutDelay plus fadeOutTime and revives
 * each line's scriptFadeLog; scroll input revives it, otherwise Update counts down. Alpha stays at
 * its original value through the delay, then falls linearly to zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


[Serializable]
public class scriptLogWindow : MonoBehaviour
{
	public RectTransform textSample;

	public float fadeOutDelay;

	public float fadeOutTime;

	private Scrollbar scrollbar;

	private CanvasGroup scrollbarGroup;

	private List<Transform> LogList;

	private Image myImage;

	private float fadeOutTimer;

	private float originalAlpha;

	private float originalScrollAlpha;

	public scriptLogWindow()
	{
		fadeOutDelay = 5f;
		fadeOutTime = 3f;
		LogList = new List<Transform>();
	}

	public virtual void Start()
	{
		Transform scrollbarTransform;
		myImage = transform.GetComponent<Image>();
		originalAlpha = myImage.color.a;
		scrollbarTransform = transform.Find("LogScrollbar");
		if (scrollbarTransform)
		{
			scrollbar = scrollbarTransform.GetComponent<Scrollbar>();
			scrollbarGroup = scrollbarTransform.GetComponent<CanvasGroup>();
			originalScrollAlpha = scrollbarGroup.alpha;
		}
		this.Revive();
	}

	public virtual void Update()
	{
		Color color;
		if (Input.GetAxis("ScrollLogWindow") != 0)
		{
			scrollbar.value += Input.GetAxis("ScrollLogWindow") * Time.deltaTime;
			this.Revive();
		}
		else if (!(fadeOutTimer <= 0))
		{
			fadeOutTimer = Mathf.Max(0, fadeOutTimer - Time.deltaTime);
		}
		if (myImage)
		{
			color = myImage.color;
			// With the defaults, a timer from 8 down to 3 keeps full alpha; at 1.5 the ratio is
			// 0.5, giving half the original alpha.
			color.a = originalAlpha * Mathf.Min(1, fadeOutTimer / fadeOutTime);
			myImage.color = color;
		}
		if (scrollbarGroup)
		{
			scrollbarGroup.alpha = originalScrollAlpha * Mathf.Min(1, fadeOutTimer / fadeOutTime);
		}
	}

	public virtual void AddLog(string newStr)
	{
		// Removing before adding, only when over 40, caps the list at 41 lines.
		if (LogList.Count > 40)
		{
			UnityEngine.Object.Destroy(LogList[0].gameObject);
			LogList.RemoveAt(0);
		}
		RectTransform logLine;
		logLine = (RectTransform)UnityEngine.Object.Instantiate(textSample, textSample.position, textSample.rotation);
		// Reparenting keeps world scale by default, so local scale is reset afterwards.
		logLine.SetParent(textSample.parent);
		logLine.localScale = Vector3.one;
		logLine.gameObject.SetActive(true);
		logLine.GetComponent<Text>().text = newStr;
		LogList.Add(logLine);
	}

	public virtual void Revive()
	{
		scriptFadeLog fadeLog;
		fadeOutTimer = fadeOutDelay + fadeOutTime;
		foreach (Transform logLine in LogList)
		{
			fadeLog = logLine.GetComponent<scriptFadeLog>();
			if (fadeLog)
			{
				fadeLog.Revive();
			}
		}
	}
}
