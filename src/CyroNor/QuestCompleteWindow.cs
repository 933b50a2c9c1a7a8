/*
 * Shows the quest-complete dialog for one quest data object, fills in the quest name and its first
 * money reward, and on close can post the result to the player's social wall. Show writes the
 * quest data and the can-post flag into static fields, and OnButtonCloseClick later reads them, so
 * Show must run before the close button is pressed. The close handler builds the post from
 * localized templates and a per-network image entry, clears the stored quest data once a post is
 * built, and then always closes the dialog through Hide.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CyroNor;
using CyroNor.Social;
using CyroNor.TunerLife;
using CyroNor.Utils;

namespace CyroNor {
  [RequireComponent(typeof(UIDialogWindow))]
  public class QuestCompleteWindow : GameEvent {
    /// <summary>
    /// Static, so the value set by the latest Show is what the close handler sees on any instance.
    /// </summary>
    private static bool mCanPost;
    
    public const string PREFAB_PATH = "UI/_Panels/QuestCompleteWindow";

    public UIToggle toggleShare;

    public GameObject checkerBlock;

    /// <summary>
    /// Holds the quest shown by the latest Show until a wall post is built from it; the close
    /// handler needs it to fill the %name% placeholders.
    /// </summary>
    private static ExpandoObject mQuestData;

    public static void Show(ExpandoObject quest_data) {
      mQuestData = quest_data;

      GameObject obj = UIDialogWindow.Show(PREFAB_PATH, true);

      UIDialogWindow dialog = obj.GetComponent<UIDialogWindow>();
      QuestCompleteWindow wnd = obj.GetComponent<QuestCompleteWindow>();

      // Posting is offered on every network except Game Center; the share checkbox block is
      // shown only when posting is possible.
      mCanPost = !CyroNor.Social.SocialNetwork.NetworkType.Equals(SocialNetworkType.GAME_CENTER);
      if (wnd.checkerBlock != null) {
        wnd.checkerBlock.SetActive(mCanPost);
      }
      
      if (quest_data != null) {
        dialog.panel.transform.SetLabelText("Label QuestName", quest_data["name"] as string);
        string moneyStr = string.Empty;
        if (quest_data.HasMember("results")) {
          // Only the first result named moneyEU or moneyRU is used; for example {name: "moneyEU",
          // value: 500} gives "500 " plus the MONEY_EUR text, and later results are skipped.
          foreach(ExpandoObject res in quest_data["results"] as System.Collections.IList) {
            string resName = res["name"] as string;
            if (resName == "moneyEU" || resName == "moneyRU"){
              moneyStr = System.Convert.ToString(res["value"]) + " " + LocaleManager.GetString("MONEY_" + (resName == "moneyEU" ? "EUR" : "RUR"));
              break;
            }
          }
        }
        dialog.panel.transform.SetLabelText("Label Reward Value", moneyStr);
        // With no money reward, the reward caption is blanked as well, so neither label shows.
        if (string.IsNullOrEmpty(moneyStr)) {
          dialog.panel.transform.SetLabelText("Label Reward", string.Empty);
        }
      }
    }

    public void Hide(){
      UIDialogWindow dialog = this.gameObject.GetComponent<UIDialogWindow>();  
      dialog.Hide();
    }

    public void OnButtonCloseClick() {
      if (SocialNetwork.Initialized) {
        // When the share toggle is not assigned, posting defaults to whatever the network allows;
        // the toggle can only narrow that.
        bool wall_post = mCanPost;
        if (mCanPost && toggleShare != null) {
          wall_post = toggleShare.value;
        }
        if (wall_post && mQuestData != null) {
          string title_text = LocaleManager.GetString("QUEST_COMPLETE_POST_TITLE");
          string messege_text = LocaleManager.GetString("QUEST_COMPLETE_POST_TEXT");
          
          string game_url = LocaleManager.GetString("URL_GAME_" + SocialNetwork.NetworkType.StringID);
          // Both templates get the same two placeholders replaced: the network-specific game URL
          // and the quest name.
          title_text = title_text.Replace("%game_url%", game_url).Replace("%name%", mQuestData["name"] as string);
          messege_text = messege_text.Replace("%game_url%", game_url).Replace("%name%", mQuestData["name"] as string);
          
          // Cleared so that a later close without a new Show finds no quest data and builds no
          // post.
          mQuestData = null;
          
          string image_path = string.Empty;
          // Any exception in the config lookup, such as a missing network or quest_complete entry,
          // leaves the image path empty and the post is sent without an image.
          try {
            image_path = Global.postImagesConfig[SocialNetwork.NetworkType.StringID]["quest_complete"].InnerText;
            if (!string.IsNullOrEmpty(image_path)) {
              image_path = image_path.Replace("%img_path%", Global.WALL_POST_IMAGES_PATH);
            }
          } catch (Exception) {
            image_path = string.Empty;
          }
          
          SocialNetwork.WallPost(title_text, messege_text, image_path);
        }
      }
      // Runs in every case, whether or not the social network is initialized or a post was made.
      Hide();
    }
};
} // namespace CyroNor
