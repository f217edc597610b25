/*
 * Shows a score number as a UI element: Create instantiates the floating score prefab and writes
 * the score text, and AdvanceTime maps the data's world position to canvas coordinates and applies
 * its scale every frame.
 */
using datas;
using references;
using UnityEngine;

namespace views {

    public class FloatingScoreView : View {

        public FloatingScoreData floatingScoreData;

        public FloatingScoreReferences references;

        public GameObject gameObject;

        public RectTransform rectTransform;

        public FloatingScoreView(FloatingScoreData floatingScoreData) {
            this.floatingScoreData = floatingScoreData;
        }

        public override void Create() {

			gameObject = GameObject.Instantiate(References.instance.floatingScorePrefab);

			references = gameObject.GetComponent<FloatingScoreReferences>();

            rectTransform = gameObject.GetComponent<RectTransform>();

            references.scoreText.text = floatingScoreData.score.ToString();

        }

        public override void Remove() {
            GameObject.Destroy(gameObject);
        }

        public override void AdvanceTime(float dt) {

            RectTransform rect = References.instance.canvas.GetComponent<RectTransform>();

            // Projects with Camera.main, not the cameras stored in References.
            Vector2 viewportPoint = Camera.main.WorldToViewportPoint(floatingScoreData.position);

            // Shifts viewport 0..1 into coordinates centred on the canvas: on an 800 by 600
            // canvas, viewport (0.75, 0.5) gives (200, 0).
            Vector2 pos = new Vector2((viewportPoint.x * rect.sizeDelta.x) - rect.sizeDelta.x * 0.5f, viewportPoint.y * rect.sizeDelta.y - rect.sizeDelta.y * 0.5f);

            rectTransform.localScale = Vector2.one * floatingScoreData.scale;

            rectTransform.anchoredPosition = pos;
        }
    }
}
