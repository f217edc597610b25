// Stand-in for the store behind Unity IAP (Google Play billing): a small price catalogue of its own;
// every purchase and restore answers unpaid unless BillingRecord.paid is switched on by a test.
// A paid purchase gets a new transaction id and a receipt in Unity IAP's Google Play format:
// {"Store":"GooglePlay","TransactionID":"GPA....","Payload":"{\"json\":\"{\\\"orderId\\\":...,\\\"productId\\\":...}\",\"signature\":\"...\"}"}
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine.Purchasing
{
	internal class StandInStore : IStoreController, IExtensionProvider, IGooglePlayStoreExtensions
	{
		// The store's own catalogue, by product id; other ids get DEFAULT_PRICE.
		static readonly Dictionary<string, decimal> catalogue = new Dictionary<string, decimal>()
		{
			{ "remove_ads", 1.99m },
			{ "light_theme", 0.99m },
			{ "xmas_theme", 0.99m },
		};
		const decimal DEFAULT_PRICE = 0.99m;
		const string CURRENCY = "USD";

		static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		static readonly System.Random random = new System.Random();
		static int orderCounter;

		readonly IStoreListener listener;
		readonly List<Product> list = new List<Product>();

		public ProductCollection products { get; private set; }

		internal StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
		{
			this.listener = listener;
			foreach (ProductDefinition definition in definitions)
			{
				decimal price;
				if (!catalogue.TryGetValue(definition.id, out price)) price = DEFAULT_PRICE;
				string priceString = "$" + price.ToString("0.00", CultureInfo.InvariantCulture);
				list.Add(new Product(definition, new ProductMetadata(priceString, price, CURRENCY)) { availableToPurchase = true });
			}
			products = new ProductCollection(list);
		}

		public void InitiatePurchase(Product product)
		{
			if (product == null || !list.Contains(product))
			{
				Debug.Log("[billing] purchase of an unknown product");
				listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
				return;
			}
			if (!BillingRecord.paid)
			{
				Debug.Log("[billing] " + product.definition.id + ": payment declined");
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				return;
			}

			string transactionId = NewOrderId();
			product.transactionID = transactionId;
			product.receipt = MakeReceipt(transactionId, product.definition.id);
			BillingRecord.Complete(transactionId, product.definition.id, product.receipt);
			Debug.Log("[billing] " + product.definition.id + ": paid, order " + transactionId);
			// The value ProcessPurchase returns is dropped, so answering Pending changes nothing
			// here; Unity IAP keeps a pending purchase and delivers it again until
			// ConfirmPendingPurchase is called.
			listener.ProcessPurchase(new PurchaseEventArgs(product));
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return (T)(object)this;
		}

		// Unpaid: finds nothing. Paid: delivers again each completed non-consumable of this store.
		public void RestoreTransactions(Action<bool> callback)
		{
			if (BillingRecord.paid)
			{
				foreach (BillingRecord.Transaction transaction in BillingRecord.Completed())
				{
					Product product = products.WithID(transaction.productId);
					if (product == null || product.definition.type != ProductType.NonConsumable) continue;
					product.transactionID = transaction.transactionId;
					product.receipt = transaction.receipt;
					Debug.Log("[billing] restored " + product.definition.id + ", order " + transaction.transactionId);
					listener.ProcessPurchase(new PurchaseEventArgs(product));
				}
			}
			else
			{
				Debug.Log("[billing] restore: nothing found");
			}
			callback?.Invoke(true);
		}

		static string NewOrderId()
		{
			int counter;
			int a, b, c;
			lock (random)
			{
				counter = ++orderCounter;
				a = random.Next(10000);
				b = random.Next(10000);
				c = random.Next(10000);
			}
			return string.Format(CultureInfo.InvariantCulture, "GPA.{0:D4}-{1:D4}-{2:D4}-{3:D5}", a, b, c, counter);
		}

		static string MakeReceipt(string transactionId, string productId)
		{
			string token;
			lock (random)
			{
				byte[] bytes = new byte[24];
				random.NextBytes(bytes);
				token = Convert.ToBase64String(bytes);
			}

			JsonObject purchase = new JsonObject
			{
				["orderId"] = transactionId,
				["productId"] = productId,
				["purchaseTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
				["purchaseState"] = 0,
				["purchaseToken"] = token,
			};
			string json = purchase.ToJsonString(jsonOptions);
			// The signature is only a SHA-256 hash of the purchase JSON; Google Play signs that
			// JSON with a private key whose public half the app holds, so a check against that
			// public key would not accept this one.
			string signature = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(json)));

			JsonObject payload = new JsonObject
			{
				["json"] = json,
				["signature"] = signature,
			};
			JsonObject receipt = new JsonObject
			{
				["Store"] = "GooglePlay",
				["TransactionID"] = transactionId,
				["Payload"] = payload.ToJsonString(jsonOptions),
			};
			return receipt.ToJsonString(jsonOptions);
		}
	}
}
