/*
 * Resizes a panel background and moves its tip object to fit the number of children under modules,
 * re-checked about every 0.1 seconds.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class SundryItem : MonoBehaviour
{
	public Image background;

	public GameObject modules;

	public GameObject tip;

	private float updateTimeSpan;

	private void Update()
	{
		updateTimeSpan += Time.deltaTime;
		if (updateTimeSpan > 0.1f)
		{
			DoUpdate();
		}
	}

	private void DoUpdate()
	{
		updateTimeSpan = 0.0f;

		int num = modules.transform.childCount;

		// Thresholds are tested from largest down. For example, 6 children give height 665 and tip
		// y 35, and fewer than 3 give 585 and y 110.
		if (num >= 9)
		{
			background.rectTransform.sizeDelta = new Vector2(400.0f, 750.0f);
			tip.transform.localPosition = new Vector3(0.0f, -70.0f);
			return;
		}

		if (num >= 7)
		{
			background.rectTransform.sizeDelta = new Vector2(400.0f, 720.0f);
			tip.transform.localPosition = new Vector3(0.0f, -30.0f);
			return;
		}

		if (num >= 5)
		{
			background.rectTransform.sizeDelta = new Vector2(400.0f, 665.0f);
			tip.transform.localPosition = new Vector3(0.0f, 35.0f);
			return;
		}

		if (num >= 3)
		{
			background.rectTransform.sizeDelta = new Vector2(400.0f, 620.0f);
			tip.transform.localPosition = new Vector3(0.0f, 75.0f);
			return;
		}

		background.rectTransform.sizeDelta = new Vector2(400.0f, 585.0f);
		tip.transform.localPosition = new Vector3(0.0f, 110.0f);
		return;
	}
}
