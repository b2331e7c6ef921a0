/*
 * Sets up Unity Purchasing with eight consumable products, shows their localized prices on the
 * shop buttons, and starts a purchase when a shop button is pressed. When the store reports a
 * purchase, the receipt is posted to the game server, and keys or diamonds are credited only if
 * the server answers with result code "200". The store controller and extension provider are
 * static, so an instance created later finds the store already initialized. Control runs from a
 * Buy…Btn handler to BuyProductID, then the store, then ProcessPurchase, then sendIAPDataAPI and
 * sendIAPDataToServer, and finally back into the callback made in ProcessPurchase. The pending
 * receipt and callback sit in instance fields so the server send can be rerun without arguments.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace CompleteProject
{
    /// <summary>
    /// Implementing IStoreListener is what lets Unity Purchasing call back into OnInitialized,
    /// OnInitializeFailed, ProcessPurchase and OnPurchaseFailed on this component.
    /// </summary>
    public class Purchaser : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Each id is used for registration in InitializePurchasing, for the price lookups in Start
        /// and OnInitialized, and for matching in ProcessPurchase. AddProduct is given only this
        /// id, so the same string must also be the product id set up in each store.
        /// </summary>
        public static string GET_5_KEYS_CRUSH_IAP = "5keys.crush.iap";
        public static string GET_30_KEYS_CRUSH_IAP = "30keys.crush.iap";
        public static string GET_150_KEYS_CRUSH_IAP = "150keys.crush.iap";
        public static string GET_20_DIAMONDS_CRUSH_IAP = "20diamonds.crush.iap";
        public static string GET_60_DIAMONDS_CRUSH_IAP = "60diamonds.crush.iap";
        public static string GET_250_DIAMONDS_CRUSH_IAP = "250diamonds.crush.iap";
        public static string GET_550_DIAMONDS_CRUSH_IAP = "550diamonds.crush.iap";
        public static string GET_1500_DIAMONDS_CRUSH_IAP = "1500diamonds.crush.iap";

        /// <summary>
        /// Static so the reference outlives this component; when a later instance's Start runs, the
        /// store is already set and initialization is skipped.
        /// </summary>
        private static IStoreController m_StoreController;          // The Unity Purchasing system.
        private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

        /// <summary>
        /// Holds the receipt between sendIAPDataAPI and every rerun of sendIAPDataToServer,
        /// including reruns started from the retry paths.
        /// </summary>
        private string sendReceiptData;
        /// <summary>
        /// Read when the server reply arrives, not when the request is sent, so the reply always
        /// goes to whichever callback was stored last.
        /// </summary>
        private Action<string> sendCallBack;

        /// <summary>
        /// Prices are written here only when the store was already initialized earlier; on a first
        /// run they are written by OnInitialized once initialization finishes.
        /// </summary>
        void Start()
        {
            // If we haven't set up the Unity Purchasing reference
            if (m_StoreController == null)
            {
                // Begin to configure our connection to Purchasing
                InitializePurchasing();
            }
            // Initialization completes asynchronously, so right after the call above the
            // controller is still null; this branch runs only if an earlier instance already
            // finished initializing.
            if (m_StoreController != null)
            {
                // Each of the eight named buttons must exist and be active in the scene, because
                // GameObject.Find returns null otherwise and the chained calls would throw.
                GameObject.Find("bookmarkBtnPrefab_1").transform.Find("priceBG/TextMeshPro Text").GetComponent<TMPro.TMP_Text>().text =
                    m_StoreController.products.WithID(GET_5_KEYS_CRUSH_IAP).metadata.localizedPriceString;
                GameObject.Find("bookmarkBtnPrefab_2").transform.Find("priceBG/TextMeshPro Text").GetComponent<TMPro.TMP_Text>().text =
                    m_StoreController.products.WithID(GET_30_KEYS_CRUSH_IAP).metadata.localizedPriceString;
                GameObject.Find("bookmarkBtnPrefab_3").transform.Find("priceBG/TextMeshPro Text").GetComponent<TMPro.TMP_Text>().text =
                    m_StoreController.products.WithID(GET_150_KEYS_CRUSH_IAP).metadata.localizedPriceString;
                GameObject.Find("keyBtnPrefab_1").transform.Find("priceBG/TextMeshPro Text").GetComponent<TMPro.TMP_Text>().text =
                    m_StoreController.products.WithID(GET_20_DIAMONDS_CRUSH_IAP).metadata.localizedPriceString;
                GameObject.Find("keyBtnPrefab_2").transform.Find("priceBG/TextMeshPro Text").GetComponent<TMPro.TMP_Text>().text =
                    m_StoreController.products.WithID(GET_60_DIAMONDS_CRUSH_IAP).metadata.localizedPriceString;
                GameObject.Find("keyBtnPrefab_3").transform.Find("priceBG/TextMeshPro Text").GetComponent<TMPro.TMP_Text>().text =
                    m_StoreController.products.WithID(GET_250_DIAMONDS_CRUSH_IAP).metadata.localizedPriceString;
                GameObject.Find("keyBtnPrefab_4").transform.Find("priceBG/TextMeshPro Text").GetComponent<TMPro.TMP_Text>().text =
                    m_StoreController.products.WithID(GET_550_DIAMONDS_CRUSH_IAP).metadata.localizedPriceString;
                GameObject.Find("keyBtnPrefab_5").transform.Find("priceBG/TextMeshPro Text").GetComponent<TMPro.TMP_Text>().text =
                    m_StoreController.products.WithID(GET_1500_DIAMONDS_CRUSH_IAP).metadata.localizedPriceString;
            }
        }

        /// <summary>
        /// Can be called more than once; once both store references are set, it returns without
        /// building a second configuration.
        /// </summary>
        public void InitializePurchasing()
        {
            if (IsInitialized())
            {
                return;
            }
            // The standard purchasing module selects the store backend for the platform the game
            // is running on.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            // Add a product to sell / restore by way of its identifier, associating the general identifier
            // with its store-specific identifiers.
            builder.AddProduct(GET_5_KEYS_CRUSH_IAP, ProductType.Consumable);
            builder.AddProduct(GET_30_KEYS_CRUSH_IAP, ProductType.Consumable);
            builder.AddProduct(GET_150_KEYS_CRUSH_IAP, ProductType.Consumable);
            builder.AddProduct(GET_20_DIAMONDS_CRUSH_IAP, ProductType.Consumable);
            builder.AddProduct(GET_60_DIAMONDS_CRUSH_IAP, ProductType.Consumable);
            builder.AddProduct(GET_250_DIAMONDS_CRUSH_IAP, ProductType.Consumable);
            builder.AddProduct(GET_550_DIAMONDS_CRUSH_IAP, ProductType.Consumable);
            builder.AddProduct(GET_1500_DIAMONDS_CRUSH_IAP, ProductType.Consumable);
            // Returns before initialization is done; the outcome arrives later through
            // OnInitialized or OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        }

        /// <summary>
        /// Both are required: the controller is used for purchases and price lookups, and the
        /// extension provider is used for Apple restore.
        /// </summary>
        private bool IsInitialized()
        {
            // Only say we are initialized if both the Purchasing references are set.
            return m_StoreController != null && m_StoreExtensionProvider != null;
        }

        /// <summary>
        /// All eight button handlers share one pattern: they ignore the press unless the IAP dialog
        /// flag is set, log an attempt event, and hand the matching product id to BuyProductID.
        /// </summary>
        public void Buy5KeysBtn()
        {
            if (!IAPDialogHandler.getInstance().isShowIAPDialog)
                return;

            // Logs the attempt before the store is asked. The "_success" event for the same
            // product is logged only after the server confirms.
            Firebase.Analytics.FirebaseAnalytics.LogEvent("purchase", "key", "5_keys");

            BuyProductID(GET_5_KEYS_CRUSH_IAP);
        }
        public void Buy30KeysBtn()
        {
            if (!IAPDialogHandler.getInstance().isShowIAPDialog)
                return;

            Firebase.Analytics.FirebaseAnalytics.LogEvent("purchase", "key", "30_keys");

            BuyProductID(GET_30_KEYS_CRUSH_IAP);
        }
        public void Buy150KeysBtn()
        {
            if (!IAPDialogHandler.getInstance().isShowIAPDialog)
                return;

            Firebase.Analytics.FirebaseAnalytics.LogEvent("purchase", "key", "150_keys");

            BuyProductID(GET_150_KEYS_CRUSH_IAP);
        }
        public void Buy20DiamondsBtn()
        {
            if (!IAPDialogHandler.getInstance().isShowIAPDialog)
                return;

            Firebase.Analytics.FirebaseAnalytics.LogEvent("purchase", "diamond", "20_diamonds");

            BuyProductID(GET_20_DIAMONDS_CRUSH_IAP);
        }
        public void Buy60DiamondsBtn()
        {
            if (!IAPDialogHandler.getInstance().isShowIAPDialog)
                return;

            Firebase.Analytics.FirebaseAnalytics.LogEvent("purchase", "diamond", "60_diamonds");

            BuyProductID(GET_60_DIAMONDS_CRUSH_IAP);
        }
        public void Buy250DiamondsBtn()
        {
            if (!IAPDialogHandler.getInstance().isShowIAPDialog)
                return;

            Firebase.Analytics.FirebaseAnalytics.LogEvent("purchase", "diamond", "250_diamonds");

            BuyProductID(GET_250_DIAMONDS_CRUSH_IAP);
        }
        public void Buy550DiamondsBtn()
        {
            if (!IAPDialogHandler.getInstance().isShowIAPDialog)
                return;

            Firebase.Analytics.FirebaseAnalytics.LogEvent("purchase", "diamond", "550_diamonds");

            BuyProductID(GET_550_DIAMONDS_CRUSH_IAP);
        }
        public void Buy1500DiamondsBtn()
        {
            if (!IAPDialogHandler.getInstance().isShowIAPDialog)
                return;

            Firebase.Analytics.FirebaseAnalytics.LogEvent("purchase", "diamond", "1500_diamonds");

            BuyProductID(GET_1500_DIAMONDS_CRUSH_IAP);
        }

        /// <summary>
        /// Starts an asynchronous purchase. The result comes back through ProcessPurchase on
        /// success or OnPurchaseFailed otherwise, and nothing is credited here.
        /// </summary>
        void BuyProductID(string productId)
        {
            if (IsInitialized())
            {
                // WithID returns null for an id that was not registered, which the null check on
                // the next line catches.
                Product product = m_StoreController.products.WithID(productId);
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

        // Restore purchases previously made by this customer. Some platforms automatically restore purchases. Apple currently requires explicit purchase restoration for IAP.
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
                apple.RestoreTransactions((result) => {
                    // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                    // no purchases are available to be restored.
                    Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                });
            }
            // Otherwise ...
            else
            {
                // We are not running on an Apple device. No work is necessary to restore purchases.
                Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }

        //  
        // --- IStoreListener
        //

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            // Purchasing has succeeded initializing. Collect our Purchasing references.
            Debug.Log("OnInitialized: PASS");
            // Overall Purchasing system, configured with products for this application.
            m_StoreController = controller;
            // Store specific subsystem, for accessing device-specific store features.
            m_StoreExtensionProvider = extensions;

            // Same price fill as in Start, run here for the first successful initialization; the
            // same eight buttons must be present and active when this callback fires.
            GameObject.Find("bookmarkBtnPrefab_1").transform.Find("priceBG/TextMeshPro Text").GetComponent<TMPro.TMP_Text>().text =
                   m_StoreController.products.WithID(GET_5_KEYS_CRUSH_IAP).metadata.localizedPriceString;
            GameObject.Find("bookmarkBtnPrefab_2").transform.Find("priceBG/TextMeshPro Text").GetComponent<TMPro.TMP_Text>().text =
                m_StoreController.products.WithID(GET_30_KEYS_CRUSH_IAP).metadata.localizedPriceString;
            GameObject.Find("bookmarkBtnPrefab_3").transform.Find("priceBG/TextMeshPro Text").GetComponent<TMPro.TMP_Text>().text =
                m_StoreController.products.WithID(GET_150_KEYS_CRUSH_IAP).metadata.localizedPriceString;
            GameObject.Find("keyBtnPrefab_1").transform.Find("priceBG/TextMeshPro Text").GetComponent<TMPro.TMP_Text>().text =
                m_StoreController.products.WithID(GET_20_DIAMONDS_CRUSH_IAP).metadata.localizedPriceString;
            GameObject.Find("keyBtnPrefab_2").transform.Find("priceBG/TextMeshPro Text").GetComponent<TMPro.TMP_Text>().text =
                m_StoreController.products.WithID(GET_60_DIAMONDS_CRUSH_IAP).metadata.localizedPriceString;
            GameObject.Find("keyBtnPrefab_3").transform.Find("priceBG/TextMeshPro Text").GetComponent<TMPro.TMP_Text>().text =
                m_StoreController.products.WithID(GET_250_DIAMONDS_CRUSH_IAP).metadata.localizedPriceString;
            GameObject.Find("keyBtnPrefab_4").transform.Find("priceBG/TextMeshPro Text").GetComponent<TMPro.TMP_Text>().text =
                m_StoreController.products.WithID(GET_550_DIAMONDS_CRUSH_IAP).metadata.localizedPriceString;
            GameObject.Find("keyBtnPrefab_5").transform.Find("priceBG/TextMeshPro Text").GetComponent<TMPro.TMP_Text>().text =
                m_StoreController.products.WithID(GET_1500_DIAMONDS_CRUSH_IAP).metadata.localizedPriceString;
        }


        /// <summary>
        /// Only logs the reason. The store references stay null, so later buy and restore calls
        /// stop at the "Not initialized" branch.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
            Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
        }


        /// <summary>
        /// Matches the purchased id against the eight known ids with an ordinal, case-sensitive
        /// comparison and sends recognized purchases to the server. It returns Complete right away,
        /// so the store treats the purchase as finished whatever the server later replies. Currency
        /// is added only inside the server callback.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            // Remains empty when no id matches; otherwise it holds the matched product id, which
            // the callback below reads through the closure.
            string isSuccess = string.Empty;

            if (String.Equals(args.purchasedProduct.definition.id, GET_5_KEYS_CRUSH_IAP, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                isSuccess = GET_5_KEYS_CRUSH_IAP;
            }
            else if (String.Equals(args.purchasedProduct.definition.id, GET_30_KEYS_CRUSH_IAP, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                isSuccess = GET_30_KEYS_CRUSH_IAP;
            }
            else if (String.Equals(args.purchasedProduct.definition.id, GET_150_KEYS_CRUSH_IAP, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                isSuccess = GET_150_KEYS_CRUSH_IAP;
            }
            else if (String.Equals(args.purchasedProduct.definition.id, GET_20_DIAMONDS_CRUSH_IAP, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                isSuccess = GET_20_DIAMONDS_CRUSH_IAP;
            }
            else if (String.Equals(args.purchasedProduct.definition.id, GET_60_DIAMONDS_CRUSH_IAP, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                isSuccess = GET_60_DIAMONDS_CRUSH_IAP;
            }
            else if (String.Equals(args.purchasedProduct.definition.id, GET_250_DIAMONDS_CRUSH_IAP, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                isSuccess = GET_250_DIAMONDS_CRUSH_IAP;
            }
            else if (String.Equals(args.purchasedProduct.definition.id, GET_550_DIAMONDS_CRUSH_IAP, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                isSuccess = GET_550_DIAMONDS_CRUSH_IAP;
            }
            else if (String.Equals(args.purchasedProduct.definition.id, GET_1500_DIAMONDS_CRUSH_IAP, StringComparison.Ordinal))
            {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
                isSuccess = GET_1500_DIAMONDS_CRUSH_IAP;
            }
            else
            {
                Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
            }

            // An unrecognized product is never sent to the server and never credited.
            if (!isSuccess.Equals(string.Empty))
            {
                // The callback receives the server's result_code, or the string "error" when the
                // request fails in the generic error branch of sendIAPDataToServer.
                sendIAPDataAPI(args.purchasedProduct.receipt.ToString(), (callBack) =>
                {
                    // Only the exact string "200" credits the purchase. For example, a "200" reply
                    // for the 30-key product runs addUserKeyData(30) and logs "30_keys_success".
                    // Any other code shows the cancel dialog.
                    if (callBack.Equals("200"))
                    {
                        if (isSuccess.Equals(GET_5_KEYS_CRUSH_IAP))
                        {
                            GameData.getInstance().addUserKeyData(5);
                            Firebase.Analytics.FirebaseAnalytics.LogEvent("purchase", "key", "5_keys_success");
                        }
                        else if (isSuccess.Equals(GET_30_KEYS_CRUSH_IAP))
                        {
                            GameData.getInstance().addUserKeyData(30);
                            Firebase.Analytics.FirebaseAnalytics.LogEvent("purchase", "key", "30_keys_success");
                        }
                        else if (isSuccess.Equals(GET_150_KEYS_CRUSH_IAP))
                        {
                            GameData.getInstance().addUserKeyData(150);
                            Firebase.Analytics.FirebaseAnalytics.LogEvent("purchase", "key", "150_keys_success");
                        }
                        else if (isSuccess.Equals(GET_20_DIAMONDS_CRUSH_IAP))
                        {
                            GameData.getInstance().addUserGemData(20);
                            Firebase.Analytics.FirebaseAnalytics.LogEvent("purchase", "diamond", "20_diamonds_success");
                        }
                        else if (isSuccess.Equals(GET_60_DIAMONDS_CRUSH_IAP))
                        {
                            GameData.getInstance().addUserGemData(60);
                            Firebase.Analytics.FirebaseAnalytics.LogEvent("purchase", "diamond", "60_diamonds_success");
                        }
                        else if (isSuccess.Equals(GET_250_DIAMONDS_CRUSH_IAP))
                        {
                            GameData.getInstance().addUserGemData(250);
                            Firebase.Analytics.FirebaseAnalytics.LogEvent("purchase", "diamond", "250_diamonds_success");
                        }
                        else if (isSuccess.Equals(GET_550_DIAMONDS_CRUSH_IAP))
                        {
                            GameData.getInstance().addUserGemData(550);
                            Firebase.Analytics.FirebaseAnalytics.LogEvent("purchase", "diamond", "550_diamonds_success");
                        }
                        else if (isSuccess.Equals(GET_1500_DIAMONDS_CRUSH_IAP))
                        {
                            GameData.getInstance().addUserGemData(1500);
                            Firebase.Analytics.FirebaseAnalytics.LogEvent("purchase", "diamond", "1500_diamonds_success");
                        }
                        // Raised after crediting so that listeners can refresh the displayed key
                        // and diamond counts.
                        EventCenterExtension.RaiseEvent(this, EventNames.CurrencyValueUpdated);
                        GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen("Payment Success!", "Thank you very much and your transaction has been processed successfully!");
                    }
                    else
                    {
                        // Also reached when sendIAPDataToServer passes "error", which is right
                        // after it has opened its own warning with a retry option on the same
                        // dialog object.
                        GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen("Payment Canceled", "Your transaction has been canceled.");
                    }
                });
            }

            // Return a flag indicating whether this product has completely been received, or if the application needs 
            // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
            // saving purchased products to the cloud, and when that save is delayed. 
            return PurchaseProcessingResult.Complete;
        }


        /// <summary>
        /// Only logs; no currency changes and no server call is made for a failed purchase.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
            // this reason with the user to guide their troubleshooting actions.
            Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        }


        /// <summary>
        /// Stores the receipt and callback in fields before sending. A second call made before the
        /// first reply replaces both values.
        /// </summary>
        public void sendIAPDataAPI(string receiptData, Action<string> callBack)
        {
            sendReceiptData = receiptData;
            sendCallBack = callBack;
            sendIAPDataToServer();
        }


        /// <summary>
        /// Runs in three ways: from sendIAPDataAPI, from the connectivity check, and from the retry
        /// on the warning dialog. Each run posts the stored sendReceiptData.
        /// </summary>
        public void sendIAPDataToServer()
        {
            // Passes itself as a WhateverType delegate to the connectivity check; when the check
            // returns false, nothing is posted on this run.
            if (!GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().isConnectingToInternet(new WarningDialogHandler.WhateverType(sendIAPDataToServer)))
                return;

            //系統と同じく、WWWFormで送信し、エラーの内容はメッセージでダイアログで表示する。コールバック内容での手動ハンドリングも可能
            WWWForm form = new WWWForm();
            // Uses the saved user id, with an empty default; the string.Empty prefix turns the
            // loaded value into a string.
            form.AddField("user_id", string.Empty + GamePlayerPrefs.loadCustomPlayerData(GameData.GAME_DATA_USER_ID_KEY, string.Empty));
            form.AddField("token", GameData.myToken);
            form.AddField("app_version", Application.version);
            form.AddField("platform_type", Utils.getDeviceType());
            form.AddField("language_code", GameData.GameLanguageCode);
            form.AddField("receipt_data", sendReceiptData);

            // The reply text is handled in the lambda. The server address comes from GameData,
            // with a fixed script path appended.
            URLHandler.getInstance().postUrlData(GameData.getGameServerURL() + "/LoveGame/send_iap_receipt_api.php", form, (isDone) =>
            {
                // The order of the branches matters. Any text containing "error" fails this test,
                // so a "token error" reply falls through to the next branch. An empty reply fails
                // the length test, does not contain "token error", and so ends in the generic
                // error branch.
                if (isDone.Length > 0 && !isDone.Contains("error"))
                {
                    print("sendIAPDataAPI postUrlData ==" + isDone);
                    // The reply must be JSON with a result_code field for CommonAPI to parse it.
                    CommonAPI commonResultData = JsonUtility.FromJson<CommonAPI>(isDone);
                    sendCallBack(commonResultData.result_code);
                }
                else if (isDone.Contains("token error"))
                {
                    // On a token error, sendCallBack is never called, so that purchase shows
                    // neither the success dialog nor the cancel dialog.
                    GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_tokenError_title"), LocalizationManager.instance.GetLocalizedValue("common_tokenError_msg"), () =>
                    {
                        // The coroutine runs on this component, so the scene load depends on this
                        // object staying alive until it starts.
                        StartCoroutine(LoadingSceneHandler.StartLoadingScene("SplashScene"));
                    });
                }
                else
                {
                    // The raw reply is shown as the message. The dialog's retry action reruns
                    // sendIAPDataToServer with the same stored receipt and callback.
                    GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_warning_title"), isDone, sendIAPDataToServer);
                    print("postUrlData ==false");
                    // The callback runs at once even though a retry is offered. If a later retry
                    // returns "200", the same stored callback runs again and credits the purchase
                    // then.
                    sendCallBack("error");
                }
            });
        }
    }
}
