/*
 * Sets this object's label to one localized string, chosen at random from the texts keys when it
 * starts.
 */
using System;
using UnityEngine;
using CyroNor;
using CyroNor.Utils;

[RequireComponent(typeof(UILabel))]
public class UIRandomLabel : MonoBehaviour
{
	public string[] texts;
	
	private void Start()
	{
		// Integer Range excludes its upper bound, so id runs from 0 to Length - 1.
		int id = UnityEngine.Random.Range(0, texts.Length);
		GetComponent<UILabel>().text = CyroNor.Utils.LocaleManager.GetString(texts[id]);
	}
}
