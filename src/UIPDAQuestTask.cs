/*
 * Shows one quest task. A "snsGroup" task gets a check button that asks the server whether the
 * player joined the named group. Any other task shows progress as "name value/max" and a done
 * mark.
 */
using System;
using UnityEngine;
//==============================================================================
public class UIPDAQuestTask : MonoBehaviour
{
  public UILabel labelName;
  public GameObject done;
  public GameObject btnCheck;

  private string mGroupName;
  
  //---------------------------------------------------------
  public void SetData(DC_QuestTask task)
  {
    try
    {
      if (task.type == "snsGroup")
      {
        mGroupName = (string)task.value;

        if (btnCheck != null)
        {
          btnCheck.SetActive(true);
        }
        if (labelName != null)
        {
          labelName.text = task.name;
        }
        if (done != null)
        {
          done.SetActive(false);
        }
        return;
      }
      
      // The value is unboxed as int, so a value boxed as any other type throws
      // InvalidCastException; the outer catch then hides both done and check and leaves the label
      // unchanged.
      int value = (int)task.value;

      if (btnCheck != null)
      {
        btnCheck.SetActive(false);
      }
      if (labelName != null)
      {
        // With name "Win %value% races", value 2, maxValue 5 and condValue 3, the label reads "Win
        // 3 races 2/5".
        String name = task.name + " " + value + "/" + task.maxValue;
        try
        {
          if (name.Contains("%value%"))
          {
            name = name.Replace("%value%", Convert.ToString(task.condValue));
          }
          if (name.Contains("%value_casino%"))
          {
            name = name.Replace("%value_casino%", Convert.ToString(task.condValue));
          }
        }
        catch (Exception e)
        {
          Debug.LogError("Failed to write quest task condValue: " + e.Message);
        }
        labelName.text = name;
      }
      if (done != null)
      {
        // The done mark shows once progress reaches maxValue; 5/5 or 6/5 both count as done.
        done.SetActive(value >= task.maxValue);
      }
    }
    catch (InvalidCastException)
    {
      if (done != null)
      {
        done.SetActive(false);
      }
      if (btnCheck != null)
      {
        btnCheck.SetActive(false);
      }
    }
  }

  //------------------------------------------------------------
  public void OnBtnCheckClick()
  {
    // mGroupName is only set for snsGroup tasks, so the click does nothing on any other kind of
    // task.
    if (!string.IsNullOrEmpty(mGroupName))
    {
      Request.CheckGroupJoined(mGroupName);
    }
  }
}
