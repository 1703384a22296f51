/*
 * Describes store products as ScriptableObject assets and adds a singleton manager that loads,
 * filters, prices and credits them. Awake runs the store, listener and purchase-event setup, and
 * OnDestroy undoes it. Start loads every product asset from Resources, names and activates it,
 * applies a cached config file from disk, then queries the inventory. Products are updated from
 * CSV rows matched by product_id_ and from store SKU data through SetStatus. The store hooks do
 * nothing in this class unless overridden, and applyBoughtProduct credits premium packages to the
 * save and records telemetry.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;


public class InAppProduct : ScriptableObject {
	public enum ProductType {
		CASH_PACKAGE = 0,
		PREMIUM_PACKAGE = 1,
		COMBO_PACKAGE = 2,
		/// <summary>
		/// CURRENCY has the same value as CASH_PACKAGE, so comparisons treat them as one type.
		/// </summary>
		CURRENCY = CASH_PACKAGE
	}

	public string			identifier_;
	public string			name_;
	public string			desc_;
	public int				product_id_;
	public int				amount_;
	public int				icon_type_;
	public int				percent_reduced_;
	
	public ProductType		product_type_ = ProductType.PREMIUM_PACKAGE;

	/// <summary>
	/// Set true on load for cash packages, and for visible others only in the editor. SetStatus
	/// sets it for products that are not hidden, and UpdateFromCSV clears it for hidden ones.
	/// </summary>
	bool	active_;
	public bool				Active {
		get {
			return active_;
		}
		set {
			active_ = value;
		}
	}


	public bool		hidden_;


	string		currency_code_;
	string		currency_symbol_;
	string		formated_price_;
	string		price_;

	double		price_d_;

	bool		trailing_symbol_;
	

	public string	FormatedPrice {
		get {
			return formated_price_;
		}
	}

	public string	CurrencyCode {
		get {
			return currency_code_;
		}
	}

	public string	CurrencySymbol {
		get {
			// Falls back to the currency code when no symbol was extracted.
			return currency_symbol_ != string.Empty ? currency_symbol_ : currency_code_;
		}
	}

	public double	PriceAsDouble {
		get {
			return price_d_;
		}
	}

	public bool		TrailingSymbol {
		get {
			return trailing_symbol_;
		}
	}

	/// <summary>
	/// Column layout: [1] identifier, [2] amount, [3] hidden flag (values above 0 mean hidden), [4]
	/// percent reduced; [0] is the product id the caller matched on. Non-numeric fields make
	/// Convert.ToInt32 throw. Hiding deactivates a product, but unhiding does not reactivate it.
	/// </summary>
	public void		UpdateFromCSV(string[] product_data) {
		identifier_				= product_data[1];
		amount_					= System.Convert.ToInt32(product_data[2]);
		hidden_					= (System.Convert.ToInt32(product_data[3]) > 0); 
		percent_reduced_		= System.Convert.ToInt32(product_data[4]);

		if(hidden_) {
			active_ = false;
		}
	}

	public void		SetStatus(GoogleSkuInfo info) {
		StaticDbg.__LOG(info.title + " with price: " + info.price + " - cc: " + info.priceCurrencyCode);

		// Only premium packages take the store title; cash and combo packages keep their localized
		// names from loadProducts.
		if(product_type_ == ProductType.PREMIUM_PACKAGE) {
			name_ = info.title;
		}

		if(!hidden_) {
			active_ = true;
		}

		// Drops everything from the first "(" on, for example "Gem Pack (Game)" becomes "Gem Pack
		// " with its trailing space; a name starting with "(" is left whole.
		int index = name_.IndexOf("(");
		if(index > 0) {
			name_ = name_.Substring(0, index);
		}

		price_ = info.price;

		// Commas become dots first. If the whole string still fails to parse, for example "1.99
		// €", the regex pulls out the first number "1.99". If both attempts fail, price_d_ keeps
		// its previous value.
		double price = 0.0;
		string price_clean = price_.Replace(",", ".");
		if(double.TryParse(price_clean, out price)) {
			price_d_ = price;
		} else {
			System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(price_clean, @"[-+]?[0-9]*\.?[0-9]+");
			string price_clean2 = m.Value;

			price = 0.0;
			if(double.TryParse(price_clean2, out price)) {
				price_d_ = price;
			}
		}

		formated_price_ = price_;

		currency_code_ = info.priceCurrencyCode;

		trailing_symbol_ = false;
		
		// A symbol before the digits is taken as a prefix, for example "$1.99" gives "$". A price
		// starting with a digit takes the text after the last digit as a trailing symbol, for
		// example "1,99 €" gives " €", trimmed to "€". With no digits at all the symbol is left
		// unchanged.
		int num_start = formated_price_.IndexOfAny("0123456789".ToCharArray());
		if(num_start > 0) {
			currency_symbol_ = formated_price_.Substring(0, num_start);
		} else {
			if(num_start == 0) {
				num_start = formated_price_.LastIndexOfAny("0123456789".ToCharArray());
				if(num_start > 0) {
					trailing_symbol_ = true;
					currency_symbol_ = formated_price_.Substring(num_start + 1);
				}
			}
		}
		currency_symbol_ = currency_symbol_.Trim();

		StaticDbg.__LOG("formated_price_: " + formated_price_ + " - cc: " + currency_code_ + " - cs: " + currency_symbol_);
	}
}

public class InAppStoreManager : ComponentSingleton< InAppStoreManager > {
	/// <summary>
	/// Null until loadProducts runs in Start, and lookups return null until then.
	/// </summary>
	protected InAppProduct[]		products_;

	protected bool					billing_supported_;

	string		prev_state_ = string.Empty;

	public bool		BillingSupported {
		get {
			return billing_supported_;
		}
	}

	public PurchaseDelegate		purchase_delegate_;
	protected bool				purchase_pending_;
	protected bool				consume_all_pending_;

	void Start() {
		loadProducts();
		QueryInventory(false);
	}

	private bool	checked_consumable_ = false;

	public override void Awake() {
		// OnDestroy reverses these three steps in the opposite order.
		base.Awake();
		initStore();

		registerListeners();
		registerPlayHavenListener(true);
	}

	private void OnDestroy() {
		registerPlayHavenListener(false);

		unregisterListeners();
		closeStore();
	}

	/// <summary>
	/// Matches the asset's object name, not name_ or identifier_.
	/// </summary>
	public InAppProduct GetProduct(string name) {
		if(products_ == null) {
			StaticDbg.__LOG("no products found");
			return null;
		}

		for(int ii = 0; ii < products_.Length; ++ii) {
			if(products_[ii].name == name) {
				return products_[ii];
			}
		}

		return null;
	}

	/// <summary>
	/// Returns null before products load. When xmas_items is set, combo packages with "xmas" in the
	/// identifier are included regardless of the other filters. Otherwise inactive products are
	/// dropped if only_active is set. store_items false keeps only cash packages, and store_items
	/// true keeps non-cash packages, with combos only if combo_items is set. For example,
	/// store_items true with combo_items false yields premium packages only.
	/// </summary>
	public List<InAppProduct> GetProducts(bool only_active, bool store_items, bool combo_items, bool xmas_items) {
		if(products_ == null) {
			return null;
		}

		var products = new List<InAppProduct>();
		for(int ii = 0; ii < products_.Length;++ii) {
			if(xmas_items && (products_[ii].product_type_ == InAppProduct.ProductType.COMBO_PACKAGE) && products_[ii].identifier_.Contains("xmas")) {
				products.Add(products_[ii]);
				continue;
			}

			if(only_active && !products_[ii].Active) {
				continue;
			}
			// && binds tighter than ||, so this reads as "cash when not store_items, non-cash when
			// store_items".
			if(!store_items && (products_[ii].product_type_ == InAppProduct.ProductType.CASH_PACKAGE)
			|| store_items && (products_[ii].product_type_ != InAppProduct.ProductType.CASH_PACKAGE)) {
				if((products_[ii].product_type_ == InAppProduct.ProductType.COMBO_PACKAGE) && !combo_items) {
					continue;
				}

				products.Add(products_[ii]);
			}
		}

		return products;
	}

	public bool	buyProduct(string name, int amount) {
		InAppProduct product = GetProduct(name);
		if(product == null) {
			StaticDbg.__LOG("product with name " + name + " does not exist");
			return false;
		}

		// True only means the purchase hook was called, not that the purchase succeeded.
		purchaseProduct(product, amount);

		return true;
	}

	public bool	buyProduct(InAppProduct product, int amount, string from_where) {
		if(product == null) {
			StaticDbg.__LOG("product with name " + name + " does not exist");
			return false;
		}
		// Stored as the purchase origin for the store telemetry; the overload that takes a name
		// leaves the earlier value in place.
		prev_state_ = from_where;

		purchaseProduct(product, amount);

		return true;
	}

	public void RestorePurchases() {

	}


    public void ReportProductStatusToUpsight(string product_identifier, string order_id, int status)
    {
        // Tries the full identifier first, then only its last dotted segment, so "a.b.gems" falls
        // back to "gems"; products not found are not reported.
        InAppProduct product = GetProductByIdentifier(product_identifier);
        if (product == null)
        {           
            string item = product_identifier;
            int index = item.LastIndexOf(".");
            if (index > 0)
            {
                item = item.Substring(index + 1);
            }
            product = GetProductByIdentifier(item);
        }
        
        if (product == null)
		{
			return;
		}

		// The tracker gets the fully prefixed identifier even when the local lookup used the short
		// form.
		if (!product_identifier.Contains("com.brirero.racers"))
		{
			product_identifier = "com.brirero.racers." + product_identifier;        
		}
		
        StaticDbg.__LOG("ReportProductStatusToUpsight ProductID: " + product_identifier);
		try {
			// status is cast directly to the resolution enum, and any exception from the tracking
			// call is logged and swallowed.
			Upsight.trackInAppPurchase (product_identifier, 1, (UpsightAndroidPurchaseResolution)status, product.PriceAsDouble, order_id, "Play");            
		} catch (System.Exception e) {
			StaticDbg.__LOG ("An Exception was caught with: " + e.Message);
		}
    }

    public List<InAppProduct> UpdateStoreDataFromCSV(string[] store_config) {
		// The whole config is rejected with null when products are not loaded or
		// Utils.CheckConfigMd5 returns false.
		if(products_ == null || !Utils.CheckConfigMd5(store_config)) {
            return null;
		}

		// The updated products are collected only in the editor; on devices this returns null even
		// after a successful update.
		List<InAppProduct> csv_products = UnityEngine.Application.isEditor ? new List<InAppProduct>() : null;
		for(int ii = 0; ii < store_config.Length; ++ii) {
			// Rows are ';'-separated with the product id first; rows with fewer than 2 fields and
			// ids matching no product are skipped.
			string[] product_data = store_config[ii].Split(new char[]{';'});
			if(product_data.Length < 2) {
				continue;
			}

			int product_id = System.Convert.ToInt32(product_data[0]);
			
			for(int jj = 0; jj < products_.Length; ++jj) {
				if(products_[jj].product_id_ == product_id) {
					products_[jj].UpdateFromCSV(product_data);

					if(UnityEngine.Application.isEditor) {
						csv_products.Add(products_[jj]);
					}

					break;
				}
			}
		}

		return csv_products;
	}

	public virtual void	QueryInventory(bool consume_pending) {

	}

	public void CheckPendingConsumables(bool only_once) {
		// With only_once, the consumable query runs at most once per manager; without it, every
		// call queries and also sets the flag.
		if(only_once && checked_consumable_) {
			return;
		}

		checked_consumable_ = true;

		QueryInventory(true);
	}

	public void		UpdateProductsFromDisk() {
		if(products_ == null) {
			return;
		}

		StaticDbg.__LOG("Found " + products_.Length + " products");

		// A missing file leaves the values from the assets unchanged.
		string product_csv_data_path = UnityEngine.Application.persistentDataPath + "/StoreConfigData.cfg";
		if(File.Exists(product_csv_data_path)) {
			StaticDbg.__LOG("update storedata from storage");
			string[] csv_lines = System.IO.File.ReadAllLines(product_csv_data_path);
			UpdateStoreDataFromCSV(csv_lines);
		}
	}



	protected InAppProduct GetProductByIdentifier(string identifier) {
		if(products_ == null) {
			StaticDbg.__LOG("no products found");
			return null;
		}

		for(int ii = 0; ii < products_.Length; ++ii) {
			if(products_[ii].identifier_ == identifier) {
				return products_[ii];
			}
		}

		return null;
	}

	protected virtual void initStore() {

	}

	protected virtual void closeStore() {

	}

	protected virtual void registerListeners() {

	}

	protected virtual void unregisterListeners() {

	}

	protected virtual void purchaseProduct(InAppProduct product, int amount) {

	}

	protected string[] getSKUs() {
		if(products_ == null || products_.Length <= 0) {
			return null;
		}

		// Identifiers appear in products_ order.
		string[] skus = new string[products_.Length];
		for(int ii = 0; ii < products_.Length; ++ii) {
			skus[ii] = products_[ii].identifier_;
		}

		return skus;
	}

	protected void applyBoughtProduct(InAppProduct product) {
		SaveGame save_data = SingletonManager.SaveGame;
		if(save_data == null || product == null) {
			return;
		}

		// Only premium packages change the save. The amount is added, the purchase count is
		// raised, the identifier is recorded and the save is written before telemetry is sent with
		// the count as it was before this purchase.
		if(product.product_type_ == InAppProduct.ProductType.PREMIUM_PACKAGE) {
			save_data.current_premium_ += product.amount_;
			save_data.times_bought_prem_ += 1;
			save_data.bought_storepacks_.Add(product.identifier_);

			ComponentSingleton<ManagedSaveData>.Instance.Save();

			setStoreBoughtTelemetry(save_data.times_bought_prem_ - 1, product);
		}
	}

	private void loadProducts() {
		Object[] asset_products = UnityEngine.Resources.LoadAll("InAppProducts", typeof(InAppProduct));
		if(asset_products == null) {
			StaticDbg.__LOG("Found 0 products");
			return;
		}

		// Resizing a null array creates a new one of the asset count.
		System.Array.Resize(ref products_, asset_products.Length);

		for(int ii = 0; ii < asset_products.Length; ++ii) {
			products_[ii] = asset_products[ii] as InAppProduct;

			// Cash packages are always active and take their localized name from "LB_" plus the
			// upper-cased identifier. Other types are active only in the editor when not hidden,
			// so on devices they wait for SetStatus.
			if(products_[ii].product_type_ == InAppProduct.ProductType.CASH_PACKAGE) {
				products_[ii].Active = true;
				products_[ii].name_ = Localization.Get("LB_" + products_[ii].identifier_.ToUpper());
			} else {
				products_[ii].Active = UnityEngine.Application.isEditor && !products_[ii].hidden_;
				if(products_[ii].product_type_ == InAppProduct.ProductType.COMBO_PACKAGE) {
					products_[ii].name_ = products_[ii].identifier_.Contains("xmas") ? Localization.Get("LB_HOLIDAY_SPECIAL") : Localization.Get("LB_WELCOME_PACKAGE");
				}
			}
		}

		// Runs after activation, so a cached config that marks a product hidden deactivates it
		// again.
		UpdateProductsFromDisk();
	}

	private void	setStoreBoughtTelemetry(int times_bought_before, InAppProduct product) {
		if(product == null) {
			return;
		}

		// Cash packages and premium packages send different telemetry; applyBoughtProduct reaches
		// this only for premium packages.
		if(product.product_type_ == InAppProduct.ProductType.CASH_PACKAGE) {
			TelemetryUtils.SetCashPackageTelemetry(product.identifier_);
		}
		
		SaveGame	save_data = SingletonManager.SaveGame;
		if(product.product_type_ == InAppProduct.ProductType.PREMIUM_PACKAGE) {
			TelemetryUtils.SetStoreBoughtTelemetry (save_data.current_playerlvl_,
													save_data.BatteryStatus,
													SingletonManager.CommunityManager.ComServiceState,
													product.identifier_,
													times_bought_before,
													prev_state_,
													save_data.Nationality);
		}
	}

	void registerPlayHavenListener(bool flag) {
		if( flag ) {
			UpsightManager.makePurchaseEvent += OnUpsightProductPresented;
		} else  {
			UpsightManager.makePurchaseEvent -= OnUpsightProductPresented;
		}
	}

	void OnUpsightProductPresented(UpsightPurchase purchase) {
		StaticDbg.__LOG("OnUpsightProductPresented " + purchase.productIdentifier);
		if(purchase == null) {
			return;
		}
		StaticDbg.__LOG("Upsight purchase: " + purchase.ToString());

		// Only the text after the last dot is used as the identifier, and the event quantity and a
		// fixed origin string are passed to buyProduct.
		string identifier = purchase.productIdentifier;
		int index = identifier.LastIndexOf(".");
		if(index > 0) {
			identifier = identifier.Substring(index + 1);
		}

		InAppProduct product = GetProductByIdentifier(identifier);
		if(product == null) {
			return;
		}
		
		buyProduct(product, purchase.quantity, "Upsight");
	}	
}
