/*
 * Displays one piece as a set of BlockViews, one per non-null block in the piece data. The blocks
 * are placed under a parent transform that SetParent must supply before Create. Time, availability
 * and theme are forwarded to those blocks, and IsPointInsideView gives a hit test around the
 * piece's destination.
 */
using UnityEngine;
using datas;
using System.Collections.Generic;

namespace views {
    public class PieceView : View
    {
        public PieceData pieceData;
        public SpriteRenderer spriteRenderer;

        public Theme theme;

        public List<BlockView> blockViews;
        public Transform parent;
        
        public PieceView(PieceData pieceData)
        {
            this.pieceData = pieceData;
            blockViews = new List<BlockView>();
        }
        
        public void SetParent(Transform transform)
        {
            parent = transform;
        }
        
        public override void Create()
        {
            // Null entries in pieceData.blocks get no view. Each block view goes on the piece
            // sorting layer and is advanced by 0 so it takes its position at once.
            foreach (BlockData blockData in pieceData.blocks)
            {
                if(blockData == null)
                    continue;
                BlockView blockView = new BlockView(blockData);
                blockView.SetTheme(theme);
                blockView.Create();
                blockViews.Add(blockView);
                blockView.view.transform.name = "PieceBlock";
                blockView.view.transform.SetParent(parent, false);
                blockView.SetSortingLayer(LayerID.PIECE);
                blockView.AdvanceTime(0);
            }
            
        }
        
        public override void Remove()
        {
            foreach (BlockView blockView in blockViews)
            {
                blockView.Remove();
            }
        }
        
        public override void AdvanceTime(float dt)
        {   
            for (int i = 0, n = blockViews.Count; i < n; i++)
            {
                blockViews[i].AdvanceTime(dt);
            }

        }
        
        public bool IsPointInsideView(Vector2 point)
        {
            // The hit area is 15% larger than the piece on each axis and centered on destPosition;
            // a 3-by-1 piece with a cell step of 1 gives a 3.45 by 1.15 rectangle.
            Vector2 viewSize = GetPieceSize() * 1.15f;
            Vector2 center = pieceData.destPosition;
            Rect viewRect = new Rect(center - viewSize * 0.5f, viewSize);
            return viewRect.Contains(point);
        }
        
        public Vector2 GetPieceSize()
        {
            // Each dimension is the cell count times one cell size plus the spacing between cells.
            return new Vector2(pieceData.w * (Constants.GRID_SIZE + Constants.CELL_SPACE_BETWEEN),pieceData.h * (Constants.GRID_SIZE + Constants.CELL_SPACE_BETWEEN));
        }
        
        public void SetAvailable(bool available)
        {
            foreach (BlockView blockView in blockViews)
            {
                blockView.SetAvailable(available);
            }
            
        }

        public void SetTheme(Theme theme) {
            this.theme = theme;

            for (int i = blockViews.Count - 1; i >= 0; i--) {
                blockViews[i].SetTheme(theme);
            }
        }
    }    
}
