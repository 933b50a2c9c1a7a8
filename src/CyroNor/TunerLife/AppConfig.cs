/*
 * Holds the static server addresses and locale, and builds every resource, asset and upload URL
 * from them. Each address setter passes its value through CheckURL, so a stored address ends in
 * "/" and carries a scheme. The path builders then concatenate onto those addresses. Each getter
 * reads the current static values on every call, so set the addresses, locale, serverHost and
 * serverPort before building paths.
 */
using System;

namespace CyroNor.TunerLife {
	public class AppConfig {
		/// <summary>
		/// Backing fields for the address properties; each holds either the initial empty string or
		/// a value already normalized by CheckURL.
		/// </summary>
		static string mClientServerAddress = string.Empty;
		static string mResourceServerAddress = string.Empty;
		static string mUploadServerAddress = string.Empty;
		/// <summary>
		/// Game server host and port, appended as the "h" and "p" query parameters by the upload
		/// and delete URL builders.
		/// </summary>
		public static string serverHost = String.Empty;
		public static int serverPort;

		public static String ClientServerAddress {
			set {
				mClientServerAddress = CheckURL(value);
			}
			get {
				return mClientServerAddress;
			}
		}

		public static String ResourceServerAddress {
			set {
				mResourceServerAddress = CheckURL (value);
			}
			get {
				return mResourceServerAddress;
			}
		}

		public static String UploadServerAddress {
			set {
				mUploadServerAddress = CheckURL (value);
			}
			get {
				return mUploadServerAddress;
			}
		}

		private static String CheckURL(String str) {
			if (!str.EndsWith ("/")) {
				str += "/";
			}
			if (!str.ToLower ().StartsWith ("http")) {
				str = "https://" + str;
			}
			return str;
		}

		public static String AssetsPath {
			get {
				if (ResourceServerAddress.EndsWith ("/en") || ResourceServerAddress.EndsWith ("/en/")) {
					return ResourceServerAddress + "/assets/";
				}

				return ResourceServerAddress + (locale != "ru" ? locale+"/" : string.Empty) + "assets/";
			}
		}

		public static string TutorialSoundsPath {

			get {
				if (ResourceServerAddress.EndsWith ("/en") || ResourceServerAddress.EndsWith ("/en/")) {
					// Only the trailing "/en" is removed before the locale folder is added.
					return ResourceServerAddress.Remove(ResourceServerAddress.LastIndexOf("/en"), 3) + (locale != "ru" ? locale+"/" : string.Empty) + "assets/voice_tutorial_mobile/";
				}
				return AssetsPath + "voice_tutorial_mobile/";
			}
		}

		/// <summary>
		/// Current language code, read by the path getters above, by Global.PrepareName and by the
		/// speed conversions in TextUtil.
		/// </summary>
		public static string locale = string.Empty;

		public static String ClientPath {
			get {
				return ClientServerAddress;
			}
		}

		/// <summary>
		/// Returns an empty string unless car_id is positive and view is non-empty. The "race" view
		/// maps to an .swf file, and views containing "shop" get a bare ".png". Any other view gets
		/// an optional "_s" and the color id when that id is not negative. Car 12, view "side",
		/// color 3, small gives ResourceServerAddress + "/client/cars/12/side_s3.png".
		/// </summary>
		public static string GetCarSpritePath(int car_id, string view, int color_id=0, bool small=false) {
			if (car_id > 0 && !string.IsNullOrEmpty(view)) {
				return ResourceServerAddress + "/client/cars/" + car_id + "/" + view + ((view == "race") ? ".swf" : ((view.IndexOf("shop") >= 0) ? "" : (small ? "_s" : "")+(color_id >= 0 ? color_id.ToString() : "")) + ".png");
			}
			return string.Empty;
		}

		/// <summary>
		/// Vinyl images are grouped into folders of 10000 user ids: user "123456" lands in folder
		/// 12 as "123456_&lt;group&gt;_&lt;index&gt;.png", plus Global.AntiCacheURLSuffix. user_id
		/// must parse as an unsigned integer or UInt32.Parse throws. A null, empty or zero id
		/// returns an empty string.
		/// </summary>
		public static string GetVinylImagePath(string user_id, int vinyl_group_id, int image_index) {
			if (!string.IsNullOrEmpty(user_id)) {
				uint id = UInt32.Parse (user_id);
				if (id > 0) {
					var folderId = Convert.ToUInt32 (Math.Floor ((double)id / 10000));
					return UploadServerAddress + "upload/custom/" + folderId + "/" + user_id + "_" + vinyl_group_id + "_" + image_index + ".png" + Global.AntiCacheURLSuffix;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Uses the car sprite folder with "_w", an optional "_s" and the wheel index, so car 12,
		/// view "side", wheel 2 gives ".../client/cars/12/side_w2.png". Here view is read through
		/// Length, so it must not be null.
		/// </summary>
		public static string GetWheelsSpritePath(int car_id, string view, int wheel_index, bool small=false) {
			if (car_id > 0 && view.Length > 0) {
				return ResourceServerAddress + "/client/cars/" + car_id + "/" + view + "_w" + (small ? "_s" : "") + wheel_index + ".png";
			}
			return string.Empty;
		}

		/// <summary>
		/// Builds a URL only for positive sender and user ids and a non-negative image index; any
		/// other input yields an empty string. The game server host and port travel along as "h"
		/// and "p", and add_reputation appends "r=1".
		/// </summary>
		public static string GetDrawingImageUploadPath(int sender_id, int user_id, int image_index, string token, bool add_reputation = false) {
			if (sender_id > 0 && user_id > 0 && image_index >= 0) {
				string path = UploadServerAddress+ "upload/index.n?id="+sender_id+"&id2="+user_id+"&n="+image_index+"&key="+token+"&h="+serverHost+"&p="+serverPort;
				if (add_reputation) {
					path += "&r=1";
				}
				return path;
			}
			return string.Empty;
		}

		/// <summary>
		/// Builds the same query as GetDrawingImageUploadPath with "a=delete" appended and no
		/// reputation flag; the same id checks apply.
		/// </summary>
		public static string GetDeleteImagePath(int sender_id, int user_id, int image_index, string token) {
			if (sender_id > 0 && user_id > 0 && image_index >= 0) {
				string path = UploadServerAddress+ "upload/index.n?id="+sender_id+"&id2="+user_id+"&n="+image_index+"&key="+token+"&h="+serverHost+"&p="+serverPort+"&a=delete";
				return path;
			}
			return string.Empty;
		}
	}
}
