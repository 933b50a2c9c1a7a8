/*
 * Forwards completed store purchases to the server for verification and turns the server's answer
 * into a success or failure event. Google and Apple purchases use separate request types and
 * fields but share one response handler.
 */
using System.Runtime;
using CyroNor.TunerLife;
using CyroNor.Snipe;

namespace CyroNor.TunerLife.Net {
	public class Payment : ServerModule {
		public Payment(Server server) : base(server) {
		}

		protected override void OnResponse (ExpandoObject data)
		{
			string responseType = (string)data["type"];
			switch (responseType) {
			case "common/payment/google.notify":
			case "common/payment/apple.notify":
				OnGooglePaymentNotify(data);
				break;
			}
		}

		/// <summary>
		/// Any error code other than "ok" counts as a failure; both events pass the full reply.
		/// </summary>
		private void OnGooglePaymentNotify(ExpandoObject data) {
			string errorCode = (string)data["errorCode"];
			if (errorCode == "ok") {
				mServer.DispatchEvent("PaymentVerificationSucceeded", data);
			}
			else {
				mServer.DispatchEvent("PaymentVerificationFailed", data);
			}
		}

		public void NotifyGoogleOrderSucceded(string item_id, string token) {
			ExpandoObject req = new ExpandoObject();
			req["serviceID"] = item_id;
			req["token"] = token;
			mServer.Request("common/payment/google.notify", req);
		}

		/// <summary>
		/// Apple purchases are verified from the transaction id and a receipt that the caller has
		/// already base64-encoded.
		/// </summary>
		public void NotifyAppleOrderSucceded(string transaction_id, string receipt_base64) {
			ExpandoObject req = new ExpandoObject();
			req["id"] = transaction_id;
			req["receipt"] = receipt_base64;
			mServer.Request("common/payment/apple.notify", req);
		}
	}
}
