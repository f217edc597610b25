/*
 * Runs the theme selection popup. Initialize builds the list once: one ThemeView row per entry of
 * appData.allThemes, followed by a single coming-soon row. Each row then keeps itself current
 * through its own event listeners. Opening and closing use the same countdown timer and animation
 * curves as the pause popup, and only the popup frame here follows theme changes.
 */
using UnityEngine;
using references;
using UnityEngine.UI;
using datas;

namespace views.ui
{
    public class ThemeSelectionPopup : Popup
    {
        public static float TRANSITION_DURATION = 0.25f;
        public ThemeSelectionReferences references;
        public GameObject view;
        public bool isOpening;
        public bool isClosing;
        public float transitionTimer;

        public override void Initialize(AppController appController, AppData appData)
        {
            this.appController = appController;
            this.appData = appData;

            view = References.instance.themePopup;
            references = view.GetComponent<ThemeSelectionReferences>();

            references.closeButton.onClick.AddListener(CloseClickedHandler);
            references.cheatButton.onClick.AddListener(CheatClickedHandler);

            view.SetActive(false);
            appData.themeChangedEvent.AddListener(ThemeChangedHandler);

            // Rows are added in order, so the coming-soon row ends up last under the content
            // object; calling these again would add a second set of rows.
            AddThemes();
            AddComingSoon();

            ThemeChangedHandler();
        }

        public override void Open()
        {
            isClosing = false;
            isOpening = true;

            transitionTimer = TRANSITION_DURATION;

            // Opening pose: a hidden curtain and a zero-scale panel, which AdvanceTime grows
            // through the open curves.
            references.blackCurtainGroup.alpha = 0;
            references.backgroundGroup.alpha = 0;
            references.backgroundGroup.transform.localScale = Vector3.zero;

            view.SetActive(true);
        }

        public override void Close()
        {
            isOpening = false;
            isClosing = true;

            transitionTimer = TRANSITION_DURATION;

            // Close starts from the fully shown pose, even in the middle of an opening.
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
                // t = 1 - remaining/0.25, so 0.05 seconds left gives t = 0.8.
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
                    // Deactivated on the final tick, whose curve values are still written below.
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

        public void CloseClickedHandler()
        {
            appController.ClosePopup(PopupType.THEME);
            SoundManager.PlaySFX(References.instance.sounds.back, 0.5f);

        }

        public void ThemeChangedHandler()
        {
            Theme theme = appData.theme;
            references.closeButton.image.sprite = theme.closePopup;
            references.bgBot.sprite = theme.popupBgBot;
            references.bgTop.sprite = theme.popupBgTop;
            references.bgMid.color = theme.popupBgColor;
        }

        public void RestoreClickedHandler()
        {
            IapManager.instance.RestorePurchases();
        }

        public void AddThemes()
        {
            // The count is read once before the loop. Each ThemeView instantiates its own prefab
            // and subscribes to app events in Initialize.
            for (int i = 0, c = appData.allThemes.Count; i < c; i++)
            {
                ThemeView theme = new ThemeView(appData.allThemes[i]);
                theme.Initialize(appController, appData);
                // SetParent with worldPositionStays false keeps the prefab's local layout instead
                // of preserving its world position.
                theme.view.transform.SetParent(references.content.transform, false);
            }
        }
        public void AddComingSoon()
        {
            ComingSoonView c = new ComingSoonView();
            c.Initialize(appController, appData);
            c.view.transform.SetParent(references.content.transform, false);
        }

        public void CheatClickedHandler()
        {

        }
    }
}
