/*
 * Placeholder row that only exposes a background sprite.
 */
using UnityEngine;

public class UIPDAEmptyItem : MonoBehaviour
{
	public UISprite backgroundSprite;
}
