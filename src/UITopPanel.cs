/*
 * UITopPanelLeft fills the top bar from Player.Data on start and on PlayerDataChanged or
 * PlayerRURChanged. It compares each money balance with the value saved at the previous update and
 * fires BubbleShow with the difference at that currency's pivot. UITopPanelRight shows the
 * tournament button from server state at start and on calendar responses, and forwards its button
 * clicks as events.
 */
using UnityEngine;
using CyroNor.Utils;
using CyroNor.TunerLife;

public class UITopPanelLeft : GameEvent
{
	public UIPanel panel;

	public UITexture avatar;
	public UILabel labelCarName;
	public UILabel labelLevel;
	public UILabel labelReputation;
	public UILabel labelEnergy;
	public UILabel labelMoneyRUR;
	public UILabel labelMoneyEUR;
    public UISlider barReputation;
	public UISlider barEnergy;

	public Transform pivotRUR;
	public Transform pivotEUR;

    private DC_User playerData;
    /// <summary>
    /// -1 means no balance has been recorded yet, so the first update fires no bubble.
    /// </summary>
    private int moneyRU = -1;
    private int moneyEU = -1;

    // Use this for initialization
	void Start () 
	{
        UpdateData();
	}

    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
		switch(eName)
		{
			case ClientEvent.PlayerDataChanged:
                UpdateData();
                
				break;

			case ClientEvent.PlayerRURChanged:
				UpdateData();
            break;
		}
    }

    private void UpdateData()
    {
        if (playerData != null && Player.UserInfo != null && moneyEU != -1 && moneyRU != -1)
        {
            // The difference uses Player.UserInfo against the saved balances before they are
            // overwritten: 500 falling to 450 shows a -50 bubble.
            int changeRUR = Player.UserInfo.moneyRU - moneyRU;
            if (changeRUR != 0)
            {
                GameEventDispatcher.GameEvent(ClientEvent.BubbleShow, changeRUR, pivotRUR);
            }

            int changeEUR = Player.UserInfo.moneyEU - moneyEU;
            if (changeEUR != 0)
            {
                GameEventDispatcher.GameEvent(ClientEvent.BubbleShow, changeEUR, pivotEUR);
            }
        }

        playerData = Player.Data;

        // Missing data returns early, before the saved balances are updated.
        if (playerData == null || playerData.userInfo == null) return;

        moneyEU = playerData.userInfo.moneyEU;
        moneyRU = playerData.userInfo.moneyRU;
		labelCarName.text = LocaleManager.GetString(playerData.userInfo.carName);

		int level = Global.CalculateUserLevel(playerData.userInfo.reputation);
		// Level 1 or below counts from 0 reputation.
		int LevelPointFrom = level <= 1 ? 0 : Global.CalculateUserLevelLimit(level);
		int LevelPointTo = Global.CalculateUserLevelLimit(level+1);

		labelLevel.text = LocaleManager.GetString("TOPPANEL_LEVEL")+" "+level;
		// Progress within the level: reputation 150 between 100 and 300 gives 0.25.
		barReputation.value = (float)(playerData.userInfo.reputation-LevelPointFrom)/(LevelPointTo-LevelPointFrom);
		// Values of 10000 or more are shown in thousands; the integer division runs before
		// rounding, so 12500 shows as "12K".
		labelReputation.text = (playerData.userInfo.reputation<10000 ? playerData.userInfo.reputation.ToString() : Mathf.RoundToInt(playerData.userInfo.reputation/1000)+"K")+" / "+(LevelPointTo<10000 ? LevelPointTo.ToString() : Mathf.RoundToInt(LevelPointTo/1000)+"K");

		// Energy is stored on a 0 to 100 scale.
		barEnergy.value = playerData.userInfo.energy / 100f;//0...1
        labelEnergy.text = playerData.userInfo.energy+"%";
        labelMoneyRUR.text = TextUtil.GetRUR(playerData.userInfo.moneyRU);
        labelMoneyEUR.text = TextUtil.GetEUR(playerData.userInfo.moneyEU);

		ImageLoader.Load(playerData.networkInfo.photo_small, avatar, false);
    }

    public void WalletShow()
    {
        GameEventDispatcher.GameEvent(ClientEvent.WalletShow);
    }

    public void RadioShow()
    {
        GameEventDispatcher.GameEvent(ClientEvent.RadioShow);
    }
}

public class UITopPanelRight : GameEvent
{
	public GameObject buttonTournament;

	// Use this for initialization
	void Start () 
	{
		if(buttonTournament != null)
		{
			buttonTournament.SetActive(Global.Server.Tournament.Available);
		}
	}

    public override void OnGameEvent(ClientEvent eName, params object[] args)
    {
		switch(eName)
		{
			case ClientEvent.ResponseCalendarEvents:
				if(buttonTournament != null)
				{
					buttonTournament.SetActive(Global.Server.Tournament.Available);
				}
				break;
		}
    }

    public void RadioShow()
    {
		// Unlike the left panel's RadioShow, this one raises SoundOptionShow.
		GameEventDispatcher.GameEvent(ClientEvent.SoundOptionShow);
    }

	public void ShowTournamentWindow()
	{
		TournamentRatingWindow.Show();
	}
}
