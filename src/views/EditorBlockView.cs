/*
 * Shows a block as a button in the editor UI: Create instantiates the given prefab, takes its
 * Button and Image plus the Image on its first child, and tints both from the theme by outer and
 * inner block colour. SetColors stores new colours and retints, and only works after Create has
 * found the images.
 */
using datas;
using UnityEngine;
using UnityEngine.UI;

namespace views {

    public class EditorBlockView : View {

        // managed
        public GameObject view;

        public Button button;

        public Image outerImage;

        public Image innerImage;

        public BlockColor outer;

        public BlockColor inner;

        public GameObject prefab;

        public Theme theme;

        public EditorBlockView(Theme theme, BlockColor outer, BlockColor inner, GameObject prefab) {
            this.theme = theme;
            this.outer = outer;
            this.inner = inner;
            this.prefab = prefab;
        }

        public override void Create() {
            view = GameObject.Instantiate(prefab);

            button = view.GetComponent<Button>();

            outerImage = view.GetComponent<Image>();

            // Expects the prefab's first child to carry the inner Image.
            innerImage = view.transform.GetChild(0).GetComponent<Image>();

            SetColors(outer, inner);

        }

        public override void Remove() {
            GameObject.Destroy(view);
        }

        /// <summary>
        /// Nothing here animates, so frame updates do nothing.
        /// </summary>
        public override void AdvanceTime(float dt) {

        }

        public void SetColors(BlockColor outer, BlockColor inner) {
            this.outer = outer;
            this.inner = inner;

            outerImage.color = theme.GetBlockColor(outer);
            innerImage.color = theme.GetBlockColor(inner);
        }

    }

}
