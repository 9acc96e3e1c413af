/*
 * Runs the in-game store screen and the Unity IAP connection behind it. Awake keeps the object
 * alive across scene loads and publishes it as the static instance. Start then begins asynchronous
 * store initialization once, and OnInitialized stores the controller, fills in the gems pack price
 * and rolls this launch's one-time offer. Every Show method switches tab, frame and offer objects
 * and ends in ShowCanvas, which picks the regular or one-time frame from the oneTime flag.
 * Purchases go through BuyProductID, and ProcessPurchase grants the item by product ID, saves,
 * closes the screen and reports analytics.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// This is an example store script that utilizes a visual feedback alert and one IAP button to buy gems
public class Purchaser : MonoBehaviour, IStoreListener
{
    // Product identifiers for all products capable of being purchased: 
    //These are the different currencies in the game as well as the no ads option
    //"Cowgirl", "Cyborg", "Gon Chau", "Jet Jockey", "Kitten", "Koman", "Vic" are all skins

    //These are all the indexing variables used for in-app purchases
    public static string kProductIDNoAds = "torrinex_dinosroyale_noads";
    public static string kProductIDGemsPack = "torrinex_dinosroyale_gemspack";

    /// <summary>
    /// Skin IDs are registered as non-consumables. ProcessPurchase compares incoming IDs ordinally
    /// against the gems pack and no-ads IDs only, so any other ID, such as one of these skins, is
    /// passed to CharacterWheel.ProcessIAP.
    /// </summary>
    public static string kProductID_cowgirl = "torrinex_dinosroyale_cowgirl";
    public static string kProductID_cyborg = "torrinex_dinosroyale_cyborg";
    public static string kProductID_gonch = "torrinex_dinosroyale_gonch";
    public static string kProductID_jetjockey = "torrinex_dinosroyale_jetjockey";
    public static string kProductID_kitten = "torrinex_dinosroyale_kitten";
    public static string kProductID_koman = "torrinex_dinosroyale_koman";
    public static string kProductID_vic = "torrinex_dinosroyale_vic";

    //monikers for unity IAP
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    /// <summary>
    /// Both references are static, so they outlive this object and any later Purchaser reuses them.
    /// They stay null until OnInitialized sets them, and IsInitialized needs both to be set.
    /// </summary>
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    //Text variables for all the currencies
    public Text coins1Text, coins2Text, coins3Text;
    /// <summary>
    /// Of these labels only coins1Text gets a real price, the gems pack's, in OnInitialized.
    /// OnInitializeFailed overwrites all of them, and the pack labels below, with a placeholder.
    /// </summary>
    public Text gems1Text, gems2Text, gems3Text;

    //Text variables for all the packs
    public Text pack1Text, pack2Text, pack3Text;
    public Text christmasPackText;
    public Text specialOffer1Coins, specialOffer2Coins;

    //Game objects
    [SerializeField]
    private GameObject canvas;

    [SerializeField]
    private GameObject coinGroup;

    [SerializeField]
    private GameObject gemGroup;

    [SerializeField]
    private GameObject coinTab;

    [SerializeField]
    private GameObject gemTab;

    [SerializeField]
    private GameObject freeGemsButton;

    //UI frames
    [SerializeField]
    private GameObject regularFrame;

    [SerializeField]
    private GameObject oneTimeFrame;

    [SerializeField]
    private GameObject confirmFrame;

    [SerializeField]
    private GameObject offer1, offer2, offer3, santaOffer;

    //character images
    [SerializeField]
    private GameObject character1, character2, character3, santaCharacter;

    [SerializeField]
    private GameObject offerDismiss;

    //Managed scripts
    [SerializeField]
    private SettingsMenu settingsMenu;

    [SerializeField]
    private UpgradeBar upgradeBar;

    [SerializeField]
    private GameObject christmasOfferButton;

    [SerializeField]
    private CharacterWheel characterWheel;

    /// <summary>
    /// Selects the frame in ShowCanvas: true shows oneTimeFrame instead of regularFrame. The offer
    /// methods set it, while Start, Dismiss and ProcessPurchase clear it.
    /// </summary>
    private bool oneTime;

    /// <summary>
    /// Set in Awake. If another Purchaser wakes later it replaces this reference, so Instance()
    /// returns whichever woke last.
    /// </summary>
    public static Purchaser purchaser;

    private int specialOfferAvailable;

    private void Awake()
    {
        //initiated through a singleton so that it's accessible anywhere
        DontDestroyOnLoad(this.gameObject);
        purchaser = this;
    }

    //Purchaser initisalition
    public static Purchaser Instance()
    {
        // Returns null until some Purchaser has run Awake.
        return purchaser;
    }

    //Function for showing the store menu focused on coins
    public void ShowCoins()
    {
        // Only the coin group is switched on here. The gem group and the tab objects keep whatever
        // state they were last left in.
        coinGroup.SetActive(true);
        SoundManager.PlaySound2D(GameSound.Menu_gunLoad, 1.0f);
        ShowCanvas();
    }

    //Function for showing the store menu focused on gems
    public void ShowGems()
    {
        coinGroup.SetActive(false);
        gemGroup.SetActive(true);
        coinTab.SetActive(false);
        gemTab.SetActive(true);
        ShowCanvas();

        //if rewarded ads are available on the timer and an ad is available, show this button
        if (TorrinexTimer.Instance().RewardedAdsAvailable() && AdController.Instance().IsRewardedVideoAvailable())
        {
            freeGemsButton.SetActive(true);
        }
        else
        {
            freeGemsButton.SetActive(false);
        }
    }

    //time sensitive special offer chance every launch based on number of matches played
    //purchasing an IAP or viewing a rewarded video ad counts as a match
    public void ShowOneTime()
    {
        // iapOffer is a persisted count of one-time offers already triggered. ShowSpecialOffer
        // reads it again to decide which offer to display.
        int currentOffer = PlayerPrefs.GetInt("iapOffer", 0);

        //actual math for how often to show the offer is done here but on first launch the values are updated to make it appear on the second launch
        if (currentOffer == 2 && GameController.matchesRun > 120 || currentOffer == 1 && GameController.matchesRun > 50 || currentOffer == 0 && GameController.matchesRun > 2)
        {
            // Because && binds tighter than ||, the test has three alternatives: index 0 after
            // more than 2 matches, 1 after more than 50, 2 after more than 120. From 3 on it never
            // passes. The index is raised before ShowSpecialOffer reads it back. Example: index 0
            // with matchesRun 3 stores 1, so offer1 is shown.
            PlayerPrefs.SetInt("iapOffer", currentOffer + 1);
            ShowSpecialOffer();
            // Restarts the special-offer countdown on the shared timer with 2880. BuyNoAds later
            // asks that timer whether a special offer is available.
            TorrinexTimer.Instance().SetNewSOTime(2880);
        }
    }

    //Displays the special offers if that chance has been made
    public void ShowSpecialOffer()
    {
        // Every offer and character object is hidden first, so only the pair chosen below stays
        // visible.
        santaOffer.SetActive(false);
        santaCharacter.SetActive(false);
        offer3.SetActive(false);
        character3.SetActive(false);
        offer2.SetActive(false);
        character2.SetActive(false);
        offer1.SetActive(false);
        character1.SetActive(false);

        int currentOffer = PlayerPrefs.GetInt("iapOffer", 0);

        //enables the corresponding character image based on the index
        if (currentOffer == 2)
        {
            offer2.SetActive(true);
            character2.SetActive(true);
            
            if(AdController.noAds == 1)
            {
                specialOffer1Coins.text = "700";
            }
            else
            {
                specialOffer1Coins.text = "300";
            }
        }
        else if (currentOffer == 1)
        {
            offer1.SetActive(true);
            character1.SetActive(true);

            if (AdController.noAds == 1)
            {
                specialOffer2Coins.text = "700";
            }
            else
            {
                specialOffer2Coins.text = "300";
            }
        }
        else
        {
            // Any other index, including 3 and above, leaves everything hidden. It returns before
            // oneTime is set or the canvas opens, so nothing is displayed.
            return;
        }

        // oneTime must be set before ShowCanvas so that it picks the one-time frame. The dismiss
        // object is also turned off while an offer is up.
        oneTime = true;
        offerDismiss.SetActive(false);
        ShowCanvas();
    }

    //switches the purchase menu to a display based on the special christmas offer
    public void ShowChristmasOffer()
    {
        santaCharacter.SetActive(false);
        offer3.SetActive(false);
        character3.SetActive(false);
        offer2.SetActive(false);
        character2.SetActive(false);
        offer1.SetActive(false);
        character1.SetActive(false);

        // Uses the same layout switch as ShowSpecialOffer but checks no persisted index, so it can
        // be shown any number of times.
        santaOffer.SetActive(true);
        santaCharacter.SetActive(true);

        oneTime = true;
        offerDismiss.SetActive(false);
        ShowCanvas();
    }

    //shows the normal purchase canvas
    public void ShowCanvas()
    {
        if (oneTime) //shows either the special offer or regular purchase screens
        {
            regularFrame.SetActive(false);
            oneTimeFrame.SetActive(true);
        }
        else
        {
            regularFrame.SetActive(true);
            oneTimeFrame.SetActive(false);
        }

        // The canvas is activated only after the correct frame has been chosen.
        canvas.SetActive(true);
    }

    //disables the canvas and switches the menu music back to the regular theme
    public void Dismiss()
    {
        // Clearing oneTime here means the next plain ShowCanvas shows the regular frame again.
        canvas.SetActive(false);
        oneTime = false;
        SoundManager.PlayMenuSoundStatic(false);
        GameController.Save();

        // Only the three character images are hidden here. The offer and santa objects are reset
        // by the next ShowSpecialOffer or ShowChristmasOffer call.
        character1.SetActive(false);
        character2.SetActive(false);
        character3.SetActive(false);
    }

    // Start() and InitializePurchasing() are called when the object instance is first enabled.
    void Start()
    {
        // Initialization is skipped when the static controller already exists, so a later
        // Purchaser reuses the existing store connection.
        oneTime = false;
        confirmFrame.SetActive(false);

        // If we haven't set up the Unity Purchasing reference
        if (m_StoreController == null)
        {
            // Begin to configure our connection to Purchasing
            InitializePurchasing();
        }
    }

    /// <summary>
    /// Returns at once if already initialized. Otherwise it registers every product ID with its
    /// type and hands this object to UnityPurchasing.Initialize as the listener for the result.
    /// </summary>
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
        // The gems pack is consumable, so it can be bought repeatedly. Skins and no-ads are
        // non-consumable and can come back through ProcessPurchase on a restore.
        builder.AddProduct(kProductIDGemsPack, ProductType.Consumable);
        builder.AddProduct(kProductID_cowgirl, ProductType.NonConsumable);
        builder.AddProduct(kProductID_cyborg, ProductType.NonConsumable);
        builder.AddProduct(kProductID_gonch, ProductType.NonConsumable);
        builder.AddProduct(kProductID_jetjockey, ProductType.NonConsumable);
        builder.AddProduct(kProductID_kitten, ProductType.NonConsumable);
        builder.AddProduct(kProductID_koman, ProductType.NonConsumable);
        builder.AddProduct(kProductID_vic, ProductType.NonConsumable);
        builder.AddProduct(kProductIDNoAds, ProductType.NonConsumable);

        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    //Checks whether the IAP service is initialised or not
    public bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    //Purchases the $5 gems pack
    public void BuyGemsPack()
    {
        // Buy the consumable product using its general identifier. Expect a response either 
        // through ProcessPurchase or OnPurchaseFailed asynchronously.
        BuyProductID(kProductIDGemsPack);
    }

    //Purchases the No Ads option if it's not on special offer
    public void BuyNoAds()
    {
        //if the special offer timer reaches 0 and is from the IAP index then the special offer is shown as soon as it lowers or raises
        if (TorrinexTimer.Instance().SpecialOfferAvailable())
        {
            ShowSpecialOffer();
        }
        else
        {
            BuyProductID(kProductIDNoAds);
        }
    }

    public void BuySubscription()
    {
    }


    /// <summary>
    /// The attempt is sent to analytics before any check. It is therefore counted even when the
    /// store is not initialized or the product is missing or unavailable.
    /// </summary>
    public void BuyProductID(string productId)
    {
        //Save off the attempted purchase state for analytics
        Dictionary<string, object> param = new Dictionary<string, object>
        {
            { "IAP_ID", productId }
        };
        AnalyticsManager.CustomEvent("AttemptedIAPPurchase", param);

        // If Purchasing has been initialized ...
        if (IsInitialized())
        {
            // ... look up the Product reference with the general product identifier and the Purchasing
            // system's products collection.
            Product product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                // asynchronously.
                m_StoreController.InitiatePurchase(product);
            }
            // Otherwise ...
            else
            {
                // ... report the product look-up failure situation  
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        // Otherwise ...
        else
        {
            // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
            // retrying initiailization.
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }


    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            Debug.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) =>
            {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        // Otherwise ...
        else
        {
            // ... report the fact restore purchases isn't necessary on this platform, so no process is initiated.
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    // --- IStoreListener

    //when initialised, the price text for displaying the gems package of $5 is set on the button
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Both references are stored before anything else, so IsInitialized is already true when
        // ShowOneTime may put an offer on screen that the player can then buy.
        Debug.Log("OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;

        //sets the price of the gems package button
        coins1Text.text = controller.products.WithID(kProductIDGemsPack).metadata.localizedPriceString;

        //this launch's chance of the one-time offer, now that the store can sell it
        ShowOneTime();
    }

    //gets the price of the product
    public string GetPrice(string id)
    {
        // Before initialization this returns an empty string, so callers get a blank label rather
        // than a price.
        if (m_StoreController != null)
        {
            return m_StoreController.products.WithID(id).metadata.localizedPriceString;
        }
        else
        {
            return string.Empty;
        }
    }


    //Fires when the IAP service cannot be initialised
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        //all prices are set to indicate that they are not available at a standard place in the global currency
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);

        //error checked text set
        string fail = "---";
        // Every price label (coins, gems, packs and the christmas pack) gets the same placeholder.
        coins1Text.text = fail;
        coins2Text.text = fail;
        coins3Text.text = fail;
        gems1Text.text = fail;
        gems2Text.text = fail;
        gems3Text.text = fail;
        pack1Text.text = fail;
        pack2Text.text = fail;
        pack3Text.text = fail;
        christmasPackText.text = fail;
    }

    //the process of transaction
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        //checks the ID of the successful transaction
        if (String.Equals(args.purchasedProduct.definition.id, kProductIDGemsPack, StringComparison.Ordinal))
        {
            //if it's a succesful gems pack transaction then provide the reward, triggers a success message and closes the purchase screen
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            // The gems pack grants 300 gems and opens a confirmation whose localized text is given
            // the same amount.
            GameController.GetGems(300);
            ConfirmationWindow.Instance().Open(Localizer.String("gr_190", false, "300"));
        }
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDNoAds, StringComparison.Ordinal))
        {
            //if it's a succesful No Ads purchase then permenantly disable ads and unlock the corresponding achievement, triggers a success message and closes the purchase screen
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            // The no-ads state is recorded through AdController first, and then the settings menu
            // checks it again.
            AdController.Instance().NoAdsPurchased();
            settingsMenu.CheckNoAds(); //achievement in here
            ConfirmationWindow.Instance().Open(Localizer.String("gr_192", false));
        }
        else
        {
            //it's a cosmetic skin that was just purchased
            characterWheel.ProcessIAP(args.purchasedProduct.definition.id);
        }

        // All branches share this tail: save, play the purchase sound, close the store, refresh
        // the currency display and log the completed purchase.
        GameController.Save();

        //plays purchase completed noise
        SoundManager.PlaySound2D(GameSound.Menu_Coin_ChaChing, 1.0f);

        //special offer or christmas offer is deactivated, sends analytics data for purchases
        oneTime = false;
        // Dismiss hides the canvas, resets oneTime and saves again. The store therefore closes
        // after every processed purchase, including ones delivered by a restore.
        Dismiss();
        CurrencyUI.Instance().UpdateUI();
        Dictionary<string, object> param = new Dictionary<string, object>
        {
            { "IAP_ID", args.purchasedProduct.definition.id }
        };
        // This is logged only after the reward is granted. Returning Complete below tells Unity
        // IAP the purchase is handled, so it is not delivered again.
        AnalyticsManager.CustomEvent("MadeIAPPurchase", param);

        // Return a flag indicating wither this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Is useful when saving purchased products to the cloud, and when 
        // that save is delayed. 
        return PurchaseProcessingResult.Complete;
    }

    //Triggers when a purchase attempt fails
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));
    }

}
