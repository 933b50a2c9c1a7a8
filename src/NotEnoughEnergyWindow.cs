/*
 * Offers two ways out of low energy: buying coffee from the shop or asking a friend through the
 * phone. Show opens the dialog, or waits for the Main scene to load when a race scene is active.
 */
using System;
using UnityEngine;
using CyroNor.TunerLife;

[RequireComponent(typeof(CyroNor.UIDialogWindow))]
public class NotEnoughEnergyWindow : MonoBehaviour {

    public static bool shown { get; private set; }

    static Action mCallback;

    public static void Show() {
        if(SceneLoader.loadedSceneName.Contains("Race")) {
            // Show is registered as the callback and runs again once Main is loaded.
            SceneLoader.AddCallback("Main", Show);
            return;
        }

        GameObject panel = CyroNor.UIDialogWindow.Show("UI/_Panels/Ask Energy Window", false);
        // The window is under the scene's root, so this keeps nothing: a scene change closes it.
        GameObject.DontDestroyOnLoad(panel);

        CyroNor.UIDialogWindow window = panel.GetComponent<CyroNor.UIDialogWindow>();
        window.panel.GetComponent<TweenAlpha>().PlayForward();
        window.panel.GetComponent<TweenScale>().PlayForward();

        shown = true;
    }

    public void BuyCoffee() {
        GetComponent<CyroNor.UIDialogWindow>().Hide();
        DC_ShopGadget gadget = ShopModule.GetGadget(UIGadgets.STRINGID_COFFEE);
        if(gadget == null) {
            return;
        }
        GameEventDispatcher.GameEvent(ClientEvent.WindowGadgetShow, gadget);
    }

    public void AskFriend() {
        GetComponent<CyroNor.UIDialogWindow>().Hide();
        // Opens the phone on its energy page. This is the same event that Tutorial maps to the
        // phone stage.
        GameEventDispatcher.GameEvent(ClientEvent.WindowPDAShow, pagePDA.Energy);
    }

    void OnDialogHide() {
        shown = false;
    }

}
