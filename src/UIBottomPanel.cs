/*
 * Drives the bottom navigation bar. Each Select* method except SelectGarage clears the visited
 * friend and dispatches SceneSet; SelectGarage also clears it after first resetting
 * ListGUI.curScene when a friend was set. The panel reacts to the resulting SceneSetted event by
 * switching on the toggle whose UIBottomButton id matches the scene. Entering your own garage
 * front re-enables the buttons and hides the lock overlay, while CarShopLockButtons disables them
 * and shows it. Quest responses set the mail badge.
 */
using CyroNor;
using CyroNor.TunerLife;
using CyroNor.Utils;
using UnityEngine;
using System.Collections.Generic;

public class UIBottomPanel : GameEvent
{
	public UIPanel panel;
	public UIButton buttonRace;
	public GameObject objLockButtons;
	
	public List<UIBottomButton> buttons;
	
	public GameObject mail;
	public UILabel labelMail;

	/// <summary>
	/// The badge stays hidden until a ResponseQuestGet reports a non-zero count.
	/// </summary>
	void Start()
	{
		mail.SetActive( false );
	}
	
	public override void OnGameEvent( ClientEvent eName, params object[] args )
	{
		switch( eName )
		{
			case ClientEvent.SceneSetted: {
				GarageSceneType newScene = (GarageSceneType)args[0];
				// Buttons are unlocked only on the garage front of the player's own garage; other
				// scenes leave the enabled state unchanged.
				if( newScene == GarageSceneType.CarFront && Player.curFriend == null )
				{
					SetSelected( 1 );
					SetStatusButton( true );
					objLockButtons.SetActive( false );
				}
				if( newScene == GarageSceneType.Styling )
				{
					SetSelected( 2 );
				}
				if( newScene == GarageSceneType.PartsShop )
				{
					SetSelected( 3 );
				}
				if( newScene == GarageSceneType.CarShop )
				{
					SetSelected( 4 );
				}
				if( newScene == GarageSceneType.Party )
				{
					SetSelected( 5 );
				}
				if( newScene == GarageSceneType.Lottery )
				{
					SetSelected( 6 );
				}
				if( newScene == GarageSceneType.Chat )
				{
					SetSelected( 7 );
				}
			}
			break;
			
			case ClientEvent.FriendGarageEnter:
				// Id 0 is used while viewing a friend's garage; if no button has id 0, the
				// selection stays unchanged.
				SetSelected( 0 );
			break;

			case ClientEvent.CarShopLockButtons:
				SetStatusButton( false );
				objLockButtons.SetActive( true );
			break;

			case ClientEvent.ResponseQuestGet:
			{
				DC_Quests quests = DataClass.Parse<DC_Quests>( (ExpandoObject)args[0] );
				// The badge shows the quest count, e.g. 3 gives the label "3"; a count of 0 hides
				// it.
				if( quests.questAmount == 0 )
				{
					mail.SetActive( false );
				}
				else
				{
					mail.SetActive( true );
					labelMail.text = quests.questAmount.ToString();
				}
			}
			break;
			
		}
	}
	
	/// <summary>
	/// Turns on the first button's toggle with a matching id and stops; if no button has that id,
	/// nothing happens.
	/// </summary>
	private void SetSelected( int id )
	{
		foreach( UIBottomButton uiButton in buttons )
		{
			if( uiButton.id == id )
			{
				uiButton.GetComponent<UIToggle>().value = true;
				return;
			}
		}
	}
	
	public void SelectGarage()
	{
		if( Player.curFriend != null )
		{
			ListGUI.curScene = GarageSceneType.None; // чтобы изменения поперло в гараж, а не в список выбора авто
		}
		Player.curFriend = null;
		GameEventDispatcher.GameEvent( ClientEvent.SceneSet, GarageSceneType.CarFront );
	}
	
	public void SelectStyling()
	{
		Player.curFriend = null;
		GameEventDispatcher.GameEvent( ClientEvent.SceneSet, GarageSceneType.Styling );
	}

	public void SelectPartsShop()
	{
		Player.curFriend = null;
		GameEventDispatcher.GameEvent( ClientEvent.SceneSet, GarageSceneType.PartsShop );
	}
	
	public void SelectCarShop()
	{
		Player.curFriend = null;
		GameEventDispatcher.GameEvent( ClientEvent.SceneSet, GarageSceneType.CarShop );
	}
	
	public void SelectParty()
	{
		Player.curFriend = null;
		GameEventDispatcher.GameEvent( ClientEvent.SceneSet, GarageSceneType.Party );
	}

	public void SelectLottery()
	{
		Player.curFriend = null;
		GameEventDispatcher.GameEvent( ClientEvent.SceneSet, GarageSceneType.Lottery );
	}
	
	public void SelectChat()
	{
		Player.curFriend = null;
		GameEventDispatcher.GameEvent( ClientEvent.SceneSet, GarageSceneType.Chat );
	}
	
	public void PDA()
	{
		GameEventDispatcher.GameEvent( ClientEvent.WindowPDAShow );
	}

	public void Race()
	{
		GameEventDispatcher.GameEvent( ClientEvent.RaceSelector );
		// The race tutorial arrow is hidden once the player has pressed Race.
		TutorialArrowHolder.Hide( TutorialArrowPlace.RaceButton );
	}
	
	/// <summary>
	/// The race button and every bottom button are enabled or disabled together.
	/// </summary>
	private void SetStatusButton( bool value )
	{
		buttonRace.isEnabled = value;
		foreach( UIBottomButton uiButton in buttons )
		{
			uiButton.GetComponent<UIButton>().isEnabled = value;
		}
	}
}
