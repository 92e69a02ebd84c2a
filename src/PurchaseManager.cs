/*
 * Wraps Unity Purchasing. Awake registers a fixed catalog of subscriptions and consumables and
 * starts store initialization, and OnInitialized stores the controller and attaches each product's
 * store info to its Buyable. BuyProduct runs one purchase at a time and keeps the caller's
 * callback until the store answers through ProcessPurchase or OnPurchaseFailed, both of which
 * finish in HandlePurchaseResult. Receipts are checked locally with CrossPlatformValidator, and
 * ValidateSubscriptions reconciles content subscriptions with the user state, asking the server at
 * most every 12 hours unless forced. Subscription checks stay off until InitValidation has been
 * called once after initialization.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using SimpleJSON;

// Deriving the PurchaseManager class from IStoreListener enables it to receive messages from Unity Purchasing.
public class PurchaseManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// The enum names double as store product ids through ToString, so renaming a member changes
    /// the id sent to the store. Awake registers only the subscription, ticket pack and starter
    /// pack members.
    /// </summary>
    public enum ProductId
    {
        pluszle_product_unavailable,
        pluszle_content_subscription_m_2,
        pluszle_content_subscription_y_2,
        pluszle_ticket_pack_1,
        pluszle_ticket_pack_2,
        pluszle_ticket_pack_3,
        pluszle_starter_pack_1,
        pluszle_starter_pack_2,
        pluszle_starter_pack_3,
        reward_video
    }

    /// <summary>
    /// Outcome handed to the BuyProduct callback; item is null when the purchase failed or the
    /// product id has no matching Buyable.
    /// </summary>
    public class Result
    {
        public Result ( bool isSuccess, Buyable aBuyable, bool aRestorePurchaseFlag = false )
        {
            success = isSuccess;
            isRestorePurchase = aRestorePurchaseFlag;
            item = aBuyable;
        }

        /// <summary>
        /// Failure form: item stays null and isRestorePurchase stays false.
        /// </summary>
        public Result ( bool isSuccess )
        {
            success = isSuccess;
        }

        public bool success { get; private set; }

        public Buyable item { get; private set; }

        public bool isRestorePurchase { get; private set; }
    }

    /// <summary>
    /// Catalog entry that pairs a product id with its store type and the quantity it grants, e.g.
    /// 25, 50 or 100 tickets for the three ticket packs.
    /// </summary>
    public class Buyable
    {
        public Buyable ( ProductId anId, ProductType aType, int anAmount )
        {
            productId = anId;
            productType = aType;
            amount = anAmount;
        }

        public ProductId productId { get; private set; }

        public ProductType productType { get; private set; }

        /// <summary>
        /// Set in OnInitialized once the store knows the product and null until then; the price
        /// getters below fall back when it is null or not purchasable.
        /// </summary>
        public Product nativeInfo { get; set; }

        public int amount { get; private set; }

        public string GetLocalizedPrice ()
        {
            if ( nativeInfo != null && nativeInfo.availableToPurchase ) {
                return nativeInfo.metadata.localizedPriceString;
            } else {
                return "shop_item_not_available".Localized ();
            }
        }

        public string GetCurrencyCode ()
        {
            if ( nativeInfo != null && nativeInfo.availableToPurchase ) {
                return nativeInfo.metadata.isoCurrencyCode;
            } else {
                return string.Empty;
            }
        }

        public decimal GetPrice ()
        {
            if ( nativeInfo != null && nativeInfo.availableToPurchase ) {
                return nativeInfo.metadata.localizedPrice;
            } else {
                return new decimal ( 0 );
            }
        }
    }

    /// <summary>
    /// Gate for ValidateSubscriptions; InitValidation sets it once and nothing clears it.
    /// </summary>
    private bool theDidInitValidation = false;

    private List<Buyable> theBuyables;

    /// <summary>
    /// Substrings matched against receipt product ids to group receipts per subscription kind; it
    /// holds only content_subscription.
    /// </summary>
    private List<string> theSubscriptionTypes;

    private CrossPlatformValidator theValidator;

    /// <summary>
    /// Non-null while a purchase started by BuyProduct waits for the store; it blocks further
    /// purchases and is cleared after being invoked.
    /// </summary>
    private System.Action<Result> thePurchaseDelegate = null;

    private System.Action<bool> theRestorePurchaseDelegate = null;

    /// <summary>
    /// Static, so the initialized store is shared across instances; IsInitialized reads these, and
    /// Awake skips setup when they are already set.
    /// </summary>
    static private IStoreController theStoreController;

    static private IExtensionProvider theStoreExtensionProvider;

    private const string SUBSCRIPTION_MATCH = "subscription";

    private const string SUBSCRIPTION_TYPE_CONTENT = "content_subscription";

    private const string TICKET_PACK_1 = "ticket_pack_1";

    private const string TICKET_PACK_2 = "ticket_pack_2";

    private const string TICKET_PACK_3 = "ticket_pack_3";

    void Awake ()
    {
        // Only the first initialization builds the catalog and starts Unity Purchasing; the store
        // answers later through OnInitialized or OnInitializeFailed.
        if ( !IsInitialized () ) {
            Debug.Log ( "[PurchaseManager] Initialize" );
            // Create custom Validator for all store platforms
            theValidator = new CrossPlatformValidator ( GooglePlayTangle.Data (), AppleTangle.Data (), Application.identifier );

            theSubscriptionTypes = new List<string> ();
            theSubscriptionTypes.Add ( SUBSCRIPTION_TYPE_CONTENT );

            theBuyables = new List<Buyable> ();
            theBuyables.Add ( new Buyable ( ProductId.pluszle_content_subscription_m_2, ProductType.Subscription, 1 ) );
            theBuyables.Add ( new Buyable ( ProductId.pluszle_content_subscription_y_2, ProductType.Subscription, 1 ) );

            theBuyables.Add ( new Buyable ( ProductId.pluszle_ticket_pack_1, ProductType.Consumable, 25 ) );
            theBuyables.Add ( new Buyable ( ProductId.pluszle_ticket_pack_2, ProductType.Consumable, 50 ) );
            theBuyables.Add ( new Buyable ( ProductId.pluszle_ticket_pack_3, ProductType.Consumable, 100 ) );

            theBuyables.Add ( new Buyable ( ProductId.pluszle_starter_pack_1, ProductType.Consumable, 1 ) );
            theBuyables.Add ( new Buyable ( ProductId.pluszle_starter_pack_2, ProductType.Consumable, 1 ) );
            theBuyables.Add ( new Buyable ( ProductId.pluszle_starter_pack_3, ProductType.Consumable, 1 ) );

            var builder = ConfigurationBuilder.Instance ( StandardPurchasingModule.Instance () );
            // Each product is registered under its enum name, the same string later used by WithID
            // and GetBuyableByProductId.
            foreach ( Buyable b in theBuyables ) {
                builder.AddProduct ( b.productId.ToString (), b.productType );
            }
            UnityPurchasing.Initialize ( this, builder );
        }
    }

    private bool IsInitialized ()
    {
        return theStoreController != null && theStoreExtensionProvider != null;
    }

    /// <summary>
    /// Returns true only when a purchase was actually started; the result arrives later through
    /// aDelegate. It shows the store-not-ready alert if the store is not initialized, another
    /// purchase is pending, or the product is missing or not purchasable.
    /// </summary>
    public bool BuyProduct ( ProductId aProduct, System.Action<Result> aDelegate )
    {
        Debug.Log ( "[PurchaseManager] BuyProduct " + aProduct );

        if ( IsPaymentAllowed () ) {
            if ( IsInitialized () && thePurchaseDelegate == null ) {
                Product product = theStoreController.products.WithID ( aProduct.ToString () );
                if ( product != null && product.availableToPurchase ) {

                    Debug.LogFormat ( "[PurchaseManager] Purchasing product asychronously: '{0}'", product.definition.id );

                    thePurchaseDelegate = aDelegate;
                    theStoreController.InitiatePurchase ( product );
                    return true;
                }
            }
            Util.ShowAlert ( "popup_store_notready_title".Localized (), "popup_store_notready_body".Localized () );
        } else {
            Util.ShowAlert ( "popup_store_restricted_title".Localized (), "popup_store_restricted_body".Localized () );
        }

        return false;
    }

    /// <summary>
    /// The delegate is stored first so every path, including the immediate failure on other
    /// platforms or before initialization, reports through HandleRestorePurchaseResult, which also
    /// shows the failure alert.
    /// </summary>
    public void RestorePurchases ( System.Action<bool> aDelegate )
    {
        Debug.Log ( "[PurchaseManager] RestorePurchases" );
        theRestorePurchaseDelegate = aDelegate;
        if ( IsInitialized () && Application.platform == RuntimePlatform.IPhonePlayer ) {
            Debug.Log ( "[PurchaseManager] RestorePurchases started ..." );
            var apple = theStoreExtensionProvider.GetExtension<IAppleExtensions> ();
            // On iOS the store replays the transactions, then subscriptions are revalidated with a
            // forced server check before success is reported.
            apple.RestoreTransactions ( ( success ) => {
                Debug.Log ( "[PurchaseManager] RestorePurchase finished, result: " + success );
                if ( success ) {
                    ValidateSubscriptions ( true );
                }
                HandleRestorePurchaseResult ( success );
            } );
        } else if ( IsInitialized () && Application.platform == RuntimePlatform.Android ) {
            Debug.Log ( "[PurchaseManager] RestorePurchases started ..." );
            // On Android the subscriptions are validated against the server instead
            ValidateSubscriptions ( true, ( aResponseCode ) => {
                if ( aResponseCode == 0 ) {
                    HandleRestorePurchaseResult ( true );
                } else {
                    HandleRestorePurchaseResult ( false );
                }
            } );
        } else {
            HandleRestorePurchaseResult ( false );
        }
    }

    /// <summary>
    /// Ordinal match against the enum name; returns null for ids not in the catalog.
    /// </summary>
    public Buyable GetBuyableByProductId ( string aProductId )
    {
        foreach ( Buyable b in theBuyables ) {
            if ( string.Equals ( b.productId.ToString (), aProductId, System.StringComparison.Ordinal ) ) {
                return b;
            }
        }
        return null;
    }

    /// <summary>
    /// Any id containing the substring subscription counts, so product naming decides the branch
    /// taken in ProcessPurchase.
    /// </summary>
    private bool IsSubscription ( string aProductId )
    {
        return aProductId.Contains ( SUBSCRIPTION_MATCH );
    }

    private void HandleSubscription ( string aProductId )
    {
        Debug.Log ( "[PurchaseManager] HandleSubscription" );
        if ( aProductId.Contains ( SUBSCRIPTION_TYPE_CONTENT ) ) {
            Toolbox.Shared.User.SubscribeContent ();
        }
    }

    private void HandleSubscriptionExpired ( string aProductId )
    {
        Debug.Log ( "[PurchaseManager] HandleSubscriptionExpired" );
        if ( aProductId.Contains ( SUBSCRIPTION_TYPE_CONTENT ) ) {
            Toolbox.Shared.User.UnsubscribeContent ( false );
        }
    }

    /// <summary>
    /// Runs the first subscription check once per instance and only after the store is initialized;
    /// earlier calls are ignored and leave the flag unset.
    /// </summary>
    public void InitValidation ()
    {
        if ( IsInitialized () && !theDidInitValidation ) {
            Debug.Log ( "[PurchaseManager] InitValidation" );
            theDidInitValidation = true;
            ValidateSubscriptions ();
        }
    }

    private void ValidateSubscriptions ( bool aForceServerValidateFlag = false, System.Action<int> aCallback = null )
    {
        // Does nothing before InitValidation has set the flag, so restores and resumes before that
        // skip validation.
        if ( IsInitialized () && theDidInitValidation ) {
            Debug.Log ( "[PurchaseManager] ValidateSubscriptions" );

            var receipts = GetValidReceipts ();
            var subscriptions = new Dictionary<string, SubscriptionValidator> ();

            DateTime lastServerValidationTime = Toolbox.Shared.User.lastServerValidationTime;
            // The server check is forced or becomes due after 12 hours; e.g. last validated at
            // 08:00, a call at 19:59 stays local while one at 20:00 asks the server.
            bool validateAgainstServer = ( aForceServerValidateFlag || DateTime.Now >= lastServerValidationTime.AddHours ( 12 ) );

            foreach ( string t in theSubscriptionTypes ) {
                subscriptions.Add ( t, new SubscriptionValidator () );
            }

            // A receipt feeds every subscription kind whose key occurs in its product id; one
            // active receipt is enough to mark that kind active.
            foreach ( var r in receipts ) {
                foreach ( string k in subscriptions.Keys ) {
                    if ( r.productID.Contains ( k ) ) {
                        subscriptions[k].Update ( r, this.IsActiveSubscription ( r ) );
                    }
                }
            }

            foreach ( string key in subscriptions.Keys ) {
                Debug.Log ( "[PurchaseManager] ValidateSubscriptions -> validator" );
                SubscriptionValidator aSubscription = subscriptions[key];

                if ( aSubscription.IsActive ) {
                    Debug.Log ( "[PurchaseManager] ValidateSubscriptions -> HandleSubscription" );
                    // The server call is asynchronous, so HandleSubscription below runs at once on
                    // the local result, and the server response later updates the user through
                    // OnServerValidatedContentSubscription.
                    if ( validateAgainstServer ) {
                        if ( key == SUBSCRIPTION_TYPE_CONTENT ) {
                            Debug.Log ( "[PurchaseManager] ValidateSubscriptions -> ServerValidateSubscriptionContent" );
                            Toolbox.Shared.CommManager.ValidateSubscriptionContent ( GetReceiptsAsJson (), ( responseCode ) => {
                                Toolbox.Shared.User.OnServerValidatedContentSubscription ( responseCode );
                                if ( aCallback != null ) {
                                    aCallback ( responseCode );
                                }
                            } );
                        }
                    }
                    HandleSubscription ( key );
                } else {
                    // With no active receipt, including when there are no receipts at all, the
                    // user is unsubscribed from that kind.
                    HandleSubscriptionExpired ( key );
                }
            }
        }
    }

    /// <summary>
    /// Treats the receipt as a Google Play receipt and counts it active when its purchase state is
    /// Purchased; ids that are not subscriptions return false.
    /// </summary>
    private bool IsActiveSubscription ( IPurchaseReceipt aReceipt )
    {
        if ( IsSubscription ( aReceipt.productID ) ) {
            GooglePlayReceipt googleReceipt = aReceipt as GooglePlayReceipt;
            if ( googleReceipt.purchaseState == GooglePurchaseState.Purchased ) {
                // This is a valid subscription
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Exact, case-sensitive match on the product id combined with the active check.
    /// </summary>
    private bool HasProductActiveSubscription ( string aProductId, IPurchaseReceipt[] aReceipts )
    {
        foreach ( IPurchaseReceipt r in aReceipts ) {
            if ( r.productID.Equals ( aProductId ) && IsActiveSubscription ( r ) ) {
                return true;
            }
        }
        return false;
    }

    private bool IsPaymentAllowed ()
    {
        return true;
    }

    /// <summary>
    /// Collects the raw receipt string of every product that has one; the list is empty when the
    /// store is not initialized.
    /// </summary>
    private List<string> GetRawReceipts ()
    {
        List<string> rawReceipts = new List<string> ();

        if ( IsInitialized () ) {
            foreach ( Product product in theStoreController.products.all ) {
                if ( product.hasReceipt ) {
                    rawReceipts.Add ( product.receipt );
                }
            }
        }
        return rawReceipts;
    }

    private List<IPurchaseReceipt> GetValidReceipts ()
    {
        List<IPurchaseReceipt> validReceipts = new List<IPurchaseReceipt> ();

        if ( IsInitialized () ) {
            List<string> rawReceipts = GetRawReceipts ();
            foreach ( string receipt in rawReceipts ) {
                IPurchaseReceipt[] validatedReceipts = ValidateReceipt ( receipt );
                foreach ( var r in validatedReceipts ) {
                    validReceipts.Add ( r );
                }
            }
        }

        return validReceipts;
    }

    /// <summary>
    /// A receipt that fails validation yields an empty array, so callers see it as no receipts
    /// instead of an exception.
    /// </summary>
    private IPurchaseReceipt[] ValidateReceipt ( string aReceipt )
    {
        try {
            // On Google Play, result has a single product ID.
            // On Apple stores, receipts contain multiple products.
            IPurchaseReceipt[] result = theValidator.Validate ( aReceipt );
            return result;
        } catch ( IAPSecurityException ) {
            Debug.Log ( "[PurchaseManager] Invalid receipt, not unlocking content" );
        }
        return new IPurchaseReceipt[0];
    }

    /// <summary>
    /// Returns false when any validated receipt carries the current transaction id and true
    /// otherwise, which includes the empty array from a receipt that failed validation.
    /// </summary>
    private bool IsRestorePurchase ( string aTransactionId, IPurchaseReceipt[] aReceipts )
    {
        foreach ( IPurchaseReceipt r in aReceipts ) {
            Debug.Log ( "[PurchaseManager:IsRestorePurchase] transactionID: " + r.transactionID );
            if ( r.transactionID == aTransactionId ) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Raw, unvalidated receipt strings, which ValidateSubscriptions sends to the server.
    /// </summary>
    public JSONArray GetReceiptsAsJson ()
    {
        JSONArray receipts = new JSONArray ();
        List<string> rawReceipts = GetRawReceipts ();
        foreach ( string receipt in rawReceipts ) {
            receipts.Add ( receipt );
        }
        return receipts;
    }

    void OnApplicationPause ( bool isPaused )
    {
        // On resume, revalidates subscriptions unless a purchase or restore is waiting, so the
        // check does not interleave with those flows.
        if ( !isPaused && IsInitialized () && thePurchaseDelegate == null && theRestorePurchaseDelegate == null ) {
            ValidateSubscriptions ();
        }
    }

    /// <summary>
    /// Products the store does not return keep a null nativeInfo and report as unavailable.
    /// </summary>
    public void OnInitialized ( IStoreController controller, IExtensionProvider extensions )
    {
        Debug.Log ( "[PurchaseManager] OnInitialized" );
        theStoreController = controller;
        theStoreExtensionProvider = extensions;

        // Retrieve Product Info
        foreach ( Buyable b in theBuyables ) {
            Product p = theStoreController.products.WithID ( b.productId.ToString () );
            if ( p != null ) {
                b.nativeInfo = p;
            }
        }
    }

    public void OnInitializeFailed ( InitializationFailureReason error )
    {
        Debug.Log ( "[PurchaseManager] OnInitializeFailed errorCode: " + error );
    }

    /// <summary>
    /// Grants a subscription only for an active receipt with the exact product id, and a consumable
    /// for any validated receipt with that id; otherwise the result is a failure. Every path
    /// reports through HandlePurchaseResult and returns Complete, so the store does not deliver the
    /// purchase again.
    /// </summary>
    PurchaseProcessingResult IStoreListener.ProcessPurchase ( PurchaseEventArgs args )
    {
        Result result = new Result ( false );

        var productId = args.purchasedProduct.definition.id;
        var transactionId = args.purchasedProduct.transactionID;

        Debug.Log ( "[PurchaseManager] ProcessPurchase PASS. Product: " + productId + " transactionId: " + transactionId );

        IPurchaseReceipt[] validReceipts = ValidateReceipt ( args.purchasedProduct.receipt );
        bool isRestorePurchase = IsRestorePurchase ( transactionId, validReceipts );

        Debug.Log ( "[PurchaseManager] isRestorePurchase: " + isRestorePurchase );

        // Handle Subscription Purchase
        if ( IsSubscription ( productId ) ) {
            if ( HasProductActiveSubscription ( productId, validReceipts ) ) {
                if ( thePurchaseDelegate != null ) {
                    // The forced revalidation runs only for purchases started through BuyProduct,
                    // not for purchases the store delivers with no waiting caller.
                    ValidateSubscriptions ( true );
                }
                Toolbox.Shared.User.lastPurchaseTime = DateTime.UtcNow;
                result = new Result ( true, GetBuyableByProductId ( productId ), isRestorePurchase );
            }
        }
        // Handle Consumable Purchase
        else {
            if ( validReceipts.Any ( r => string.Equals ( r.productID, productId, StringComparison.Ordinal ) ) ) {
                Buyable aBuyable = GetBuyableByProductId ( productId );
                Toolbox.Shared.User.lastPurchaseTime = DateTime.UtcNow;
                result = new Result ( true, aBuyable, isRestorePurchase );
            }
        }

        // Return pass or fail result to the UI
        HandlePurchaseResult ( result );

        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Complete when processing 
        // is complete and PurchaseProcessingResult.Pending when there are still tasks ongoing; that is, wait.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed ( Product product, PurchaseFailureReason failureReason )
    {
        Debug.LogFormat ( "[PurchaseManager] OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason );

        // A cancellation by the user needs no alert
        if ( ( thePurchaseDelegate != null || theRestorePurchaseDelegate != null ) && failureReason != PurchaseFailureReason.UserCancelled ) {
            Util.ShowAlert ( "popup_purchase_fail_title".Localized (), "popup_purchase_fail_body".Localized ( failureReason.ToString () ) );
        }

        HandlePurchaseResult ( new Result ( false ) );
    }

    /// <summary>
    /// Calls and clears the pending callback, which lets the next BuyProduct go through; with no
    /// pending callback the result is dropped.
    /// </summary>
    private void HandlePurchaseResult ( Result aResult )
    {
        if ( thePurchaseDelegate != null ) {
            Debug.Log ( "[PurchaseManager] HandlePurchaseResult success:" + aResult.success );
            thePurchaseDelegate ( aResult );
            thePurchaseDelegate = null;
        }
    }

    /// <summary>
    /// Clears the callback after calling it so a later restore can register a new one.
    /// </summary>
    private void HandleRestorePurchaseResult ( bool aSuccessFlag )
    {
        if ( theRestorePurchaseDelegate != null ) {
            if ( !aSuccessFlag ) {
                Util.ShowAlert ( "popup_restore_purchase_fail_title".Localized (), "popup_restore_purchase_fail_body".Localized () );
            }
            Debug.Log ( "[PurchaseManager] HandlePurchaseResult" );
            theRestorePurchaseDelegate ( aSuccessFlag );
            theRestorePurchaseDelegate = null;
        }
    }

    // Structure to store pending validations for subscription
    private class SubscriptionValidator
    {
        public bool IsActive { get; private set; }

        public SubscriptionValidator ()
        {
            IsActive = false;
        }

        public IPurchaseReceipt Receipt { get; private set; }

        /// <summary>
        /// Keeps the first active receipt: while inactive, each call overwrites receipt and flag,
        /// e.g. inactive, then active, then inactive ends active with the second receipt.
        /// </summary>
        public void Update ( IPurchaseReceipt aReceipt, bool anActiveFlag )
        {
            // Subscription already valid when first checked subscription is valid
            if ( !IsActive ) {
                this.Receipt = aReceipt;
                this.IsActive = anActiveFlag;
            }
        }
    }
}
