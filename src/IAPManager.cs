/*
 * Runs an in-game coin shop on top of Unity IAP. Start finds the shop canvas, wires the five
 * purchase buttons and the watch-video button, and hides the canvas. When no store controller
 * exists yet, it also registers the five consumable coin packs with UnityPurchasing. The store
 * answers through the IStoreListener callbacks: OnInitialized keeps the controller in static
 * fields and writes localized prices onto the buttons, ProcessPurchase maps the bought product to
 * a coin amount and raises OnCoinsPurchased, and OnPurchaseFailed turns the reason into a message.
 * Every outcome goes through one warning panel, whose closeIAPWindowOnExit flag decides whether
 * dismissing it also hides the shop.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;


public class IAPManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Set in Awake to the most recently awakened instance.
    /// </summary>
    public static IAPManager ins;

    /// <summary>
    /// The same id strings are registered in InitializePurchasing, bound to buttons in
    /// setIAPButtons and compared in listProductDetails and ProcessPurchase, so a change must stay
    /// identical in all four places.
    /// </summary>
    public static string kProductID_Coin_1000 = "com.lorravel.dawnz.coin_1000";
    public static string kProductID_Coin_5500 = "com.lorravel.dawnz.coin_5500";
    public static string kProductID_Coin_12000 = "com.lorravel.dawnz.coin_12000";
    public static string kProductID_Coin_25000 = "com.lorravel.dawnz.coin_25000";
    public static string kProductID_Coin_55000 = "com.lorravel.dawnz.coin_55000";



    /// <summary>
    /// Only used for the watch-video label in showIAPWindow; this class never adds these coins
    /// itself.
    /// </summary>
    static int rewardedVideoReward = 100;

    private static string kProductNameAppleSubscription = "com.unity3d.subscription.new";

    /// <summary>
    /// Static so the store connection outlives this component; Start skips InitializePurchasing
    /// while it is set, for example when the scene holding the manager loads again.
    /// </summary>
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;

    /// <summary>
    /// Resolved once in Start from fixed hierarchy paths; every UI method below assumes Start has
    /// already run.
    /// </summary>
    static Transform IAPCanvas;
    static Transform scrollViewContent;
    static Transform warningPanel;

    /// <summary>
    /// Written by showWarningPanel and read by closeWarningPanel: true after a successful purchase,
    /// so dismissing the thank-you message also closes the shop, and false for errors, so the user
    /// stays in the shop.
    /// </summary>
    static bool closeIAPWindowOnExit;

    /// <summary>
    /// Receives the purchased coin amount from ProcessPurchase; ProcessPurchase writes nothing to
    /// PlayerPrefs, so crediting the coins is left to the subscribers.
    /// </summary>
    public delegate void OnCoinsPurchasedDelegate(int amount);
    public static OnCoinsPurchasedDelegate OnCoinsPurchased;



    /// <summary>
    /// Holds the last value read by currentCoins.
    /// </summary>
    static int coins;

    void Awake()
    {
        ins = this;
    }

    /// <summary>
    /// The delegate is static and outlives this component, so every subscriber is removed here;
    /// otherwise the next purchase would still call handlers belonging to destroyed objects.
    /// </summary>
    void OnDestroy()
    {
        if (OnCoinsPurchased != null)
        {
            foreach (var d in OnCoinsPurchased.GetInvocationList())
            {
                OnCoinsPurchased -= d as OnCoinsPurchasedDelegate;
            }
        }
    }

    public void OnCoinsPurchasedDummy(int amount)
    {
        // Dummy method. Needs to be implemented in Home scene. Otherwise it would work only in homscene.
    }

    void Start()
    {
        // A no-op subscriber keeps OnCoinsPurchased non-null, so ProcessPurchase can invoke it
        // directly without a NullReferenceException. OnDestroy clears it again, which is why every
        // Start re-adds it.
        OnCoinsPurchased += OnCoinsPurchasedDummy;

        // GameObject.Find only finds active objects, so CanvasGroup must be active at Start.
        // Transform.Find also reaches inactive children, so the later lookups work whether the
        // canvas is shown or hidden.
        IAPCanvas = GameObject.Find("CanvasGroup").transform.Find("Canvas_IAP");


        warningPanel = IAPCanvas.Find("Panel").Find("BgImage").Find("WarningPanel");


        scrollViewContent = IAPCanvas.Find("Panel").Find("BgImage").Find("Scroll View").Find("Viewport").Find("Content");


        // This only starts the ad; any reward is left to AdsManager.
        IAPCanvas.Find("Panel").Find("BgImage").Find("WatchVideo").Find("WatchVideoButton").GetComponent<Button>().onClick.AddListener(
            () => { AdsManager.ins.showRewardedAd(); });




        // The shop starts closed; showIAPWindow opens it.
        IAPCanvas.gameObject.SetActive(false);

        // The buttons work before the store is ready: early clicks reach BuyProductID, which only
        // logs and returns while the store is not initialized.
        setIAPButtons();


        // Initialization is asynchronous; the result arrives later in OnInitialized or
        // OnInitializeFailed.
        if (m_StoreController == null)
        {
            InitializePurchasing();
        }

    }



    /// <summary>
    /// AddListener accumulates, so this must run once per set of buttons; a second call would make
    /// one click start two purchases.
    /// </summary>
    public void setIAPButtons()
    {
        scrollViewContent.Find("IAPItem_Coin_1000").Find("PurchaseButton").GetComponent<Button>().onClick.AddListener(
            () => { BuyCoins(kProductID_Coin_1000); });

        scrollViewContent.Find("IAPItem_Coin_5500").Find("PurchaseButton").GetComponent<Button>().onClick.AddListener(
            () => { BuyCoins(kProductID_Coin_5500); });

        scrollViewContent.Find("IAPItem_Coin_12000").Find("PurchaseButton").GetComponent<Button>().onClick.AddListener(
            () => { BuyCoins(kProductID_Coin_12000); });

        scrollViewContent.Find("IAPItem_Coin_25000").Find("PurchaseButton").GetComponent<Button>().onClick.AddListener(
            () => { BuyCoins(kProductID_Coin_25000); });

        scrollViewContent.Find("IAPItem_Coin_55000").Find("PurchaseButton").GetComponent<Button>().onClick.AddListener(
            () => { BuyCoins(kProductID_Coin_55000); });

    }




    public void InitializePurchasing()
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            // ... we are done here.
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Registered as consumables, so the same pack can be bought again after each purchase
        // completes.
        builder.AddProduct(kProductID_Coin_1000, ProductType.Consumable);
        builder.AddProduct(kProductID_Coin_5500, ProductType.Consumable);
        builder.AddProduct(kProductID_Coin_12000, ProductType.Consumable);
        builder.AddProduct(kProductID_Coin_25000, ProductType.Consumable);
        builder.AddProduct(kProductID_Coin_55000, ProductType.Consumable);


        // Passes this component as the listener that the store calls back.
        UnityPurchasing.Initialize(this, builder);
    }


    /// <summary>
    /// OnInitialized sets both references together, so either one being null means the store is not
    /// ready.
    /// </summary>
    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }


    /// <summary>
    /// Entry point for the purchase buttons; takes one of the kProductID_ constants.
    /// </summary>
    public void BuyCoins(string pID)
    {
        BuyProductID(pID);
    }




    /// <summary>
    /// Looks the id up in the store catalogue and starts an asynchronous purchase. The outcome
    /// comes back later through ProcessPurchase or OnPurchaseFailed, not as a return value.
    /// </summary>
    void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);
            // Only non-consumables that already hold a receipt stop here; the coin packs are
            // consumable and go on to the purchase below.
            if (product != null && product.hasReceipt && product.definition.type == ProductType.NonConsumable)
            {
                showWarningPanel("You have already purchased this item.", "", false);
                Debug.Log("You have already purchased this item.");
                return;
            }

            // WithID gives null for an unknown id, and products the store marks unavailable are
            // skipped; in both cases the method only logs.
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    /// <summary>
    /// Only iPhone and macOS players get a restore request; every other platform only logs.
    /// </summary>
    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // The callback only reports whether the restore request itself succeeded.
            apple.RestoreTransactions((result) =>
            {
                Debug.Log("RestorePurchases continuing: " + result +
                    ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    /// <summary>
    /// Called from OnInitialized. It walks every product the store returned and writes that
    /// product's localized price string onto the label of the matching purchase button.
    /// </summary>
    public void listProductDetails()
    {
        for (int j = 0; j < m_StoreController.products.all.Length; j++)
        {
            Product product = m_StoreController.products.all[j];

            string log
                 = product.definition.storeSpecificId + ":" +
                   product.availableToPurchase + ":" +
                   product.metadata.localizedTitle + ":" +
                   product.metadata.localizedDescription + ":" +
                   product.metadata.localizedPriceString;



            // Matching is done on storeSpecificId, which here equals the registered id because
            // AddProduct was given no store-specific override.
            if (product.definition.storeSpecificId.Equals(kProductID_Coin_1000))
            {
                scrollViewContent.Find("IAPItem_Coin_1000").Find("PurchaseButton").Find("Text").GetComponent<Text>().text = product.metadata.localizedPriceString;

                if (product.hasReceipt && product.definition.type == ProductType.NonConsumable)
                {
                }
            }
            else if (product.definition.storeSpecificId.Equals(kProductID_Coin_5500))
            {
                scrollViewContent.Find("IAPItem_Coin_5500").Find("PurchaseButton").Find("Text").GetComponent<Text>().text = product.metadata.localizedPriceString;

                if (product.hasReceipt && product.definition.type == ProductType.NonConsumable)
                {
                }
            }
            else if (product.definition.storeSpecificId.Equals(kProductID_Coin_12000))
            {
                scrollViewContent.Find("IAPItem_Coin_12000").Find("PurchaseButton").Find("Text").GetComponent<Text>().text = product.metadata.localizedPriceString;

                if (product.hasReceipt && product.definition.type == ProductType.NonConsumable)
                {
                }
            }

            else if (product.definition.storeSpecificId.Equals(kProductID_Coin_25000))
            {
                scrollViewContent.Find("IAPItem_Coin_25000").Find("PurchaseButton").Find("Text").GetComponent<Text>().text = product.metadata.localizedPriceString;

                if (product.hasReceipt && product.definition.type == ProductType.NonConsumable)
                {
                }
            }

            else if (product.definition.storeSpecificId.Equals(kProductID_Coin_55000))
            {
                scrollViewContent.Find("IAPItem_Coin_55000").Find("PurchaseButton").Find("Text").GetComponent<Text>().text = product.metadata.localizedPriceString;

                if (product.hasReceipt && product.definition.type == ProductType.NonConsumable)
                {
                }
            }

        }
    }





    /// <summary>
    /// The references are stored before listProductDetails runs, because that method reads
    /// m_StoreController.products.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;


        listProductDetails();
    }

    /// <summary>
    /// The controller stays null, so BuyProductID and RestorePurchases only log until a later Start
    /// calls InitializePurchasing again.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }



    /// <summary>
    /// Compares the purchased id ordinally against each pack, raises OnCoinsPurchased with that
    /// pack's amount, and shows a thank-you panel that closes the shop when dismissed. Example:
    /// buying the 5500 pack calls OnCoinsPurchased(5500), then the sub-message shows the total read
    /// back from PlayerPrefs.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // A consumable product has been purchased by this user.
        if (String.Equals(args.purchasedProduct.definition.id, kProductID_Coin_1000, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            // The consumable item has been successfully purchased.


            OnCoinsPurchased(1000);

            // currentCoins runs after OnCoinsPurchased, so the total shown includes the new coins
            // only if a subscriber has already saved them to PlayerPrefs.
            showWarningPanel("Thank you for purchasing 1000 coins!", "Total coins: " + currentCoins(), true);

        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductID_Coin_5500, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            // The consumable item has been successfully purchased.

            OnCoinsPurchased(5500);

            showWarningPanel("Thank you for purchasing 5500 coins!", "Total coins: " + currentCoins(), true);
        }


        else if (String.Equals(args.purchasedProduct.definition.id, kProductID_Coin_12000, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            // The consumable item has been successfully purchased.


            OnCoinsPurchased(12000);

            showWarningPanel("Thank you for purchasing 12000 coins!", "Total coins: " + currentCoins(), true);
        }

        else if (String.Equals(args.purchasedProduct.definition.id, kProductID_Coin_25000, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            // The consumable item has been successfully purchased.

            OnCoinsPurchased(25000);


            showWarningPanel("Thank you for purchasing 25000 coins!", "Total coins: " + currentCoins(), true);
        }

        else if (String.Equals(args.purchasedProduct.definition.id, kProductID_Coin_55000, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            // The consumable item has been successfully purchased.

            OnCoinsPurchased(55000);


            showWarningPanel("Thank you for purchasing 55000 coins!", "Total coins: " + currentCoins(), true);
        }

        // Or ... an unknown product has been purchased by this user.
        else
        {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        // Return a flag indicating wither this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
        // saving purchased products to the cloud, and when that save is delayed. 
        return PurchaseProcessingResult.Complete;
    }


    /// <summary>
    /// Maps each failure reason to a message under the product title. The flag is false, so the
    /// shop stays open behind the panel and the user can try again. Reasons the switch does not
    /// list only log.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));



        switch (failureReason)
        {
            case PurchaseFailureReason.DuplicateTransaction:
                showWarningPanel("Purchase failed: Duplicate transaction", product.metadata.localizedTitle, false);
                break;
            case PurchaseFailureReason.ExistingPurchasePending:
                showWarningPanel("Purchase failed: Existing purchase pending", product.metadata.localizedTitle, false);
                break;
            case PurchaseFailureReason.PaymentDeclined:
                showWarningPanel("Purchase failed: Payment declined. Please try again later or use a different payment profile.", product.metadata.localizedTitle, false);
                break;
            case PurchaseFailureReason.ProductUnavailable:
                showWarningPanel("Purchase failed: Item unavailable for purchase now. Please try again later.", product.metadata.localizedTitle, false);
                break;
            case PurchaseFailureReason.SignatureInvalid:
                showWarningPanel("Purchase failed: Signature invalid.", product.metadata.localizedTitle, false);
                break;
            case PurchaseFailureReason.Unknown:
                showWarningPanel("Purchase failed: Unknown error. Please try again later.", product.metadata.localizedTitle, false);
                break;
            case PurchaseFailureReason.UserCancelled:
                showWarningPanel("Purchase failed: Cancelled by user.", product.metadata.localizedTitle, false);
                break;
        }
    }



    /// <summary>
    /// Returns early when the canvas is already in the requested state, so the click sound and
    /// resets happen only on a real change.
    /// </summary>
    public void showIAPWindow(bool bShow)
    {
        if(IAPCanvas.gameObject.activeSelf == bShow)
        {
            return;
        }

        SoundManager.ins.playButtonClickSound();

        IAPCanvas.gameObject.SetActive(bShow);
        // Reset before closeWarningPanel runs; a leftover true from a purchase would make that
        // call hide the canvas that was just shown.
        closeIAPWindowOnExit = false;
        closeWarningPanel();

        

    if (bShow)
        {
            // The offer reflects whether an ad is ready at the moment the shop opens; it is not
            // refreshed while the shop stays open.
            if (AdsManager.ins.isRewardedReady())
            {
                IAPCanvas.Find("Panel").Find("BgImage").Find("WatchVideo").gameObject.SetActive(true);
                IAPCanvas.Find("Panel").Find("BgImage").Find("WatchVideo").Find("WatchVideoText").GetComponent<Text>().text 
                    = "Watch a video and get " + rewardedVideoReward.ToString() + " coins";

                AnimationManager.ins.attentionAnimationLooped(IAPCanvas.Find("Panel").Find("BgImage").Find("WatchVideo"));
            }
            else
            {
                IAPCanvas.Find("Panel").Find("BgImage").Find("WatchVideo").gameObject.SetActive(false);
            }
        }
    }


    /// <summary>
    /// Only sets the texts and shows the panel; the flag stored here takes effect later, in
    /// closeWarningPanel.
    /// </summary>
    public void showWarningPanel(string msg, string subMsg, bool bCloseIAPWindowOnExit)
    {
        closeIAPWindowOnExit = bCloseIAPWindowOnExit;

        warningPanel.gameObject.SetActive(true);
        warningPanel.Find("MessageText").GetComponent<Text>().text = msg;
        warningPanel.Find("SubMessageText").GetComponent<Text>().text = subMsg;
    }
    /// <summary>
    /// Clears both texts and hides the panel, then hides the whole shop if the last message asked
    /// for that.
    /// </summary>
    public void closeWarningPanel()
    {
        warningPanel.Find("MessageText").GetComponent<Text>().text = "";
        warningPanel.Find("SubMessageText").GetComponent<Text>().text = "";
        warningPanel.gameObject.SetActive(false);

        if (closeIAPWindowOnExit)
        {
            IAPCanvas.gameObject.SetActive(false);
        }
    }




    /// <summary>
    /// Reads the Coins key, which defaults to 100 when it has never been written.
    /// </summary>
    public int currentCoins()
    {
        coins = PlayerPrefs.GetInt("Coins", 100);
        return coins;
    }

}
