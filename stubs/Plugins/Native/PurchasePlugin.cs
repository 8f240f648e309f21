// Stand-in for PurchasePlugin (the game's native in-app billing plugin): every purchase answers unpaid, sent by
// name to the object given to Install as the device plugin did (OnPurchaseFailed). Only a test's own call may set
// TestPaid, and then a purchase is paid: OnPurchaseSucceeded(transactionId), and the transaction stays pending
// until FinishTransaction. The store knows the products of its catalog (title and price, as the developer
// registered them); each purchase attempt is printed as a "[billing]" line.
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

	// The store's products: id, title, price text.
	static readonly string[,] s_Catalog = {
		{ "stone_010", "10 Stones", "$0.99" }, { "stone_050", "50 Stones", "$4.99" },
		{ "eb_starter", "Early Bird Pack", "$4.99" }, { "bundle_weekend", "Weekend Bundle", "$2.99" },
		{ "bundle_monthly", "Monthly Pack", "$9.99" },
	};

	// Names the object whose components receive the plugin's messages; resends paid, unfinished transactions.
	public static void Install(string receiverObjectName)
	{
		s_Receiver = receiverObjectName;
		foreach (string id in s_Pending.ToArray()) Send("OnPurchaseSucceeded", id);
	}

	// Asks the store for product details; the answer holds an "id\ttitle\tprice" line per product the store knows.
	public static void DownloadProducts(string[] productIds)
	{
		var lines = new List<string>();
		foreach (string id in productIds)
			for (int i = 0; i < s_Catalog.GetLength(0); i++)
				if (s_Catalog[i, 0] == id) lines.Add(id + "\t" + s_Catalog[i, 1] + "\t" + s_Catalog[i, 2]);
		Send("OnProductsDownloaded", string.Join("\n", lines));
	}

	// Starts a purchase; answered at once through the receiver object.
	public static void Buy(string productId)
	{
		Console.WriteLine("[billing] Buy(" + productId + "): " + (TestPaid ? "paid" : "not paid"));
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
