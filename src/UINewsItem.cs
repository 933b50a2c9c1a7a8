/*
 * Represents one news page. SetData names the object after the entry id, starts loading its
 * calendar image and wires an optional action button, chosen from the entry's goto parameter or
 * type, with the raw calendar data as a fallback for car-shop links. A finished image re-lays out
 * the owning grid. A mouse release while this item sits at the panel's scroll target reports it to
 * UINews. Each button handler hides the PDA if it is shown before raising its navigation event.
 */
using UnityEngine;
using CyroNor;
using CyroNor.TunerLife;

public class UINewsItem : MonoBehaviour
{
	public int index;
    private const string IMAGE_PATH = "calendar/%id%.jpg";
	public UITexture texture;
	public UIButton button;
	internal UIGrid mGrid;
	private int mCarShopModelID;
	
	public void SetData( DC_GlobalInfo info )
	{
		int id = info.id;
		name = id.ToString();
		// Example: id 12 gives ClientPath followed by calendar/12.jpg.
		string path = AppConfig.ClientPath + IMAGE_PATH.Replace( "%id%", id.ToString() );
		ImageLoader.Load( path, OnImageLoaded, texture, true );
		
		if( button != null )
		{
			// Hidden first, so only a matched branch below shows it.
			button.gameObject.SetActive( false );

			if( info.param.buttonGoto == "money" || info.type == "payment.money" )
			{
				button.onClick.Add( new EventDelegate( OpenWallet ) );
				button.gameObject.SetActive( true );
	    }
			else if( info.param.buttonGoto == "premium" || info.type == "premium.price" )
			{
	    button.onClick.Add( new EventDelegate( OpenPremium ) );
	    button.gameObject.SetActive( true );
			}
			else if( info.param.buttonGoto == "style" )
			{
				button.onClick.Add( new EventDelegate( OpenStyling ) );
				button.gameObject.SetActive( true );
			}
			else if( info.param.buttonGoto == "shop" )
			{
				button.onClick.Add( new EventDelegate( OpenShop ) );
				button.gameObject.SetActive( true );
			}
			else if( info.param.buttonGoto == "shopCar" )
			{
				mCarShopModelID = info.param.gotoModelID;
				button.onClick.Add( new EventDelegate( OpenCarShop ) );
				button.gameObject.SetActive( true );
			}
			else if( info.param.buttonGoto == "track" )
			{
				button.onClick.Add( new EventDelegate( OpenTournament ) );
				button.gameObject.SetActive( true );
			}
			else
			{
				// Fallback: find the raw entry with the same id and enable the car-shop button
				// when its params goto starts with shopCar, using model id 0 if gotoModelID is
				// absent. The search stops at the first id match.
				foreach( CyroNor.ExpandoObject data in Player.instance.calendar.rawList )
				{
					if( (int)data["id"] == id )
					{
						if( data.HasMember("params") )
						{
							CyroNor.ExpandoObject pm = data["params"] as CyroNor.ExpandoObject;
							if( pm != null && pm.HasMember("goto") && ((string)pm["goto"]).StartsWith("shopCar") )
							{
								mCarShopModelID = pm.HasMember("gotoModelID") ? (int)pm["gotoModelID"] : 0;
								button.onClick.Add( new EventDelegate( OpenCarShop ) );
								button.gameObject.SetActive( true );
							}
						}
						break;
					}
				}
			}
		}
	}
	
	private void OnImageLoaded( DataImage img )
	{
		if( mGrid != null )
		{
			mGrid.Reposition();
		}
	}
	
	void Update()
	{
		if( Input.GetMouseButtonUp( 0 ) )
		{
			// Both sides are shifted by 0.5 and truncated, e.g. item x=600 with target -600 gives
			// -599 on each side and matches.
			if( (int)( -transform.localPosition.x + 0.5f ) == (int)( transform.parent.parent.GetComponent<SpringPanel>().target.x + 0.5f ) )
			{
				GameEventDispatcher.GameEvent( ClientEvent.WindowNewsItemSet, this );
			}
		}
	}
	
	void HidePDA()
	{
		var pda = FindObjectOfType<UIPDA>();
		if ((pda != null) && (pda.shown)) {
			pda.Hide();
		}
	}
	
	void OpenCarShop()
	{
		// Written to a static field on the car shop list before the scene change is raised.
		UICarShopCarsList.mCarIDToShowAfterSceneSet = mCarShopModelID;
		HidePDA();
		
		Player.curFriend = null;
		GameEventDispatcher.GameEvent( ClientEvent.SceneSet, GarageSceneType.CarShop );
	}
	
	void OpenWallet()
	{
		HidePDA();
		GameEventDispatcher.GameEvent( ClientEvent.WalletShow );
	}
	
	void OpenPremium()
	{
		HidePDA();
		GameEventDispatcher.GameEvent( ClientEvent.VipDialogShow );
	}
	
	void OpenStyling()
	{
		HidePDA();
		GameEventDispatcher.GameEvent( ClientEvent.SceneSet, GarageSceneType.Styling );
	}
	
	void OpenShop()
	{
		HidePDA();
		GameEventDispatcher.GameEvent( ClientEvent.SceneSet, GarageSceneType.PartsShop );
	}
	
	void OpenTournament()
	{
		HidePDA();
		TournamentRatingWindow.Show( );
	}
}
