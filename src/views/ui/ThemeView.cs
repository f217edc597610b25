/*
 * Drives one row of the theme list for a single ThemeType. Initialize instantiates the row prefab,
 * wires its buttons and subscribes to theme, unlock, coin, language and store events. Theme,
 * unlock and coin events all end in Update, which shows buy controls for a locked theme and the
 * use button for an unlocked one. Buying with coins unlocks, selects and saves in one step, buying
 * with money goes through the store, and tapping a locked row asks for a preview.
 */
using UnityEngine;
using datas;
using UnityEngine.UI;
using references;

namespace views.ui
{
    public class ThemeView
    {
        ///<summary> Simple ctor...</summary>
        ///<param name="type">ThemeType.</param>
        public ThemeView(ThemeType type)
        {
            this.type = type;
        }

        /// <summary>
        /// The theme this row represents; it is set by the constructor and used to look up costs
        /// and icons.
        /// </summary>
        public ThemeType type;

        public ThemeReferences references;

        public GameObject view;

        public AppController appController;

        public AppData appData;

        public void Initialize(AppController appController, AppData appData)
        {
            // The row's own theme asset supplies its icon, while background styling comes from the
            // active appData.theme in ThemeChangedHandler.
            Theme theme = appController.GetThemeFrom(References.instance.themes, type);

            this.appController = appController;
            this.appData = appData;

            view = GameObject.Instantiate(References.instance.themePrefab);
            this.references = view.GetComponent<ThemeReferences>();

            this.references.buyWithCoins.onClick.AddListener(BuyWithCoinsClickedHandler);
            this.references.buyWithMoney.onClick.AddListener(BuyWithMoneyClickedHandler);
            this.references.useButton.onClick.AddListener(ThemeUseHandler);
            // The use button and the whole row call the same handler, and Update enables or
            // disables both together.
            this.references.wholeButton.onClick.AddListener(ThemeUseHandler);
            this.references.themeIcon.sprite = theme.themeIcon;

            appData.themeChangedEvent.AddListener(ThemeChangedHandler);
            appData.themeUnlockedEvent.AddListener(ThemeUnlockedHandler);
            appData.coinsChangedEvent.AddListener(CoinsChangedHandler);
            appData.languageChangedEvent.AddListener(LanguageChangedHandler);
            IapManager.instance.initializedEvent.AddListener(IapInitializedHandler);
            // ThemeChangedHandler already calls Update, so Update runs twice during Initialize.
            ThemeChangedHandler();
            LanguageChangedHandler();
            Update();
        }

        public void Update()
        {
            Theme theme = appController.GetThemeFrom(References.instance.themes, type);

            this.references.coinsText.text = theme.coinCost.ToString();
            this.references.moneyText.text = theme.moneyCost;

            if (appController.IsThemeUnlocked(type) == true)
            {
                this.references.buyGroup.SetActive(false);
                this.references.useButton.gameObject.SetActive(true);

                // For the theme already in use both buttons are disabled, so it cannot be chosen
                // again, and the selected icon is shown.
                if (appData.themeType == type)
                {
                    // The selected and not-selected icons come from the active theme, not from
                    // this row's theme, which is why a theme change redraws every row.
                    this.references.usedImage.sprite = appData.theme.themeSelectedIcon;
                    this.references.useButton.enabled = false;
                    this.references.wholeButton.enabled = false;
                }
                else
                {
                    this.references.usedImage.sprite = appData.theme.themeNotSelectedIcon;
                    this.references.useButton.enabled = true;
                    this.references.wholeButton.enabled = true;
                }
            }
            else
            {
                this.references.buyGroup.SetActive(true);
                this.references.useButton.gameObject.SetActive(false);

                // The coin text uses a fixed color when the player can afford the cost, and the
                // theme's not-enough color otherwise.
                if (appController.HasCoins(theme.coinCost) == true)
                {
                    this.references.coinsText.color = new Color(255/255f,229/255f, 51/255f);
                }
                else
                {
                    this.references.coinsText.color = appData.theme.notEnoughCoinsColor;
                }
            }
        }

        public void CloseClickedHandler()
        {
            appController.ClosePopup(PopupType.THEME);
            SoundManager.PlaySFX(References.instance.sounds.back, 1.0f);
        }

        public void ThemeChangedHandler()
        {
            Theme theme = appData.theme;

            references.background.sprite = theme.themeViewBackground;
            references.useButton.image.sprite = theme.themeButtonBackground;
            references.buyWithMoney.image.sprite = theme.themeButtonBackground;
            references.buyWithCoins.image.sprite = theme.themeButtonBackground;
            references.orText.color = theme.themeSelectionOrTextColor;

            Update();
        }

        public void ThemeUnlockedHandler()
        {
            Update();
        }

        public void CoinsChangedHandler()
        {
            Update();
        }

        public void BuyWithCoinsClickedHandler()
        {
            Theme theme = appController.GetThemeFrom(References.instance.themes, type);
            // Nothing happens without enough coins. Otherwise coins are deducted, the theme is
            // unlocked and selected, and the app is saved after all three changes.
            if (appController.HasCoins(theme.coinCost) == true)
            {
                appController.ReduceCoins(theme.coinCost);
                appController.UnlockTheme(type, false);
                appController.ChooseTheme(type);
                appController.SaveApp();
            }
        }

        public void BuyWithMoneyClickedHandler()
        {
            string id;
            // Only LIGHT and XMAS map to store product IDs; any other type logs a warning and
            // starts no purchase.
            if(type == ThemeType.LIGHT)
            {
                id = IapManager.LIGHT_THEME_ID;
            }
            else if(type == ThemeType.XMAS)
            {
                id = IapManager.XMAS_THEME_ID;
            }
            else
            {
                Debug.LogWarning("unexpected product id");
                return;
            }

            IapManager.instance.BuyProductID(id);
        }

        public void ThemeUseHandler()
        {
            // An unlocked theme is applied directly; a locked one closes the selection popup and
            // asks the controller to preview it.
            if (appController.IsThemeUnlocked(type) == true)
            {
                appController.ChooseTheme(type);
            }
            else
            {
                appController.ClosePopup(PopupType.THEME);
                appController.PeekIntoTheme(type);
            }
        }

        public void IapInitializedHandler()
        {
            Theme theme = appController.GetThemeFrom(References.instance.themes, type);
            // Store initialization refreshes only the money price label, not the rest of the row.
            references.moneyText.text = theme.moneyCost;
        }

        public void LanguageChangedHandler()
        {
            references.orText.text = LM.Get("K_THEME_OR");
        }
    }
}
