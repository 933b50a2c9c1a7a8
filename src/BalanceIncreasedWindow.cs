/*
 * Opens the wallet confirmation dialog and plays its fade and scale tweens when the panel has
 * them. It writes the two amounts into its labels using TextUtil formatting and keeps a static
 * shown flag that OnDialogHide resets.
 */
using UnityEngine;
using CyroNor.TunerLife;

[RequireComponent(typeof(CyroNor.UIDialogWindow))]
public class BalanceIncreasedWindow : MonoBehaviour {

    public static bool shown {
        get;
        private set;
    }

    public UILabel labelMoneyRUR;
    public UILabel labelMoneyEUR;

    public static void Show(int rur, int eur) {
        var panel = CyroNor.UIDialogWindow.Show("UI/_Panels/WalletConfirmWindow", false);
        var window = panel.GetComponent<CyroNor.UIDialogWindow>();
        // One UITweener variable serves both tweens, and each of them is optional.
        UITweener tw = window.panel.GetComponent<TweenAlpha>();
        if(tw != null) {
            tw.PlayForward();
        }
        tw = window.panel.GetComponent<TweenScale>();
        if(tw != null) {
            tw.PlayForward();
        }

        var script = panel.GetComponent<BalanceIncreasedWindow>();
        script.labelMoneyRUR.text = TextUtil.GetRUR(rur);
        script.labelMoneyEUR.text = TextUtil.GetEUR(eur);
    
        shown = true;
    }

    void OnDialogHide() {
        shown = false;
    }

}
