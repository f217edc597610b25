/*
 * Draws the area for one piece slot: a spawn-area sprite at a fixed local position, re-themed on
 * demand. During the FALLING state it fades in using the same timer formula as the grid cells.
 * SetTheme must be called before Create, since Create reads theme.spawnArea.
 */
using datas;
using UnityEngine;
namespace views {
    public class PieceHolderView : View
    {
        public SpriteRenderer spriteRenderer;
        public GameObject view;
        public Vector2 position;
        public Vector2 size;
        public PieceHolderState state;
        public Theme theme;
        public GameData gameData;
        
        public PieceHolderView(Vector2 position, Vector2 size)
        {
            this.position = position;
            this.size = size;
        }
        
        public void SetGame(GameData gameData)
        {
            this.gameData = gameData;
        }
        
        public void SetTheme(Theme theme)
        {
            this.theme = theme;
            // Before Create, only the theme is stored.
            if(spriteRenderer == null)
                return;
            spriteRenderer.sprite = theme.spawnArea;
        }
        public override void Create()
        {
            view = new GameObject();
            view.transform.name = "PieceHolder";
            spriteRenderer = view.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = theme.spawnArea;
            spriteRenderer.sortingOrder = 2;
            view.transform.localPosition = position;
        }
        
        public override void Remove()
        {
            GameObject.Destroy(view);
        }
        
        public override void AdvanceTime(float dt)
        {
            if (gameData.state == GameState.FALLING)
            {
                // Adjust highlight cell alpha
                float alpha = Mathf.Max(0, (gameData.stateTimer - 0.75f)/(Constants.FALLING_TIME - 0.75f));
                // Alpha is 0 until stateTimer passes 0.75 and reaches 1 at FALLING_TIME; other
                // states leave the color unchanged.
                Color color = new Color(1f, 1f, 1f, alpha);
                spriteRenderer.color = color;
            }
        }
        
        public void SetState(PieceHolderState state)
        {
            this.state = state;
        }

    }
    
    // State
    public enum PieceHolderState
    {
        IDLE,
        SELECTED
    }
}
