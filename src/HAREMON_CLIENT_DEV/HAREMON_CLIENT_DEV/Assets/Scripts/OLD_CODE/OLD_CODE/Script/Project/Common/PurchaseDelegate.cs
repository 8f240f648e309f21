using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Receives the answers of the billing plugin (sent by name to the object given to PurchasePlugin.Install)
/// and keeps the purchase state: products, the purchase in progress and the transactions that the
/// game server still has to confirm (ExecTransactionCommit -> DataAccessor.FinishPurchase).
/// </summary>
public class PurchaseDelegate : MonoBehaviour
{
	public enum ePurchaseStatus
	{
		None,
		Complete,				// purchase started, waiting for the store
		Success,				// paid, to be committed
		Fail,					// not paid
		TRANSACTION_VERIFYING,	// the server checks a transaction
		FINISHED,				// the server accepted the transaction
		FAILED,					// the server refused the transaction
		CommitSuccess,			// every transaction committed
		CommitFail,				// a transaction was refused
	}

	// Product id of the last purchase
	public static string _lastPurchasedID = string.Empty;

	private static ePurchaseStatus _status = ePurchaseStatus.None;
	private static GameObject _parent = null;
	private static List<string> _transactions = new List<string>();
	private static string _committing = null;
	private static bool _commitFailed = false;
	private static bool _downloadComplete = false;
	private static Dictionary<string, string> _titles = new Dictionary<string, string>();
	private static Dictionary<string, string> _prices = new Dictionary<string, string>();

	// Object that owns the purchase flow (the data accessor)
	public static void SetParent( GameObject parent )
	{
		_parent = parent;
	}

	public static ePurchaseStatus GetPurchaseStatus()
	{
		return _status;
	}

	public static void SetPurchaseStatus( ePurchaseStatus status )
	{
		_status = status;

		// answer of the server for the transaction being committed
		if( _committing != null && ( status == ePurchaseStatus.FINISHED || status == ePurchaseStatus.FAILED ) ) {
			_transactions.Remove( _committing );
			_committing = null;
			_commitFailed |= ( status == ePurchaseStatus.FAILED );
			if( _transactions.Count > 0 ) {
				ExecTransactionCommit();
			} else {
				_status = _commitFailed ? ePurchaseStatus.CommitFail : ePurchaseStatus.CommitSuccess;
			}
		}
	}

	#region products
	// Asks the store for the product details
	public static void DownloadProducts( string[] productIds )
	{
		_downloadComplete = false;
		PurchasePlugin.DownloadProducts( productIds == null ? new string[0] : productIds );
	}

	public static bool IsDownloadComplete()
	{
		return _downloadComplete;
	}

	// Store title of a product, null when the store does not know it
	public static string GetTitle( string productId )
	{
		string title;
		return ( productId != null && _titles.TryGetValue( productId, out title ) ) ? title : null;
	}

	// Store price text of a product, null when the store does not know it
	public static string GetPrice( string productId )
	{
		string price;
		return ( productId != null && _prices.TryGetValue( productId, out price ) ) ? price : null;
	}
	#endregion

	#region purchase
	// Starts the purchase of a product; the store answers with OnPurchaseSucceeded or OnPurchaseFailed
	public static void Buy( string productId )
	{
		_lastPurchasedID = productId;
		_status = ePurchaseStatus.Complete;
		PurchasePlugin.Buy( productId );
	}

	// Transactions paid and not yet confirmed by the server
	public static int GetCommitingNum()
	{
		return _transactions.Count;
	}

	// Sends the next paid transaction to the server
	public static void ExecTransactionCommit()
	{
		if( _committing != null ) {
			return;
		}
		if( _transactions.Count == 0 ) {
			return;
		}
		if( _status != ePurchaseStatus.TRANSACTION_VERIFYING ) {
			_commitFailed = false;
		}
		_committing = _transactions[ 0 ];
		_status = ePurchaseStatus.TRANSACTION_VERIFYING;
		DataManager.accessor.FinishPurchase( _committing );
	}
	#endregion

	#region plugin messages
	// Products known to the store: "id\ttitle\tprice" lines
	void OnProductsDownloaded( string list )
	{
		_titles.Clear();
		_prices.Clear();
		if( !string.IsNullOrEmpty( list ) ) {
			foreach( string line in list.Split( '\n' ) ) {
				string[] cols = line.TrimEnd( '\r' ).Split( '\t' );
				if( cols.Length >= 3 ) {
					_titles[ cols[ 0 ] ] = cols[ 1 ];
					_prices[ cols[ 0 ] ] = cols[ 2 ];
				}
			}
		}
		_downloadComplete = true;
	}

	// A purchase was paid (also sent at start for transactions left unfinished)
	void OnPurchaseSucceeded( string transactionId )
	{
		if( !string.IsNullOrEmpty( transactionId ) && !_transactions.Contains( transactionId ) ) {
			_transactions.Add( transactionId );
		}
		_status = ePurchaseStatus.Success;
	}

	void OnPurchaseFailed( string error )
	{
		_status = ePurchaseStatus.Fail;
	}
	#endregion
}
