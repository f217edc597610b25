/*
 * Inspector-set links for an editor screen: title, back, play, save and clear buttons, a board
 * grid, and outer and inner color lists, each paired with a ToggleGroup. Two more grids, p1Group
 * and p2Group, follow. The board and each of those grids has its own width and height Slider, with
 * a Text beside each slider.
 */
using UnityEngine;
using UnityEngine.UI;

namespace references
{
    ////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// EditorScreenReferences
    public class EditorScreenReferences : MonoBehaviour
    {

        public Text titleText;

        public Button backButton;
        public Button playButton;
        public Button saveButton;
        public Button clearButton;

        public GridLayoutGroup boardGroup;
        public VerticalLayoutGroup colorsGroup;
        /// <summary>
        /// A ToggleGroup keeps at most one of its toggles on, so one outer color is chosen at a
        /// time.
        /// </summary>
        public ToggleGroup colorsToggleGroup;

        public VerticalLayoutGroup innerColorsGroup;
        public ToggleGroup innerColorsToggleGroup;

        public GridLayoutGroup p1Group;
        public GridLayoutGroup p2Group;

        /// <summary>
        /// Space only adds gaps in the inspector and has no effect at runtime.
        /// </summary>
        [Space(10)]
        public Slider widthSlider;
        public Text widthText;
        public Slider heightSlider;
        public Text heightText;

        [Space(10)]
        public Slider p1WidthSlider;
        public Text p1WidthText;
        public Slider p1HeightSlider;
        public Text p1HeightText;

        [Space(10)]
        public Slider p2WidthSlider;
        public Text p2WidthText;
        public Slider p2HeightSlider;
        public Text p2HeightText;


        [Space(20)]
        public GameObject blockPrefab;
        public GameObject colorSelector;

    }

    ////////////////////////////////////////////////////////////////////////////////////////////////////////


}
