// Stand-in for Unity IAP's receipt checking (UnityEngine.Purchasing.Security). The validator accepts
// only receipts that StandInStore issued and signed for this app; the obfuscator decodes nothing.
using System;
using System.Text.Json;

namespace UnityEngine.Purchasing.Security
{
	public interface IPurchaseReceipt
	{
		string productID { get; }
		DateTime purchaseDate { get; }
		string transactionID { get; }
	}

	public class GooglePlayReceipt : IPurchaseReceipt
	{
		public string productID { get; internal set; }
		public DateTime purchaseDate { get; internal set; }
		public string transactionID { get; internal set; }
		public int purchaseState { get; internal set; }
		public string purchaseToken { get; internal set; }
	}

	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message) { }
	}

	public class CrossPlatformValidator
	{
		readonly string appId;

		/// <summary>The store keys are not read: the stand-in store signs with its own key.</summary>
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { appId = appBundleId; }

		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			try
			{
				using var receipt = JsonDocument.Parse(unityIAPReceipt);
				using var payload = JsonDocument.Parse(receipt.RootElement.GetProperty("Payload").GetString());
				string json = payload.RootElement.GetProperty("json").GetString();
				if (payload.RootElement.GetProperty("signature").GetString() != StandInStore.Sign(json))
					throw new IAPSecurityException("bad signature");
				using var purchase = JsonDocument.Parse(json);
				var p = purchase.RootElement;
				if (p.GetProperty("packageName").GetString() != appId)
					throw new IAPSecurityException("receipt of another app");
				return new IPurchaseReceipt[] { new GooglePlayReceipt {
					productID = p.GetProperty("productId").GetString(),
					purchaseDate = DateTimeOffset.FromUnixTimeMilliseconds(p.GetProperty("purchaseTime").GetInt64()).UtcDateTime,
					transactionID = p.GetProperty("orderId").GetString(),
					purchaseState = p.GetProperty("purchaseState").GetInt32(),
					purchaseToken = p.GetProperty("purchaseToken").GetString(),
				} };
			}
			catch (Exception e) when (!(e is IAPSecurityException))
			{
				throw new IAPSecurityException("malformed receipt: " + e.Message);
			}
		}
	}

	public static class Obfuscator
	{
		/// <summary>Hands the stored bytes back as they are: the stand-in decodes no store key.</summary>
		public static byte[] DeObfuscate(byte[] data, int[] order, int key) { return data; }
	}
}
