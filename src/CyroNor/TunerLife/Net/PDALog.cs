/*
 * Loads the player's activity log from the server in offset-based pages and keeps the latest
 * received page in Log. RequestLog sends "log.get", and OnResponse routes the reply to
 * OnResponseLogGet. That handler unpacks each entry's serialized network info, then replaces Log
 * and raises LogUpdated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CyroNor.Snipe;
using CyroNor.TunerLife;

namespace CyroNor.TunerLife.Net {
	public class PDALog : ServerModule {
		public PDALog(Server server) : base(server) {
			// Starts empty so readers never see null before the first reply.
			Log = new ArrayList();
		}

		public ArrayList Log {
			get;
			private set;
		}

		/// <summary>
		/// Largest offset sent since the last reset to 0; used to drop repeated page requests.
		/// </summary>
		private int mMaxRequestedLogOffset;
		
		const int LOG_PORTION = 20;

		/// <summary>
		/// Offset 0 resets the guard and is always sent; any other offset is sent only if it
		/// exceeds every offset requested since. The sequence 0, 20, 20, 40, 0 sends 0, 20, 40 and
		/// 0. Negative offsets are dropped as well.
		/// </summary>
		public void RequestLog(int offset = 0) {
			if (offset == 0) {
				mMaxRequestedLogOffset = 0;
			}
			else if (offset <= mMaxRequestedLogOffset) {
				return;
			}
			mMaxRequestedLogOffset = offset;

			ExpandoObject request = new ExpandoObject();
			request["offset"] = offset;
			mServer.Request("log.get", request);
		}

		protected override void OnResponse(ExpandoObject data) {
			string responseType = (string)data["type"];
			switch (responseType) {
			case "log.get":
				OnResponseLogGet(data);
				break;
			}
		}

		private void OnResponseLogGet(ExpandoObject data) {
			if ((string)data["errorCode"] == "ok") {
				ArrayList list = (ArrayList)data["list"];
				if (list != null && list.Count > 0) {
					// For each entry carrying "infostr", the text is decoded and its "data" is
					// stored as "network_info". The finally block removes "infostr" whether
					// decoding succeeds and leaves through continue, or throws and is swallowed; a
					// failed entry simply has no "network_info".
					foreach (ExpandoObject logInfo in list) {
						if (logInfo.HasMember("infostr")) {
							try {
								ExpandoObject parsed = (ExpandoObject)HaxeUnserializer.Run((string)logInfo["infostr"]);
								logInfo["network_info"] = parsed["data"];
								continue;
							}
							catch (Exception) {
							}
							finally {
								logInfo.Remove("infostr");
							}
						}
					}

					// The page replaces the whole Log rather than being appended to it.
					Log = list;
				}

				// Raised on every successful reply, including an empty page that leaves Log
				// unchanged.
				mServer.DispatchEvent("LogUpdated", null);
			}
		}
	}
}
