// Stand-in for the billing side of the store (Google Play): whether purchases are paid, and the
// transactions the stand-in store completed. `paid` is off unless a test switches it on; the
// PlayFab stand-in asks IsCompleted(orderId) when it validates a receipt.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public static class BillingRecord
	{
		// Off: every purchase fails with PaymentDeclined and restore finds nothing.
		public static bool paid;

		internal class Transaction
		{
			public string transactionId;
			public string productId;
			public string receipt;
		}

		static readonly List<Transaction> completed = new List<Transaction>();

		public static bool IsCompleted(string transactionId)
		{
			if (string.IsNullOrEmpty(transactionId)) return false;
			lock (completed)
			{
				return completed.Exists(t => t.transactionId == transactionId);
			}
		}

		internal static void Complete(string transactionId, string productId, string receipt)
		{
			lock (completed)
			{
				completed.Add(new Transaction { transactionId = transactionId, productId = productId, receipt = receipt });
			}
		}

		internal static List<Transaction> Completed()
		{
			lock (completed)
			{
				return new List<Transaction>(completed);
			}
		}
	}
}
