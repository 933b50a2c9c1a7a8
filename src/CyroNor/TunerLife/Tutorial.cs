/*
 * Runs staged tutorial hints. Game events map to a stage name, Show looks up that stage's next
 * step index in the player's tutorialStage record, and ShowStep picks the message and arrow for
 * that index, opens a panel and advances the record. Clicking the panel calls ShowNextStep, which
 * repeats Show for the same stage, so a stage plays through step by step until its last index.
 * Requests made before the resource server address is known are held and replayed by a coroutine
 * started from Start.
 */
namespace CyroNor.TunerLife {

	using System;
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using CyroNor.Utils;
	
	public class Tutorial : GameEvent {
	
		/// <summary>
		/// The stage last shown by ShowStep, which ShowNextStep continues.
		/// </summary>
		private static string mCurrentStepName;
		private static Dictionary<string, int> mStepIndices;
		/// <summary>
		/// The last index shown for each stage in this session, so a step is not shown twice before
		/// the record moves on.
		/// </summary>
		private static ExpandoObject mShownState = new ExpandoObject();

		public const string STAGE_CARSHOP = "carshop";
		public const string STAGE_GARAGE = "garage";
		public const string STAGE_UNDERHOOD = "underhood";
		public const string STAGE_CHAT = "chat";
		public const string STAGE_PDA = "phone";
		public const string STAGE_SLOTS = "slotmachine";
		public const string STAGE_SHOP = "shop";
		public const string STAGE_PARTY = "party";
		public const string STAGE_VISUALSHOP = "visualshop";
		public const string STAGE_FRIEND_GARAGE = "friendgarage";
		public const string STAGE_FRIEND_UNDERHOOD = "underhoodfriend";
		
		private const string PANEL_PATH_LEFT = "UI/_Panels/TutorialLeft";
		private const string PANEL_PATH_RIGHT = "UI/_Panels/TutorialRight";
		private const string PANEL_ANCHOR_LEFT = "Anchor BottomLeft";
		private const string PANEL_ANCHOR_RIGHT = "Anchor BottomRight";
		
		/// <summary>
		/// Only one deferred stage is kept; a later Show before initialisation replaces it.
		/// </summary>
		private static string mStepWaitingForInit = string.Empty;
		
		void Start () {
			if(!string.IsNullOrEmpty(mStepWaitingForInit)) {
				StartCoroutine(WaitForInitAndShowStep());
			}
		}
		
		static IEnumerator WaitForInitAndShowStep() {
			// Polls once per frame until the address is set, then shows the held stage.
			while(string.IsNullOrEmpty(AppConfig.ResourceServerAddress)) { yield return null; }
			Show(mStepWaitingForInit);
			mStepWaitingForInit = string.Empty;
		}
		
		public static void ShowNextStep() {
			Show(mCurrentStepName);
		}

		public static void Show(string step_name) {
			if(string.IsNullOrEmpty(step_name)) return;
			
			if(string.IsNullOrEmpty(AppConfig.ResourceServerAddress)) {
				mStepWaitingForInit = step_name;
				return;
			}

			// The record holds the index of the next step to show for each stage. A stage with no
			// entry starts at 0.
			if(!Global.Server.Pers.Info.HasMember("tutorialStage")) {
				Global.Server.Pers.Info["tutorialStage"] = new ExpandoObject();
			}

			ExpandoObject stages = Global.Server.Pers.Info["tutorialStage"] as ExpandoObject;
			if(stages != null) {
				int step_index = 0;
				if(stages.HasMember(step_name)) {
					step_index = Convert.ToInt32(stages[step_name]);
				} else {
					step_index = 0;
				}
				
				// A player who already owns a car skips the car-buying steps and starts the car
				// shop stage at step 4.
				if(step_index == 0 && step_name == STAGE_CARSHOP && Global.Server.Pers.HasCar) {
					step_index = 4;
				}

				if(step_index >= 0) {
					ShowStep(step_name, step_index);
				}
			}
		}

		public static void ShowStep(string step_name, int step_index) {

			// Only one tutorial panel shows at a time; the request is dropped, not queued.
			if(UITutorialPanel.shown) {
				return;
			}

			if(step_index < 0) {
				step_index = 0;
			}

			int shown_step_index = Convert.ToInt32(mShownState[step_name]);
			// Skips a step at or below one already shown this session. A recorded 0 never blocks,
			// since the check needs a value above 0.
			if(shown_step_index > 0 && step_index <= shown_step_index) {
				return;
			}
			
			TutorialArrowHolder.HideAll();
			
			ExpandoObject stages = Global.Server.Pers.Info["tutorialStage"] as ExpandoObject;
			if(stages == null) {
				stages = new ExpandoObject();
			}
			
			bool left_aligned = true;
			
			string message = string.Empty;
			int max_step_index = -1;

			// Each case sets the message and arrow for one index, plus the stage's last index. An
			// unknown stage name keeps max_step_index at -1, so nothing happens.
			switch(step_name) {
				case STAGE_CARSHOP:
					if(step_index < 1) {
						message = LocaleManager.GetString("TUTORIAL_MSG_HI_RACER");
					} else if(step_index == 1) {
						message = LocaleManager.GetString("TUTORIAL_MSG_PA");
						TutorialArrowHolder.Show(TutorialArrowPlace.TopPanel);
					} else if(step_index == 2) {
						message = LocaleManager.GetString("TUTORIAL_MSG_BUY_CAR");
					} else if(step_index == 3) {
						TutorialArrowHolder.Show(TutorialArrowPlace.Carshop);
					} else if(step_index == 4) {
						message = LocaleManager.GetString("TUTORIAL_MSG_CARSHOP");
					}
					max_step_index = 4;
					break;
					
				case STAGE_GARAGE:
					if(step_index < 1) {
						message = LocaleManager.GetString("TUTORIAL_GARAGE_MSG_HI");
					} else if(step_index == 1) {
						TutorialArrowHolder.Show(TutorialArrowPlace.RaceButton);
					} else if(step_index == 2 || step_index == 3) {
						// Steps 2 and 3 show the same gadget hint and are both recorded as 3, so
						// the next step is 4.
						step_index = 3;
						message = LocaleManager.GetString("TUTORIAL_GADGET_MSG");
						TutorialArrowHolder.Show(TutorialArrowPlace.Gadgets);
					} else if(step_index == 4) {
						left_aligned = false;
						message = LocaleManager.GetString("TUTORIAL_FRIENDSLIST_MSG");
						TutorialArrowHolder.Show(TutorialArrowPlace.Friendslist);
					} else if(step_index == 5) {
						left_aligned = false;
						message = LocaleManager.GetString("TUTORIAL_BOTTOM_PANEL_MSG");
						TutorialArrowHolder.Show(TutorialArrowPlace.BottomPanel);
					} else if(step_index == 6) {
						message = LocaleManager.GetString("TUTORIAL_UNDERHOOD_MSG_HI");
					} else if(step_index == 7) {
						TutorialArrowHolder.Show(TutorialArrowPlace.Underhood);
					}
					max_step_index = 7;
					break;

				case STAGE_UNDERHOOD:
					if(step_index < 1) {
						left_aligned = false;
						message = LocaleManager.GetString("TUTORIAL_UNDERHOOD_MSG");
					}
					max_step_index = 0;
					break;

				case STAGE_CHAT:
					if(step_index < 1) {
							message = LocaleManager.GetString("TUTORIAL_CHAT_MSG");
					}
					max_step_index = 0;
					break;

				case STAGE_PDA:
					if(step_index < 1) {
						left_aligned = false;
						message = LocaleManager.GetString("TUTORIAL_PHONE_MSG");
					}
					max_step_index = 0;
					break;

				case STAGE_SLOTS:
					if(step_index < 1) {
						left_aligned = false;
						message = LocaleManager.GetString("TUTORIAL_SLOTMACHINE_MSG");
					}
					max_step_index = 0;
					break;

				case STAGE_SHOP:
					if(step_index < 1) {
						message = LocaleManager.GetString("TUTORIAL_SHOP_MSG");
					}
					max_step_index = 0;
					break;

				case STAGE_PARTY:
					if(step_index < 1) {
						message = LocaleManager.GetString("TUTORIAL_PARTY_MSG");
					}
					max_step_index = 0;
					break;

				case STAGE_VISUALSHOP:
					if(step_index < 1) {
						left_aligned = false;
						message = LocaleManager.GetString("TUTORIAL_VISUALSHOP_MSG");
					}
					max_step_index = 0;
					break;

				case STAGE_FRIEND_GARAGE:
					if(step_index < 1) {
						left_aligned = false;
						message = LocaleManager.GetString("TUTORIAL_GARAGE_FRIEND_MSG_HI");
					} else if(step_index == 1) {
						TutorialArrowHolder.Show(TutorialArrowPlace.Underhood);
					}
					max_step_index = 1;
					break;

				case STAGE_FRIEND_UNDERHOOD:
					if(step_index < 1) {
						left_aligned = false;
						message = LocaleManager.GetString("TUTORIAL_UNDERHOOD_FRIEND_MSG");
					}
					max_step_index = 0;
					break;
			}
			
			// Past a stage's last index the stage is finished, and nothing is shown or stored.
			// Example: carshop stored at 5 exceeds its last index of 4.
			if(step_index <= max_step_index) {
			
				// Stores the next index. When Pers.Info has the record, stages is that same
				// object, so this updates the record in memory.
				stages[step_name] = step_index + 1;
				mCurrentStepName = step_name;
				mShownState[step_name] = step_index;
			
				// Arrow-only steps show no panel and send nothing to the server. Their advance
				// reaches the server with the next step that has a message.
				if(!string.IsNullOrEmpty(message)) {
					string prefab_path = left_aligned ? PANEL_PATH_LEFT : PANEL_PATH_RIGHT;
					string panel_anchor = left_aligned ? PANEL_ANCHOR_LEFT : PANEL_ANCHOR_RIGHT;
					UITutorialPanel.Show(prefab_path, panel_anchor, message, GetStepSoundPath(step_name, step_index));

					Global.Server.Pers.SetTutorialStage(stages);
				}
				
				// Every step within the stage's range is logged as the stage name and index,
				// whether or not it opened a panel.
				CyroNor.Analytics.GATracker.TrackEvent("Tutorial", "Show tutorial", step_name + " " + step_index);
			}
		}
		
		private static string GetStepSoundPath(string step_name, int step_index) {
			// Example: stage garage at index 3 gives the sounds path followed by garage3.mp3.
			return AppConfig.TutorialSoundsPath + step_name + step_index + ".mp3";
		}
		
		/// <summary>
		/// Maps scene changes and the phone opening to stage starts; the garage stage needs a car and
		/// the player's own garage.
		/// </summary>
		public override void OnGameEvent(ClientEvent eName, params object[] args) {
		
			switch(eName) {
				case ClientEvent.SceneSetted:
					GarageSceneType scene = (GarageSceneType) args[0];
					if(scene == GarageSceneType.MyGarage && Player.curFriend == null && Global.Server.Pers.HasCar) {
						Show(STAGE_GARAGE);
					}
					
					if(scene == GarageSceneType.Styling) {
						Show(STAGE_VISUALSHOP);
					}
					
					if(scene == GarageSceneType.PartsShop) {
						Show(STAGE_SHOP);
					}
					
					if(scene == GarageSceneType.CarShop) {
						Show(STAGE_CARSHOP);
					}

					if(scene == GarageSceneType.Party) {
						Show(STAGE_PARTY);
					}

					if(scene == GarageSceneType.Lottery) {
						Show(STAGE_SLOTS);
					}

					if(scene == GarageSceneType.Chat) {
						Show(STAGE_CHAT);
					}

					if(scene == GarageSceneType.CarUnder) {
						// Entering this view removes the garage stage's underhood arrow. A
						// friend's car gets the friend variant of the stage.
						TutorialArrowHolder.Hide(TutorialArrowPlace.Underhood);
						if(Player.curFriend == null) {
							Show(STAGE_UNDERHOOD);
						} else {
							Show(STAGE_FRIEND_UNDERHOOD);
						}
					}

					break;

				case ClientEvent.FriendGarageEnter:
					Show(STAGE_FRIEND_GARAGE);
					break;

				case ClientEvent.WindowPDAShow:
					Show(STAGE_PDA);
					break;
			}
		}
	}
	
}
