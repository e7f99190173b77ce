/*
 * Singleton wrapper around Unity IAP. It registers consumable and non-consumable product IDs, and
 * once the store calls OnInitialized it can report prices, start purchases and restore purchases.
 * Results come back asynchronously through a single stored callback: a product ID on success, or
 * an empty string on failure or when nothing can be done.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Purchasing;

//内购处理内购处理
public class HandlePurchase : IStoreListener
{
    //注册
    private static IStoreController m_StoreController = null;
    /// <summary>
    /// Both store references are static and set only in OnInitialized. Every operation first checks
    /// that both are set.
    /// </summary>
    private static IExtensionProvider m_StoreExtensionProvider = null;
    private static readonly HandlePurchase _instance = new HandlePurchase();
    //内购处理回调
    Action<string> m_PurchaseBack;
    
    /// <summary>
    /// Registration starts only while no controller exists. A second call made before
    /// initialization finishes builds the configuration again.
    /// </summary>
    public void RegPurchaseWithID( List<string> Consumable, List<string> NomConsumable)
    {
        //初始化
        if (m_StoreController == null)
        {
            Debug.Log("开始注册");
            InitializePurchasing(Consumable, NomConsumable);
        }
    }
    //通过ID注册
    public void InitializePurchasing(List<string> Consumable, List<string> NomConsumable)
    {
        if (IsInitialized())
        {
            return;
        }

        // Every product is added with its ID and type, so both lists must use the IDs defined in
        // the store.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        
        for (int i = 0; i < Consumable.Count; ++i)
        {
            builder.AddProduct(Consumable[i], ProductType.Consumable);
        }

        for (int i = 0; i < NomConsumable.Count; ++i)
        {
            builder.AddProduct(NomConsumable[i], ProductType.NonConsumable);
        }

        // Initialization is asynchronous. This object receives OnInitialized or OnInitializeFailed
        // later.
        UnityPurchasing.Initialize(this, builder);
    }

  //是否已注册
    bool IsInitialized()
    {
        Debug.Log("初始化检测");
        // 注册的前提是m_StoreController和m_StoreExtensionProvider
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public string GetProductPrice(string ProductID)
    {
        // Before initialization the price is an empty string.
        if (IsInitialized())
        {
            var product = m_StoreController.products.WithID(ProductID);

            return product.metadata.localizedPriceString;
        }
        return string.Empty;
    }

    /// <summary>
    /// Only one callback is kept. A new purchase or restore replaces the callback of any request
    /// still waiting.
    /// </summary>
    public void BuyProductWithID(string productId, Action<string> callBack)
    {
        //保存回调
        m_PurchaseBack = callBack;
        //调用消费
        if (IsInitialized())
        {
            // 通过产品的标识符，查找到想要购买的产品
            Product product = m_StoreController.products.WithID(productId);

            // 如果产品存在，并且没有停止使用
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));

                // 异步的购买方式，不会立即有结果返回 必须通过ProcessPurchase方法取得结果
                m_StoreController.InitiatePurchase(product);

            }
            else
            {
                // An unknown or unavailable product is reported at once with an empty string.
                callBack(string.Empty);
                // 失败
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        else
        {
            callBack(string.Empty);
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    // 还原购买

    // 还原购买是不可消耗产品，需要从苹果官方去获取过往消费记录
    // 自动续费的不可消耗产品，可能会Apple官方的授权

    // 注意：还原购买的操作最好有个按钮去执行，不要无缘无故的就调用方法，这会审核不通过
    public void RestorePurchases(Action<string> callBack)
    {
        //保存回调
        m_PurchaseBack = callBack;
        // 判断
        if (!IsInitialized())
        {
            // 失败
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            // Every failure path reports through the callback with an empty string, so callers
            // treat empty as "no product".
            callBack(string.Empty);
            return;
        }

        //Apple 和 MacOS 才需要走这一步
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            // 拿到苹果手机支付的接口
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

            // 开始还原，传入一个回调
            apple.RestoreTransactions((result) =>
            {
                // The callback gets an empty string once restoring ends, whatever the result.
                // Restored items arrive separately through ProcessPurchase, which calls the same
                // callback with each product ID.
                callBack(string.Empty);
                // 如果result反馈是true，会陆续的调用ProcessPurchase方法
                // 如果没有商品被还原过，会反馈false
                Debug.Log("RestorePurchases continuing: " + result +
                    ". If no further messages, no purchases available to restore.");
            });

        }
        else
        {
            // 除了Apple平台都不需要还原
            callBack(string.Empty);
            //  安卓和Windows 不允许还原
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    //注册完成
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Debug.Log("OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;
    }
    //注册失败
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        //  注册失败
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    //内购成功

    // 下次重新启动程序，会反馈调用这个方法
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        Debug.Log("Have finish to Purchase" + args.purchasedProduct.definition.id);
        // This can also run when no purchase was started in this session, for example for pending
        // transactions at startup. With no callback stored, the purchase is only logged.
        if (m_PurchaseBack != null)
        {
            m_PurchaseBack(args.purchasedProduct.definition.id);
        }
        // Returning Complete tells the store that the transaction is finished.
        return PurchaseProcessingResult.Complete;
    }
    //内购失败
    // 购买失败
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        if (m_PurchaseBack != null)
        {
            // A failed purchase is reported as an empty string, matching the other failure paths.
            m_PurchaseBack(string.Empty);
        }
        // 失败的原因，需要我们看一下打印的那个枚举类，去处理不同的失败原因
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));
    }
    /// <summary>
    /// Eagerly created instance shared by all callers.
    /// </summary>
    public static HandlePurchase Instance
    {
        get
        {
            return _instance;
        }
    }
}
