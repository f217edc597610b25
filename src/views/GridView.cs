/*
 * Builds and animates the board grid. Create makes one cell sprite and one hidden flash sprite for
 * each column/row slot, storing both at the index GetBlockID returns. AdvanceTime reads the game's
 * highlight and flash flags and its state timer each frame to swap sprites and set alphas. A theme
 * must be set before Create, since Create reads its sprites.
 */
using UnityEngine;
using datas;

namespace views {
    public class GridView  : View {

        bool isCreated;
        
        public GameData gameData;
        public GameObject view;
        public SpriteRenderer[] gridCells;
        public SpriteRenderer[] gridFlashs;
        public Theme theme;

        public GridView()
        {
        }
        
        public void SetGame(GameData gameData)
        {
            this.gameData = gameData;
        }
        public override void Create()
        {
            if (isCreated) return;
            
            if (gameData == null)
            {
                Debug.Log("Grid View can not be created since game data is not set.");
                return;
            }
            
            isCreated = true;
            view = new GameObject();
            view.name = "Grid";
            // Both arrays have col*row slots; GetBlockID must map each (x, y) to a distinct index
            // in that range, or a slot stays empty.
            gridCells = new SpriteRenderer[gameData.col * gameData.row];
            gridFlashs = new SpriteRenderer[gameData.col * gameData.row];
            

            for (int x = 0; x < gameData.col; x++)
            {
                for (int y = 0; y < gameData.row; y++)
                {
                    GameObject cell = new GameObject();
                    SpriteRenderer spriteRenderer = cell.AddComponent<SpriteRenderer>();
                    spriteRenderer.sprite = theme.gridSprite;
                    // Cells draw at sorting order 2 and flashes at 3, so a visible flash covers
                    // its cell.
                    spriteRenderer.sortingOrder = 2;
                    cell.transform.SetParent(view.transform);
                    cell.transform.localScale = Vector3.one;
                    // The world position is set while the grid root still sits at the origin, so
                    // it becomes the cell's offset inside the root when the root is later
                    // re-parented.
                    cell.transform.position = gameData.GetCellPosition(x, y);
                    gridCells[gameData.GetBlockID(x, y)] = spriteRenderer;

                    GameObject flash = new GameObject();
                    SpriteRenderer renderer = flash.AddComponent<SpriteRenderer>();
                    renderer.sprite = theme.flashChip;
                    renderer.sortingOrder = 3;
                    renderer.enabled = false;
                    // Parented with local coordinates kept, so the flash sits exactly on its cell.
                    flash.transform.SetParent(cell.transform, false);
                    gridFlashs[gameData.GetBlockID(x, y)] = renderer;

                }
            }
        }
        
        public override void Remove()
        {
            if (!isCreated) return;
            isCreated = false;
            // With gridCells cleared, SetTheme skips its sprite loop after removal.
            gridCells = null;
            GameObject.Destroy(view);
        }
        
        public override void AdvanceTime(float dt) {
            if (!isCreated) return;

            if (gameData.state == GameState.FALLING)
            {
                // Adjust highlight cell alpha
                float alpha = Mathf.Max(0, (gameData.stateTimer - 0.75f)/(Constants.FALLING_TIME - 0.75f));
                // Alpha is 0 until stateTimer passes 0.75 and reaches 1 at FALLING_TIME; with a
                // FALLING_TIME of 1.75, for example, a timer of 1.25 gives 0.5 / 1.0 = 0.5.
                Color color = new Color(1f, 1f, 1f, alpha);
                for (int i = 0, n = gridCells.Length; i < n; i++) {
                    gridCells[i].color = color;
                }
            }

            // The cell sprite is picked again every frame from cellHighlights, so a sprite set
            // elsewhere, including by SetTheme, lasts only until the next frame.
            for (int i = 0, n = gridCells.Length; i < n; i++) {
                if (gameData.cellHighlights[i]) {
                    gridCells[i].sprite = theme.gridHighlightSprite;
                } else {
                    gridCells[i].sprite = theme.gridSprite;
                }
            }
            
            if (gameData.state == GameState.ENDING) {
                for (int i = 0, n = gridCells.Length; i < n; i++) {
                
                    if (gameData.cellFlashes[i]) {
                        gridFlashs[i].enabled = true;
                        float alpha;
                        float maxAlpha = 1f;
                        float flashDuration = 0.25f;
                        // This is (ENDING_TIME - stateTimer) / ENDING_TIME: 0 when stateTimer
                        // equals ENDING_TIME and 1 when it is 0.
                        float remainingTime = (Constants.ENDING_TIME - gameData.stateTimer)/Constants.ENDING_TIME;
                
                        // There are three phases: 0 to 0.25 fades in, 0.25 to 0.5 fades out, and
                        // 0.6 to 0.85 fades in again. For example, 0.375 gives 1 - 0.125/0.25 =
                        // 0.5. Between 0.5 and 0.6 and after 0.85 the color keeps whatever the
                        // last frame set.
                        if (remainingTime >= 0 && remainingTime <= flashDuration) {
                            alpha = (remainingTime / flashDuration) * maxAlpha;
                            gridFlashs[i].color = new Color(1f, 1f, 1f, alpha);
                        } else if (remainingTime > flashDuration && remainingTime <= flashDuration * 2) {
                            alpha = (1f - ((remainingTime - flashDuration) / flashDuration)) * maxAlpha;
                            gridFlashs[i].color = new Color(1f, 1f, 1f, alpha);
                        } else if (remainingTime > (flashDuration * 2) + 0.1f && remainingTime <= (flashDuration * 3) + 0.1f) {
                            alpha = ((remainingTime - ((flashDuration * 2) + 0.1f))/flashDuration) * maxAlpha;
                            gridFlashs[i].color = new Color(1f, 1f, 1f, alpha);
                        }
                    } else {
                        gridFlashs[i].enabled = false;
                    }
                }
            } else if (gameData.state == GameState.FALLING) {
                for (int i = 0, n = gridCells.Length; i < n; i++) {
                
                    if (gameData.cellFlashes[i]) {
                        gridFlashs[i].enabled = true;
                        // Flashes fade like the cells, but the fade starts at a timer of 1 instead
                        // of 0.75.
                        float alpha = Mathf.Max(0, (gameData.stateTimer - 1f) / (Constants.FALLING_TIME - 1f));
                        gridFlashs[i].color = new Color(1f, 1f, 1f, alpha);
                    } else {
                        gridFlashs[i].enabled = false;
                    }
                }
            }
            
        }

        public void SetTheme(Theme theme) {
            this.theme = theme;

            // Before Create or after Remove, only the theme is stored, for Create to use.
            if (gridCells == null) return;
            for (int i = 0, n = gridCells.Length; i < n; i++) {
                gridCells[i].sprite = theme.gridSprite;
                gridFlashs[i].sprite = theme.flashChip;
            }
        }
    }
}
