/*
 * Runs the party rating screen. On the Party scene event it requests ratings and fades the panel
 * in. The response fills the king slot and queues five rating groups. A coroutine chain fills the
 * groups one after another, each step waiting until the previous group reports loaded, so their
 * avatar loads do not overlap. Update keeps the header title in step with the slider position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CyroNor;
using CyroNor.Utils;
//==============================================================================
public class UIParty : GameEvent
{
  [SerializeField] public UIPanel panel;
  [SerializeField] public UILabel labelTitle;

  [SerializeField] public UISlider slider;

  [SerializeField] public UIPartyItem kingItem;
  [SerializeField] public UIPartyGroup[] groupItems;
  [SerializeField] public Transform rootGroupList;
  
  public DC_PartyRatings partyRatings;
  UIGrid grid;
  /// <summary>
  /// -1 never matches a slider index, so after Show the next Update always writes the title.
  /// </summary>
  int mLastVisibleGroupIndex;

  /// <summary>
  /// Each entry holds the arguments for one FillGroup call, and entries are taken in the order they
  /// were queued.
  /// </summary>
  Queue<FillGroupQueueItem> mFillGroupQueue;

  //------------------------------------------------------------
  private void Start()
  {
  }

  //------------------------------------------------------------
  public override void OnGameEvent(ClientEvent eName, params object[] args)
  {
    switch (eName)
    {
      case ClientEvent.SceneSetted:
        GarageSceneType type = (GarageSceneType)args[0];
        if (type == GarageSceneType.Party)
          Show();
        else
          Hide();
        break;

      case ClientEvent.ResponseUserRating:
        // The payload in args[0] is the raw rating response, which DataClass.Parse turns into
        // DC_PartyRatings.
        UpdateData((ExpandoObject)args[0]);
        break;
    }
  }

  //------------------------------------------------------------
  public void Show()
  {
    Request.UserRating();

    mLastVisibleGroupIndex = -1;
    panel.GetComponent<TweenAlpha>().PlayForward();
  }

  //------------------------------------------------------------
  public void Hide()
  {
    panel.GetComponent<TweenAlpha>().PlayReverse();
  }

  //------------------------------------------------------------
  void UpdateData(ExpandoObject data)
  {
    partyRatings = DataClass.Parse<DC_PartyRatings>(data);

    // Index 0 hides the place badge, and the label is then reused to show the king's level, which
    // is computed from his rating.
    kingItem.SetData(0, "king", partyRatings.king);

    kingItem.labelPlace.text = CyroNor.TunerLife.Global.CalculateUserLevel(partyRatings.king.rating).ToString();

    if (mFillGroupQueue == null)
    {
      mFillGroupQueue = new Queue<FillGroupQueueItem>();
    }

    // groupItems needs at least five slots. Each group is paired with the player's own value for
    // that rating, which UIPartyGroup uses to place the player's row.
    mFillGroupQueue.Enqueue(new FillGroupQueueItem(groupItems[0], "eloRatings", partyRatings.eloRatings, partyRatings.eloRating));
    mFillGroupQueue.Enqueue(new FillGroupQueueItem(groupItems[1], "euroRatings", partyRatings.euroRatings, partyRatings.reputationGainedToday));
    mFillGroupQueue.Enqueue(new FillGroupQueueItem(groupItems[2], "ratings", partyRatings.ratings, Player.UserInfo.reputation));
    mFillGroupQueue.Enqueue(new FillGroupQueueItem(groupItems[3], "races0", partyRatings.races0, partyRatings.bestRaceResult0));
    mFillGroupQueue.Enqueue(new FillGroupQueueItem(groupItems[4], "races1", partyRatings.races1, partyRatings.bestRaceResult1));

    StartCoroutine(ProcessFillGroupQueue());
  }

  //------------------------------------------------------------
  IEnumerator ProcessFillGroupQueue()
  {
    yield return new WaitForFixedUpdate();

    // A second chain, started by a later response, may have taken the last entry.
    if (mFillGroupQueue.Count == 0)
      yield break;
    FillGroupQueueItem entry = mFillGroupQueue.Dequeue();
    // item.loaded turns true only after every row in the group has loaded its avatar, so this loop
    // blocks the next group until then.
    UIPartyGroup item = FillGroup(entry.group, entry.ratingName, entry.data, entry.playerRating);

    while (!item.loaded)
    {
      yield return new WaitForFixedUpdate();
    }

    if (mFillGroupQueue.Count > 0)
    {
      // Each step starts the next one itself, so the chain ends when the queue is empty.
      StartCoroutine(ProcessFillGroupQueue());
    }
  }

  //------------------------------------------------------------
  UIPartyGroup FillGroup(UIPartyGroup item, string ratingName, List<DC_Rating> data, int playerRating)
  {
    item.SetData(ratingName, data, playerRating);
    
    return item;
  }

  //------------------------------------------------------------
  void Update()
  {
    // A slider value in 0..1 maps to header indexes 0..4; for example 0.6 gives 2, which reads
    // "PARTY_HEADER_2".
    int index = (int)(slider.value * 4f);
    if (index != mLastVisibleGroupIndex)
    {
      mLastVisibleGroupIndex = index;
      labelTitle.text = LocaleManager.GetString("PARTY_HEADER_" + index);
    }
  }

  //------------------------------------------------------------
  internal class FillGroupQueueItem
  {
    internal UIPartyGroup group;
    internal string ratingName;
    internal List<DC_Rating> data;
    internal int playerRating;

    internal FillGroupQueueItem(UIPartyGroup item, string ratingName, List<DC_Rating> data, int playerRating)
    {
      this.group = item;
      this.ratingName = ratingName;
      this.data = data;
      this.playerRating = playerRating;
    }
  }
}
