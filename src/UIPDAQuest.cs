/*
 * Fills the quest panel with the first line of the quest note, the ruble and euro prizes, and one
 * UIPDAQuestTask row per quest variable, then lays out the grid. A countdown label stays hidden
 * until the public timer field is set above zero.
 */
using System;
using UnityEngine;
//==============================================================================
public class UIPDAQuest : MonoBehaviour
{
  [SerializeField] public UIPDAQuestTask prefQuestTask;
  [SerializeField] public Transform rootList;

  [SerializeField] public UILabel labelNote;
  [SerializeField] public UILabel labelPrizeRUR;
  [SerializeField] public UILabel labelPrizeEUR;
  [SerializeField] public UILabel labelTimer;
  public float timer;
  

  //---------------------------------------------------------------    
  public void SetData(DC_Quest quest)
  {
    // The split is on the two characters backslash and n, not on a newline. A note of "Win races",
    // a backslash-n and "Bonus" shows "Win races", and any nameless task gets "Bonus".
    String[] note_lines = quest.note.Split(new String[] { "\\n" }, StringSplitOptions.RemoveEmptyEntries);
    // quest.note is overwritten with its first line, so a later SetData on the same object loses
    // the other lines.
    quest.note = note_lines.Length > 0 ? note_lines[0] : String.Empty;
    labelNote.text = quest.note.Trim();

    labelPrizeRUR.text = String.Empty;
    labelPrizeEUR.text = String.Empty;
    labelPrizeRUR.enabled = labelPrizeEUR.enabled = false;

    foreach (DC_QuestResult result in quest.results)
    {
      // Only results of type "attr" named moneyRU or moneyEU are shown; each one turns on its own
      // label.
      if (result.type == "attr")
      {
        switch (result.name)
        {
          case "moneyRU":
            labelPrizeRUR.enabled = true;
            labelPrizeRUR.text = TextUtil.GetRUR(result.value);
            break;

          case "moneyEU":
            labelPrizeEUR.enabled = true;
            labelPrizeEUR.text = TextUtil.GetEUR(result.value);
            break;
        }
      }
    }
    
    labelTimer.enabled = false;

    prefQuestTask.gameObject.SetActive(false);
    Lib.RemoveObjects(rootList);
    
    foreach (DC_QuestTask task in quest.vars)
    {
      if (string.IsNullOrEmpty(task.name) && note_lines.Length > 1)
      {
        task.name = note_lines[1];
      }
      UIPDAQuestTask item = Lib.AddObject<UIPDAQuestTask>(prefQuestTask, rootList, true);
      item.SetData(task);
    }
    
    UIGrid grid = rootList.GetComponent<UIGrid>();
    grid.enabled = true;
    grid.Reposition();
  }

  //--------------------------------------------------------------
  private void Update()
  {
    if (timer > 0)
    {
      // Once the timer passes zero the label is no longer updated, but it stays enabled until the
      // next SetData.
      timer -= Time.deltaTime;
      labelTimer.enabled = true;
      labelTimer.text = Lib.FloatToTime(timer);
    }
  }
}
