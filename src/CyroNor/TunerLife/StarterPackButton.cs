/*
 * Shows a starter-pack button with a countdown, driven by quest data from the server. OnGameEvent
 * scans quest responses for the starter_pack tag, reads the remaining seconds from the quest's
 * timer variable into static fields, and tracks the current garage scene. The button is visible
 * only in the CarFront scene while the pack is available. TimerCoroutine ticks once per second,
 * mirrors the countdown into an open StarterPackWindow and switches everything off at zero.
 * TurnOff ends the offer early after a purchase.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CyroNor.TunerLife;
using CyroNor.Utils;
using CyroNor.Analytics;

namespace CyroNor.TunerLife
{
    public class StarterPackButton : GameEvent
    {
        public const string TAG_BEGINNER_PACK = "starter_pack";

        public GameObject button;
        public UILabel txtTimer;

        /// <summary>
        /// Static, so availability and remaining seconds are shared by every instance and outlive
        /// this component being recreated. mCoroutineStarted is per instance.
        /// </summary>
        private static bool mBeginnerPackAvailable = false;
        private static int mBeginnerPackTimeLeft = 0;
        
        private GarageSceneType mSceneType;
        private bool mCoroutineStarted = false;
		
		// Initialization
		protected void Start()
		{
            if (button != null)
            {
                // Uses state already received by an earlier instance. mSceneType still holds its
                // default until SceneSetted arrives.
                button.SetActive(mBeginnerPackAvailable && mSceneType == GarageSceneType.CarFront);
            }

            txtTimer.text = string.Empty;

            // Start runs the countdown only when seconds remain.
            if (mBeginnerPackAvailable && !mCoroutineStarted && mBeginnerPackTimeLeft > 0)
            {
                mCoroutineStarted = true;
                StartCoroutine("TimerCoroutine");
            }
        }

        // User action
        public void ShowStarterPackWindow()
        {
            StarterPackWindow.Show();
		}
		
        // Game events
		public override void OnGameEvent (ClientEvent eName, params object[] args)
		{
            switch (eName)
            {
                case ClientEvent.ResponseQuestGet:
                    {
                        ExpandoObject response = (ExpandoObject)args[0];
                        DC_Quests model = DataClass.Parse<DC_Quests>(response);

                        foreach (DC_Quest quest in model.userQuests)
                        {
                            if (quest.tags != null)
                            {
                                foreach (string tag in quest.tags)
                                {
                                    if (tag == TAG_BEGINNER_PACK)
                                    {
                                        // Any quest carrying the tag makes the pack available. A
                                        // timer variable on such a quest sets the remaining
                                        // seconds, and the last one found wins.
                                        mBeginnerPackAvailable = true;
                                        foreach (DC_QuestTask task in quest.vars)
                                        {
                                            if (task.type == "timer")
                                            {
                                                mBeginnerPackTimeLeft = (int)task.value;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;                    
                
                case ClientEvent.SceneSetted:
                    mSceneType = (GarageSceneType)args[0];
                    break;
            }

            // Runs after every event, not just the two handled, so visibility follows the latest
            // scene type. Unlike Start, this path starts the countdown even with zero seconds
            // left, which ends the offer at the coroutine's first check.
            if(mBeginnerPackAvailable)
            {
                if (button != null)
                {
                    button.SetActive(mSceneType == GarageSceneType.CarFront);
                }

                if(!mCoroutineStarted)
                {
                    mCoroutineStarted = true;
                    StartCoroutine("TimerCoroutine");
                }
            }
		}

        private IEnumerator TimerCoroutine()
        {
            while(mBeginnerPackTimeLeft > 0)
            {
                yield return new WaitForSeconds(1.0f);
                if(txtTimer != null)
                {
                    // Decrements before formatting, so with 3 seconds left the first tick shows
                    // 00:00:02.
                    txtTimer.text = TimeToString(--mBeginnerPackTimeLeft);
                }

                if (StarterPackWindow.instance != null && StarterPackWindow.instance.txtTimer != null)
                {
                    StarterPackWindow.instance.txtTimer.text = txtTimer.text;
                }
            }

            // Reached when the time is used up: the offer ends, an open window is hidden and the
            // button is deactivated.
            mBeginnerPackAvailable = false;
            if(StarterPackWindow.instance != null)
            {
                StarterPackWindow.instance.Hide();
            }

            button.SetActive(false);
        }

        private string TimeToString(int seconds)
        {
            // For 3725 seconds: hours = 1, minutes = (3725 - 3600) / 60 = 2, and seconds = 3725 %
            // 60 = 5, giving 01:02:05.
            int hours = seconds / 3600;
            int minutes = (seconds - hours * 3600) / 60;
            int sec = seconds % 60;

            return hours.ToString("d2") + ":" + minutes.ToString("d2") + ":" + sec.ToString("d2"); 
        }

        public void TurnOff()
        {
            if (mBeginnerPackAvailable)
            {
                mBeginnerPackAvailable = false;
                // Stopping by name works because the coroutine was started with the same string
                // overload.
                StopCoroutine("TimerCoroutine");
                button.SetActive(false);
            }
        }
	}
}
