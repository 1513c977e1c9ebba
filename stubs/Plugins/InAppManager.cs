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

    readonly List<string> owned = new List<string>();

    public static InAppManager Instance
    {
        get
        {
            if (instance == null)
                instance = new InAppManager();
            return instance;
        }
    }

    // Null: no store, so no SKU details. A test may fill it.
    public List<SkuInfo> Skus { get; set; }

    // The SKUs given to Init.
    public string[] KnownSkus { get; private set; }

    // Answer to the next purchase of an item not owned; used once, then back to RESULT_BILLING_UNAVAILABLE.
    public PurchaseResponse NextResponse { get; set; } = PurchaseResponse.RESULT_BILLING_UNAVAILABLE;

    public void Init(ref string[] skus)
    {
        KnownSkus = skus == null ? new string[0] : (string[])skus.Clone();
        Debug.Log("InAppManager: init with " + KnownSkus.Length + " SKUs; no store here");
    }

    // An item bought (or reported owned) stays owned until consumed.
    public void PurchaseProduct(string sku, Action<PurchaseResponse> callback)
    {
        PurchaseResponse response;
        if (owned.Contains(sku))
        {
            response = PurchaseResponse.RESULT_ITEM_ALREADY_OWNED;
        }
        else
        {
            response = NextResponse;
            NextResponse = PurchaseResponse.RESULT_BILLING_UNAVAILABLE;
            if (response == PurchaseResponse.RESULT_OK || response == PurchaseResponse.RESULT_ITEM_ALREADY_OWNED)
                owned.Add(sku);
        }
        Debug.Log("InAppManager: purchase " + sku + " -> " + response);
        if (callback != null)
            callback(response);
    }

    public void ConsumeProduct(string sku, Action<bool> callback)
    {
        bool consumed = owned.Remove(sku);
        Debug.Log("InAppManager: consume " + sku + " -> " + consumed);
        if (callback != null)
            callback(consumed);
    }
}
