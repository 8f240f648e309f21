// Stand-in for PurchasePlugin (the game's native in-app billing plugin): every purchase answers unpaid, sent by
// name to the object given to Install as the device plugin did (OnPurchaseFailed). Only a test's own call may set
// TestPaid, and then a purchase is paid: OnPurchaseSucceeded(transactionId), and the transaction stays pending
// until FinishTransaction. The store knows no products (OnProductsDownloaded with an empty list).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PurchasePlugin
{
	// Set only by a test: purchases are then paid.
	public static bool TestPaid;

	static string s_Receiver;
	static int s_NextTransaction = 1;
	static readonly List<string> s_Pending = new List<string>();
	static readonly Dictionary<string, string> s_Products = new Dictionary<string, string>();

	// Names the object whose components receive the plugin's messages; resends paid, unfinished transactions.
	public static void Install(string receiverObjectName)
	{
		s_Receiver = receiverObjectName;
		foreach (string id in s_Pending.ToArray()) Send("OnPurchaseSucceeded", id);
	}

	// Asks the store for product details; the answer ("id\ttitle\tprice" lines) is empty: the store is not reached.
	public static void DownloadProducts(string[] productIds)
	{
		Send("OnProductsDownloaded", string.Empty);
	}

	// Starts a purchase; answered at once through the receiver object.
	public static void Buy(string productId)
	{
		if (!TestPaid)
		{
			Send("OnPurchaseFailed", "not paid");
			return;
		}
		string transactionId = "test-transaction-" + (s_NextTransaction++);
		s_Pending.Add(transactionId);
		s_Products[transactionId] = productId;
		Send("OnPurchaseSucceeded", transactionId);
	}

	// Paid transactions that the game has not finished yet.
	public static int GetPurchaseItemNum()
	{
		return s_Pending.Count;
	}

	public static void FinishTransaction(string transactionId)
	{
		s_Pending.Remove(transactionId);
		s_Products.Remove(transactionId);
	}

	// The store's receipt and its signature for a transaction; a test transaction has a plain text one.
	public static string GetReceipt(string transactionId)
	{
		string productId;
		return s_Products.TryGetValue(transactionId ?? string.Empty, out productId) ? "receipt:" + transactionId + ":" + productId : string.Empty;
	}

	public static string GetSignature(string transactionId)
	{
		return s_Products.ContainsKey(transactionId ?? string.Empty) ? "signature:" + transactionId : string.Empty;
	}

	// Store errors: an unpaid purchase is a cancel, not an error, so there are none.
	public static bool isIAPError() { return false; }
	public static string getIAPErrorMessage() { return string.Empty; }
	public static int getIAPErrorCode() { return 0; }
	public static int getIAPErrorCodeResponse() { return 0; }
	public static int getIAPErrorTotal() { return 0; }
	public static void clearIAPError() { }

	static void Send(string method, string arg)
	{
		GameObject receiver = string.IsNullOrEmpty(s_Receiver) ? null : GameObject.Find(s_Receiver);
		if (receiver == null)
		{
			Console.WriteLine("[billing] " + method + "(" + arg + "): no receiver object " + s_Receiver);
			return;
		}
		receiver.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
	}
}
