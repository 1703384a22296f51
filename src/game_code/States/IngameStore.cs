/*
 * Runs the in-game store as a game state. On entry it fetches premium products, sorts them by
 * amount, and either builds the product list or shows an error or offline message. A buy click
 * looks up the product by the clicked object's name and buys it through the store manager, or
 * credits it directly when cheats are active. Results arrive through purchase_delegate_, which
 * OnEnter subscribes and OnLeave removes, in applyBoughtProduct. bought_premium_ and num_bought_
 * count this visit's purchases for the store-left telemetry and the telemetry cut-off.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class IngameStore : GameState
{
    public StoreUI ui_;
    public SharedTopMenu top_menu_;

    /// <summary>
    /// Forwarded to ui_.Show on enter and resume.
    /// </summary>
    private bool clips_available_ = false;
    private List<InAppProduct> products_;
    private IngameMessageBox msg_box_;
    /// <summary>
    /// Premium amount and purchase count since entering or resuming; both are reset in OnEnter and
    /// OnResume.
    /// </summary>
    private int bought_premium_;
    private int num_bought_;
    private string prev_state_ = string.Empty;
    /// <summary>
    /// False when the premium store is open without network reachability; it gates both telemetry
    /// calls.
    /// </summary>
    private bool connected_ = true;
    private bool premium_store_ = true;

    /// <summary>
    /// Sorts ascending by amount_, so packs of 500, 100 and 1200 become 100, 500, 1200. Equal
    /// amounts compare as 0, and List.Sort does not keep their order.
    /// </summary>
    private static int SortByAmount(InAppProduct a, InAppProduct b)
    {
        if (a.amount_ < b.amount_)
            return -1;
        else if (a.amount_ > b.amount_)
            return 1;
        return 0;
    }

    public override void OnLoad()
    {
    }

    public override void OnEnter(Hashtable info)
    {
        // Feeds the Ingame_ source tag used for purchases and telemetry.
        prev_state_ = (string)info["PreviousState"];
        bought_premium_ = 0;
        num_bought_ = 0;
        premium_store_ = true;
        // OnOverride leaves this subscription in place, so purchases that finish while another
        // state is on top still reach applyBoughtProduct.
        ComponentSingleton<InAppStoreManager>.Instance.purchase_delegate_ += applyBoughtProduct;
        ui_ = SingletonManager.GameScene.store_ui_;
        top_menu_ = SingletonManager.GameScene.top_menu_ui_;
        products_ = ComponentSingleton<InAppStoreManager>.Instance.GetProducts(true, premium_store_, false, false);
        if (products_ != null)
        {
            products_.Sort(SortByAmount);
        }

        top_menu_.Show();
        top_menu_.SetBackButton("LB_STORE", this);
        top_menu_.SetPlayerStats(SingletonManager.SaveGame.current_cash_, SingletonManager.SaveGame.current_premium_);
        top_menu_.HideTopButtons();

        // Both triggers name the private OnBuySelected handler; the product is then identified by
        // the clicked object's name.
        ui_.premium_entries_[0].GetComponent<UIEventTrigger>().SetOnClickTrigger(this, "OnBuySelected");
        ui_.premium_clip_.GetComponent<UIEventTrigger>().SetOnClickTrigger(this, "OnBuySelected");

        // Since premium_store_ was just set to true, this reduces to whether the device reports
        // any internet reachability.
        connected_ = !premium_store_ || UnityEngine.Application.internetReachability != UnityEngine.NetworkReachability.NotReachable;

        msg_box_ = SingletonManager.GameScene.msg_box_;
        if (connected_ && products_ != null && products_.Count > 0)
        {
            ui_.Show(clips_available_);
            ui_.ShowPanel(null);
            ui_.CreateProductList(products_);
            setStoreEnterTelemetry();
        }
        else
        {
            // Connected but without products: the store manager is asked to query inventory again
            // and the store error is shown. Offline shows the not-connected text instead; either
            // box receives this state.
            if (connected_)
            {
                ComponentSingleton<InAppStoreManager>.Instance.QueryInventory(true);
                msg_box_.InitStandardMessage(Localization.Get("LB_STORE_ERROR"), Localization.Get("LB_STORE_ERROR_TXT"), true, this);
            }
            else
                msg_box_.InitStandardMessage(Localization.Get("LB_NOT_CONNECTED"), Localization.Get("LB_STORE_NOT_CONNECTED_TXT"), true, this);

            msg_box_.ShowPanel(null);
        }
    }

    public override void OnLeave()
    {
        // Resets the flag that OnBuySelected sets, even when no purchase result has arrived.
        SingletonManager.disable_gameleft_info_ = false;
        setStoreLefTelemetry();
        ComponentSingleton<InAppStoreManager>.Instance.purchase_delegate_ -= applyBoughtProduct;
        ui_.RemoveProductList();
        ui_.Hide();
        top_menu_.Hide();
    }

    public override void OnOverride() 
    {
        SingletonManager.disable_gameleft_info_ = false;
        setStoreLefTelemetry();
        ui_.Hide();
    }

    public override void OnResume(Hashtable info)
    {
        bought_premium_ = 0;
        num_bought_ = 0;

        top_menu_.SetBackButton("LB_STORE", this);
        ui_.Show(clips_available_);
    }

    public override void OnUpdate() 
    {
        if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape))
        {
            OnExecuteBack();
            return;
        }
    }

    public override bool HasPendingTasks()
    {
        // The state counts as busy while either the message box or the store UI is animating.
        return msg_box_.AnimationActive() || ui_.AnimationActive();
    }

    public override void OnGUIUpdate() { }

    private void OnExecuteBack()
    {
        // Slides the panel 1800 units right over 0.1 s, then pops back to the previous state.
        ui_.MovePanelTo(new UnityEngine.Vector3(1800.0f, 0.0f, 0.0f), 0.1f, null);
        SingletonManager.GameStateManager.popState();
    }

    private void OnBuySelected(UnityEngine.GameObject obj)
    {
        // Without a current trigger there is no clicked object to read the product id from.
        if (UIEventTrigger.current == null)
        {
            return;
        }
        string prod_id = UIEventTrigger.current.gameObject.name;
        InAppProduct prod = ComponentSingleton<InAppStoreManager>.Instance.GetProduct(prod_id);
        if (prod == null)
            return;
        // Set before the purchase starts; applyBoughtProduct clears it again.
        SingletonManager.disable_gameleft_info_ = true;
        bool free = SingletonManager.GameInfo.CheatsActive;
        if (free)
            giveProductForFree(prod);
        else
            ComponentSingleton<InAppStoreManager>.Instance.buyProduct(prod, 1, "Ingame_" + prev_state_);
    }

    private void playBuyDiamondsSound(int value)
    {
        float pitch = SingletonManager.AudioMixer.purchase_diamonds_pitch_;
        float vol = SingletonManager.AudioMixer.purchase_diamonds_vol_;
        SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.PURCHASE_DIAMONDS, pitch, vol);
    }

    private void giveProductForFree(InAppProduct product)
    {
        SaveGame save_game = SingletonManager.SaveGame;
        if (save_game == null)
            return;
        // AddPremium gets the balance before the credit plus the added amount, such as 250 and
        // 500; the save game then rises to 750 and is saved.
        top_menu_.AddPremium(save_game.current_premium_, product.amount_);
        applyBoughtProduct(product);
        save_game.current_premium_ += product.amount_;
        ++save_game.times_bought_prem_;
        save_game.bought_storepacks_.Add(product.identifier_);
        ComponentSingleton<ManagedSaveData>.Instance.Save();
    }

    private void applyBoughtProduct(InAppProduct product)
    {
        SingletonManager.disable_gameleft_info_ = false;
        if (product == null)
            return;
        playBuyDiamondsSound(product.amount_);
        bought_premium_ += product.amount_;
        ++num_bought_;
        // Telemetry switches off after three purchases or 2000 premium in one visit; buying 1200
        // and then 1000 reaches 2200 and trips it.
        if (num_bought_ >= 3 || bought_premium_ >= 2000)
            SingletonManager.SaveGame.TelemetryDisabled = true;
    }

    private void setStoreEnterTelemetry()
    {
        if (!connected_)
            return;
        SaveGame save = SingletonManager.SaveGame;
        TelemetryUtils.SetStoreEnteredTelemetry(save.current_playerlvl_, save.BatteryStatus, "Ingame_" + prev_state_);
    }

    private void setStoreLefTelemetry()
    {
        if (!connected_)
            return;
        TelemetryUtils.SetStoreLeftTelemetry(bought_premium_);
    }

    /// <summary>
    /// Accepting the error or offline message leaves the store and hides the box.
    /// </summary>
    private void OnMessageAccepted()
    {
        OnExecuteBack();
        msg_box_.HidePanel(null);
    }
}
