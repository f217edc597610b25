/*
 * Shows a purchase-in-progress overlay with a loading icon. Open and Close toggle the view
 * together with an isOpen flag, and AdvanceTime turns the icon only while that flag is set.
 */
using UnityEngine;
using references;

namespace views.ui
{
    public class PurchasePopup : Popup
    {
        public PurchaseReferences references;
        public GameObject view;
        public bool isOpen;

        public override void Initialize(AppController appController, datas.AppData appData)
        {
            this.appController = appController;
            this.appData = appData;
            this.view = References.instance.purchasePopup;
            this.references = view.GetComponent<PurchaseReferences>();
            this.view.SetActive(false);
            appData.themeChangedEvent.AddListener(ThemeChangedHandler);
            ThemeChangedHandler();
        }

        public override void Open()
        {
            isOpen = true;
            this.view.SetActive(true);
        }

        public override void Close()
        {
            isOpen = false;
            this.view.SetActive(false);
        }

        public override void AdvanceTime(float dt)
        {
            if(isOpen == true)
            {
                // The spinner steps by call count, not by dt: every third AdvanceTime call adds 30
                // degrees, so 36 calls make one full turn whatever the frame rate.
                rotationCounter++;
                if(rotationCounter >= 3)
                {
                    rotation += 30;
                    rotationCounter = 0;
                    this.references.loadingIcon.transform.localRotation = Quaternion.Euler(0, 0, rotation);
                } 
            }
        }

        public int rotationCounter;
        public float rotation;
        public void ThemeChangedHandler()
        {

        }
    }
}
