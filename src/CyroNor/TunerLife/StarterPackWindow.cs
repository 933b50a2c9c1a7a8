/*
 * Dialog that offers the starter pack for purchase. Show opens the prefab, plays its alpha and
 * scale tweens when present and logs a page-open event. Start publishes the component as instance,
 * so StarterPackButton can push timer text into it, and fills the price from Wallet.SkuPrices. Buy
 * starts the purchase through the scene's Wallet and turns the button off.
 */
using UnityEngine;
using System;
using CyroNor.Utils;
using CyroNor.Analytics;

namespace CyroNor.TunerLife
{
    [RequireComponent(typeof(UIDialogWindow))]
    public class StarterPackWindow : MonoBehaviour
    {
        public UILabel txtTimer;
        public UILabel txtPrice;

        /// <summary>
        /// Set in Start and cleared in OnDialogHide.
        /// </summary>
        public static StarterPackWindow instance { get; private set; }

        // User action
        public static void Show()
        {
            GameObject window = UIDialogWindow.Show("UI/_Panels/StarterPackWindow", false);
            UIDialogWindow dialogWindow = window.GetComponent<UIDialogWindow>();
            
            TweenAlpha tAlpha = dialogWindow.panel.GetComponent<TweenAlpha>();
            if (tAlpha != null)
            {
                tAlpha.PlayForward();
            }

            TweenScale tScale = dialogWindow.panel.GetComponent<TweenScale>();
            if (tScale != null)
            {
                tScale.PlayForward();
            }

            GATracker.TrackEvent("Page", "Open", "StarterPack Window", 0L);
        }

        public void Hide()
        {
            UIDialogWindow window = gameObject.GetComponent<UIDialogWindow>();
            window.Hide();
        }

        private void OnDialogHide()
        {
            instance = null;
        }

		// Initialization
		protected void Start()
		{
            instance = this;

            txtTimer.text = string.Empty;
            txtPrice.text = string.Empty;
            // The price stays empty when prices are not loaded or lack the sku_beginner_pack
            // entry.
            if(Wallet.SkuPrices != null && Wallet.SkuPrices.ContainsKey("sku_beginner_pack"))
            {
                txtPrice.text = Wallet.SkuPrices["sku_beginner_pack"];
            }
        }

        // User action
        public void Buy()
        {
            Wallet wallet = UnityEngine.Object.FindObjectOfType<Wallet>();
            if (wallet != null)
            {
                wallet.BuyItem("sku_beginner_pack");

                StarterPackButton starterpackButton = UnityEngine.Object.FindObjectOfType<StarterPackButton>();
                if (starterpackButton != null)
                {
                    starterpackButton.TurnOff();
                }
            }
            // Closes the window whether or not a Wallet was found. The button is turned off only
            // when a purchase was started.
            Hide();
        }
    }
}
