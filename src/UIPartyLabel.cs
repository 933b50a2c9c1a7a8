/*
 * Holds the label that UIPartyItem finds and writes the rating into.
 */
using UnityEngine;
//==============================================================================
public class UIPartyLabel : MonoBehaviour
{
  public UILabel label;
}
