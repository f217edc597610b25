/*
 * Shows the end-of-game results and replays the finished game's best move on a separate,
 * display-only game rebuilt from a snapshot. Open builds that fake GameData, GameController and
 * GameView from appData.oldGameData and its bestMove. AdvanceTime then drives a quarter-second
 * open or close transition and a state machine that loops the replay: a pause, play until the
 * board settles, a short tail, then a restart. The share button runs the same replay once through
 * the RECORD states while Everyplay records, then restores the buttons and returns to looping.
 */
using System.Collections.Generic;
using UnityEngine;
using datas;
using controllers;
using references;
using UnityEngine.UI;

namespace views.ui
{
	public class EndScreen : GameScreen
	{
		/// <summary>
		/// Phase lengths in seconds, counted down with the dt passed to AdvanceTime. The RECORD
		/// phases give the recorded clip a longer lead-in and tail than the loop.
		/// </summary>
		public static float LOOP_START_DURATION = .75f;
		public static float LOOP_END_DURATION = .75f;

		public static float RECORD_START_DURATION = 1.25f;
		public static float RECORD_END_DURATION = 1.25f;

		public GameObject view;
		public EndScreenReferences references;

		/// <summary>
		/// Fresh events created in Initialize. Assigning them to the buttons' onClick replaces any
		/// listeners the buttons already had.
		/// </summary>
		public Button.ButtonClickedEvent tryAgainClickedEvent;
		public Button.ButtonClickedEvent backClickedEvent;
		public Button.ButtonClickedEvent shareClickedEvent;
		public Button.ButtonClickedEvent rewatchClickedEvent;
		public EndScreenState state;
		public GameData fakeGameData;
		public GameView fakeGameView;
		public GameController fakeGameController;
		public GameSnapData snapData;
		public float stateTimer;
		/// <summary>
		/// Animator trigger hashes, computed once in Initialize so triggers are set by id instead
		/// of by string.
		/// </summary>
		public int OPEN_STARTED;
		public int OPEN_COMPLETED;
		public int CLOSE_STARTED;
		public int CLOSE_COMPLETED;
		public bool isOpening;
		public bool isClosing;
		/// <summary>
		/// Shared countdown for the open and close transitions. Open and Close each reset it to
		/// 0.25 s.
		/// </summary>
		public float transitionTimer;
		public bool isActive;

		public override void Initialize( AppController appController, AppData appData )
		{
			this.appController = appController;
			this.appData = appData;

			tryAgainClickedEvent = new Button.ButtonClickedEvent();
			tryAgainClickedEvent.AddListener( TryAgainClickedHandler );
			backClickedEvent = new Button.ButtonClickedEvent();
			backClickedEvent.AddListener( BackButtonClickedHandler );
			shareClickedEvent = new Button.ButtonClickedEvent();
			shareClickedEvent.AddListener( ShareButtonClickedHandler );
			rewatchClickedEvent = new Button.ButtonClickedEvent();
			rewatchClickedEvent.AddListener( RewatchClickedHandler );

			view = References.instance.endScreen;
			references = view.GetComponent<EndScreenReferences>();
			view.SetActive( false );

			references.backButton.onClick = backClickedEvent;
			references.tryAgainButton.onClick = tryAgainClickedEvent;
			references.shareButton.onClick = shareClickedEvent;
			references.rewatchButton.onClick = rewatchClickedEvent;

			OPEN_STARTED = Animator.StringToHash( "OpenStarted" );
			OPEN_COMPLETED = Animator.StringToHash( "OpenCompleted" );
			CLOSE_STARTED = Animator.StringToHash( "CloseStarted" );
			CLOSE_COMPLETED = Animator.StringToHash( "CloseCompleted" );

			appData.themeChangedEvent.AddListener( ThemeChangedHandler );
			appData.languageChangedEvent.AddListener( LanguageChangedHandler );

			// Applied once now, since the listeners only handle later changes.
			ThemeChangedHandler();
			LanguageChangedHandler();
		}

		public override void Open()
		{
			view.SetActive( true );
			isOpening = true;
			isClosing = false;
			isActive = true;
			transitionTimer = .25f;
			references.animator.SetTrigger( OPEN_STARTED );

			references.scoreText.text = appData.oldGameData.score.ToString();
			references.highScoreText.text = appData.highScore.ToString();
			references.comboText.text = LM.Get( "K_END_COMBO" ).ToUpper() + " x" + appData.oldGameData.bestMove.combo.ToString( appData.cultureInfo );

			GameData gameData = appData.oldGameData;

			snapData = gameData.bestMove;

			fakeGameData = new GameData();
			fakeGameData.hidePieces = true;

			fakeGameController = new GameController();
			fakeGameView = new GameView();
			// The replay board copies the finished game's mode, size, difficulty, match count and
			// piece count so the snapshot fits it.
			fakeGameData.FirstTimeInitialize( gameData.gameMode, gameData.col, gameData.row, gameData.difficulty, gameData.matchesRequired, gameData.numPieces );
			fakeGameController.SetFakeController( true, false, true );
			fakeGameController.SetGame( appController, appData, fakeGameData );
			fakeGameController.SetGravity( Gravity.UP );
			fakeGameController.LoadSnap( snapData );
			fakeGameView.SetGame( appData, fakeGameData, fakeGameController );
			fakeGameView.Create();

			fakeGameView.isFake = true;
			fakeGameView.view.transform.localPosition = new Vector3( 0, 1600, 0 );
			fakeGameView.AdvanceTime( 0 );
			fakeGameView.AddBackground();

			state = EndScreenState.LOOP_START;
			stateTimer = LOOP_START_DURATION;

			// Loads the snapshot and drops the best move's piece before the first frame, so the
			// board shows the move's start during LOOP_START.
			Rewatch();

			// This must come after fakeGameController exists, because SetUIButtonsVisibility
			// writes to it.
			SetUIButtonsVisibility( true );

			// Ties count as a new high score: a score of 1200 with a high score of 1200 shows the
			// ribbon.
			if( appData.oldGameData.score >= appData.highScore )
				references.highScoreRibbon.SetActive( true );
			else
				references.highScoreRibbon.SetActive( false );
		}

		/// <summary>
		/// Close only starts the transition. The view stays active, and the fake game is removed
		/// once AdvanceTime has run the 0.25 s down.
		/// </summary>
		public override void Close()
		{
			isOpening = false;
			isClosing = true;
			transitionTimer = .25f;
			references.animator.SetTrigger( CLOSE_STARTED );
		}

		public override void AdvanceTime( float dt )
		{
			if( !isActive )
				return;

			// The transition timing and the replay state machine both run in the same frame while
			// opening, so the replay starts under the opening animation.
			if( isOpening )
			{
				transitionTimer -= dt;
				if( transitionTimer <= 0 )
				{
					isOpening = false;
					references.animator.SetTrigger( OPEN_COMPLETED );
				}
			}
			else if( isClosing )
			{
				transitionTimer -= dt;
				if( transitionTimer <= 0 )
				{
					isClosing = false;
					isActive = false;
					references.animator.SetTrigger( CLOSE_COMPLETED );
					if( fakeGameView != null )
					{
						fakeGameView.Remove();
						fakeGameView = null;
					}
					view.SetActive( false );
					// Returns so the state machine below does not tick the fake game that was just
					// removed.
					return;
				}
			}

			if( state == EndScreenState.LOOP_START )
			{
				stateTimer -= dt;
				if( stateTimer < 0 )
					state = EndScreenState.LOOP;
			}
			else if( state == EndScreenState.LOOP )
			{
				fakeGameController.AdvanceTime( dt );
				fakeGameView.AdvanceTime( dt );

				// The move counts as finished once the fake game's state is none of POSITIONING,
				// MATCHING or AFTER_REMOVE. The game keeps ticking through LOOP_END so its last
				// animations can play out.
				if( fakeGameData.state != GameState.POSITIONING && fakeGameData.state != GameState.MATCHING && fakeGameData.state != GameState.AFTER_REMOVE )
				{
					state = EndScreenState.LOOP_END;
					stateTimer = LOOP_END_DURATION;
				}
			}
			else if( state == EndScreenState.LOOP_END )
			{
				fakeGameController.AdvanceTime( dt );
				fakeGameView.AdvanceTime( dt );

				stateTimer -= dt;
				if( stateTimer < 0 )
				{
					// After 0.75 s of LOOP_END, the replay restarts from the snapshot.
					state = EndScreenState.LOOP_START;
					stateTimer = LOOP_START_DURATION;
					Rewatch();
				}
			}
			else if( state == EndScreenState.RECORD_START )
			{
				stateTimer -= dt;
				if( stateTimer < 0 )
					state = EndScreenState.RECORD;

				// Held at x0 through the lead-in, before the replay's multiplier is shown.
				references.comboMulText.text = "x0";
			}
			else if( state == EndScreenState.RECORD )
			{
				fakeGameController.AdvanceTime( dt );
				fakeGameView.AdvanceTime( dt );

				if( fakeGameData.state != GameState.POSITIONING && fakeGameData.state != GameState.MATCHING && fakeGameData.state != GameState.AFTER_REMOVE )
				{
					state = EndScreenState.RECORD_END;
					stateTimer = RECORD_END_DURATION;
				}

				// Shows the live multiplier rounded by Mathf.RoundToInt, which rounds halves to
				// even: 2.5 becomes x2 and 2.6 becomes x3.
				references.comboMulText.text = "x" + Mathf.RoundToInt( fakeGameData.multiplier ).ToString();
			}
			else if( state == EndScreenState.RECORD_END )
			{
				fakeGameController.AdvanceTime( dt );
				fakeGameView.AdvanceTime( dt );

				stateTimer -= dt;
				if( stateTimer < 0 )
				{
					// When the tail ends, the score and best combo are attached as metadata,
					// recording stops, the share dialog opens and the normal buttons come back.
					// The state then returns to looping.
					Dictionary<string, object> metaData = new Dictionary<string, object>();
					metaData[ "score" ] = appData.oldGameData.score.ToString();
					metaData[ "combo_mul" ] = "x" + appData.oldGameData.bestMove.combo.ToString();
					Everyplay.SetMetadata( metaData );
					Everyplay.StopRecording();
					Everyplay.ShowSharingModal();
					SetUIButtonsVisibility( true );

					state = EndScreenState.LOOP_START;
					stateTimer = LOOP_START_DURATION;
				}
			}
		}

		public void RewatchClickedHandler()
		{
			state = EndScreenState.LOOP_START;
			stateTimer = LOOP_START_DURATION;
			Rewatch();
		}

		/// <summary>
		/// Resets the fake game to the best move and plays it again. It clears particles from the
		/// previous run, reloads the snapshot, drops the stored piece at its recorded x, and passes
		/// that piece to RemovePiece. snapData.pieceIndex must index a piece present after
		/// LoadSnap. The two zero-time ticks sync the controller and view before the next frame.
		/// </summary>
		public void Rewatch()
		{
			fakeGameController.ClearParticles();
			fakeGameController.LoadSnap( snapData );
			fakeGameController.DropPieceFromBottomAtX( snapData.pieceLocation, fakeGameData.pieces[ snapData.pieceIndex ] );
			fakeGameController.RemovePiece( fakeGameData.pieces[ snapData.pieceIndex ] );
			fakeGameController.AdvanceTime( 0 );
			fakeGameView.AdvanceTime( 0 );
		}

		void TryAgainClickedHandler()
		{
			// Only the time-challenge and standard modes restart a game. For any other mode, only
			// the sound plays.
			if( appData.oldGameData.gameMode == GameMode.TIME_CHALLENGE )
				appController.StartTimeChallenge();
			else if( appData.oldGameData.gameMode == GameMode.STANDARD )
				appController.StartOrContinueStandardGame( .25f );
			
			SoundManager.PlaySFX( References.instance.sounds.play );
		}

		void BackButtonClickedHandler()
		{
			appController.ClearOldGame();
			appController.ChangeScreen( ScreenType.MAIN_MENU );
			SoundManager.PlaySFX( References.instance.sounds.back );
		}

		void ShareButtonClickedHandler()
		{
			// Starts the recorded run: the multiplier reads x0, the state machine enters the
			// RECORD lead-in, the replay restarts from the snapshot, and the recording layout
			// replaces the buttons.
			references.comboMulText.text = "x0";
			state = EndScreenState.RECORD_START;
			stateTimer = RECORD_START_DURATION;
			Rewatch();
			Everyplay.StartRecording();
			SetUIButtonsVisibility( false );
		}

		/// <summary>
		/// visible = true gives the normal results layout. false gives the recording layout, which
		/// swaps the buttons, combo and share text for the high score item and the combo multiplier
		/// and name, and shortens the background from 835 to 780 units. soundFake follows the same
		/// flag, so it is false while recording.
		/// </summary>
		public void SetUIButtonsVisibility( bool visible )
		{
			references.rewatchButton.gameObject.SetActive( visible );
			references.backButton.gameObject.SetActive( visible );
			references.tryAgainButton.gameObject.SetActive( visible );
			references.shareButton.gameObject.SetActive( visible );
			references.comboItem.gameObject.SetActive( visible );
			references.shareTextItem.gameObject.SetActive( visible );
			references.highscoreItem.gameObject.SetActive( !visible );
			references.comboMulText.gameObject.SetActive( !visible );
			references.comboNameText.gameObject.SetActive( !visible );

			if( visible )
				references.backgroundTransform.sizeDelta = new Vector2( references.backgroundTransform.sizeDelta.x, 835 );
			else
				references.backgroundTransform.sizeDelta = new Vector2( references.backgroundTransform.sizeDelta.x, 780 );

			fakeGameController.soundFake = visible;
		}

		public void ThemeChangedHandler()
		{
			Theme theme = appData.theme;
			references.tryAgainButton.image.sprite = theme.endScreenReplay;
			references.backButton.image.sprite = theme.endScreenHome;
			references.shareButton.image.sprite = theme.share;
			references.scoreIcon.sprite = theme.standardScoreIcon;
			references.allTimeIcon.sprite = theme.endScreenAllTimeIcon;
			references.scoreText.color = theme.scoreColor;
			references.highScoreText.color = theme.highScoreColor;
			references.comboText.color = theme.comboTextColor;
			references.comboMulText.color = theme.comboTextColor;
			references.comboNameText.color = theme.comboTextColor;
			references.scoreIcon.color = theme.scoreColor;
			references.background.color = theme.shareBgColor;
			references.logo.sprite = theme.logo;
		}

		public void LanguageChangedHandler()
		{
			// Guarded because Initialize calls this before any game has ended, when there may be
			// no old game or best move.
			if( appData.oldGameData != null && appData.oldGameData.bestMove != null )
				references.comboText.text = LM.Get( "K_END_COMBO" ).ToUpper( appData.cultureInfo ) + " x" + appData.oldGameData.bestMove.combo.ToString( appData.cultureInfo );

			references.shareText.text = LM.Get( "K_END_SHARE_BEST_MOVE" ).ToUpper( appData.cultureInfo );
			references.newHighScoreText.text = LM.Get( "K_NEW_HIGHSCORE" ).ToUpper( appData.cultureInfo );
		}
	}
}
