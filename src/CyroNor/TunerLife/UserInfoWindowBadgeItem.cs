/*
 * A clickable badge cell that takes only badge data whose stringID equals its trimmed string_id
 * and shows one of four level icons. On click it reports itself to the window that last filled it.
 */
using CyroNor;
using UnityEngine;

namespace CyroNor.TunerLife
{
	public class UserInfoWindowBadgeItem : MonoBehaviour
	{
		public string string_id;
		public UISprite icon_none, icon_bronze, icon_silver, icon_gold;

		internal UserInfoWindow mUserInfoWindow;
		internal ExpandoObject mData;
		
		public void UpdateData(ExpandoObject badge_data)
		{
			if (badge_data != null && (string)badge_data["stringID"] == string_id.Trim())
			{
				mData = badge_data;
				// Level 0 or below shows none, 1 bronze, 2 silver and 3 or more gold; exactly one
				// of the four conditions holds, so at most one icon is active.
				int level = (int) badge_data["level"];
				if (icon_none != null) icon_none.gameObject.SetActive(level < 1);
				if (icon_bronze != null) icon_bronze.gameObject.SetActive(level == 1);
				if (icon_silver != null) icon_silver.gameObject.SetActive(level == 2);
				if (icon_gold != null) icon_gold.gameObject.SetActive(level > 2);
			}
		}

		void Start()
		{
			UIButton button = gameObject.AddComponent<UIButton>();
			button.onClick.Add(new EventDelegate(Select));
		}

		public void Select()
		{
			// mUserInfoWindow is set only in FillData; a cell selected before the data does nothing.
			if (mUserInfoWindow != null)
				mUserInfoWindow.OnBadgeSelected(this);
		}
		
	}
}
