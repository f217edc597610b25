/*
 * Renders one game from a GameData model. Create builds the grid, the particle layer, the piece
 * holders and, in tutorials, a hand, all under one root object. It then mirrors the model by
 * subscribing to its block, piece and floating-score added/removed events and replaying the blocks
 * and pieces already present. AdvanceTime forwards each frame to every child view, sets piece
 * availability and, unless isFake, slides the root in from x 1000 or to the left depending on game
 * state. SetGame must run before Create, and Remove unsubscribes and tears the children down.
 */
using UnityEngine;
using datas;
using controllers;
using references;
using UnityEngine.Events;
using System.Collections.Generic;
namespace views {
    public class GameView  : View {
        public GameData gameData;
        
        public GridView gridView;
        
        public GameObject view;
        public GameObject background;
        public GameObject hand;
        public SpriteRenderer backgroundRenderer;

        public ParticleViewManager pvm;
        
        public List<BlockView> blockViews;
        public List<PieceView> pieceViews;
        public List<FloatingScoreView> floatingScoreViews;
        public List<PieceHolderView> pieceHolderViews;
        
        public GameController gameController;

        Vector2 startScreenPosition;
        /// <summary>
        /// Guards Create and Remove so each does its work only once per create/remove cycle.
        /// </summary>
        bool isCreated;
        public PieceView selectedPieceView;
        public float dropY;
        public float grabY;

        public AppData appData;

        /// <summary>
        /// When true, AdvanceTime leaves the root where it is and never touches the tutorial hand.
        /// </summary>
        public bool isFake;

        /// <summary>
        /// Only the grid view object and the child view lists exist after construction; every
        /// GameObject is built later in Create.
        /// </summary>
        public GameView()
        {


            gridView = new GridView();
            blockViews = new List<BlockView>();
            pieceViews = new List<PieceView>();
            floatingScoreViews = new List<FloatingScoreView>();
            pieceHolderViews = new List<PieceHolderView>();
        }
        public override void Create()
        {
            // A second call does nothing; a missing gameData logs a warning and leaves isCreated
            // false, so Create can be tried again after SetGame.
            if (isCreated) return;
            if (gameData == null) {

                Debug.LogWarning("Game View can not be created since game data is not set.");
                return;
            }

            isCreated = true;
            
            var originalTheme = appData.theme;
            
            dropY = Constants.PIECE_DROP_Y;
            
            grabY = Constants.PIECE_GRAB_Y;
            
            // The root starts 1000 units right of the origin; while the state is ACTIVE,
            // AdvanceTime moves it to the origin at 4000 units per second, which takes 0.25 s.
            view = new GameObject();
            view.name = "GameView";
            view.transform.localPosition = new Vector3(1000, 0, 0);
            
            // Grid Create reads the game's dimensions and the theme's sprites, so both are set
            // first; its root is attached with worldPositionStays false to keep its local layout.
            gridView.SetGame(gameData);
            gridView.SetTheme(appData.theme);
            gridView.Create();
            gridView.view.transform.SetParent(view.transform, false);

            // revert theme to loaded status. Not displayed board.
            gridView.SetTheme(originalTheme);

            // The particle manager renders the game's particle data, including particles already
            // active, under the same root.
            pvm = new ParticleViewManager();
            pvm.SetData(gameData.particleManagerData);
            pvm.Create();
            pvm.view.transform.SetParent(view.transform, false);
            
            // Listeners are attached before the replay below, so every block and piece view comes
            // from the same listener path, whether it existed at Create time or is added later.
            gameData.blockAddedEvent.AddListener(BlockAddedListener);
            gameData.blockRemovedEvent.AddListener(BlockRemovedListener);
            
            gameData.pieceAddedEvent.AddListener(PieceAddedListener);
            gameData.pieceRemovedEvent.AddListener(PieceRemovedListener);
            
            gameData.floatingScoreAddedEvent.AddListener(FloatingScoreAddedListener);
            gameData.floatingScoreRemovedEvent.AddListener(FloatingScoreRemovedListener);

            // The block collection may hold null entries, which get no view.
            foreach (var block in gameData.blocks) {
                if(block != null) BlockAddedListener(block);
            }
            
            // Each piece goes through PieceAddedListener, which creates nothing while
            // gameData.hidePieces is set.
            foreach (var piece in gameData.pieces)
            {
                PieceAddedListener(piece);
            }
            
            // One holder per piece slot: pieceHolderPositions needs at least numPieces entries,
            // and holder i sits at position i.
            for (int i = 0; i < gameData.numPieces; i++)
            {
                var pieceHolderView = new PieceHolderView(gameData.pieceHolderPositions[i], gameData.pieceHolderSize);
                pieceHolderView.SetTheme(appData.theme);
                pieceHolderView.SetGame(gameData);
                pieceHolderView.Create();
                pieceHolderView.view.transform.SetParent(view.transform, false);
                
                pieceHolderViews.Add(pieceHolderView);
            }

            // Add Hand to first Piece Holder View.
            if (gameData.isTutorial)
            {
                // The hand exists only in tutorial games, starts over holder 0 and starts hidden
                // when hideHand is set.
                hand = GameObject.Instantiate(References.instance.handPrefab);
                hand.transform.SetParent(view.transform, false);
                hand.transform.localPosition = gameData.pieceHolderPositions[0];
                hand.SetActive(!gameData.hideHand);
            }

            // Subscribing last means a theme change only arrives once all child views exist.
            appData.themeChangedEvent.AddListener(ThemeChangedHandler);
        }

        /// <summary>
        /// Stores the models and controller; Create needs both gameData and appData from here.
        /// </summary>
        public void SetGame(AppData appData, GameData gameData, GameController gameController)
        {
            this.appData = appData;
            this.gameData = gameData;
            this.gameController = gameController;
        }
        public override void Remove()
        {
            // Runs only after a successful Create and clears isCreated, so a second call does
            // nothing.
            if (!isCreated) return;
            isCreated = false;
            
            gridView.Remove();
            if(background != null)
            {
                backgroundRenderer = null;
                GameObject.Destroy(background);
                background = null;
            }
            
            // Destroying the root in Unity also destroys every object parented under it; the
            // Remove calls below still run each child view's own cleanup.
            GameObject.Destroy(view);
            
            for (int i = 0; i < pieceViews.Count; i++) {
                pieceViews[i].Remove();
            }

            for (int i = 0; i < blockViews.Count; i++) {
                blockViews[i].Remove();
            }

            for (int i = 0; i < pieceHolderViews.Count; i++) {
                pieceHolderViews[i].Remove();
            }
            
            pvm.Remove();  
            
            pieceViews.Clear();
            blockViews.Clear();
            pieceHolderViews.Clear();
            
            // Unsubscribing goes through gameData, so it has to happen before gameData is cleared
            // below.
            gameData.blockAddedEvent.RemoveListener(BlockAddedListener);
            gameData.blockRemovedEvent.RemoveListener(BlockRemovedListener);
            
            gameData.pieceAddedEvent.RemoveListener(PieceAddedListener);
            gameData.pieceRemovedEvent.RemoveListener(PieceRemovedListener);
            
            gameData.floatingScoreAddedEvent.RemoveListener(FloatingScoreAddedListener);
            gameData.floatingScoreRemovedEvent.RemoveListener(FloatingScoreRemovedListener);
            
            // With gameData null, AdvanceTime returns immediately from now on.
            gameData = null;
            
            selectedPieceView = null;
            
            appData.themeChangedEvent.RemoveListener(ThemeChangedHandler);
            
        }
        public override void AdvanceTime(float dt) {
            if (gameData == null) return;
            
            gridView.AdvanceTime(dt);
            pvm.AdvanceTime(dt);

            for (int i = 0, n = blockViews.Count; i < n; i++) {
                blockViews[i].AdvanceTime(dt);
            }
            
            for (int i = 0, n = pieceViews.Count; i < n; i++)
            {
                // Only the piece in gameData.selectedPiece reflects gameData.pieceAvailable; every
                // other piece is set back to available each frame.
                if(gameData.selectedPiece == pieceViews[i].pieceData) {
                    pieceViews[i].SetAvailable(gameData.pieceAvailable);
                } else {
                    pieceViews[i].SetAvailable(true);
                }
                pieceViews[i].AdvanceTime(dt);
            }

            for (int i = 0, n = pieceHolderViews.Count; i < n; i++)
            {
                pieceHolderViews[i].AdvanceTime(dt);
            }

            if(!isFake) {
                if (gameData.isTutorial) {
                    // The hand hides while a piece is selected or hideHand is set. Otherwise it
                    // sits over the holder of the first piece's containerId, so gameData.pieces
                    // must not be empty here.
                    if (gameData.selectedPiece != null || gameData.hideHand) {
                        hand.SetActive(false);
                    } else {
                        hand.SetActive(true);
                        hand.transform.localPosition = gameData.pieceHolderPositions[gameData.pieces[0].containerId];
                    }
                    if (gameData.state == GameState.ACTIVE) {
                        // MoveTowards moves at most dt*4000 units a frame without overshooting: at
                        // 60 fps that is about 66.7 units, so the 1000-unit start offset closes in
                        // 15 frames.
                        Vector3 destPosition = Vector3.MoveTowards(view.transform.localPosition, Vector3.zero, dt * 4000);
                        view.transform.localPosition = destPosition;
                    } else if (gameData.state == GameState.ENDING) {
                        Vector3 destPosition = view.transform.localPosition;
                        // In a tutorial, ENDING slides the root left by 4000 units per second with
                        // no stopping point.
                        destPosition.x -= dt * 4000;
                        view.transform.localPosition = destPosition;
                    } else {
                        view.transform.localPosition = Vector3.zero;
                    }
                } else if (gameData.state == GameState.ACTIVE){
                    Vector3 destPosition = Vector3.MoveTowards(view.transform.localPosition, Vector3.zero, dt * 4000);
                    view.transform.localPosition = destPosition;
                } else {
                    view.transform.localPosition = Vector3.zero;
                }
            }
        }
        
        private void FloatingScoreAddedListener(FloatingScoreData floatingScoreData)
        {
            // Floating scores are UI objects. They are parented to the canvas from References
            // rather than to the game root, and set as last sibling so they draw above the
            // canvas's other children.
            FloatingScoreView floatingScoreView = new FloatingScoreView(floatingScoreData);
            floatingScoreView.Create();
            floatingScoreViews.Add(floatingScoreView);
            floatingScoreView.gameObject.transform.SetParent(References.instance.canvas.GetComponent<RectTransform>(), false);
            floatingScoreView.rectTransform.SetAsLastSibling();
        }

        private void FloatingScoreRemovedListener(FloatingScoreData floatingScoreData)
        {
            // The view is found by reference to its data, removes itself, and is then dropped from
            // the list.
            FloatingScoreView floatingScoreView = GetFloatingScoreView(floatingScoreData);
            floatingScoreView.Remove();
            floatingScoreViews.Remove(floatingScoreView);
        }

        FloatingScoreView GetFloatingScoreView(FloatingScoreData floatingScoreData) {
            foreach (var floatingScoreView in floatingScoreViews)
            {
                if (floatingScoreView.floatingScoreData == floatingScoreData) return floatingScoreView;
            }

            return null;
        }
        
        
        /// <summary>
        /// Builds a themed block view under the game root, both for blockAddedEvent and for blocks
        /// that already exist during Create.
        /// </summary>
        public void BlockAddedListener(BlockData blockData)
        {
            BlockView blockView = new BlockView(blockData);
            blockView.SetTheme(appData.theme);
            blockView.Create();
            
            blockViews.Add(blockView);
            
            blockView.view.transform.SetParent(view.transform, false);
        }
        
        public void BlockRemovedListener(BlockData blockData)
        {
            BlockView blockView = GetBlockView(blockData);
            
            blockView.Remove();
            blockViews.Remove(blockView);
        }

        /// <summary>
        /// Linear search by reference equality; returns null when no view wraps the given data.
        /// </summary>
        BlockView GetBlockView(BlockData blockData) {
            foreach (var blockView in blockViews)
            {
                if (blockView.blockData == blockData) return blockView;
            }
            return null;
        }


        private void PieceAddedListener(PieceData pieceData) {
            // While hidePieces is set no piece views are made, and PieceRemovedListener likewise
            // ignores removals.
            if(gameData.hidePieces) return;
            
            var pieceView = new PieceView(pieceData);
            // The parent must be set before Create, because PieceView.Create attaches each of its
            // block views to it.
            pieceView.SetParent(view.transform);

            pieceView.SetTheme(appData.theme);
            
            pieceView.Create();
            
            pieceViews.Add(pieceView);
        }

        private void PieceRemovedListener(PieceData pieceData) {
            if(gameData.hidePieces) return;

            var pieceView = GetPieceView(pieceData);

            // A piece with no view, for example one added while pieces were hidden, is ignored.
            if (pieceView == null)
            {
                return;
            }
            
            pieceView.Remove();
            pieceViews.Remove(pieceView);

        }

        private PieceView GetPieceView(PieceData pieceData) {
            for (int i = 0, n = pieceViews.Count; i < n; i++) {
                if (pieceViews[i].pieceData == pieceData) return pieceViews[i];
            }

            return null;
        }

        /// <summary>
        /// Returns the first piece view whose data has the given containerId, or null when none
        /// matches.
        /// </summary>
        public PieceView GetPieceWithContainer(int id) {
            for (int i = 0, n = pieceViews.Count; i < n; i++) {
                if (pieceViews[i].pieceData.containerId == id) {
                    return pieceViews[i];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Reapplies appData.theme to every block, piece and holder view, to the grid, and to the
        /// background only if AddBackground has created it.
        /// </summary>
        public void ThemeChangedHandler() {
            var theme = appData.theme;
            for (int i = blockViews.Count - 1; i >= 0; i--) {
                blockViews[i].SetTheme(theme);
            }
            for (int i = pieceViews.Count - 1; i >= 0; i--) {
                pieceViews[i].SetTheme(theme);
            }
            for (int i = pieceHolderViews.Count - 1; i >= 0; i--) {
                pieceHolderViews[i].SetTheme(theme);
            }
            
            if (backgroundRenderer != null) backgroundRenderer.sprite = theme.gameBackground;
            
            gridView.SetTheme(theme);
        }

        public void AddBackground()
        {
            // Creates the background at most once; Create must have run, because it is parented to
            // view.
            if (background != null) return;
            
            background = new GameObject();
            backgroundRenderer = background.AddComponent<SpriteRenderer>();
            backgroundRenderer.sprite = appData.theme.gameBackground;
            background.transform.SetParent(view.transform, false);
            // The sprite is stretched 160 times horizontally and kept at normal height.
            background.transform.localScale = new Vector3(160f, 1f, 1f);

        }
    }
    
}
