/*
 * Shows loading progress: other code sets or adds to a running total, and each frame Update copies
 * it to the Slider child and to the percentage text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


[Serializable]
public class scriptLoadingScreen : MonoBehaviour
{
	public Text loadingText;

	public Texture2D loadedBarFill;

	private Slider loadingSlider;

	private float totalLoaded;

	public scriptLoadingScreen()
	{
	}

	public virtual void Start()
	{
		Transform sliderTransform;
		sliderTransform = transform.Find("Slider");
		if (sliderTransform)
		{
			loadingSlider = sliderTransform.GetComponent<Slider>();
		}
	}

	public virtual void Update()
	{
		if (loadingText && loadingSlider)
		{
			loadingSlider.value = totalLoaded;
			// The cast truncates, so 99.9 shows as 99%.
			loadingText.text = "Loading: " + (int)totalLoaded + "%";
		}
	}

	public virtual void setLoaded(float newLoaded)
	{
		totalLoaded = newLoaded;
	}

	public virtual void addLoaded(float newLoaded)
	{
		totalLoaded += newLoaded;
	}
}
