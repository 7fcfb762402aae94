/*
 * Activates one named child background of a ribbon and optionally sets its TitleText label. It
 * throws when the expected children are missing.
 */
using System;
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.UI;

public class RibbonViewModel : LanmeLia
{
	public enum Backgrounds {
		TournamentRed,
		GameResultWin,
		GameResultLose,
		GameResultDraw,
		CrossPromo
	}
	
	public void Init(String text, Backgrounds backgroundName)
	{
		// The enum name is appended, so Backgrounds.CrossPromo looks up "BackgroundCrossPromo".
		// Other backgrounds are not deactivated.
		Transform background = gameObject.transform.Find("Background" + backgroundName);
		
		if (background == null)
		{
			throw new UnityException("Ribbon view malformed, cannot find Background" + backgroundName);
		}

		if (text != null && text.Length > 0)
		{
			Transform textObject = background.Find("TitleText");
			if (textObject == null)
			{
				throw new UnityException("Ribbon view malformed, cannot find text in " + backgroundName);
			}
			
			textObject.gameObject.GetComponent<Text>().text = text;
		}

		background.gameObject.SetActive(true);
	}
}
