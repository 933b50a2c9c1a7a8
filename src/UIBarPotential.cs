/*
 * Sets two sprite fills to value1/max and value2/max; e.g. 30 with max 60 fills half.
 */
using UnityEngine;

public class UIBarPotential : MonoBehaviour
{
	public UISprite bar1;
	public UISprite bar2;
	
	public void SetData( int value1, int value2, float max )
	{
		bar1.fillAmount = value1 / max;
		bar2.fillAmount = value2 / max;
	}
}
