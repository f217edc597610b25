/*
 * Base for every popup here: subclasses store the controller and app data in Initialize, then
 * implement Open, Close and AdvanceTime.
 */
using UnityEngine;
using datas;

namespace views.ui
{
    public abstract class Popup
    {
        public PopupData popupData;
        public AppController appController;
        public AppData appData;

        public abstract void Close();
        public abstract void Initialize(AppController appController, AppData appData);
        public abstract void Open();
        public abstract void AdvanceTime(float dt);
    }
}
