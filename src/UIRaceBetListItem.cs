/*
 * Shows one bet option as a colored name and a bar showing how many races use that bet amount. The
 * counts arrive in the race-count response, which maps bet amounts, written as strings, to counts.
 * Selecting an item announces the bet and closes the list.
 */
using System.Collections;
using CyroNor;
using UnityEngine;
 //==============================================================================
public class UIRaceBetListItem : GameEvent
{
  public UILabel labelName;
  public UISlider sliderRate;
  public DC_BetItem data;

  //---------------------------------------------------------------  
  public override void OnGameEvent(ClientEvent eName, params object[] args)
  {
    switch (eName)
    {
      case ClientEvent.ResponseRaceGetCount:
        // Items that have had no SetData ignore the response.
        if (data != null)
        {
          ExpandoObject response = (ExpandoObject)args[0];
          list = (ExpandoObject)response["list"];
          int rate = GetRate(data.bet.ToString());
          // A count of 5 fills the bar; for example, 2 gives 0.4.
          sliderRate.value = rate / 5f;
        }
        break;
    }
  }

  private ExpandoObject list;
  
  //---------------------------------------------------------------  
  private int GetRate(string bet)
  {
    if (list == null || !list.HasMember(bet))
    {
      return 0;
    }

    // A missing list or a missing bet key yields 0, which leaves the bar empty.
    return (int)list[bet];
  }

  //---------------------------------------------------------------  
  public void SetData(DC_BetItem data)
  {
    this.data = data;
    labelName.text = data.name;
    labelName.color = data.color;
    sliderRate.value = 0;
  }
    
  //---------------------------------------------------------------  
  public void Select()
  {
    // The bet is announced before the list is hidden.
    GameEventDispatcher.GameEvent(ClientEvent.RaceSelectBet, data);
    GameEventDispatcher.GameEvent(ClientEvent.RaceBetListHide);
  }
}
