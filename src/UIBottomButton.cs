/*
 * Holds the id that UIBottomPanel matches to pick a toggle.
 */
using UnityEngine;

public class UIBottomButton : MonoBehaviour
{
	public int id;
}
