using UnityEngine;

/// <summary>
/// The sale sign on the top panel's wallet button.
/// </summary>
public class TopPanelWalletSaleIcon : MonoBehaviour
{
	public GameObject flag;
}
