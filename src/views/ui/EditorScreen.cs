/*
 * Runs a level editor screen where the user sizes a board and two piece grids with sliders, picks
 * an outer and an inner brush color from two rows of toggles, and paints cells by clicking them.
 * SizeChangedHandler is the shared worker that grows, shrinks and rewires any of the three grids.
 * The slider handlers and Open each feed it the matching list, layout group, labels and click
 * callback. Painted cells exist only as colors on EditorBlockView instances. ConvertToGameData
 * turns them into a GameData for a test game or JSON logging, and LoadGameData pushes a GameData
 * back into the sliders and cells.
 */
using System.Collections.Generic;
using UnityEngine;
using datas;
using references;
using Newtonsoft.Json;
using UnityEngine.UI;

namespace views.ui
{
	public class EditorScreen : GameScreen
	{
		public GameData gameData;
		public bool isActive;
		/// <summary>
		/// Current brush colors. NONE means no swatch in that row is on. The color toggles set
		/// them, and the three click handlers read them.
		/// </summary>
		public BlockColor outerColor;
		public BlockColor innerColor;

		public GameObject view;
		public EditorScreenReferences references;

		/// <summary>
		/// Board cells in row-major order: index i is column i % width and row i / width, using the
		/// width slider's value. ConvertToGameData expects at least width × height entries, which
		/// SizeChangedHandler restores after each slider change.
		/// </summary>
		public List<EditorBlockView> blockViews;
		public List<EditorBlockView> p1Blocks;
		public List<EditorBlockView> p2Blocks;

		/// <summary>
		/// Swatch order. AddColors creates toggle i for colors[i] in both rows, and the color
		/// handlers map a toggle index back through this array.
		/// </summary>
		BlockColor[] colors = new BlockColor[]
		{
			BlockColor.A,
			BlockColor.B,
			BlockColor.C,
			BlockColor.D,
			BlockColor.E,
		};

		public override void Initialize( AppController appController, AppData appData )
		{
			this.appController = appController;
			this.appData = appData;

			view = LEReferences.instance.editorScreen;
			view.SetActive( false );

			references = view.GetComponent<EditorScreenReferences>();

			references.backButton.onClick.AddListener( BackButtonClickedHandler );

			references.widthSlider.onValueChanged.AddListener( BoardSliderChangedHandler );
			references.heightSlider.onValueChanged.AddListener( BoardSliderChangedHandler );

			references.playButton.onClick.AddListener( PlayClickedHandler );
			references.clearButton.onClick.AddListener( ClearClickedHandler );
			references.saveButton.onClick.AddListener( SaveClickedHandler );

			// Both size sliders of a piece share one handler, which rereads both slider values, so
			// the float argument goes unused.
			references.p1WidthSlider.onValueChanged.AddListener( PieceSlider1ChangedHandler );
			references.p1HeightSlider.onValueChanged.AddListener( PieceSlider1ChangedHandler );

			references.p2WidthSlider.onValueChanged.AddListener( PieceSlider2ChangedHandler );
			references.p2HeightSlider.onValueChanged.AddListener( PieceSlider2ChangedHandler );

			outerColor = BlockColor.NONE;
			innerColor = BlockColor.NONE;

			appData.themeChangedEvent.AddListener( ThemeChangedHandler );

			blockViews = new List<EditorBlockView>();
			p1Blocks = new List<EditorBlockView>();
			p2Blocks = new List<EditorBlockView>();
			// Applies the current theme once now. The listener only covers later theme changes.
			ThemeChangedHandler();
			AddColors();

			view.SetActive( false );
		}

		public override void Open()
		{
			isActive = true;
			view.SetActive( true );
			// Brings each grid in line with its sliders every time the screen opens. Initialize
			// creates no cells, so the first Open is what builds them.
			SizeChangedHandler( (int)references.widthSlider.value, (int)references.heightSlider.value, blockViews, references.boardGroup, references.widthText, references.heightText, BoardClickedHandler );
			SizeChangedHandler( (int)references.p1WidthSlider.value, (int)references.p1HeightSlider.value, p1Blocks, references.p1Group, references.p1WidthText, references.p1HeightText, Piece1ClickedHandler );
			SizeChangedHandler( (int)references.p2WidthSlider.value, (int)references.p2HeightSlider.value, p2Blocks, references.p2Group, references.p2WidthText, references.p2HeightText, Piece2ClickedHandler );
		}

		public override void Close()
		{
			isActive = false;
			view.SetActive( false );
		}

		public override void AdvanceTime( float dt )
		{
			if( !isActive )
				return;
		}

		void BackButtonClickedHandler()
		{
			appController.ChangeScreen( ScreenType.MAIN_MENU );
			SoundManager.PlaySFX( References.instance.sounds.back );
		}

		public void ThemeChangedHandler()
		{
			Theme theme = appData.theme;
			references.backButton.image.sprite = theme.home;
		}

		public delegate void ClickDelegate( int index );

		/// <summary>
		/// Makes views hold exactly w × h cells, then rebinds them. Surplus cells are removed from
		/// the end, so shrinking 4×3 to 3×3 drops cells 9 to 11 along with their colors, and new
		/// cells start as NONE/NONE. Surviving cells keep their colors but reflow to the new width:
		/// after 3×3 becomes 4×3, cell 3 moves from the start of row 1 to the end of row 0.
		/// </summary>
		public void SizeChangedHandler( int w, int h, List<EditorBlockView> views, GridLayoutGroup group, Text widthText, Text heightText, ClickDelegate del )
		{
			int total = w * h;
			while( views.Count > total )
			{
				views[ views.Count - 1 ].Remove();
				views.Remove( views[ views.Count - 1 ] );
			}

			while( views.Count < total )
			{
				EditorBlockView view = new EditorBlockView( this.appData.theme, BlockColor.NONE, BlockColor.NONE, references.blockPrefab );
				view.Create();
				view.view.transform.SetParent( group.transform );
				views.Add( view );
			}

			widthText.text = w.ToString();
			heightText.text = h.ToString();

			// A fixed column count makes the grid wrap every w cells, which matches the row-major
			// indexing used on save and load.
			group.constraintCount = w;

			int blocks = w * h;
			for( int i = 0; i < blocks; i++ )
			{
				EditorBlockView view = views[ i ];
				// Copies the loop variable so each click lambda keeps its own index.
				int index = i;
				// This runs on every resize. Without this clear, each cell would gain one more
				// listener per resize and fire its callback several times per click.
				view.button.onClick.RemoveAllListeners();
				view.button.onClick.AddListener( () => { del( index ); } );
				// Keeps the on-screen order equal to the list order after cells are added or
				// removed.
				view.view.transform.SetSiblingIndex( index );
			}
		}

		public void BoardSliderChangedHandler( float value )
		{
			int width = (int)references.widthSlider.value;
			int height = (int)references.heightSlider.value;
			SizeChangedHandler( width, height, blockViews, references.boardGroup, references.widthText, references.heightText, BoardClickedHandler );
		}

		public void PieceSlider1ChangedHandler( float val )
		{
			int width = (int)references.p1WidthSlider.value;
			int height = (int)references.p1HeightSlider.value;
			SizeChangedHandler( width, height, p1Blocks, references.p1Group, references.p1WidthText, references.p1HeightText, Piece1ClickedHandler );
		}

		public void PieceSlider2ChangedHandler( float val )
		{
			int width = (int)references.p2WidthSlider.value;
			int height = (int)references.p2HeightSlider.value;
			SizeChangedHandler( width, height, p2Blocks, references.p2Group, references.p2WidthText, references.p2HeightText, Piece2ClickedHandler );
		}

		public void BoardClickedHandler( int index )
		{
			// When only an inner color is picked, the cell keeps its outer color and takes the new
			// inner one. Any other pick sets both colors, so clicking with neither picked resets
			// the cell to NONE/NONE.
			if( innerColor != BlockColor.NONE && outerColor == BlockColor.NONE )
				blockViews[ index ].SetColors( blockViews[ index ].outer, innerColor );
			else
				blockViews[ index ].SetColors( outerColor, innerColor );
		}

		public void Piece1ClickedHandler( int index )
		{
			if( innerColor != BlockColor.NONE && outerColor == BlockColor.NONE )
				p1Blocks[ index ].SetColors( p1Blocks[ index ].outer, innerColor );
			else
				p1Blocks[ index ].SetColors( outerColor, innerColor );
		}

		public void Piece2ClickedHandler( int index )
		{
			if( innerColor != BlockColor.NONE && outerColor == BlockColor.NONE )
				p2Blocks[ index ].SetColors( p2Blocks[ index ].outer, innerColor );
			else
				p2Blocks[ index ].SetColors( outerColor, innerColor );
		}

		public void AddColors()
		{
			for( int i = 0; i < colors.Length; i++ )
			{
				BlockColor color = colors[ i ];
				int index = i;
				// Each color gets two toggles, one per row, and each row uses its own toggle
				// group, so outer and inner colors are picked independently.
				GameObject go = Object.Instantiate( references.colorSelector );
				Toggle toggle = go.GetComponent<Toggle>();
				toggle.group = references.colorsToggleGroup;

				toggle.image.color = appData.theme.GetBlockColor( color );

				toggle.onValueChanged.AddListener( ( val ) => { OuterColorChanged( index, val ); } );
				go.transform.SetParent( references.colorsGroup.transform );

				go = Object.Instantiate( references.colorSelector );
				toggle = go.GetComponent<Toggle>();
				toggle.group = references.innerColorsToggleGroup;

				toggle.image.color = appData.theme.GetBlockColor( color );

				toggle.onValueChanged.AddListener( ( val ) => { InnerColorChanged( index, val ); } );
				go.transform.SetParent( references.innerColorsGroup.transform );
			}
		}

		public void OuterColorChanged( int index, bool value )
		{
			// A toggle turning on sets the brush. A toggle turning off resets it to NONE only when
			// the group reports nothing on, so moving from one swatch to another leaves the new
			// pick in place.
			if( value )
				outerColor = colors[ index ];
			else if( !references.colorsToggleGroup.AnyTogglesOn() )
				outerColor = BlockColor.NONE;
		}

		public void InnerColorChanged( int index, bool value )
		{
			if( value )
				innerColor = colors[ index ];
			else if( !references.innerColorsToggleGroup.AnyTogglesOn() )
				innerColor = BlockColor.NONE;
		}

		public void PlayClickedHandler()
		{
			GameData gameData = ConvertToGameData();
			gameData.isTest = true;
			gameData.customGame = true;
			appController.StartTestGame( gameData );
		}

		/// <summary>
		/// Builds a GameData from the sliders and painted cells. A cell counts only if it has an
		/// outer color, so an inner color alone is dropped. Board cell i maps to x = i % width and
		/// y = i / width; for example, width 4 and i = 6 give (2, 1). Unpainted cells stay null in
		/// gameData.blocks.
		/// </summary>
		public GameData ConvertToGameData()
		{
			int width = (int)references.widthSlider.value;
			int height = (int)references.heightSlider.value;
			GameData gameData = new GameData();
			gameData.FirstTimeInitialize( GameMode.STANDARD, width, height, 0, 3, 2 );

			int size = width * height;
			for( int i = 0; i < size; i++ )
			{
				int x = i % width;
				int y = i / width;
				EditorBlockView view = blockViews[ i ];
				if( view.outer == BlockColor.NONE )
					continue;

				gameData.blocks[ i ] = new BlockData();
				gameData.blocks[ i ].FirstTimeInitialize( x, y, view.outer, view.inner );
			}

			width = (int)references.p1WidthSlider.value;
			height = (int)references.p1HeightSlider.value;

			PieceData p1 = new PieceData();
			p1.FirstTimeInitialize( width, height, PieceType.NONE );
			// Tracks whether any cell of the piece was painted. An empty piece is left out of the
			// pieces list.
			bool hasOne = false;
			size = width * height;
			for( int i = 0; i < size; i++ )
			{
				int x = i % width;
				int y = i / width;
				EditorBlockView view = p1Blocks[ i ];
				if( view.outer == BlockColor.NONE )
					continue;

				hasOne = true;

				p1.blocks[ i ] = new BlockData();
				p1.blocks[ i ].FirstTimeInitialize( x, y, view.outer, view.inner );
			}

			p1.containerId = 0;

			// Pieces are appended only when non-empty. If piece 1 is empty and piece 2 is not,
			// piece 2 lands at index 0 while keeping containerId 1.
			if( hasOne )
				gameData.pieces.Add( p1 );

			width = (int)references.p2WidthSlider.value;
			height = (int)references.p2HeightSlider.value;

			PieceData p2 = new PieceData();
			p2.FirstTimeInitialize( width, height, PieceType.NONE );

			hasOne = false;
			size = width * height;
			for( int i = 0; i < size; i++ )
			{
				int x = i % width;
				int y = i / width;
				EditorBlockView view = p2Blocks[ i ];
				if( view.outer == BlockColor.NONE )
					continue;

				hasOne = true;
				p2.blocks[ i ] = new BlockData();
				p2.blocks[ i ].FirstTimeInitialize( x, y, view.outer, view.inner );
			}
			p2.containerId = 1;

			if( hasOne )
				gameData.pieces.Add( p2 );

			return gameData;
		}

		public void LoadGameData( GameData gameData )
		{
			// Setting a slider value can raise its change event and resize the grid. The explicit
			// SizeChangedHandler call below also covers the case where the value was already equal
			// and no event fired.
			this.references.widthSlider.value = gameData.col;
			this.references.heightSlider.value = gameData.row;
			SizeChangedHandler( (int)this.references.widthSlider.value, (int)this.references.heightSlider.value, blockViews, references.boardGroup, references.widthText, references.heightText, BoardClickedHandler );

			int size = gameData.blocks.Length;
			for( int i = 0; i < size; i++ )
			{
				// Null entries are skipped, so cells that are empty in the data keep whatever
				// colors they had before loading.
				if( gameData.blocks[ i ] == null )
					continue;

				blockViews[ i ].SetColors( gameData.blocks[ i ].blockColor, gameData.blocks[ i ].blockInside );
			}

			// pieces[0] always loads into the first piece grid and pieces[1] into the second,
			// whatever their containerId.
			if( gameData.pieces.Count > 0 )
			{
				references.p1WidthSlider.value = gameData.pieces[ 0 ].w;
				references.p1HeightSlider.value = gameData.pieces[ 0 ].h;
				SizeChangedHandler( (int)this.references.p1WidthSlider.value, (int)this.references.p1HeightSlider.value, p1Blocks, references.p1Group, references.p1WidthText, references.p1HeightText, Piece1ClickedHandler );

				size = gameData.pieces[ 0 ].blocks.Length;
				for( int i = 0; i < size; i++ )
				{
					if( gameData.pieces[ 0 ].blocks[ i ] == null )
						continue;

					p1Blocks[ i ].SetColors( gameData.pieces[ 0 ].blocks[ i ].blockColor, gameData.pieces[ 0 ].blocks[ i ].blockInside );
				}
			}

			if( gameData.pieces.Count > 1 )
			{
				references.p2WidthSlider.value = gameData.pieces[ 1 ].w;
				references.p2HeightSlider.value = gameData.pieces[ 1 ].h;
				SizeChangedHandler( (int)this.references.p2WidthSlider.value, (int)this.references.p2HeightSlider.value, p2Blocks, references.p2Group, references.p2WidthText, references.p2HeightText, Piece2ClickedHandler );

				size = gameData.pieces[ 1 ].blocks.Length;
				for( int i = 0; i < size; i++ )
				{
					if( gameData.pieces[ 1 ].blocks[ i ] == null )
						continue;

					p2Blocks[ i ].SetColors( gameData.pieces[ 1 ].blocks[ i ].blockColor, gameData.pieces[ 1 ].blocks[ i ].blockInside );
				}
			}
		}

		/// <summary>
		/// Resets only cell colors. Grid sizes and the selected brush colors stay as they are.
		/// </summary>
		public void ClearClickedHandler()
		{
			for( int i = 0; i < blockViews.Count; i++ )
				blockViews[ i ].SetColors( BlockColor.NONE, BlockColor.NONE );

			for( int i = 0; i < p1Blocks.Count; i++ )
				p1Blocks[ i ].SetColors( BlockColor.NONE, BlockColor.NONE );

			for( int i = 0; i < p2Blocks.Count; i++ )
				p2Blocks[ i ].SetColors( BlockColor.NONE, BlockColor.NONE );
		}

		public void SaveClickedHandler()
		{
			GameData gameData = ConvertToGameData();
			// The level is only serialized with Json.NET and written to the Unity log. Nothing is
			// stored by this method.
			string json = JsonConvert.SerializeObject( gameData );
			Debug.Log( json );
		}
	}
}
