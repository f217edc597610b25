/*
 * Drives the remove-ads offer popup. It opens and closes with the same timer-and-curve animation
 * as the other popups, and it keeps its colors and texts in step with theme and language events.
 * The store price label is filled when the store reports it has initialized and again on every
 * Open. Buying hands off to the purchasing popup and the store manager.
 */
using UnityEngine;
using datas;
using references;
using UnityEngine.UI;

namespace views.ui
{
    public class RemoveAdsPopup : Popup
    {
        public static float TRANSITION_DURATION = 0.25f;
        public RemoveAdsReferences references;
        public GameObject view;
        public bool isOpening;
        public bool isClosing;
        public float transitionTimer;

        public override void Initialize(AppController appController, AppData appData)
        {
            this.appController = appController;
            this.appData = appData;

            view = References.instance.removeAdsPopup;
            references = view.GetComponent<RemoveAdsReferences>();

            // Hidden before any handlers are wired; the two calls below apply the current theme
            // and language immediately.
            view.SetActive(false);

            references.closeButton.onClick.AddListener(CloseClickedHandler);
            references.buyNowButton.onClick.AddListener(BuyNowClickedHandler);

            appData.themeChangedEvent.AddListener(ThemeChangedHandler);
            appData.languageChangedEvent.AddListener(LanguageChangedHandler);
            ThemeChangedHandler();
            LanguageChangedHandler();

            // The price label is refreshed whenever the store finishes initializing, which may
            // happen after this popup is built.
            IapManager.instance.initializedEvent.AddListener( IapInitializedHandler);
        }

        public override void Open()
        {
            isClosing = false;
            isOpening = true;

            transitionTimer = TRANSITION_DURATION;

            // Zero alpha and scale form the opening pose, so the first visible frame does not show
            // the popup at full size.
            references.blackCurtainGroup.alpha = 0;
            references.backgroundGroup.alpha = 0;
            references.backgroundGroup.transform.localScale = Vector3.zero;

            view.SetActive(true);
            // Rereads the price on each open, so a value loaded since Initialize is shown.
            IapInitializedHandler();
        }

        public override void Close()
        {
            isOpening = false;
            isClosing = true;

            transitionTimer = TRANSITION_DURATION;

            // Closing restarts from the fully shown pose even if an opening was still running.
            references.blackCurtainGroup.alpha = 1;
            references.backgroundGroup.alpha = 1;
            references.backgroundGroup.transform.localScale = Vector3.one;
        }

        public override void AdvanceTime(float dt)
        {
            if (isOpening == true)
            {
                transitionTimer -= dt;
                if (transitionTimer <= 0)
                {
                    isOpening = false;
                }
                // Progress runs from 0 to 1 as the timer drops from 0.25: a timer of 0.125 gives t
                // = 0.5, and an overshooting last tick gives t just above 1.
                float t = 1 - (transitionTimer / TRANSITION_DURATION);

                float scale = References.instance.popupOpenBGScaleCurve.Evaluate(t);
                float alpha = References.instance.popupOpenBGAlphaCurve.Evaluate(t);
                float alphaBG = References.instance.popupOpenCurtainAlphaCurve.Evaluate(t);

                references.blackCurtainGroup.alpha = alphaBG;
                references.backgroundGroup.alpha = alpha;
                references.backgroundGroup.transform.localScale = new Vector3(scale, scale, 1);
            }
            else if (isClosing == true)
            {

                transitionTimer -= dt;
                if (transitionTimer <= 0)
                {
                    isClosing = false;
                    // Hidden on the tick the timer runs out, though that tick's curve values are
                    // still applied.
                    view.SetActive(false);
                }
                float t = 1 - (transitionTimer / TRANSITION_DURATION);

                float scale = References.instance.popupCloseBGScaleCurve.Evaluate(t);
                float alpha = References.instance.popupCloseAlphaCurve.Evaluate(t);

                references.blackCurtainGroup.alpha = alpha;
                references.backgroundGroup.alpha = alpha;
                references.backgroundGroup.transform.localScale = new Vector3(scale, scale, 1);
            }
        }

        public void ThemeChangedHandler()
        {
            Theme theme = appData.theme;
            references.closeButton.image.sprite = theme.closePopup;
            references.bgBot.sprite = theme.popupBgBot;
            references.bgTop.sprite = theme.popupBgTop;
            references.bgMid.color = theme.popupBgColor;
            references.title.color = theme.removeAdsTitleColor;
            references.description.color = theme.removeAdsDescriptionColor;
            references.buyNowButton.image.sprite = theme.buyNowSprite;
            references.cost.color = theme.removeAdCostColor;
        }

        public void CloseClickedHandler()
        {
            appController.ClosePopup(PopupType.REMOVE_ADS);
            SoundManager.PlaySFX(References.instance.sounds.back, 0.5f);
        }

        public void BuyNowClickedHandler()
        {
            // The purchasing overlay is opened before this popup closes, then the remove-ads
            // purchase is started.
            appController.OpenPopup(PopupType.PURCHASING);
            appController.ClosePopup(PopupType.REMOVE_ADS);
            IapManager.instance.BuyProductID(IapManager.REMOVE_AD_ID);
        }

        public void IapInitializedHandler()
        {
            references.cost.text = IapManager.prices[IapManager.REMOVE_AD_ID];
        }

        public void LanguageChangedHandler()
        {
            // Each localized string is upper-cased with the app's culture, so casing follows the
            // selected language.
            references.title.text = LM.Get("K_REMOVE_ADS_TITLE").ToUpper(appData.cultureInfo);
            references.description.text = LM.Get("K_REMOVE_ADS_DESCRIPTION").ToUpper(appData.cultureInfo) ;
            references.buyNowText.text = LM.Get("K_REMOVE_ADS_BUY").ToUpper(appData.cultureInfo);
        }
    }
}
