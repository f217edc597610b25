using System;
using System.Collections.Generic;
using System.Linq;
using datas;
using views.ui;
using Xunit;

public class StandardGameTests : Game
{
	/// <summary>
	/// Null once the game has been left, which Settle and PlayWhile check for.
	/// </summary>
	GameData game => data.currentGameData;

	void StartStandardGame()
	{
		Start();
		PlayTutorials();
		Run("click playButton\nframes 90");
	}

	// Drags the piece from its holder so that its left column lands on col.
	void Drop(PieceData piece, int col)
	{
		// Holder 0 is at x 270, holder 1 at x 810. The target centre is shifted half a cell per
		// extra column: a 3-wide piece at col 2 goes to 180 + 180 + 90 = 450.
		Run("drag " + (piece.containerId == 0 ? 270 : 810) + " 320 " + (180 + 90 * col + 45 * (piece.w - 1)) + " 700");
	}

	// Runs frames until the game waits for a move, ends, or is left.
	void Settle()
	{
		// This is capped at 600 frames, so a stuck game fails an assert instead of hanging.
		for (int i = 0; i < 600 && game != null && game.state != GameState.WAITING && game.state != GameState.ENDING; i++) Run("frames 1");
	}

	bool Fits(PieceData piece, int col)
	{
		// The piece must lie within the width, and each of its blocks needs an empty cell at the
		// same row.
		return col + piece.w <= game.col && piece.blocks.All(b => b == null || game.GetBlock(b.x + col, b.y) == null);
	}

	List<(PieceData piece, int col)> Moves(bool fitting = true)
	{
		// Every column where the piece fits in width is tried. With fitting false it lists the
		// refused drops.
		return game.pieces.SelectMany(p => Enumerable.Range(0, game.col - p.w + 1).Where(c => Fits(p, c) == fitting).Select(c => (p, c))).ToList();
	}

	BlockColor?[,] Board()
	{
		BlockColor?[,] cells = new BlockColor?[game.col, game.row];
		foreach (BlockData b in game.blocks.Where(b => b != null)) cells[b.x, b.y] = b.blockColor;
		return cells;
	}

	// The board after the piece dropped at col has risen and, when clear, its islands of three or more have cleared.
	BlockColor?[,] AfterDrop(PieceData piece, int col, bool clear = false)
	{
		BlockColor?[,] cells = Board();
		foreach (BlockData b in piece.blocks.Where(b => b != null)) cells[b.x + col, b.y] = b.blockColor;
		while (true)
		{
			for (int x = 0; x < game.col; x++)
			{
				// Reads each column from the top row down and packs its blocks against the top in
				// the same order.
				List<BlockColor?> column = Enumerable.Range(0, game.row).Select(y => cells[x, game.row - 1 - y]).Where(c => c != null).ToList();
				for (int y = 0; y < game.row; y++) cells[x, game.row - 1 - y] = y < column.Count ? column[y] : null;
			}
			// Without clear, the loop ends after one packing. With clear, each pass is one combo
			// step, and it repeats until no island of three is left.
			List<(int x, int y)> cleared = clear ? Islands(cells).Where(i => i.Count >= 3).SelectMany(i => i).ToList() : new List<(int x, int y)>();
			if (cleared.Count == 0) return cells;
			foreach ((int x, int y) in cleared) cells[x, y] = null;
		}
	}

	// The islands of one colour on the cells; rainbow blocks join any colour.
	static List<HashSet<(int x, int y)>> Islands(BlockColor?[,] cells)
	{
		List<HashSet<(int x, int y)>> islands = new List<HashSet<(int x, int y)>>();
		for (int x = 0; x < cells.GetLength(0); x++)
			for (int y = 0; y < cells.GetLength(1); y++)
			{
				// A rainbow never starts an island, so a group made only of rainbows forms none. A
				// rainbow joins each island beside it and can be in several.
				if (cells[x, y] == null || cells[x, y] == BlockColor.RAINBOW || islands.Any(i => i.Contains((x, y)))) continue;
				HashSet<(int x, int y)> island = new HashSet<(int x, int y)>();
				Stack<(int x, int y)> todo = new Stack<(int x, int y)>();
				todo.Push((x, y));
				while (todo.Count > 0)
				{
					(int cx, int cy) = todo.Pop();
					if (cx < 0 || cy < 0 || cx >= cells.GetLength(0) || cy >= cells.GetLength(1) || island.Contains((cx, cy))) continue;
					// Cells are compared with the colour of the starting cell, not with the
					// neighbour they were reached from.
					if (cells[cx, cy] != cells[x, y] && cells[cx, cy] != BlockColor.RAINBOW) continue;
					island.Add((cx, cy));
					todo.Push((cx + 1, cy)); todo.Push((cx - 1, cy)); todo.Push((cx, cy + 1)); todo.Push((cx, cy - 1));
				}
				islands.Add(island);
			}
		return islands;
	}

	static int LargestIsland(BlockColor?[,] cells)
	{
		// An empty board has no islands and gives 0.
		return Islands(cells).Select(i => i.Count).DefaultIfEmpty(0).Max();
	}

	// While the condition holds, drops the piece that leaves the fewest blocks (or, to fill the board, that makes the smallest island).
	void PlayWhile(Func<bool> condition, bool fill = false, Action afterMove = null)
	{
		while (game != null && game.state == GameState.WAITING && condition())
		{
			// Fill picks the drop whose largest island is smallest, so the board fills without
			// clearing. The other mode picks the drop that leaves the fewest blocks. Ties go to
			// the first move listed.
			var (piece, col) = fill
				? Moves().OrderBy(m => LargestIsland(AfterDrop(m.piece, m.col))).First()
				: Moves().OrderBy(m => AfterDrop(m.piece, m.col, true).Cast<BlockColor?>().Count(c => c != null)).First();
			Drop(piece, col);
			Settle();
			afterMove?.Invoke();
		}
	}

	string Snapshot(GameData g)
	{
		// Board, pieces and score as one string, so two states can be compared with a single
		// Equal.
		return g.score + ":" + string.Join(" ", g.blocks.Where(b => b != null).Select(b => b.x + "," + b.y + "," + b.blockColor + "," + b.blockInside))
			+ " | " + string.Join(" ", g.pieces.Select(p => p.containerId + ":" + p.pieceType + ":" + string.Join(",", p.blocks.Where(b => b != null).Select(b => b.blockColor))));
	}

	[Fact]
	public void PlayStartsAGameWhosePiecesRiseFromBelowClearInCombosAndEarnCoins()
	{
		StartStandardGame();
		Assert.Equal(ScreenType.GAME_HUD, data.currentScreen);
		Assert.Same(data.activeGameData, game);
		Assert.Equal(GameMode.STANDARD, game.gameMode);
		Assert.Equal((9, 9, 0), (game.col, game.row, game.GetNumBlocks()));
		Assert.Equal(new[] { 0, 1 }, game.pieces.Select(p => p.containerId).OrderBy(i => i));
		Assert.Equal("0", TextOf("scoreText"));
		int coins = data.coins;

		// The first piece rises from below to the top rows of the columns it was dropped onto.
		PieceData first = game.GetPieceWithContainerID(0);
		Drop(first, 0);
		Assert.DoesNotContain(first, game.pieces);
		for (int x = 0; x < first.w; x++)
		{
			int inColumn = Enumerable.Range(0, first.h).Count(y => first.GetBlock(x, y) != null);
			// Column x holds exactly inColumn blocks, all in its top rows.
			Assert.All(Enumerable.Range(0, game.row), y => Assert.Equal(y >= game.row - inColumn, game.GetBlock(x, y) != null));
		}

		// Then drops that clear: islands of three or more clear, the score grows by their points times the combo multiplier,
		// inner blocks appear where doubled blocks cleared, and the blocks rise to the top of their columns again.
		BlockData removed = null;
		int innerBlocks = 0, combos = 0;
		game.blockRemovedEvent.AddListener(b => removed = b);
		game.blockAddedEvent.AddListener(b =>
		{
			if (b.state != BlockState.APPEARING) return;
			// An appearing block takes the place of the last removed block and shows its inner
			// colour, with nothing inside.
			Assert.Equal((removed.x, removed.y, removed.blockInside, BlockColor.NONE), (b.x, b.y, b.blockColor, b.blockInside));
			innerBlocks++;
		});
		Settle();
		int score = game.score;
		// Play stops only once the score reaches a coin, a combo has happened and an inner block
		// has appeared.
		PlayWhile(() => game.score < data.scoreAmountToEarnCoin || combos == 0 || innerBlocks == 0, false, () =>
		{
			Assert.True(LargestIsland(Board()) < 3);
			// The points of the round count once for each step of the multiplier: 30 points at x2
			// add 60.
			Assert.Equal(score + game.pointsEarnedLastRound * (int)game.multiplier, game.score);
			// Taking index i + col as the next row, a block is always followed by another, so no
			// column has a gap.
			Assert.All(Enumerable.Range(0, game.col * (game.row - 1)), i => Assert.True(game.blocks[i] == null || game.blocks[i + game.col] != null));
			score = game.score;
			if (game.multiplier >= 2) combos++;
		});
		Assert.Equal(GameState.WAITING, game.state);

		// The HUD counts the score up, and each scoreAmountToEarnCoin points earn a coin.
		Assert.NotEqual(game.score.ToString(), TextOf("scoreText"));
		Run("frames 300");
		Assert.Equal(game.score.ToString(), TextOf("scoreText"));
		// Coins come from whole multiples: if scoreAmountToEarnCoin were 100, 250 points would
		// earn 2.
		Assert.Equal(coins + game.score / data.scoreAmountToEarnCoin, data.coins);
		Assert.Equal(data.coins.ToString(), TextOf("coinText"));
	}

	[Fact]
	public void WhenNoPieceFitsTheGameEndsAndTheEndScreenShowsAndReplaysTheBestMove()
	{
		StartStandardGame();
		PlayWhile(() => game.score < 500);

		// A drop onto columns where the piece does not fit is refused and the piece returns to its holder.
		PlayWhile(() => Moves(false).Count == 0, true);
		var (piece, col) = Moves(false).First();
		string before = Snapshot(game);
		Drop(piece, col);
		Assert.Equal(before, Snapshot(game));
		// A refused piece is sent back to where it started.
		Assert.Equal(piece.startPosition, piece.destPosition);

		// When no piece fits anywhere, the empty cells flash, the blocks fall and the end screen opens.
		GameData first = game;
		// This ends when the state leaves WAITING, because no move is left.
		PlayWhile(() => true, true);
		Assert.Equal(GameState.ENDING, first.state);
		Assert.Empty(Moves());
		Run("frames 1");
		// Each cell flashes only if it is empty.
		Assert.All(Enumerable.Range(0, first.blocks.Length), i => Assert.Equal(first.blocks[i] == null, main.appView.gameView.gridView.gridFlashs[i].enabled));
		for (int i = 0; i < 600 && first.state == GameState.ENDING; i++) Run("frames 1");
		Assert.Equal(GameState.FALLING, first.state);
		Assert.All(first.blocks.Where(b => b != null), b => Assert.Equal(BlockState.FALLING_DOWN, b.state));
		for (int i = 0; i < 600 && data.currentScreen == ScreenType.GAME_HUD; i++) Run("frames 1");
		Run("frames 30");
		EndScreen end = main.appView.endScreen;
		Assert.Equal(ScreenType.END_SCREEN, data.currentScreen);
		Assert.Same(first, data.oldGameData);
		// This is the first game, so its score becomes the high score.
		Assert.Equal(first.score, data.highScore);
		Assert.Equal(first.score.ToString(), TextOf("scoreText"));
		Assert.Equal(first.score.ToString(), TextOf("highScoreText"));
		Assert.Equal("BEST COMBO x" + first.bestMove.combo, TextOf("comboText"));
		Assert.True(end.references.highScoreRibbon.activeSelf);

		// The best move is replayed, again on Rewatch; Share records it and shows the sharing view.
		for (int i = 0; i < 600 && end.state != EndScreenState.LOOP_END; i++) Run("frames 1");
		Assert.Equal((first.bestMove.scoreEarned, first.bestMove.combo), (end.fakeGameData.score, (int)end.fakeGameData.multiplier));
		Run("click rewatchButton");
		// Rewatch starts the replay again from multiplier 0.
		Assert.Equal((EndScreenState.LOOP_START, 0f), (end.state, end.fakeGameData.multiplier));
		for (int i = 0; i < 600 && end.state != EndScreenState.LOOP_END; i++) Run("frames 1");
		Assert.Equal(first.bestMove.combo, (int)end.fakeGameData.multiplier);
		int shown = Everyplay.sharingModalShown;
		Run("click shareButton");
		Assert.True(Everyplay.isRecording);
		Assert.False(end.references.shareButton.gameObject.activeSelf);
		for (int i = 0; i < 600 && Everyplay.isRecording; i++) Run("frames 1");
		Assert.Equal(shown + 1, Everyplay.sharingModalShown);
		Assert.Equal(first.score.ToString(), Everyplay.metadata["score"]);
		Assert.Equal("x" + first.bestMove.combo, Everyplay.metadata["combo_mul"]);
		Assert.True(end.references.shareButton.gameObject.activeSelf);

		// Try again starts a new game; ended with a lower score, it gets no ribbon; Home returns to the main menu.
		Run("click tryAgainButton\nframes 60");
		Assert.Equal((ScreenType.GAME_HUD, 0, 0), (data.currentScreen, game.score, game.GetNumBlocks()));
		PlayWhile(() => game.score == 0);
		// The game has scored, so Restart ends it and leads to the end screen.
		Run("click pauseButton\nframes 20\nclick restartButton\nframes 300");
		Assert.Equal(ScreenType.END_SCREEN, data.currentScreen);
		Assert.True(data.oldGameData.score < first.score);
		Assert.Equal(first.score.ToString(), TextOf("highScoreText"));
		Assert.False(end.references.highScoreRibbon.activeSelf);
		Run("click backButton\nframes 30");
		Assert.Equal(ScreenType.MAIN_MENU, data.currentScreen);
		Assert.Equal(first.score.ToString(), TextOf("defaultHighscoreText"));
	}

	[Fact]
	public void ALeftGameContinuesWithItsBoardAndScoreAlsoAfterARestart()
	{
		StartStandardGame();
		PlayWhile(() => game.score == 0);
		GameData left = game;
		string snapshot = Snapshot(left);

		Run("click pauseButton\nframes 20\nclick homeButton\nframes 30");
		Assert.Equal(ScreenType.MAIN_MENU, data.currentScreen);
		Run("click playButton\nframes 120");
		Assert.Equal(ScreenType.GAME_HUD, data.currentScreen);
		Assert.Same(left, game);
		Assert.Equal(snapshot, Snapshot(game));
		Assert.Equal(left.score.ToString(), TextOf("scoreText"));

		// Escape also leaves the game without ending it.
		Run("key Escape\nframes 30");
		Assert.Equal(ScreenType.MAIN_MENU, data.currentScreen);
		Run("click playButton\nframes 120");
		Assert.Equal(snapshot, Snapshot(game));

		Run("key Escape\nframes 30");
		// A new start reloads the left game from the saved data.
		Start();
		Assert.Equal(ScreenType.MAIN_MENU, data.currentScreen);
		Run("click playButton\nframes 120");
		Assert.Equal(ScreenType.GAME_HUD, data.currentScreen);
		Assert.Equal(snapshot, Snapshot(game));
		Assert.Equal(left.score.ToString(), TextOf("scoreText"));
	}
}
