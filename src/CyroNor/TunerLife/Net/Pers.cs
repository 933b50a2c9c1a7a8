/*
 * Holds the logged-in player's profile in mInfo and a name-keyed cache of other users' profiles in
 * mUsersInfo, both filled from server replies. Request sends user.info for the player or for
 * another user. The reply comes back through OnResponse, which merges it with UpdateUserInfo; that
 * merge also writes alias keys and raises PersNewLevel when the level rises. Changing car and
 * buying premium follow the same request-then-reply pattern, and Validate broadcasts the whole
 * profile as PersInfoUpdated after most changes.
 */
using System.Collections;
using System.Collections.Generic;
using Debug = CyroNor.Utils.DebugHTML;

namespace CyroNor.TunerLife.Net
{
	public class Pers : ServerModule
	{
		public bool JustRegistered { get; internal set; }

		/// <summary>
		/// Own profile. After the first own user.info reply, the same object is also stored in
		/// mUsersInfo under the login name, so edits show in both places.
		/// </summary>
		internal ExpandoObject mInfo;
		/// <summary>
		/// Maps a user name to that user's profile object; GetUserID and GetUserInfo search it
		/// linearly.
		/// </summary>
		internal ExpandoObject mUsersInfo;

		public Pers(Server server) : base(server)
		{
			// Gender and both money keys start at 0 so reads made before the first reply find
			// numbers.
			mInfo = new ExpandoObject();
			mUsersInfo = new ExpandoObject();
			mInfo["gender"] = 0;
			mInfo["moneyRUR"] = 0;
			mInfo["moneyEUR"] = 0;

			JustRegistered = false;
		}

		public void Update()
		{
			Request();
		}

		public void Request()
		{
			Request(string.Empty, string.Empty);
		}

		/// <summary>
		/// Nothing is sent when there is no login name and no network id. A network user already
		/// cached with an id is asked for by id, otherwise by network id; networktype goes along
		/// either way. Empty data asks for the player's own info.
		/// </summary>
		public void Request(string networkid, string networktype = "")
		{
			if(mServer.MyLoginName.Length <= 0 && networkid.Length <= 0)
				return;

			ExpandoObject data = new ExpandoObject();
			if(networkid.Length > 0)
			{
				int known_user_id = GetUserID(networkid, networktype);
				if(known_user_id > 0)
				{
					data["id"] = known_user_id;
				}
				else
				{
					data["networkid"] = networkid;
				}
				data["networktype"] = networktype;
			}

			mServer.Request("user.info", data);
		}

		public int GetUserID() { return GetUserID(null, null); }
		/// <summary>
		/// With no network id this returns the player's own id. Otherwise it scans the cache for an
		/// entry whose networkid and networktype both match as strings, and returns its id, or 0
		/// when nothing matches or the match has no id.
		/// </summary>
		public int GetUserID(string networkid, string networktype)
		{
			if(networkid == null || networkid.Length < 1)
				return (int)mInfo["id"];

			int result = 0;

			ExpandoObject userInfo = null;
			if(mUsersInfo != null)
			{
				foreach (string key in mUsersInfo.GetDynamicMemberNames())
				{
					ExpandoObject entry = (ExpandoObject)mUsersInfo[key];
					
					if(entry["networkid"] as string == networkid && entry["networktype"] as string == networktype)
					{
						userInfo = entry;
						break;
					}
				}
			}

			if(userInfo != null && userInfo.HasMember("id"))
			{
				result = (int)userInfo["id"];
			}

			return result;
		}

		//--------------------------------------------------------------------------------------------------
		//	Response
		//--------------------------------------------------------------------------------------------------
		protected override void OnResponse(ExpandoObject data)
		{
			// Every module sees every server message, so types other than these three are ignored
			// here.
			switch((string)data["type"])
			{
				case "user.info":
					OnResponseUserInfo(data);
					break;

				case "user.setCurrentCar":
					OnResponseSetCurrentCar(data);
					break;

				case "premium.buy":
					OnResponseBuyPremium(data);
					break;
			}
		}

		private void OnResponseUserInfo(ExpandoObject data)
		{
			// Any error code other than ok and noSuchUser is dropped without an event.
			string errorCode = (string)data["errorCode"];
			if(errorCode == "ok")
			{
				// A reply whose name equals the login name is the player's own; it updates mInfo
				// and broadcasts PersInfoUpdated rather than UserInfoReceived.
				if(data["name"] as string == mServer.MyLoginName)
				{
					UpdateInfo(data);
					mUsersInfo[mServer.MyLoginName] = mInfo;

					Validate();
				}
				else
				{
					ExpandoObject userinfo = null;
					Debug.Log(data.ToJSONString());

					if(data.HasMember("name"))
					{
						// Reusing the cached entry keeps fields from earlier replies that this
						// reply omits.
						userinfo = (ExpandoObject)mUsersInfo[(string)data["name"]];
					}

					if(userinfo == null)
					{
						userinfo = new ExpandoObject();
					}

					UpdateUserInfo(userinfo, data);
					// Keyed by the merged entry's name, which equals the reply's name whenever the
					// reply had one.
					mUsersInfo[(string)userinfo["name"]] = userinfo;

					mServer.DispatchEvent("UserInfoReceived", userinfo);
				}
			}
			else if(errorCode == "noSuchUser")
			{
				mServer.DispatchEvent("UserInfoReceiveError", data);
			}
		}

		protected void OnResponseBuyPremium(ExpandoObject data)
		{
			if((string)data["errorCode"] == "ok")
			{
				// isPremium is set before the merge so it lands in mInfo; PremiumBought carries no
				// payload, and no PersInfoUpdated follows.
				if((int)data["premiumLeft"] > 0)
					data["isPremium"] = true;

				UpdateInfo(data);

				mServer.DispatchEvent("PremiumBought", null);
			}
		}

		public void UpdateMoney(ExpandoObject data)
		{
			UpdateMoney(data, true);
		}

		/// <summary>
		/// Maps the server's short keys moneyRU and moneyEU onto moneyRUR and moneyEUR, and copies
		/// energy and reputation; only keys present in data overwrite. Passing notify false skips
		/// PersInfoUpdated.
		/// </summary>
		public void UpdateMoney(ExpandoObject data, bool notify)
		{
			if(data != null)
			{
				if(data.HasMember("moneyRU"))
					mInfo["moneyRUR"] = data["moneyRU"];
				if(data.HasMember("moneyEU"))
					mInfo["moneyEUR"] = data["moneyEU"];
				if(data.HasMember("energy"))
					mInfo["energy"] = data["energy"];
				if(data.HasMember("reputation"))
					mInfo["reputation"] = data["reputation"];

				if(notify)
					Validate();
			}
		}

		public void UpdateInfo(ExpandoObject data)
		{
			UpdateUserInfo(mInfo, data);
		}

		public void UpdateUserInfo(ExpandoObject userinfo, ExpandoObject data)
		{
			if(userinfo == null || data == null)
				return;

			// Each key is copied raw first, then a few also get an alias under the name the rest
			// of the profile uses, so both forms stay in userinfo.
			foreach(string key in data.GetDynamicMemberNames())
			{
				object val = data[key];
				object old = userinfo[key];
				userinfo[key] = val;

				switch(key)
				{
					case "infoUID":
						userinfo["id"] = val;
						break;
					case "moneyRU":
						userinfo["moneyRUR"] = val;
						break;
					case "moneyEU":
						userinfo["moneyEUR"] = val;
						break;

					case "level":
						// PersNewLevel fires only when the previous level was a positive number
						// below the new one: going from 4 to 5 raises it with name and level 5,
						// while a first level (no old value, or 0) stays silent.
						if(old != null && (int)old > 0 && (int)old < (int)data["level"])
						{
							ExpandoObject info = new ExpandoObject();
							info["name"] = userinfo["name"];
							info["level"] = data["level"];
							mServer.DispatchEvent("PersNewLevel", info);
						}
						break;
				}
			}

			// When the reply identifies a user by infoUID or id, carID is replaced by the reply's
			// carID value.
			if(data["infoUID"] != null || data["id"] != null)
				userinfo["carID"] = data["carID"];
		}

		/// <summary>
		/// A network user not in the cache gives id 0, so the lookup then returns any cached entry
		/// whose id is 0, or null.
		/// </summary>
		public ExpandoObject GetUserInfoByNetworkID(string networkid, string networktype)
		{
			return GetUserInfo(GetUserID(networkid, networktype));
		}

		public ExpandoObject GetUserInfo(int userid)
		{
			foreach (string key in mUsersInfo.GetDynamicMemberNames())
			{
				ExpandoObject info = (ExpandoObject)mUsersInfo[key];
				
				if((int)info["id"] == userid)
					return info;
			}
			return null;
		}

		/// <summary>
		/// Scans the profile's variables list for the first entry whose stringid matches and
		/// returns its value, or null when there is no list or no match.
		/// </summary>
		public object GetUserVariable(string stringid)
		{
			if(mInfo != null && mInfo["variables"] != null)
			{
				foreach(ExpandoObject cur_var in mInfo["variables"] as IList)
				{
					string cur_stringid = (string)cur_var["stringid"];
					if(cur_stringid == stringid)
					{
						return cur_var["value"];
					}
				}
			}

			return null;
		}

		public void ChangeCar(int car_id)
		{
			// Convert.ToInt32 accepts any boxed number and turns a null currentCarID into 0, so
			// with no current car any non-zero id is sent; picking the current car sends nothing.
			if(car_id != System.Convert.ToInt32(mInfo["currentCarID"]))
			{
				ExpandoObject data = new ExpandoObject();
				data["id"] = car_id;

				mServer.Request("user.setCurrentCar", data);
			}
		}

		public void RequestCarInfo(string user_id, int car_id)
		{
			ExpandoObject data = new ExpandoObject();
			data["id"] = user_id;
			data["carID"] = car_id;

			mServer.Request("user.infoCarFull", data);
		}

		protected void OnResponseSetCurrentCar(ExpandoObject data)
		{
			if((string)data["errorCode"] == "ok")
			{
				UpdateInfo(data);
				RememberCarColor(data);
				// Validate runs after both the merge and the color copy so listeners see both.
				Validate();
			}
		}

		protected void RememberCarColor(ExpandoObject data)
		{
			if(data["carColorID"] != null)
			{
				mInfo["boughtCarColorID"] = data["carColorID"];
			}
		}

		int mRequestedPremiumPeriod;

		public void BuyPremium(int period_id)
		{
			mRequestedPremiumPeriod = period_id;

			ExpandoObject data = new ExpandoObject();
			// The get array names moneyRU and moneyEU, the keys UpdateUserInfo maps onto the
			// profile's money fields.
			data["type"] = period_id;
			data["get"] = new string[]
			{
				"moneyRU",
				"moneyEU"
			};

			mServer.Request("premium.buy", data);
		}

		public void SetTutorialStage(ExpandoObject stage)
		{
			// The local stage is set before the request, without waiting for a reply.
			if(mInfo != null)
				mInfo["tutorialStage"] = stage;

			ExpandoObject data = new ExpandoObject();
			data["stage"] = stage;

			mServer.Request("user.setTutorialStage", data);
		}

		public void Validate()
		{
			mServer.DispatchEvent("PersInfoUpdated", mInfo);
		}

		//--------------------------------------------------------------------------------------------------
		//	Getters / Setters
		//--------------------------------------------------------------------------------------------------
		public ExpandoObject Info
		{
			get { return mInfo; }
			private set { mInfo = value; }
		}

		public ExpandoObject Users
		{
			get { return mUsersInfo; }
		}

		public bool HasCar
		{
			// Both carID and carName must be set.
			get { return (mInfo != null && mInfo["carID"] != null && mInfo["carName"] != null); }
		}

		public ExpandoObject CurrentCarInfo
		{
			get
			{
				if(!HasCar) return null;

				foreach(ExpandoObject car in mInfo["cars"] as IList)
				{
					// object.Equals compares boxed values, so the car id and currentCarID must be
					// stored as the same numeric type to match.
					if(object.Equals(car["id"], mInfo["currentCarID"]))
					{
						return car;
					}
				}
				return null;
			}
		}
	}
}
