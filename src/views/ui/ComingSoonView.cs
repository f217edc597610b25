/*
 * Runs a popup showing a "coming soon" message. Initialize instantiates the prefab from
 * References, subscribes to the app's theme and language change events and applies both once, so
 * the background, text color and text follow app settings. Closing asks the app controller to
 * close the THEME popup and plays the back sound.
 */
using UnityEngine;

namespace views.ui {
    public class ComingSoonView
    {
        public ComingSoonReferences references;
        public GameObject view;
        public AppController appController;
        public datas.AppData appData;

        public ComingSoonView()
        {

        }

        public void Initialize(AppController appController, datas.AppData appData) {
            this.appController = appController;
            this.appData = appData;
            view = GameObject.Instantiate(global::references.References.instance.comingSoonPrefab);
            this.references = view.GetComponent<ComingSoonReferences>();

            appData.themeChangedEvent.AddListener(ThemeChangedHandler);
            appData.languageChangedEvent.AddListener(LanguageChangedHandler);
            
            ThemeChangedHandler();
            LanguageChangedHandler();
            
        }

        public void CloseClickedHandler() {
            appController.ClosePopup(datas.PopupType.THEME);
            SoundManager.PlaySFX(global::references.References.instance.sounds.back);

        }

        public void ThemeChangedHandler() {
            Theme theme = appData.theme;

            references.background.sprite = theme.themeViewBackground;
            references.comingSoonText.color = theme.themeSelectionOrTextColor;
        }

        public void LanguageChangedHandler() {
            references.comingSoonText.text = LM.Get("K_COMING_SOON");
        }


    }
}
