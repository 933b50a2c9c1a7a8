/*
 * Shows a dialog announcing an earned achievement badge. Show opens the GetAchievementWindow
 * panel, hands it the badge data, plays its optional fade and scale tweens, and sets the static
 * shown flag, which OnDialogHide clears. Start then fills the name and note labels and picks the
 * badge sprite and tint from the data.
 */
using System;
using CyroNor;
using UnityEngine;
using CyroNor.TunerLife;

[RequireComponent(typeof(CyroNor.UIDialogWindow))]
public class AchievementReachedWindow : MonoBehaviour {

    /// <summary>
    /// Badge data from Show, read by Start under the keys name, note, stringID and level.
    /// </summary>
    private ExpandoObject mData;
    public static bool shown {
        get;
        private set;
    }

    public UISprite imgSelectedBadge;
    public UILabel txtSelectedBadgeName;
    public UILabel txtSelectedBadgeNote;

    [Serializable]
    public class AchievementBadgeSprite {
        public UISprite sprite;
        public string string_id;
    }

    public UnityEngine.Color[] colors;
    public AchievementBadgeSprite[] sprites;

    public static void Show(ExpandoObject badge_data) {
        GameObject panel = CyroNor.UIDialogWindow.Show("UI/_Panels/GetAchievementWindow", false);
        panel.GetComponent<AchievementReachedWindow>().mData = badge_data;
        
        CyroNor.UIDialogWindow window = panel.GetComponent<CyroNor.UIDialogWindow>();
        TweenAlpha ta = window.panel.GetComponent<TweenAlpha>();
        if(ta != null) {
            ta.PlayForward();
        }
        TweenScale ts = window.panel.GetComponent<TweenScale>();
        if(ts != null) {
            ts.PlayForward();
        }
        shown = true;
    }

    void OnDialogHide() {
        shown = false;
    }

    protected void Start() {
        if(mData != null) {
            if(txtSelectedBadgeName != null) {
                txtSelectedBadgeName.text = (string) mData["name"];
            }
            if(txtSelectedBadgeNote != null) {
                txtSelectedBadgeNote.text = (string) mData["note"];
            }

            if(imgSelectedBadge != null && sprites != null) {
                // Both ids are trimmed before the exact match, so stray spaces in either do not
                // break the lookup. The first matching entry wins.
                string stringID = ((string) mData["stringID"]).Trim();
                foreach(AchievementBadgeSprite item in sprites) {
                    if(item.string_id.Trim().Equals(stringID)) {
                        imgSelectedBadge.spriteName = item.sprite.spriteName;
                        // The tint index is level minus one, capped at 2. Level 1 gives colors[0],
                        // and level 3 and above all give colors[2].
                        imgSelectedBadge.color = colors[ Mathf.Min((int) mData["level"] - 1, 2) ];
                        break;
                    }
                }
            }
        }
    }

}
