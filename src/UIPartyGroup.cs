/*
 * Fills up to six rows of one rating table and inserts the player's own row where the player's
 * value would rank. Rows are filled one at a time, each waiting until its avatar has loaded, and
 * loaded turns true after the last row.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using CyroNor;
using CyroNor.Social;
//==============================================================================
public class UIPartyGroup : MonoBehaviour
{
  public UIPartyItem[] partyItems;

  private bool playerSetted;

  internal bool loaded { get; private set; }

  private void Start()
  {
    if (partyItems != null)
    {
      foreach (UIPartyItem item in partyItems)
      {
        item.enabled = true;
      }
    }
  }

  //------------------------------------------------------------
  public void SetData(string ratingName, List<DC_Rating> data, int playerRating)
  {
    StartCoroutine(DoSetData(ratingName, data, playerRating));
  }

  //------------------------------------------------------------
  IEnumerator DoSetData(string ratingName, List<DC_Rating> data, int playerRating)
  {
    loaded = false;
    playerSetted = false;
    
    // Padding with empty ratings always gives at least six rows. The padding is added to the
    // caller's list, and partyItems must have one slot per entry in data.
    if (data.Count < 6)
    {
      for (int i = data.Count; i < 6; i++)
      {
        DC_Rating rating = new DC_Rating();
        data.Add(rating);
      }
    }

    for (int index = 1; index <= data.Count; ++index)
    {
      DC_Rating rating = data[index - 1];
      UIPartyItem item = partyItems[index - 1];

      int r1 = rating.rating;
      int r2 = playerRating;

      // Race values are times, so lower is better; negating both turns the comparison below into
      // "higher wins". A player value of 0, meaning no result, is set just below the entry so the
      // player ranks last.
      if (ratingName == "races0" || ratingName == "races1")
      {
        r1 = -r1;
        r2 = -r2;

        if (r2 == 0)
          r2 = r1 - 1;
      }

      // Each entry keeps its row while it beats the player within the top five. Example: entries
      // 900, 800, 700, 600, 500, 400 and player 750 give rows 900, 800, the player at place 3,
      // then 600, 500, 400, so the 700 entry is replaced rather than shifted.
      if (r1 > r2 && index < 6 || playerSetted)
      {
        item.SetData(index, ratingName, rating);
        item.frame.SetActive(false);
      }
      else
      {
        DC_Rating playerRatingData = new DC_Rating();
        playerRatingData.networkinfo = Player.Data.networkInfo;
        playerRatingData.rating = playerRating;

        if (index == 6)
        {
          // A player outside the top five takes the sixth row with index 0, which hides the place
          // badge.
          item.SetData(0, ratingName, playerRatingData);
        }
        else
        {
          item.SetData(index, ratingName, playerRatingData);
        }
        playerSetted = true;
      }
      
      while (!item.loaded)
      {
        yield return new WaitForFixedUpdate();
      }
    }

    loaded = true;
  }
}
