// Stand-in of Unity IAP's receipt validation (UnityEngine.Purchasing.Security) and of the tangle
// classes that Unity's obfuscator generates into a game: here the tangles hold the public keys of
// the stand-in store, and the validator checks a receipt's signature against them.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException() { }
		public IAPSecurityException(string message) : base(message) { }
	}

	public class InvalidSignatureException : IAPSecurityException
	{
		public InvalidSignatureException() : base("Invalid signature") { }
	}

	public class InvalidBundleIdException : IAPSecurityException
	{
		public InvalidBundleIdException() : base("Invalid bundle id") { }
	}

	public class InvalidReceiptDataException : IAPSecurityException
	{
		public InvalidReceiptDataException() : base("Invalid receipt data") { }
	}

	public enum GooglePurchaseState { Purchased = 0, Cancelled = 1, Refunded = 2 }

	public interface IPurchaseReceipt
	{
		string transactionID { get; }
		string productID { get; }
		DateTime purchaseDate { get; }
	}

	public class GooglePlayReceipt : IPurchaseReceipt
	{
		public GooglePlayReceipt(string productID, string transactionID, string packageName, string purchaseToken, DateTime purchaseTime, GooglePurchaseState purchaseState)
		{
			this.productID = productID;
			this.transactionID = transactionID;
			this.packageName = packageName;
			this.purchaseToken = purchaseToken;
			purchaseDate = purchaseTime;
			this.purchaseState = purchaseState;
		}

		public string productID { get; private set; }
		public string transactionID { get; private set; }
		public string packageName { get; private set; }
		public string purchaseToken { get; private set; }
		public DateTime purchaseDate { get; private set; }
		public GooglePurchaseState purchaseState { get; private set; }
	}

	public class AppleInAppPurchaseReceipt : IPurchaseReceipt
	{
		internal AppleInAppPurchaseReceipt(string productID, string transactionID, DateTime purchaseDate)
		{
			this.productID = productID;
			this.transactionID = transactionID;
			this.purchaseDate = purchaseDate;
		}

		public string productID { get; private set; }
		public string transactionID { get; private set; }
		public DateTime purchaseDate { get; private set; }
	}

	public class GooglePlayTangle
	{
		public static byte[] Data() { return Store.KeyOf(GooglePlay.Name).ExportSubjectPublicKeyInfo(); }
	}

	public class AppleTangle
	{
		public static byte[] Data() { return Store.KeyOf(AppleAppStore.Name).ExportSubjectPublicKeyInfo(); }
	}

	public class CrossPlatformValidator
	{
		private readonly byte[] mGoogleKey;
		private readonly byte[] mAppleKey;
		private readonly string mBundleId;

		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
			mGoogleKey = googlePublicKey;
			mAppleKey = appleRootCert;
			mBundleId = appBundleId;
		}

		/// <summary>Checks the receipt's signature and bundle id; throws IAPSecurityException when it fails.</summary>
		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			string store, payload, data, signature;
			try
			{
				using (JsonDocument receipt = JsonDocument.Parse(unityIAPReceipt))
				{
					store = receipt.RootElement.GetProperty("Store").GetString();
					payload = receipt.RootElement.GetProperty("Payload").GetString();
				}
				using (JsonDocument p = JsonDocument.Parse(payload))
				{
					data = p.RootElement.GetProperty("json").GetString();
					signature = p.RootElement.GetProperty("signature").GetString();
				}
			}
			catch (Exception)
			{
				throw new InvalidReceiptDataException();
			}
			if (store != GooglePlay.Name && store != AppleAppStore.Name) throw new IAPSecurityException("Cannot validate a receipt of the store " + store);

			using (RSA key = RSA.Create())
			{
				try
				{
					int read;
					// For Apple, this stub reads appleRootCert as a public key and checks the same
					// JSON receipt as for Google; Unity IAP treats it as a root certificate and
					// parses the App Store's signed receipt.
					key.ImportSubjectPublicKeyInfo(store == GooglePlay.Name ? mGoogleKey : mAppleKey, out read);
					if (!key.VerifyData(Encoding.UTF8.GetBytes(data), Convert.FromBase64String(signature), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1))
						throw new InvalidSignatureException();
				}
				catch (CryptographicException)
				{
					throw new InvalidSignatureException();
				}
				catch (FormatException)
				{
					throw new InvalidSignatureException();
				}
			}

			using (JsonDocument purchase = JsonDocument.Parse(data))
			{
				JsonElement p = purchase.RootElement;
				if (p.GetProperty("packageName").GetString() != mBundleId) throw new InvalidBundleIdException();
				string productId = p.GetProperty("productId").GetString();
				string orderId = p.GetProperty("orderId").GetString();
				DateTime time = DateTimeOffset.FromUnixTimeMilliseconds(p.GetProperty("purchaseTime").GetInt64()).UtcDateTime;
				if (store == AppleAppStore.Name) return new IPurchaseReceipt[] { new AppleInAppPurchaseReceipt(productId, orderId, time) };
				return new IPurchaseReceipt[]
				{
					new GooglePlayReceipt(productId, orderId, mBundleId, p.GetProperty("purchaseToken").GetString(), time,
						(GooglePurchaseState)p.GetProperty("purchaseState").GetInt32())
				};
			}
		}
	}
}
