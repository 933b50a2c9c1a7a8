using UnityEngine;

/// <summary>
/// A button of the gadget bar, standing for the gadget with its stringID.
/// </summary>
public class UIGadgetButton : MonoBehaviour
{
	public string stringID;
	public Transform rootSaleIcon;

	public void SetData(DC_ShopGadget data)
	{
	}
}
