// Stands in for the in-app billing plug-in: no store here, so every purchase answers unpaid unless a test's own
// call to BillingManager.payNextPurchase() makes the next one succeed.
using System;
using UnityEngine;

public class BillingProduct
{
	public string productId;

	public BillingProduct(string productId)
	{
		this.productId = productId;
	}
}

public class BillingPurchase
{
	public string orderId;
	public string productId;

	// The receipt text that the shop sends to the server.
	public override string ToString()
	{
		return "{\"orderId\":\"" + orderId + "\",\"productId\":\"" + productId + "\"}";
	}
}

public class BillingResult
{
	public BillingPurchase purchaseData;
	public string purchaseSignature;
	public string message;
}

public static class BillingManager
{
	public static event Action<object> purchaseSucceededEvent;
	public static event Action<object> purchaseFailedEvent;
	static bool payNext;

	// For tests only: the next purchaseProduct succeeds with a made-up receipt and signature.
	public static void payNextPurchase()
	{
		payNext = true;
	}

	public static void purchaseProduct(BillingProduct product)
	{
		BillingResult result = new BillingResult { purchaseData = new BillingPurchase { productId = product.productId } };
		if (!payNext)
		{
			result.message = "Product " + product.productId + " was not paid: there is no store here";
			purchaseFailedEvent?.Invoke(result);
			return;
		}
		payNext = false;
		result.purchaseData.orderId = "TEST." + Guid.NewGuid().ToString("N");
		result.purchaseSignature = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
		result.message = "paid";
		purchaseSucceededEvent?.Invoke(result);
	}

	public static void consumeProduct(BillingProduct product)
	{
		Debug.Log("Billing: product " + product.productId + " consumed");
	}
}
