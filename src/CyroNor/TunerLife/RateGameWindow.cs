/*
 * Shows the rate-the-game prompt at most once per game session, and never again once the player
 * has rated or declined. A call made while a race scene is loaded is deferred until Main loads
 * through a scene callback. The first call past that check uses up the session's chance, even when
 * the stored preference then suppresses the window. The shown flag tracks whether the prompt is on
 * screen.
 */
using System;
using UnityEngine;
using CyroNor.TunerLife;

namespace CyroNor.TunerLife {
  [RequireComponent(typeof(UIDialogWindow))]
  public class RateGameWindow : MonoBehaviour {
    private static bool mDontShowThisGameSession = false;
    
    public const string RATE_GAME_PERFORMED = "rate_game_performed";
    
    public static bool shown { get; private set; }

    /// <summary>
    /// Only the first call per session that gets past a race can show the window; later calls
    /// return at once, even if this one was skipped.
    /// </summary>
    public static void Show() {
      if (mDontShowThisGameSession) {
        return;
      }

      // Deferred calls re-enter Show when Main loads and run the same checks then.
      if (!string.IsNullOrEmpty(SceneLoader.loadedSceneName) && SceneLoader.loadedSceneName.Contains("Race")) {
        SceneLoader.AddCallback("Main", Show);
        return;
      }

      // Set before the stored-preference check, so even a suppressed prompt is not tried again
      // this session.
      mDontShowThisGameSession = true;

      // GoRate and DontAsk both store this flag, so it persists across sessions.
      if (PlayerPrefs.GetInt(RATE_GAME_PERFORMED, 0) > 0) {
        return;
      }
      
      GameObject window = UIDialogWindow.Show("UI/_Panels/RateWindow", false);
      UIDialogWindow dialog = window.GetComponent<UIDialogWindow>();

      try {
        // A missing tween component throws NullReferenceException here, which is ignored, and the
        // window still counts as shown.
        dialog.panel.GetComponent<TweenAlpha>().PlayForward();
        dialog.panel.GetComponent<TweenScale>().PlayForward();
      } catch (NullReferenceException) {}
      
      shown = true;
    }
    
    public void GoRate() {
      DontAsk();
      Application.OpenURL("market://details?id=com.cyronor.tunerlife");
    }
    
    public void DontAsk() {
      PlayerPrefs.SetInt(RATE_GAME_PERFORMED, 1);
      GetComponent<UIDialogWindow>().Hide();
    }
    
    void OnDialogHide() {
      // Cleared when the dialog hides, so shown reflects whether the prompt is on screen.
      shown = false;
    }
  }
}
