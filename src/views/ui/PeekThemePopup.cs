/*
 * Shows a full-screen preview overlay with no transition: Open and Close simply toggle the view.
 * Tapping the background closes it and has the controller return to the theme used before. Only
 * the ribbon color follows theme changes.
 */
using UnityEngine;
using references;

namespace views.ui
{
    public class PeekThemePopup : Popup
    {
        public PeekThemeReferences references;

        public GameObject view;
        public override void Initialize(AppController appController, datas.AppData appData)
        {
            this.appController = appController;
            this.appData = appData;

            view = References.instance.peekThemePopup;
            references = view.GetComponent<PeekThemeReferences>();

            references.background.onClick.AddListener(BackgroundClickedHandler);

            view.SetActive(false);
            appData.themeChangedEvent.AddListener(ThemeChangedHandler);
            ThemeChangedHandler();
        }

        public override void Open()
        {
            view.SetActive(true);
        }

        public override void Close()
        {
            view.SetActive(false);
        }

        public override void AdvanceTime(float dt)
        {
        }

        public void ThemeChangedHandler()
        {
            Theme theme = appData.theme;
            references.ribbon.color = theme.ribbonColor;
        }

        public void BackgroundClickedHandler()
        {
            // The popup is closed first, then the controller restores the earlier theme.
            appController.ClosePopup(datas.PopupType.PEEK_THEME);
            appController.ReturnToOldTheme();
        }

    }
}
