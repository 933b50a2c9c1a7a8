/*
 * Shows a sliding list of race bet options, each with a bar for how many races use that bet. Show
 * and Hide only flip a flag, and Update eases the panel clip region toward the matching position
 * each frame. Show also asks the server for race counts, which the items read from the response
 * event. SetData rebuilds the items and selects the first bet.
 */
using System.Collections.Generic;
using UnityEngine;
//==============================================================================
public class DC_BetItem
{
  public string name;
  public int bet;
  public int betCurrency;
  public float rate;
  public Color color;

  //---------------------------------------------------------------
  public DC_BetItem(string name, int betCurrency, int bet, Color color)
  {
    this.name = name;
    this.betCurrency = betCurrency;
    this.bet = bet;
    this.color = color;
    }
}

//------------------------------------------------------------------------------
public class UIRaceBetList : GameEvent
{
  [SerializeField] public Color colorRUR;
  [SerializeField] public Color colorEUR;

  [SerializeField] public UIRaceBetListItem prefItem;
  [SerializeField] public Transform rootItems;

  private bool show;
  /// <summary>
  /// Clip region y when hidden; endPositionList below is y when shown.
  /// </summary>
  public int startPositionList = 200;
  public int endPositionList = -120;
  private UIPanel panel;

  //------------------------------------------------------------
  private void Start()
  {
    prefItem.gameObject.SetActive(false);

    panel = GetComponent<UIPanel>();
  }

  //------------------------------------------------------------
  public override void OnGameEvent(ClientEvent eName, params object[] args)
  {
    switch (eName)
    {
      case ClientEvent.RaceBetListShow:
        Show();
        break;
      case ClientEvent.RaceBetListHide:
        Hide();
        break;
    }
  }

  //------------------------------------------------------------
  public void Show()
  {
    show = true;

    Request.RaceGetCount();
  }

  //------------------------------------------------------------
  public void Hide()
  {
    show = false;
  }

  public void Switch()
  {
    if (show)
    {
      Hide();
    }
    else
    {
      Show();
    }
  }

  //------------------------------------------------------------
  public void SetData(List<DC_BetItem> list)
  {
    Lib.RemoveObjects(rootItems);
    
    foreach (DC_BetItem data in list)
    {
      UIRaceBetListItem item = Lib.AddObject<UIRaceBetListItem>(prefItem, rootItems, true);
      item.SetData(data);
    }

    rootItems.GetComponent<UIGrid>().Reposition();

    // The first bet becomes the current selection, so the list must not be empty.
    GameEventDispatcher.GameEvent(ClientEvent.RaceSelectBet, list[0]);
  }
    
  //------------------------------------------------------------
  void Update()
  {
    if (panel == null)
    {
      return;
    }

    Vector4 ClipRegion = panel.baseClipRegion;
    // Lerp with deltaTime*10 closes about a sixth of the remaining gap per frame at 60 fps, so the
    // panel eases in and never lands exactly on the target.
    if (show) ClipRegion.y = Mathf.Lerp(ClipRegion.y, endPositionList, Time.deltaTime * 10f);
    else ClipRegion.y = Mathf.Lerp(ClipRegion.y, startPositionList, Time.deltaTime * 10f);
    panel.baseClipRegion = ClipRegion;
  }
}
