/*
 * Shows one leaderboard row: place, transliterated name, avatar and the rating value in the label
 * style chosen by the rating name. loaded stays false from SetData until the avatar callback
 * fires, and UIPartyGroup polls it to fill rows one by one. Tapping a row opens the popup for that
 * user unless the row is the player.
 */
using System.Collections.Generic;
using UnityEngine;

using CyroNor;
using CyroNor.Social;
using CyroNor.TunerLife;
//==============================================================================
public class UIPartyItem : MonoBehaviour
{
	public UILabel labelPlace;
	public UILabel labelName;

	public UITexture avatar;
	public GameObject frame;
	public GameObject objPlace;
  
  public List<GameObject> labelTypes;
  
	public DC_NetworkInfo networkInfo;
	public DC_User user;

	private UILabel labelRating;

	//------------------------------------------------------------
	void Start()
  {
    foreach (GameObject child in labelTypes)
    {
      child.SetActive(false);
    }
  }
	
  internal bool loaded { get; private set; }
  
  //------------------------------------------------------------
  public void SetData(int index, string ratingName, DC_Rating rating)
  {
    loaded = false;

    string net_id = "FB";

    if (rating.name != null && rating.name.Length > 1)
    {
      net_id = rating.name.Substring(0, 2);
    }

    // Without network info in the rating, the row keeps the networkInfo it had before.
    if (rating != null && rating.networkinfo != null)
    {
      networkInfo = rating.networkinfo;
    }
    user = User.SetNetworkInfo(networkInfo);

    // Get place
    if (index > 0)
    {
		labelPlace.text = index.ToString();
    }
    else if (objPlace != null)
    {
      objPlace.SetActive(false);
    }

    string userName = networkInfo.first_name + "\n" + networkInfo.last_name;
    if (AppConfig.locale != "ru")
    {
      userName = Translit.Transliterate(userName);
    }
    labelName.text = userName;

    foreach (GameObject child in labelTypes)
    {
      child.SetActive(false);
    }

    // labelTypes needs at least five entries, in the order of these rating names. "king" matches
    // no case, so labelRating keeps whatever an earlier call left in it.
    switch (ratingName)
    {
      case "eloRatings":
        labelTypes[0].SetActive(true);

        labelRating = labelTypes[0].GetComponentInChildren<UIPartyLabel>().label;

        break;

      case "euroRatings":
        labelTypes[1].SetActive(true);
                
        labelRating = labelTypes[1].GetComponentInChildren<UIPartyLabel>().label;

        break;

      case "ratings":
        labelTypes[2].SetActive(true);

        labelRating = labelTypes[2].GetComponentInChildren<UIPartyLabel>().label;

        break;

      case "races0":
        labelTypes[3].SetActive(true);

        labelRating = labelTypes[3].GetComponentInChildren<UIPartyLabel>().label;

        break;

      case "races1":
        labelTypes[4].SetActive(true);

        labelRating = labelTypes[4].GetComponentInChildren<UIPartyLabel>().label;

        break;
    }

    if (labelRating != null)
    {
      if (ratingName == "races0" || ratingName == "races1")
      {
        // Race values are stored in thousandths: 12345 shows as "12.345" and 12005 as "12.005".
        labelRating.text = string.Format("{0}.{1:000}", rating.rating / 1000, rating.rating % 1000);
      }
      else
      {
        labelRating.text = rating.rating.ToString();
      }
    }
   
    // The king slot loads the medium photo and every other row the small one; either path ends in
    // OnAvatarLoaded.
    if (ratingName == "king")
    {
      ImageLoader.Load(networkInfo.photo_medium, OnAvatarLoaded, avatar, false);
    }
    else
    {
      ImageLoader.Load(networkInfo.photo_small, OnAvatarLoaded, avatar, false);
    }
  }

	//------------------------------------------------------------
	public void Select()
	{
		if (user.id == Player.Data.id)
			return;
		GameEventDispatcher.GameEvent(ClientEvent.PopUpShow, user);
	}

	//------------------------------------------------------------
	private void OnAvatarLoaded(DataImage data)
	{
    // The image data is ignored; only the callback itself matters, because it signals that the row
    // is finished.
    loaded = true;
	}
}
