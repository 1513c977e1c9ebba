// Stand-in for the in-app purchase plug-in (InAppManager, PurchaseResponse, SKU details).
// The real store is not available here: purchases answer RESULT_BILLING_UNAVAILABLE unless a test sets NextResponse.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum PurchaseResponse
{
    RESULT_OK = 0,
    RESULT_USER_CANCEL = 1,
    RESULT_BILLING_UNAVAILABLE = 3,
    RESULT_ITEM_ALREADY_OWNED = 7
}

public class SkuInfo
{
    public string productId;
    public string price;
}

public class InAppManager
{
    static InAppManager instance;

    public static InAppManager Instance
    {
        get
        {
            if (instance == null)
                instance = new InAppManager();
            return instance;
        }
    }

    // Null: no store, so no SKU details.
    public List<SkuInfo> Skus { get { return null; } }

    // Answer to the next purchase; used once, then back to RESULT_BILLING_UNAVAILABLE. Only a test sets it.
    public PurchaseResponse NextResponse { get; set; } = PurchaseResponse.RESULT_BILLING_UNAVAILABLE;

    public void Init(ref string[] skus)
    {
        Debug.Log("InAppManager: init with " + skus.Length + " SKUs; no store here");
    }

    public void PurchaseProduct(string sku, Action<PurchaseResponse> callback)
    {
        PurchaseResponse response = NextResponse;
        NextResponse = PurchaseResponse.RESULT_BILLING_UNAVAILABLE;
        Debug.Log("InAppManager: purchase " + sku + " -> " + response);
        if (callback != null)
            callback(response);
    }

    // Nothing was bought from a store, so nothing is there to consume.
    public void ConsumeProduct(string sku, Action<bool> callback)
    {
        Debug.Log("InAppManager: consume " + sku);
        if (callback != null)
            callback(false);
    }
}
