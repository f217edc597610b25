/*
 * Runs a block puzzle board frame by frame. SetGame prepares a GameData, and AdvanceTime is then
 * called each frame to read mouse input, animate blocks and held pieces, and step a state machine
 * through STARTING, POSITIONING, MATCHING, AFTER_REMOVE, WAITING, ENDING, FALLING and ENDED using
 * ChangeState. A dropped piece's blocks are written into the flat gameData.blocks grid and
 * ApplyGravity packs them toward one side. MarkTheMatches then flood-fills same-colour islands and
 * RemoveMarkedMatches clears them, and this repeats until no match remains. A second controller,
 * marked fake and working on its own copied GameData, replays candidate moves through
 * StabilizeGame to score them for the best-move record and for PlayMoveAutomatically. Game state
 * lives in gameData; the controller keeps its references, the fake simulator and the islands from
 * the last marking pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using datas;
using references;
using UnityEngine.EventSystems;

namespace controllers
{

    /// <summary>
    /// Derives from Controller and overrides its AdvanceTime. One instance drives the visible game.
    /// Another is created on first use and configured with SetFakeController; it replays candidate
    /// moves on a copied GameData without input, sound or saving.
    /// </summary>
    public class GameController : Controller
    {

        /// <summary>
        /// Source of the coin threshold, theme colours, time challenge duration and start boost
        /// values read during play.
        /// </summary>
        public datas.AppData appData;
        /// <summary>
        /// Receives coin awards, saves and completion calls; only the ENDED transition checks it
        /// for null before use.
        /// </summary>
        public AppController appController;
        /// <summary>
        /// The board, pieces, timers and events this controller reads and changes. When it is null,
        /// AdvanceTime, ChangeState, ClearHighlights and SetSpeed return without doing anything.
        /// </summary>
        public datas.GameData gameData;
        /// <summary>
        /// Created in the constructor so SetFakeController can configure it before any game is set.
        /// SetGame hands it the game's particle data, and AdvanceTime advances it last each frame
        /// with the scaled step.
        /// </summary>
        public ParticleController particleController;
        /// <summary>
        /// Rebuilt by every MarkTheMatches call and consumed by RemoveMarkedMatches when the
        /// MATCHING timer runs out, so removal acts on the islands found by the most recent marking
        /// pass.
        /// </summary>
        List<datas.IslandData> markedIslands;

        /// <summary>
        /// Scratch board for move simulation. It is created on first use with the live game's mode,
        /// size, difficulty, match count and piece count, then overwritten with CopyDataFrom before
        /// each simulated drop. SetGame with a null game discards it, so the next simulation
        /// rebuilds it with the next game's dimensions.
        /// </summary>
        public GameData fakeGameData;
        /// <summary>
        /// Simulation controller created on first use, marked fake for game logic, particles and
        /// sound, and rebound to fakeGameData with SetGame before each simulated move.
        /// </summary>
        public GameController fakeGameController;

        /// <summary>
        /// When true, AdvanceTime skips the time challenge countdown and the shown-score counter,
        /// and AdvanceInput returns at once. Drops skip best-move tracking, and ChangeState skips
        /// saving, grid flashing, the falling animation and completion calls for normal games.
        /// </summary>
        public bool isFake;
        /// <summary>
        /// When true, the match, drop and game-over sounds are not played. The countdown and piece
        /// preview sounds sit on paths that isFake or input handling already exclude.
        /// </summary>
        public bool soundFake;

        /// <summary>
        /// Only the particle controller is built here; all game references arrive later through
        /// SetGame.
        /// </summary>
        public GameController()
        {
            particleController = new ParticleController();
        }

        /// <summary>
        /// Binds a game to this controller and prepares it for play: it restores the animation
        /// state of held pieces and board blocks from the stored data and starts the STARTING
        /// countdown. It must be called before AdvanceTime does any work, and it is called again on
        /// the fake controller for each simulated move.
        /// </summary>
        public void SetGame(AppController appController, datas.AppData appData, datas.GameData gameData)
        {
            this.appController = appController;
            this.appData = appData;
            this.gameData = gameData;

            // A null game clears the scratch copy and stops here, leaving the state untouched.
            if (gameData == null)
            {
                fakeGameData = null;
                return;
            }

            // Every call restarts the time challenge clock at the app's configured duration. It
            // also resets the piece counter that CreateNewPieces feeds into the difficulty curves.
            if (gameData.gameMode == GameMode.TIME_CHALLENGE)
            {
                gameData.timeLeft = appData.timeChallengeDuration;
                gameData.totalPiecesCreated = Constants.TIME_CHALLENGE_INITIAL_DIFFICULTY;
            }

            // Snaps the shown score to the real one so the counter does not animate from a value
            // left over from another game.
            gameData.scoreToShow = gameData.score;

            particleController.SetData(gameData.particleManagerData);

            // Each held piece is moved back to the holder slot named by its containerId, so
            // containerId must be a valid index into pieceHolderPositions.
            for (int i = 0; i < gameData.pieces.Count; i++)
            {
                datas.PieceData piece = gameData.pieces[i];
                piece.startPosition = piece.destPosition = gameData.pieceHolderPositions[piece.containerId];
                piece.startScale = piece.destScale = Constants.PIECE_SCALE;

                for (int j = 0, jMax = piece.blocks.Length; j < jMax; j++)
                {
                    BlockData block = piece.blocks[j];

                    if (block == null)
                    {
                        continue;
                    }

                    // Blocks start below their slot by a random integer amount and at double move
                    // speed. AdvanceTime then moves them toward their slot positions, so held
                    // pieces slide into place on start.
                    block.state = datas.BlockState.IN_PIECE;
                    block.speed = Constants.BLOCK_MOVE_SPEED * 2;
                    block.piecePosition = piece.GetBlockPosition(block.x, block.y);
                    // Starts small. AdvanceTime lerps pieceScale toward the piece's destScale, so
                    // the blocks grow in as they arrive.
                    block.pieceScale = 0.25f;
                    block.position = new Vector2(block.piecePosition.x * piece.destScale + piece.destPosition.x, block.piecePosition.y * piece.destScale + piece.destPosition.y) + new Vector2(0, UnityEngine.Random.Range(-30, -60));
                }
            }

            // Clears any squash left in the stored board so settled blocks start flat.
            // squashOffset also feeds the per-column offset in AdvanceTime, so a stale value would
            // shift the blocks below it.
            for (int i = 0, iMax = gameData.blocks.Length; i < iMax; i++)
            {
                datas.BlockData block = gameData.blocks[i];

                if (block == null)
                {
                    continue;
                }

                block.squash = block.squashAmount = block.squashOffset = 0;
            }

            // STARTING sets stateTimer to STARTING_DURATION. AdvanceTime counts it down and then
            // switches to POSITIONING, which checks the loaded board for matches.
            ChangeState(GameState.STARTING);
        }

        /// <summary>
        /// Runs the simulation forward in steps of 100 until the board is WAITING for a move or the
        /// game has ENDED, capped at 1000 steps, so a whole drop and its cascade resolve within one
        /// call. Movement uses MoveTowards and timers stop at their targets, so an oversized step
        /// only makes each animation finish sooner. A block still passes through landing, squashing
        /// and recovering on separate steps, and each game state change takes at least one step.
        /// </summary>
        public void StabilizeGame()
        {
            int counter = 0;
            while (counter < 1000)
            {
                counter++;
                AdvanceTime(100f);
                if (gameData.state == GameState.WAITING || gameData.state == GameState.ENDED)
                {
                    break;
                }
            }

            // More than 100 steps logs a warning. More than 900 logs an error, which also covers
            // hitting the 1000-step cap without settling.
            if (counter > 100)
            {
                Debug.LogWarning("TOOK A LONG TIME TO SYNC THIS MOVE: " + counter);
            }

            if (counter > 900)
            {
                Debug.LogError("Problem with syncing: " + gameData.state);
            }
        }

        /// <summary>
        /// True when the pointer is over any UI graphic hit by the scene's graphic raycaster.
        /// AdvanceTime uses it so a press on a button does not also pick up a piece.
        /// </summary>
        bool IsPositionOnUi()
        {
            PointerEventData pointerData = new PointerEventData(EventSystem.current);
            pointerData.position = Input.mousePosition;
            List<UnityEngine.EventSystems.RaycastResult> results = new List<UnityEngine.EventSystems.RaycastResult>();
            References.instance.graphicRaycaster.Raycast(pointerData, results); //Raycast it
            return results.Count > 0;
        }

        /// <summary>
        /// One frame of play. It updates the time challenge clock, scales the step by game speed,
        /// animates scores, held pieces and board blocks, and handles input; then it advances the
        /// game state machine and the particles. Timed transitions happen on the frame after a
        /// timer reaches zero, because the countdown and the switch sit in separate branches.
        /// </summary>
        public override void AdvanceTime(float dt)
        {
            if (gameData == null)
            {
                return;
            }

            // The countdown runs only on the real controller, only in playing states, and only
            // once a piece has been played, so the clock waits for the first move. It uses the
            // unscaled frame time.
            if (!isFake)
            {
                if (!gameData.timeChallengeIsOver)
                {
                    if (gameData.gameMode == GameMode.TIME_CHALLENGE)
                    {
                        if (IsStatePlaying())
                        {
                            if (gameData.piecesPlayed > 0)
                            {
                                float prevTimeLeft = gameData.timeLeft;
                                gameData.timeLeft -= dt;

                                // The warning sound fires once, on the frame the clock crosses 8:
                                // for example, 8.3 minus 0.5 gives 7.8 and triggers it. Because of
                                // the else, that same frame never also ends the challenge.
                                if (prevTimeLeft > 8 && gameData.timeLeft <= 8)
                                {
                                    SoundManager.PlaySFX(References.instance.sounds.countdown, 0.25f, Constants.COUNTDOWN_TAG);
                                }
                                else if (gameData.timeLeft <= 0)
                                {
                                    // The clock is clamped at zero and flagged. The WAITING branch
                                    // below turns the flag into ENDING, so the game ends only
                                    // after the current cascade has settled.
                                    gameData.timeLeft = 0;
                                    gameData.timeChallengeIsOver = true;
                                }
                            }
                        }
                    }
                }
            }

            // Tutorials choose speed by state so the match and removal phases can run at their own
            // rates. This runs before the step is scaled, and AdvanceInput's SetSpeed only takes
            // effect on the next frame, so in a tutorial these values decide the current frame.
            if (gameData.isTutorial)
            {
                if (gameData.state == GameState.MATCHING)
                {
                    gameData.speed = gameData.matchSpeed;
                }
                else if (gameData.state == GameState.AFTER_REMOVE)
                {
                    gameData.speed = gameData.removeSpeed;
                }
                else
                {
                    gameData.speed = Constants.GAME_SPEED;
                }
            }

            // These flags mark events of a single frame. They are cleared first and may be set
            // again further down for code that reads gameData before the next call.
            gameData.comboStartsFading = false;
            gameData.comboFadeOut = false;
            gameData.comboJustChanged = false;

            // Session time counts real time, before scaling by game speed.
            gameData.sessionTime += dt;

            // All movement, timers and state changes below use the scaled step, and time challenge
            // adds a further factor of 1.5. For example, a 0.02 second frame at speed 1.8 while
            // dragging becomes 0.036, and 0.054 in time challenge.
            dt = dt * gameData.speed;

            if (gameData.gameMode == GameMode.TIME_CHALLENGE)
            {
                dt = dt * 1.5f;
            }

            // While the combo display is up, the particle speed eases toward one more than the
            // multiplier at 10 units per scaled second; afterwards it eases back to 1.
            if (gameData.showComboTimer > 0)
            {
                gameData.showComboTimer -= dt;
                gameData.particlesSpeed = Mathf.MoveTowards(gameData.particlesSpeed, gameData.multiplier + 1, dt * 10);

                // True only on the frame the timer passes 0.5 on its way down. For example, 0.52
                // minus 0.04 gives 0.48; 0.48 plus 0.04 is above 0.5 and 0.48 is below it.
                if (gameData.showComboTimer + dt > 0.5f && gameData.showComboTimer < 0.5f)
                {
                    gameData.comboFadeOut = true;
                }

            }
            else
            {
                gameData.particlesSpeed = Mathf.MoveTowards(gameData.particlesSpeed, 1, dt * 10);
            }

            // Mouse state is sampled once here for AdvanceInput. Presses over UI are ignored but
            // releases are not, so letting go over a button still ends a drag.
            gameData.input.position = Input.mousePosition;
            gameData.input.wasUp = Input.GetMouseButtonUp(0);
            gameData.input.wasDown = Input.GetMouseButtonDown(0) && !IsPositionOnUi();

            AdvanceInput(dt);

            if (!isFake)
            {
                // The shown score counts toward the real score while start boost is active, or
                // once the combo display has under a quarter second left, which includes after it
                // has run out.
                if (gameData.isStartBoosting || gameData.showComboTimer < 0.25f)
                {

                    // The coin check compares how many whole coin thresholds the shown score
                    // contains before and after this frame's step.
                    int scorePerCoin = appData.scoreAmountToEarnCoin;
                    int prevCoinNum = Mathf.FloorToInt(gameData.scoreToShow / scorePerCoin);

                    // Each frame closes a tenth of the gap, but at least 2. With a score of 500
                    // and 240 shown, the step is 26, giving 266. The minimum also moves the shown
                    // score down by 2 per frame when it is above the real score.
                    float delta = gameData.score - gameData.scoreToShow;
                    delta = Mathf.Max(2, Mathf.FloorToInt(delta / 10));

                    gameData.scoreToShow = (int)Mathf.MoveTowards(gameData.scoreToShow, gameData.score, delta);

                    // Coins are awarded only in standard mode. With scoreAmountToEarnCoin at 250,
                    // going from 240 to 266 changes the count from 0 to 1 and awards one coin. At
                    // most one coin is given per frame, however many thresholds a step passes.
                    if (gameData.gameMode == GameMode.STANDARD)
                    {
                        int newCoinNum = Mathf.FloorToInt(gameData.scoreToShow / scorePerCoin);

                        if (prevCoinNum != newCoinNum)
                        {
                            appController.AddCoins(1);
                            gameData.coinEarnedEvent.Invoke();
                        }
                    }

                }
                else if (gameData.showComboTimer <= 0)
                {
                    gameData.scoreToShow = gameData.score;
                }

            }

            // Iterated backwards because expired entries are removed from the list inside the
            // loop.
            for (int i = gameData.scores.Count - 1; i >= 0; i--)
            {
                datas.FloatingScoreData score = gameData.scores[i];
                score.life -= dt;

                if (score.life < 0)
                {
                    RemoveScoreData(score);
                    continue;
                }

                // Floating scores rise more slowly as they age. They keep full scale until their
                // remaining life falls below 60% of maxLife: with maxLife 1 and life 0.3, the
                // scale is 0.5.
                score.position.y += dt * 5 * (score.life / score.maxLife);

                score.scale = Mathf.Min(1f, score.life / (score.maxLife * 0.6f));
            }


            // Held piece blocks chase the piece's current destPosition and destScale, so setting
            // those on a piece, as input does, is enough to move and resize it. Speed grows with
            // acceleration without a cap here. Lerp clamps its factor, so at steps of 0.04 or more
            // the scale snaps straight to destScale.
            foreach (datas.PieceData piece in gameData.pieces)
            {

                for (int i = 0, iMax = piece.blocks.Length; i < iMax; i++)
                {
                    BlockData block = piece.blocks[i];

                    if (block == null)
                    {
                        continue;
                    }

                    block.speed = block.speed + block.acceleration * dt;
                    Vector2 t = new Vector2(block.piecePosition.x * piece.destScale + piece.destPosition.x, block.piecePosition.y * piece.destScale + piece.destPosition.y);
                    block.position = Vector2.MoveTowards(block.position, t, block.speed * dt);
                    block.pieceScale = Mathf.Lerp(block.pieceScale, piece.destScale, dt * 25);
                }
            }

            // Columns are walked from the top row down. The offset gathers twice the squash offset
            // of each block already passed, so blocks lower in a column are shifted by the squash
            // of the blocks above them.
            for (int i = 0; i < gameData.col; i++)
            {
                float offset = 0;
                for (int j = gameData.row - 1; j >= 0; j--)
                {
                    BlockData block = gameData.GetBlock(i, j);

                    if (block == null)
                    {
                        continue;
                    }

                    // The target is the block's own cell plus the offset from the blocks above it
                    // in this column.
                    Vector2 dest = gameData.GetCellPosition(block.x, block.y);
                    dest.y += offset;

                    // Per-block animation states: APPEARING waits, POSITIONING moves, SQUASHING
                    // and RECOVERING bounce, MATCHING waits, REMOVING flies to the match centre,
                    // and FALLING_DOWN drops off the screen. Any other state snaps the block to
                    // its cell.
                    if (block.state == datas.BlockState.APPEARING)
                    {
                        block.appearTimer -= dt;
                        if (block.appearTimer <= 0)
                        {
                            block.state = datas.BlockState.POSITIONING;
                        }
                    }
                    else if (block.state == datas.BlockState.POSITIONING)
                    {
                        // Speed grows by acceleration up to BLOCK_MAX_SPEED. MoveTowards lands
                        // exactly on the target, which lets the Approximately check detect
                        // arrival.
                        block.speed = Mathf.Min(Constants.BLOCK_MAX_SPEED, block.speed + block.acceleration * dt);
                        block.position = Vector2.MoveTowards(block.position, dest, dt * block.speed);

                        if (Mathf.Approximately(block.position.x, dest.x) && Mathf.Approximately(block.position.y, dest.y))
                        {
                            block.state = BlockState.SQUASHING;
                            // The landing squash scales with where the arrival speed lies between
                            // the squash threshold and the maximum speed, clamped to 0..1. A block
                            // arriving exactly halfway between them squashes by half of
                            // BLOCK_MAX_SQUASH_AMOUNT; one at or below the threshold does not
                            // squash.
                            block.squashAmount = Constants.BLOCK_MAX_SQUASH_AMOUNT * Mathf.Clamp((block.speed - Constants.BLOCK_SPEED_SQUASH_THRESHOLD) / (Constants.BLOCK_MAX_SPEED - Constants.BLOCK_SPEED_SQUASH_THRESHOLD), 0, 1);
                        }

                    }
                    else if (block.state == BlockState.SQUASHING)
                    {
                        // The block is lifted by half a block size times the squash, and that lift
                        // also shifts the blocks below it through the column offset.
                        block.squash = Mathf.MoveTowards(block.squash, block.squashAmount, dt * Constants.BLOCK_SQUASH_SPEED);
                        block.squashOffset = block.squash * Constants.BLOCK_SIZE * 0.5f;
                        block.position = new Vector2(dest.x, dest.y + block.squashOffset);

                        if (Mathf.Approximately(block.squash, block.squashAmount))
                        {
                            block.state = BlockState.RECOVERING;
                        }

                    }
                    else if (block.state == BlockState.RECOVERING)
                    {
                        // Squash eases back to zero at the recover speed. Once flat the block is
                        // WAITING, which is what the POSITIONING game state waits for.
                        block.squash = Mathf.MoveTowards(block.squash, 0, dt * Constants.BLOCK_SQUASH_RECOVER_SPEED);
                        block.squashOffset = block.squash * Constants.BLOCK_SIZE * 0.5f;
                        block.position = new Vector2(dest.x, dest.y + block.squashOffset);

                        if (Mathf.Approximately(block.squash, 0))
                        {
                            block.state = BlockState.WAITING;
                        }
                    }
                    else if (block.state == datas.BlockState.MATCHING)
                    {
                        // Marked blocks wait out matchTimer before they fly away.
                        block.matchTimer -= dt;
                        if (block.matchTimer <= 0)
                        {
                            block.state = datas.BlockState.REMOVING;
                        }
                    }
                    else if (block.state == datas.BlockState.REMOVING)
                    {
                        // Progress runs from 0 with a full BLOCK_REMOVE_TIME left to 1 when the
                        // timer hits zero, where the Max keeps it. With half the time left, the
                        // block is halfway between its start and its destination.
                        block.removeTimer = Mathf.Max(0, block.removeTimer - dt);
                        block.position = Vector2.Lerp(block.removeStartPosition, block.removeDestination, 1 - block.removeTimer / Constants.BLOCK_REMOVE_TIME);
                    }
                    else if (block.state == datas.BlockState.FALLING_DOWN)
                    {
                        // Falling blocks may reach twice the normal maximum speed and head for y
                        // -1000 in their own column.
                        block.speed = Mathf.Min(Constants.BLOCK_MAX_SPEED * 2, block.speed + block.acceleration * dt);
                        block.position = Vector2.MoveTowards(block.position, new Vector2(block.position.x, -1000), dt * block.speed);
                    }
                    else
                    {
                        // WAITING and other settled states hold the block on its cell each frame.
                        block.position = dest;
                    }

                    offset += block.squashOffset * 2;
                }
            }

            // Game state machine: each timed state counts its stateTimer down and switches once it
            // is at or below zero.
            if (gameData.state == GameState.STARTING)
            {

                if (gameData.stateTimer > 0)
                {
                    gameData.stateTimer -= dt;
                }
                else
                {
                    ChangeState(GameState.POSITIONING);
                }
            }
            else if (gameData.state == GameState.WAITING)
            {
                // A time challenge ends only from WAITING, after the board has settled from the
                // last move.
                if (gameData.gameMode == GameMode.TIME_CHALLENGE && gameData.timeChallengeIsOver)
                {
                    ChangeState(GameState.ENDING);
                    return;
                }
            }
            else if (gameData.state == GameState.POSITIONING)
            {
                // Matching starts only when every board block has landed or is being removed, that
                // is, WAITING or REMOVING.
                bool waitForPositioning = false;

                for (int i = 0, iMax = gameData.blocks.Length; i < iMax; i++)
                {
                    if (gameData.blocks[i] == null)
                    {
                        continue;
                    }

                    if (gameData.blocks[i].state != BlockState.WAITING && gameData.blocks[i].state != datas.BlockState.REMOVING)
                    {
                        waitForPositioning = true;
                    }
                }

                if (waitForPositioning == false)
                {
                    // If matches are found, they are marked and their blocks set to MATCHING;
                    // otherwise the cascade is over and its points are banked.
                    bool anyMark = MarkTheMatches();

                    if (anyMark)
                    {
                        ChangeState(GameState.MATCHING);

                        if (!soundFake)
                        {
                            if (!gameData.isStartBoosting)
                            {
                                if (Constants.isRecording)
                                {
                                    // The disappear sound is chosen by chain step, starting at
                                    // index 0 for the first match and staying on the last clip for
                                    // long chains.
                                    SoundManager.PlaySFX(References.instance.sounds.disappear[Mathf.Min(References.instance.sounds.disappear.Length - 1, Mathf.FloorToInt(gameData.multiplier))], volume: 1, tag: "kiri");
                                }
                                else
                                {
                                    SoundManager.PlaySFX(References.instance.sounds.disappear[Mathf.Min(References.instance.sounds.disappear.Length - 1, Mathf.FloorToInt(gameData.multiplier))]);
                                }
                            }
                        }

                        // multiplier counts the match steps in the current cascade;
                        // DropPieceFromBottomAtX resets it to 0.
                        gameData.multiplier += 1;
                        gameData.comboJustChanged = true;
                        gameData.showComboTimer = 1.8f;

                        // The particle spread widens with the chain: after the second match the
                        // multiplier is 2 and the range is 110.
                        AddComboParticles(80 + 15 * gameData.multiplier);

                        if (gameData.multiplier > gameData.maxComboNum)
                        {
                            gameData.maxComboNum = (int)gameData.multiplier;
                        }
                    }
                    else
                    {
                        // A cascade scores its summed island points times its number of match
                        // steps. For example, an island of 3 (9 points) followed by an island of 4
                        // (16 points) gives 25 at multiplier 2, adding 50. A drop with no match
                        // has multiplier 0 and adds nothing.
                        int scoreToAdd = (int)(gameData.pointsEarnedLastRound * gameData.multiplier);

                        AddScore(scoreToAdd);

                        if (scoreToAdd > gameData.maxComboScore)
                        {
                            gameData.maxComboScore = scoreToAdd;
                        }

                        // WAITING checks for remaining moves and may move straight on to ENDING
                        // inside ChangeState.
                        ChangeState(GameState.WAITING);
                        gameData.comboStartsFading = true;
                    }
                }
            }
            else if (gameData.state == datas.GameState.MATCHING)
            {
                if (gameData.stateTimer > 0)
                {
                    gameData.stateTimer -= dt;
                }
                else
                {
                    // Removal uses the islands saved by the MarkTheMatches call that started this
                    // MATCHING phase.
                    RemoveMarkedMatches();

                    ChangeState(datas.GameState.AFTER_REMOVE);
                }
            }
            else if (gameData.state == datas.GameState.AFTER_REMOVE)
            {
                if (gameData.stateTimer > 0)
                {
                    gameData.stateTimer -= dt;
                }
                else
                {
                    // The state is set first, and ApplyGravity's move method then switches to
                    // POSITIONING again, closing the gaps left by removed blocks before matches
                    // are checked again.
                    ChangeState(datas.GameState.POSITIONING);
                    ApplyGravity();
                }
            }
            else if (gameData.state == GameState.ENDING)
            {
                if (gameData.stateTimer > 0)
                {
                    gameData.stateTimer -= dt;
                }
                else
                {
                    // Tutorials skip the falling animation and end directly.
                    if (gameData.isTutorial)
                    {
                        ChangeState(GameState.ENDED);
                    }
                    else
                    {
                        ChangeState(GameState.FALLING);
                    }
                }
            }
            else if (gameData.state == GameState.FALLING)
            {
                if (gameData.stateTimer > 0)
                {
                    gameData.stateTimer -= dt;
                }
                else
                {
                    ChangeState(GameState.ENDED);
                }
            }

            // Particles run on the scaled step, so they speed up with the game.
            particleController.AdvanceTime(dt);
        }

        /// <summary>
        /// Checks whether every block of the piece, shifted x columns right and kept in its own
        /// row, lands on an empty board cell; the piece must also fit between column 0 and the
        /// right edge. For example, a 2-wide piece at x 5 on a 6-column board fails because 2 plus
        /// 5 exceeds 6.
        /// </summary>
        public bool IsPieceDroppableFromBottomAtX(int x, datas.PieceData piece)
        {
            if (x < 0)
            {
                return false;
            }

            if (piece.w + x > gameData.col)
            {
                return false;
            }

            for (int ay = 0, ayMax = piece.blocks.Length; ay < ayMax; ay++)
            {
                if (piece.blocks[ay] == null)
                {
                    continue;
                }

                BlockData block = piece.blocks[ay];

                // The piece's block y is used as the board row unchanged, so the piece is tested
                // against the board rows that match its own, starting at row 0.
                BlockData blockAtGrid = gameData.GetBlock(block.x + x, block.y);

                if (blockAtGrid != null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Plays a piece: it starts a new cascade, records the best move seen so far, copies the
        /// piece's blocks into the board and applies gravity. The piece stays in gameData.pieces;
        /// callers remove it afterwards, and the best-move lookup needs it still listed.
        /// </summary>
        public void DropPieceFromBottomAtX(int x, datas.PieceData pieceData)
        {

            gameData.piecesPlayed++;

            // Clearing the multiplier and round points makes the scoring in the POSITIONING state
            // count only this drop's cascade.
            gameData.multiplier = 0;
            gameData.pointsEarnedLastRound = 0;

            if (!isFake)
            {
                if (!gameData.isStartBoosting)
                {
                    // The move is first replayed on the fake controller from the current,
                    // undropped board. That controller is fake, so its own drop skips this block
                    // and the simulation does not recurse.
                    int pieceInd = gameData.pieces.IndexOf(pieceData);
                    Vector2 result = GetScoreAndComboResultOfAMove(pieceInd, x);

                    if (gameData.bestMove == null)
                    {
                        gameData.bestMove = new datas.GameSnapData();
                    }


                    // Using <= lets a later move with an equal score replace the stored one. The
                    // snapshot is taken before this drop changes the board.
                    if (gameData.bestMove.scoreEarned <= result.x)
                    {
                        gameData.bestMove.CopyFromGameData(gameData);
                        gameData.bestMove.scoreEarned = (int)result.x;
                        gameData.bestMove.combo = (int)result.y;
                        gameData.bestMove.pieceIndex = pieceInd;
                        gameData.bestMove.pieceLocation = x;
                    }
                }
            }


            for (int i = 0; i < pieceData.blocks.Length; i++)
            {
                if (pieceData.blocks[i] == null)
                {
                    continue;
                }

                // Blocks are cloned so the held piece keeps its own block objects, which
                // RemovePiece later takes away with it.
                BlockData blockWillDrop = pieceData.blocks[i].Clone();

                blockWillDrop.x = blockWillDrop.x + x;
                // New blocks start at the cells matching the piece's own rows and are set to
                // POSITIONING with a random speed within 20% of the move speed; gravity then
                // reassigns their cells and they animate there. AddBlock overwrites whatever is in
                // the cell, so callers check IsPieceDroppableFromBottomAtX first.
                blockWillDrop.position = gameData.GetCellPosition(blockWillDrop.x, blockWillDrop.y);
                blockWillDrop.speed = UnityEngine.Random.Range(Constants.BLOCK_MOVE_SPEED * 0.8f, Constants.BLOCK_MOVE_SPEED * 1.2f);
                blockWillDrop.state = BlockState.POSITIONING;

                AddBlock(blockWillDrop);
            }

            if (!soundFake)
            {
                if (!gameData.isStartBoosting)
                {
                    SoundManager.PlaySFX(References.instance.sounds.piece_drop, 0.25f);
                }
            }

            // With Gravity.NONE nothing moves, and the explicit switch to POSITIONING after it
            // still starts match checking.
            ApplyGravity();

            ChangeState(GameState.POSITIONING);
        }

        /// <summary>
        /// Packs all board blocks toward the gravity side, and each move method ends by switching
        /// to POSITIONING. An unhandled direction throws.
        /// </summary>
        public void ApplyGravity()
        {
            if (gameData.gravity == Gravity.NONE)
            {
                return;
            }

            switch (gameData.gravity)
            {
                case Gravity.LEFT:
                    MoveToLeft();
                    break;
                case Gravity.RIGHT:
                    MoveToRight();
                    break;
                case Gravity.UP:
                    MoveToUp();
                    break;
                case Gravity.DOWN:
                    MoveToDown();
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Raises gravityChangedEvent after storing the value. Simulations always set UP on the
        /// fake controller before dropping.
        /// </summary>
        public void SetGravity(Gravity gravity)
        {
            gameData.gravity = gravity;
            gameData.gravityChangedEvent.Invoke();
        }

        public void AddBlocks(List<datas.BlockData> blocks)
        {
            foreach (datas.BlockData block in blocks)
            {
                AddBlock(block);
            }
        }

        /// <summary>
        /// Stores the block at index y times col plus x (x 2, y 3 on a 6-column board gives 20),
        /// replacing any block already there, then raises blockAddedEvent.
        /// </summary>
        public void AddBlock(BlockData blockData)
        {
            gameData.blocks[blockData.y * gameData.col + blockData.x] = blockData;
            gameData.blockAddedEvent.Invoke(blockData);
        }

        /// <summary>
        /// Removes the block only if its cell still holds this exact object, so a stale reference
        /// to a block that has since moved cannot clear whatever now occupies its old cell. The
        /// event fires only on an actual removal.
        /// </summary>
        public void RemoveBlock(BlockData blockData)
        {
            if (blockData == null)
            {
                return;
            }

            if (gameData.blocks[blockData.y * gameData.col + blockData.x] != blockData)
            {
                return;
            }

            gameData.blocks[blockData.y * gameData.col + blockData.x] = null;
            gameData.blockRemovedEvent.Invoke(blockData);
        }

        /// <summary>
        /// Writing null into array elements during foreach is allowed for arrays, and RemoveBlock's
        /// identity check passes for every occupied cell.
        /// </summary>
        public void RemoveAllBlocks()
        {
            foreach (datas.BlockData block in gameData.blocks)
            {
                RemoveBlock(block);
            }
        }

        public void AddPiece(datas.PieceData pieceData)
        {
            gameData.pieces.Add(pieceData);
            gameData.pieceAddedEvent.Invoke(pieceData);
        }

        /// <summary>
        /// Raises pieceRemovedEvent even if the piece was not in the list.
        /// </summary>
        public void RemovePiece(datas.PieceData pieceData)
        {
            if (pieceData == null)
            {
                return;
            }

            gameData.pieces.Remove(pieceData);
            gameData.pieceRemovedEvent.Invoke(pieceData);
        }

        /// <summary>
        /// A new hand is dealt only once every held piece has been used, and never in custom games.
        /// </summary>
        public void CheckIfAllPiecesAreRemoved()
        {
            if (gameData.pieces.Count <= 0)
            {
                if (!gameData.customGame)
                {
                    CreateNewPieces(gameData.numPieces);
                }
            }
        }

        /// <summary>
        /// Fills holders 0 to amount minus 1 with new pieces, so amount must not exceed the holder
        /// count. Loop mode cycles through a fixed list. Otherwise pieces are generated with
        /// chances that rise with the number of pieces created so far.
        /// </summary>
        void CreateNewPieces(int amount)
        {
            if (gameData.shouldLoopPieces)
            {
                for (int i = 0; i < amount; i++)
                {
                    // The index is advanced before use and wraps: with 3 loop pieces and index 2,
                    // the next piece is index 0.
                    gameData.loopPieceIndex = (gameData.loopPieceIndex + 1) % gameData.loopPieces.Count;
                    // Cloned so play never changes the loop template.
                    datas.PieceData pd = gameData.loopPieces[gameData.loopPieceIndex].Clone();

                    pd.startScale = pd.destScale = Constants.PIECE_SCALE;
                    pd.startPosition = pd.destPosition = gameData.pieceHolderPositions[i];
                    pd.containerId = i;

                    for (int ay = 0, ayMax = pd.blocks.Length; ay < ayMax; ay++)
                    {
                        BlockData block = pd.blocks[ay];

                        if (block == null)
                        {
                            continue;
                        }

                        block.piecePosition = pd.GetBlockPosition(block.x, block.y);
                        block.pieceScale = 0.25f;
                        block.position = new Vector2(block.piecePosition.x * pd.destScale + pd.destPosition.x, block.piecePosition.y * pd.destScale + pd.destPosition.y);
                        block.state = BlockState.IN_PIECE;
                    }

                    AddPiece(pd);
                }

                return;
            }


            // The count is raised by the whole hand before sampling. The ratio to
            // DIFFICULTY_MAX_PIECES is capped at 1, so each curve is read no further than 1.
            gameData.totalPiecesCreated += amount;

            float chanceForRandomColor = References.instance.randomColorsCurve.Evaluate(Mathf.Min(1, gameData.totalPiecesCreated / Constants.DIFFICULTY_MAX_PIECES));
            float chanceForDouble = References.instance.innerBlocksCurve.Evaluate(Mathf.Min(1, gameData.totalPiecesCreated / Constants.DIFFICULTY_MAX_PIECES));
            float pieceDifficulty = References.instance.pieceDifficultyCurve.Evaluate(Mathf.Min(1, gameData.totalPiecesCreated / Constants.DIFFICULTY_MAX_PIECES));

            // Stored on gameData so every piece of this hand uses the same values and they stay
            // with the game.
            gameData.chanceForDouble = chanceForDouble;
            gameData.chanceForRandomColor = chanceForRandomColor;
            gameData.pieceDifficulty = pieceDifficulty;

            // Each generated piece's category is passed to the next one in the hand. It starts at
            // NONE, and rainbow pieces are generated with NONE and with zero double and
            // random-colour chances.
            PieceCategory prevCategory = PieceCategory.NONE;

            for (int i = 0; i < amount; i++)
            {
                datas.PieceData pd;

                if (gameData.gameMode == GameMode.TIME_CHALLENGE)
                {
                    // Time challenge and standard use different rainbow chances; any other mode
                    // throws.
                    if (UnityEngine.Random.Range(0.0f, 1.0f) < Constants.RAINBOW_PIECE_CHANCE)
                    {
                        pd = PieceData.GenerateRandom(0, 0, gameData.pieceDifficulty, PieceCategory.NONE, PieceType.RAINBOW);
                    }
                    else
                    {
                        pd = PieceData.GenerateRandom(gameData.chanceForDouble, gameData.chanceForRandomColor, gameData.pieceDifficulty, prevCategory);
                    }

                }
                else if (gameData.gameMode == GameMode.STANDARD)
                {
                    if (UnityEngine.Random.Range(0.0f, 1.0f) < Constants.RAINBOW_PIECE_CHANCE_FOR_STANDARD)
                    {
                        pd = PieceData.GenerateRandom(0, 0, gameData.pieceDifficulty, PieceCategory.NONE, PieceType.RAINBOW);
                    }
                    else
                    {
                        pd = PieceData.GenerateRandom(gameData.chanceForDouble, gameData.chanceForRandomColor, gameData.pieceDifficulty, prevCategory);
                    }

                }
                else
                {
                    throw new NotImplementedException();
                }

                prevCategory = PieceData.GetCategoryOfType(pd.pieceType);

                pd.startScale = pd.destScale = Constants.PIECE_SCALE;
                // Piece i goes into holder i, and containerId records that slot for input and
                // reloading.
                pd.startPosition = pd.destPosition = gameData.pieceHolderPositions[i];
                pd.containerId = i;

                for (int ay = 0, ayMax = pd.blocks.Length; ay < ayMax; ay++)
                {
                    BlockData block = pd.blocks[ay];

                    if (block == null)
                    {
                        continue;
                    }

                    block.piecePosition = pd.GetBlockPosition(block.x, block.y);
                    block.pieceScale = 0.25f;
                    block.position = new Vector2(block.piecePosition.x * pd.destScale + pd.destPosition.x, block.piecePosition.y * pd.destScale + pd.destPosition.y);
                }

                AddPiece(pd);
            }
        }

        /// <summary>
        /// Backwards because RemovePiece deletes from the list being indexed.
        /// </summary>
        public void RemoveAllPieces()
        {
            for (int i = gameData.pieces.Count - 1; i >= 0; i--)
            {
                RemovePiece(gameData.pieces[i]);
            }
        }

        /// <summary>
        /// Packs every column upward. Rows are handled from the second-highest down, so upper
        /// blocks settle first and each lower block stacks directly beneath them.
        /// </summary>
        public void MoveToUp()
        {
            for (int i = gameData.row - 2; i >= 0; i--)
            {
                for (int j = 0; j < gameData.col; j++)
                {

                    BlockData block = gameData.GetBlock(j, i);

                    if (block == null)
                    {
                        continue;
                    }

                    // Scans up past empty cells; k ends at the first occupied row above or one
                    // past the top, and the block moves to k minus 1. With 8 rows, a block at row
                    // 2 whose next block above is at row 6 goes to row 5; with nothing above, it
                    // goes to row 7.
                    int k = i + 1;
                    BlockData nextBlock = gameData.GetBlock(j, k);

                    while (nextBlock == null && k <= gameData.row - 1)
                    {
                        k++;
                        nextBlock = gameData.GetBlock(j, k);
                    }

                    if (block.y != k - 1)
                    {
                        SetBlockXY(block, block.x, k - 1);
                        block.state = BlockState.POSITIONING;

                        // A block that will rest under a still-moving block gets 85 to 100% of
                        // that block's speed, but at least half the move speed, so a stack travels
                        // together; otherwise it gets a speed within 10% of the move speed. Blocks
                        // already in place keep their state.
                        if (nextBlock != null && nextBlock.state == BlockState.POSITIONING)
                        {
                            block.speed = Mathf.Max(Constants.BLOCK_MOVE_SPEED * 0.5f, UnityEngine.Random.Range(nextBlock.speed * 0.85f, nextBlock.speed));
                        }
                        else
                        {
                            block.speed = UnityEngine.Random.Range(Constants.BLOCK_MOVE_SPEED * 0.9f, Constants.BLOCK_MOVE_SPEED * 1.1f);
                        }
                    }
                }
            }

            ChangeState(GameState.POSITIONING);
        }

        /// <summary>
        /// Starts the game-over fall: every board block switches to FALLING_DOWN with triple
        /// acceleration, and held pieces slide 400 units below their holders.
        /// </summary>
        public void FallDownAllTheBlocks()
        {
            //from bottom to top
            for (int i = 0; i < gameData.row; i++)
            {
                //from left to right
                for (int j = 0; j < gameData.col; j++)
                {

                    BlockData block = gameData.GetBlock(j, i);

                    if (block == null)
                    {
                        continue;
                    }

                    //search for other blocks under this block
                    int k = i - 1;
                    BlockData nextBlock = gameData.GetBlock(j, k);

                    while (nextBlock == null && k >= 0)
                    {
                        k--;
                        nextBlock = gameData.GetBlock(j, k);
                    }

                    // Rows run bottom to top, so the nearest block below already has its new
                    // speed. Each block gets 80 to 95% of that speed, but at least a quarter of
                    // the move speed, so higher blocks trail lower ones. A block with nothing
                    // below starts at half the move speed.
                    if (nextBlock == null)
                    {
                        block.speed = Constants.BLOCK_MOVE_SPEED * 0.5f;
                    }
                    else
                    {
                        block.speed = Mathf.Max(Constants.BLOCK_MOVE_SPEED * 0.25f, UnityEngine.Random.Range(nextBlock.speed * 0.8f, nextBlock.speed * 0.95f));
                    }

                    block.acceleration = Constants.BLOCK_ACCELERATION * 3;
                    block.state = BlockState.FALLING_DOWN;
                }
            }

            for (int i = 0; i < gameData.pieces.Count; i++)
            {
                // destPosition is what AdvanceTime moves piece blocks toward, so held pieces drop
                // along with the board.
                gameData.pieces[i].destPosition.y = gameData.pieces[i].startPosition.y - 400;

                for (int j = 0, jMax = gameData.pieces[i].blocks.Length; j < jMax; j++)
                {
                    BlockData block = gameData.pieces[i].blocks[j];

                    if (block == null)
                    {
                        continue;
                    }

                    block.speed = Constants.BLOCK_MOVE_SPEED;
                }
            }
        }

        /// <summary>
        /// Packs every row to the right, handling columns from the second-rightmost leftward so
        /// right-hand blocks settle first.
        /// </summary>
        public void MoveToRight()
        {
            //from right to left
            for (int i = gameData.col - 2; i >= 0; i--)
            {
                //from bottom to top
                for (int j = 0; j < gameData.row; j++)
                {

                    BlockData block = gameData.GetBlock(i, j);

                    if (block == null)
                    {
                        continue;
                    }

                    //search for other blocks on the right of this block
                    int k = i + 1;
                    BlockData rightBlock = gameData.GetBlock(k, j);

                    while (rightBlock == null && k <= gameData.col - 1)
                    {
                        k++;
                        rightBlock = gameData.GetBlock(k, j);
                    }

                    // The block goes to the cell left of the first block found, or to the last
                    // column. On 6 columns, a block at column 1 whose next block is at column 4
                    // goes to column 3. Every visited block is set to POSITIONING, even when it
                    // stays put.
                    SetBlockXY(block, k - 1, block.y);
                    block.state = BlockState.POSITIONING;
                }
            }

            ChangeState(GameState.POSITIONING);
        }

        /// <summary>
        /// Packs every column down toward row 0, handling rows from the bottom up so lower blocks
        /// settle first.
        /// </summary>
        public void MoveToDown()
        {

            //from bottom to top
            for (int i = 1; i < gameData.row; i++)
            {
                //from left to right
                for (int j = 0; j < gameData.col; j++)
                {
                    BlockData block = gameData.GetBlock(j, i);

                    if (block == null)
                    {
                        continue;
                    }

                    //search for other blocks under this block
                    int k = i - 1;
                    BlockData bottomBlock = gameData.GetBlock(j, k);

                    while (bottomBlock == null && k >= 0)
                    {
                        k--;
                        bottomBlock = gameData.GetBlock(j, k);
                    }

                    // The block goes just above the first block found below it, or to row 0 when
                    // the search runs past the bottom.
                    SetBlockXY(block, block.x, k + 1);
                    block.state = BlockState.POSITIONING;
                }
            }

            ChangeState(GameState.POSITIONING);
        }

        /// <summary>
        /// Packs every row to the left toward column 0, handling columns from left to right.
        /// </summary>
        public void MoveToLeft()
        {
            //from left to right
            for (int i = 1; i < gameData.col; i++)
            {
                //from bottom to top
                for (int j = 0; j < gameData.row; j++)
                {
                    BlockData block = gameData.GetBlock(i, j);

                    if (block == null)
                    {
                        continue;
                    }

                    //search for other blocks on the left of this block
                    int k = i - 1;
                    BlockData leftBlock = gameData.GetBlock(k, j);

                    while (leftBlock == null && k >= 0)
                    {
                        k--;
                        leftBlock = gameData.GetBlock(k, j);
                    }

                    // The block lands just right of the first block to its left, or in column 0.
                    SetBlockXY(block, k + 1, block.y);
                    block.state = BlockState.POSITIONING;
                }
            }

            ChangeState(GameState.POSITIONING);
        }

        /// <summary>
        /// Clears the old cell before writing the new one, so moving a block onto its own cell
        /// leaves it in place; the reverse order would erase it. The block's x and y are then
        /// updated to match the array.
        /// </summary>
        void SetBlockXY(BlockData block, int x, int y)
        {
            gameData.blocks[block.y * gameData.col + block.x] = null;
            gameData.blocks[y * gameData.col + x] = block;

            block.x = x;
            block.y = y;
        }

        /// <summary>
        /// Finds every group of orthogonally connected blocks sharing a colour, with rainbow blocks
        /// joining any group they touch. Groups of at least matchesRequired blocks are marked for
        /// removal, their removal particles are started, and the squared group sizes are added to
        /// the round's points. Returns whether anything was marked.
        /// </summary>
        bool MarkTheMatches()
        {
            bool ret = false;
            List<datas.BlockData> visited = new List<datas.BlockData>();
            markedIslands = new List<datas.IslandData>();

            for (int ind = 0, indMax = gameData.blocks.Length; ind < indMax; ind++)
            {
                datas.BlockData block = gameData.blocks[ind];

                if (block == null)
                {
                    continue;
                }

                // Rainbow blocks never start a search, so a group made only of rainbows is never
                // matched.
                if (block.blockColor == datas.BlockColor.RAINBOW)
                {
                    continue;
                }

                if (visited.Contains(block))
                {
                    continue;
                }

                datas.IslandData island = new datas.IslandData();
                SearchBlockInIsland(block, block.blockColor, island, visited);

                // Only coloured members are marked visited, so each coloured block belongs to one
                // group, while a rainbow block can join several neighbouring groups in one pass.
                for (int i = 0; i < island.blocks.Count; i++)
                {
                    if (island.blocks[i].blockColor != datas.BlockColor.RAINBOW)
                    {
                        visited.Add(island.blocks[i]);
                    }
                }

                // Rainbow members count toward matchesRequired.
                if (island.blocks.Count >= gameData.matchesRequired)
                {
                    bool hasRainbow = false;
                    for (int i = 0; i < island.blocks.Count; i++)
                    {
                        if (island.blocks[i].blockColor == datas.BlockColor.RAINBOW)
                        {
                            hasRainbow = true;
                        }
                    }

                    // A matched group containing a rainbow takes the rainbow colour for all its
                    // members, which also sets the colour used for its particles.
                    if (hasRainbow)
                    {
                        for (int i = 0; i < island.blocks.Count; i++)
                        {
                            island.blocks[i].blockColor = datas.BlockColor.RAINBOW;
                        }
                    }

                    markedIslands.Add(island);
                }
            }

            for (int j = 0; j < markedIslands.Count; j++)
            {

                datas.BlockData blockAtTopCenter = GetTopCenterFromIsland(markedIslands[j]);

                for (int i = 0; i < markedIslands[j].blocks.Count; i++)
                {
                    datas.BlockData block = markedIslands[j].blocks[i];

                    block.isMarked = true;
                    block.removeTimer = 0;
                    block.removeDelay = 0;
                    block.removeStartPosition = block.position;
                    // Blocks fly toward the group's top-centre block with a small random spread.
                    block.removeDestination = gameData.GetCellPosition(blockAtTopCenter.x, blockAtTopCenter.y) + UnityEngine.Random.insideUnitCircle * Constants.BLOCK_SIZE * Constants.BLOCK_REMOVE_DEST_OFFSET_MUL;

                    Color clr = appData.theme.GetBlockColor(block.blockColor);



                    ParticleData pd = particleController.GetParticleFromPool();

                    // The particle stretches along the longer axis of its offset from the centre
                    // block: x_dash is 0.5 when the block is farther across than up or down,
                    // y_dash is 0.5 for the reverse, and neither is set when they are equal.
                    float x_dash = 0;
                    float y_dash = 0;
                    float x_coef = Mathf.Abs(block.x - blockAtTopCenter.x);
                    float y_coef = Mathf.Abs(block.y - blockAtTopCenter.y);
                    float dif = x_coef - y_coef;

                    if (dif > 0)
                    {
                        x_dash = 0.5f;
                    }
                    else if (dif < 0)
                    {
                        y_dash = 0.5f;
                    }

                    pd.InitParticle(ParticleType.ROUNDED_RECT, LayerID.PARTICLE_TOP, block.removeStartPosition, new Vector2(Constants.BLOCK_REMOVE_BIG_SCALE, Constants.BLOCK_REMOVE_BIG_SCALE), clr, UnityEngine.Random.Range(0.2f, 0.28f), block.removeDestination, new Vector2(x_dash, y_dash), clr, References.instance.blockRemovalCurve, References.instance.blockScaleCurve, References.instance.blockRemovalCurve);

                    // Nearer blocks start later. At the centre the base delay is 0.2; at distance
                    // 5 (offsets 3 and 4) it is 0; beyond 5 the base goes negative. Each then adds
                    // 0.02 to 0.05 of jitter.
                    pd.delay = (1 - Mathf.Sqrt(x_coef * x_coef + y_coef * y_coef) / 5) * 0.2f + UnityEngine.Random.Range(0.02f, 0.05f);

                    particleController.AddParticle(pd);

                    // A block with a different colour inside gets a second, smaller particle drawn
                    // above the first.
                    if (block.blockInside != BlockColor.NONE)
                    {
                        Color clr2 = appData.theme.GetBlockColor(block.blockInside);

                        ParticleData pd2 = particleController.GetParticleFromPool();

                        pd2.InitParticle(ParticleType.ROUNDED_RECT, LayerID.PARTICLE_TOP, block.removeStartPosition, new Vector2(0.5f, 0.5f), clr2, 0.25f, block.removeStartPosition, new Vector2(1f, 1f), clr2, References.instance.blockRemovalCurve, References.instance.blockScaleCurve, References.instance.blockRemovalCurve);
                        pd2.layerOrder = 3;
                        pd2.delay = (1 - Mathf.Sqrt(x_coef * x_coef + y_coef * y_coef) / 5) * 0.2f + UnityEngine.Random.Range(0.02f, 0.05f);

                        particleController.AddParticle(pd2);
                    }


                    // The block now waits out matchTimer in AdvanceTime before it flies off.
                    block.state = BlockState.MATCHING;
                    block.matchTimer = Constants.BLOCK_MATCH_TIME;
                }

                ret = true;

                // Group size squared: a group of 4 earns 16, which is summed into
                // pointsEarnedLastRound for the cascade score.
                int earnedPoints = markedIslands[j].blocks.Count * markedIslands[j].blocks.Count;
                gameData.pointsEarnedLastRound += earnedPoints;
                markedIslands[j].score = earnedPoints;
            }

            return ret;
        }


        /// <summary>
        /// Counts groups of two or more connected same-coloured blocks for GetBoardValue. Unlike
        /// MarkTheMatches, rainbow blocks can start a group and every member is marked visited.
        /// Each group counts 1, except that a two-block side-by-side pair counts the horizontal
        /// weight: with 1.001, two such pairs and one group of three give 3.002.
        /// </summary>
        float GetNumberOfDoubleMatches(float horizontal = 1)
        {
            float ret = 0;

            List<datas.BlockData> visited = new List<datas.BlockData>();

            for (int ind = 0, indMax = gameData.blocks.Length; ind < indMax; ind++)
            {
                datas.BlockData block = gameData.blocks[ind];

                if (block == null)
                {
                    continue;
                }

                if (visited.Contains(block))
                {
                    continue;
                }

                datas.IslandData island = new datas.IslandData();
                SearchBlockInIsland(block, block.blockColor, island, visited);

                for (int i = 0; i < island.blocks.Count; i++)
                {
                    visited.Add(island.blocks[i]);
                }

                bool horizontalPair = false;

                if (island.blocks.Count == 2)
                {
                    horizontalPair = PairIsHorizontal(island.blocks[0], island.blocks[1]);
                }

                if (island.blocks.Count >= 2)
                {
                    ret += 1 + (horizontalPair ? horizontal - 1 : 0);
                }
            }

            return ret;
        }

        /// <summary>
        /// Members of a two-block island are adjacent, so differing x means they sit side by side.
        /// </summary>
        public bool PairIsHorizontal(datas.BlockData b1, datas.BlockData b2)
        {
            if (b1.x != b2.x)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes every block of the groups saved by MarkTheMatches and leaves each block's inner
        /// colour behind as a new block in the same cell. It also fires streak particles around
        /// each group's top-centre block. Returns whether any group was processed.
        /// </summary>
        public bool RemoveMarkedMatches()
        {
            bool ret = false;


            for (int j = 0; j < markedIslands.Count; j++)
            {
                ret = true;

              
                // Taken before the blocks are removed; the removed block object still holds its
                // cell and colour for the particles below.
                datas.BlockData blockAtTopCenter = GetTopCenterFromIsland(markedIslands[j]);

                for (int i = markedIslands[j].blocks.Count - 1; i >= 0; i--)
                {
                    datas.BlockData block = markedIslands[j].blocks[i];

                    block.isMarked = false;
                    // Removing first frees the cell, so the inner block added next takes it.
                    RemoveBlock(markedIslands[j].blocks[i]);

                    gameData.blocksDestroyed += 1;

                    if (block.HasBlockInside())
                    {

                        datas.BlockData newBlock = new BlockData();
                        // The new block has the old inner colour and no inner colour of its own,
                        // and it waits BLOCK_APPEAR_TIME before it starts positioning.
                        newBlock.FirstTimeInitialize(block.x, block.y, block.blockInside, BlockColor.NONE);
                        newBlock.position = gameData.GetCellPosition(block.x, block.y);
                        newBlock.state = BlockState.APPEARING;
                        newBlock.appearTimer = Constants.BLOCK_APPEAR_TIME;
                        AddBlock(newBlock);
                    }
                }

                Color clr = appData.theme.GetBlockColor(blockAtTopCenter.blockColor);
                Color clr2 = Color.Lerp(clr, Color.white, 0.3f);
                clr2.a = 0;

                Color clrHuge = Color.Lerp(clr, Color.white, 0.3f);

                // The counts split the group into the row through the centre block and the rest. A
                // 5-block group with 2 blocks to the right and none to the left leaves 2
                // elsewhere; 2 is at least 2, so the vertical streaks are used.
                int count_x_right = markedIslands[j].GetNumBlocksInRowToRight(blockAtTopCenter.x, blockAtTopCenter.y);
                int count_x_left = markedIslands[j].GetNumBlocksInRowToLeft(blockAtTopCenter.x, blockAtTopCenter.y);
                int count_y_botoom = markedIslands[j].blocks.Count - count_x_right - count_x_left - 1;

                int num_particles = 8;

                if (count_y_botoom >= count_x_right + count_x_left)
                {
                    // Eight streaks stacked below the centre, 15 units apart, each rising 30 to 60
                    // units while shrinking; the lower ones start shorter.
                    for (int i = 0; i < num_particles; i++)
                    {
                        ParticleData pd = particleController.GetParticleFromPool();

                        Vector2 location = new Vector2(blockAtTopCenter.position.x + UnityEngine.Random.Range(-23f, 23f), blockAtTopCenter.position.y - 30f - i * 15);
                        Vector2 destination = new Vector2(location.x, location.y + UnityEngine.Random.Range(30f, 60f));
                        Vector2 startScale = new Vector2(UnityEngine.Random.Range(0.15f, 0.3f), (num_particles - i) * 0.07f + UnityEngine.Random.Range(0.05f, 0.1f));
                        Vector2 endScale = new Vector2(0, 0);

                        float lifeTime = UnityEngine.Random.Range(0.55f, 0.65f);
                        pd.InitParticle(ParticleType.SQUARE, LayerID.PARTICLE_TOP, location, startScale, clr2, lifeTime, destination, endScale, clrHuge, References.instance.particlePositionCurve, References.instance.particlePositionCurve, References.instance.particleColorCurve);
                        particleController.AddParticle(pd);

                    }
                }
                else
                {

                    // Horizontal groups get streaks from each side that has blocks, moving inward
                    // toward the centre.
                    if (count_x_left > 0)
                    {
                        for (int i = 0; i < num_particles; i++)
                        {
                            ParticleData pd = particleController.GetParticleFromPool();

                            Vector2 location = new Vector2(blockAtTopCenter.position.x - 30f - i * 15, blockAtTopCenter.position.y + UnityEngine.Random.Range(-23f, 23f));
                            Vector2 destination = new Vector2(location.x + UnityEngine.Random.Range(30f, 60f), location.y);
                            Vector2 startScale = new Vector2((num_particles - i) * 0.07f + UnityEngine.Random.Range(0.05f, 0.1f), UnityEngine.Random.Range(0.15f, 0.3f));
                            Vector2 endScale = new Vector2(0, 0);

                            float lifeTime = UnityEngine.Random.Range(0.55f, 0.65f);
                            pd.InitParticle(ParticleType.SQUARE, LayerID.PARTICLE_TOP, location, startScale, clr2, lifeTime, destination, endScale, clrHuge, References.instance.particlePositionCurve, References.instance.particlePositionCurve, References.instance.particleColorCurve);
                            particleController.AddParticle(pd);

                        }
                    }

                    if (count_x_right > 0)
                    {

                        for (int i = 0; i < num_particles; i++)
                        {
                            ParticleData pd = particleController.GetParticleFromPool();

                            Vector2 location = new Vector2(blockAtTopCenter.position.x + 30f + i * 15, blockAtTopCenter.position.y + UnityEngine.Random.Range(-23f, 23f));
                            Vector2 destination = new Vector2(location.x - UnityEngine.Random.Range(30f, 60f), location.y);
                            Vector2 startScale = new Vector2((num_particles - i) * 0.07f + UnityEngine.Random.Range(0.05f, 0.1f), UnityEngine.Random.Range(0.15f, 0.3f));
                            Vector2 endScale = new Vector2(0, 0);

                            float lifeTime = UnityEngine.Random.Range(0.55f, 0.65f);
                            pd.InitParticle(ParticleType.SQUARE, LayerID.PARTICLE_TOP, location, startScale, clr2, lifeTime, destination, endScale, clrHuge, References.instance.particlePositionCurve, References.instance.particlePositionCurve, References.instance.particleColorCurve);
                            particleController.AddParticle(pd);

                        }
                    }
                }

                markedIslands[j].Clear();
            }

            return ret;
        }

        /// <summary>
        /// Adds the score to the list and raises floatingScoreAddedEvent. AdvanceTime removes it
        /// through RemoveScoreData when its life runs out.
        /// </summary>
        void AddScoreData(datas.FloatingScoreData scoreData)
        {
            gameData.scores.Add(scoreData);
            gameData.floatingScoreAddedEvent.Invoke(scoreData);
        }

        void RemoveScoreData(datas.FloatingScoreData scoreData)
        {
            gameData.scores.Remove(scoreData);
            gameData.floatingScoreRemovedEvent.Invoke(scoreData);
        }

        /// <summary>
        /// Depth-first flood fill over the four neighbours. A neighbour joins if it has the seed
        /// colour or is rainbow, and is not already in this island or visited. Rainbow members keep
        /// searching with the seed colour, so a rainbow can link two groups of that colour.
        /// Recursion depth can reach the island's size. When the seed is itself rainbow, both tests
        /// admit only rainbow neighbours.
        /// </summary>
        void SearchBlockInIsland(datas.BlockData current, datas.BlockColor color, datas.IslandData island, List<datas.BlockData> visited)
        {
            island.AddBlock(current);

            datas.BlockData top = gameData.GetBlock(current.x, current.y + 1);
            datas.BlockData bottom = gameData.GetBlock(current.x, current.y - 1);
            datas.BlockData left = gameData.GetBlock(current.x - 1, current.y);
            datas.BlockData right = gameData.GetBlock(current.x + 1, current.y);

            if (top != null && !island.Contains(top) && !visited.Contains(top))
            {
                if (top.blockColor == color)
                {
                    SearchBlockInIsland(top, color, island, visited);
                }
                else if (top.blockColor == BlockColor.RAINBOW)
                {
                    SearchBlockInIsland(top, color, island, visited);
                }
            }

            if (bottom != null && !island.Contains(bottom) && !visited.Contains(bottom))
            {
                if (bottom.blockColor == color)
                {
                    SearchBlockInIsland(bottom, color, island, visited);
                }
                else if (bottom.blockColor == BlockColor.RAINBOW)
                {
                    SearchBlockInIsland(bottom, color, island, visited);
                }
            }

            if (right != null && !island.Contains(right) && !visited.Contains(right))
            {
                if (right.blockColor == color)
                {
                    SearchBlockInIsland(right, color, island, visited);
                }
                else if (right.blockColor == BlockColor.RAINBOW)
                {
                    SearchBlockInIsland(right, color, island, visited);
                }
            }

            if (left != null && !island.Contains(left) && !visited.Contains(left))
            {
                if (left.blockColor == color)
                {
                    SearchBlockInIsland(left, color, island, visited);
                }
                else if (left.blockColor == BlockColor.RAINBOW)
                {
                    SearchBlockInIsland(left, color, island, visited);
                }
            }
        }

        public void ResetScore()
        {
            SetScore(0);
        }

        /// <summary>
        /// Every score change goes through here and raises scoreChangedEvent.
        /// </summary>
        void SetScore(int amount)
        {
            gameData.score = amount;
            gameData.scoreChangedEvent.Invoke();
        }

        void AddScore(int amount)
        {
            SetScore(gameData.score + amount);
        }

        /// <summary>
        /// Sets the state and then runs its entry work: timers, end-of-game checks, sounds and
        /// completion calls. It can call itself, as when WAITING switches to ENDING.
        /// </summary>
        public void ChangeState(datas.GameState gameState)
        {
            if (gameData == null)
            {
                return;
            }

            gameData.state = gameState;

            if (gameState == datas.GameState.STARTING)
            {
                gameData.stateTimer = Constants.STARTING_DURATION;
            }
            else if (gameState == datas.GameState.MATCHING)
            {
                gameData.stateTimer = Constants.MATCHING_DURATION;
            }
            else if (gameState == datas.GameState.AFTER_REMOVE)
            {
                gameData.stateTimer = Constants.AFTER_REMOVE_DURATION;
            }
            else if (gameState == datas.GameState.WAITING)
            {
                // WAITING has no timer.
                gameData.stateTimer = 0;

                bool anymove = AnyMoveAvailable();

                // Custom games complete when the board is empty and end when no held piece fits.
                if (gameData.customGame)
                {
                    bool isBoardClear = IsBoardClear();

                    if (isBoardClear)
                    {
                        appController.CompleteTest();
                    }
                    else if (!anymove)
                    {
                        ChangeState(GameState.ENDING);
                    }
                }
                else if (gameData.isTutorial)
                {
                    // A tutorial ends, with isSuccess set, as soon as the best recorded move has
                    // earned points; it does not end for lack of moves.
                    bool success = false;
                    if (gameData.bestMove != null && gameData.bestMove.scoreEarned > 0)
                    {
                        success = true;
                    }

                    if (success)
                    {
                        gameData.isSuccess = true;
                        ChangeState(GameState.ENDING);
                    }
                }
                else
                {
                    // Normal games end when no held piece fits anywhere. SaveApp runs after any
                    // switch to ENDING, on the real controller and outside start boost.
                    if (!anymove)
                    {
                        ChangeState(GameState.ENDING);
                    }

                    if (!isFake)
                    {
                        if (!gameData.isStartBoosting)
                        {
                            appController.SaveApp();
                        }
                    }
                }
            }
            else if (gameState == datas.GameState.POSITIONING)
            {

            }
            else if (gameState == datas.GameState.ENDING)
            {
                if (!soundFake)
                {
                    if (!gameData.isTutorial)
                    {
                        if (appData != null)
                        {
                            // The game-over sound is skipped in tutorials and when sound is fake.
                            SoundManager.PlaySFX(References.instance.sounds.game_over, 0.25f);
                        }
                    }
                }

                // Tutorials use a fixed half second instead of ENDING_TIME.
                gameData.stateTimer = Constants.ENDING_TIME;

                if(gameData.isTutorial)
                {
                    gameData.stateTimer = 0.5f;
                }

                if (!isFake)
                {
                    if (!gameData.isTutorial)
                    {
                        // Marks every empty cell to flash, on the real controller outside
                        // tutorials.
                        FlashTheEmptyGrid();
                    }
                }

            }
            else if (gameState == datas.GameState.FALLING)
            {
                // The fake controller keeps the timer but moves no blocks.
                gameData.stateTimer = Constants.FALLING_TIME;

                if (!isFake)
                {
                    FallDownAllTheBlocks();
                }
            }
            else if (gameState == datas.GameState.ENDED)
            {
                // The completion call depends on the kind of game: tutorial, test, or a normal
                // game on the real controller by mode. Time challenge also mutes the countdown
                // sound.
                if (gameData.isTutorial)
                {
                    if (appController != null)
                    {
                        appController.CompleteTutorial();
                    }
                }
                else if (gameData.isTest)
                {
                    if (appController != null)
                    {
                        appController.CompleteTest();
                    }
                }
                else
                {
                    if (!isFake)
                    {
                        if (appController != null)
                        {
                            if (gameData.gameMode == GameMode.STANDARD)
                            {
                                appController.CompleteStandardGame();

                            }
                            else if (gameData.gameMode == GameMode.TIME_CHALLENGE)
                            {
                                appController.CompleteTimeChallenge();
                                SoundManager.MuteSoundsWithTag(Constants.COUNTDOWN_TAG);
                            }
                            else
                            {
                                throw new NotImplementedException();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries every held piece at every column where it fits: a 3-wide piece on a 6-column board
        /// is tried at columns 0 to 3. Returns at the first fit, and returns false when no piece is
        /// held.
        /// </summary>
        public bool AnyMoveAvailable()
        {
            foreach (datas.PieceData pd in gameData.pieces)
            {
                for (int i = 0; i < gameData.col - pd.w + 1; i++)
                {
                    if (IsPieceDroppableFromBottomAtX(i, pd))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Lights every row of each column under the piece that contains at least one of its
        /// blocks; gaps in the piece leave their columns unlit.
        /// </summary>
        public void HighlightColumns(int startX, int width, datas.PieceData pieceData)
        {
            ClearHighlights();

            for (int i = startX; i < startX + width; i++)
            {
                if (pieceData.HasBlockOnColumn(i - startX))
                {
                    for (int j = 0; j < gameData.row; j++)
                    {
                        gameData.cellHighlights[gameData.GetBlockID(i, j)] = true;
                    }
                }
            }
        }

        public void ClearHighlights()
        {
            if (gameData == null)
            {
                return;
            }

            for (int i = 0, iMax = gameData.cellHighlights.Length; i < iMax; i++)
            {
                gameData.cellHighlights[i] = false;
            }
        }

        public void SetSpeed(float speed)
        {
            if (gameData != null)
            {
                gameData.speed = speed;
            }
        }

        /// <summary>
        /// Plays the held piece and column whose simulated result has the lowest GetBoardValue. For
        /// each legal placement, the board is copied into the fake controller, the piece is dropped
        /// with upward gravity and removed, and the cascade is run to rest. Ties keep the first
        /// placement found. The chosen move is then played for real, which also deals a new hand if
        /// it used the last piece.
        /// </summary>
        public void PlayMoveAutomatically()
        {

            if (fakeGameData == null)
            {
                fakeGameData = new datas.GameData();
                fakeGameData.FirstTimeInitialize(gameData.gameMode, gameData.col, gameData.row, gameData.difficulty, gameData.matchesRequired, gameData.numPieces);
                fakeGameData.Initialize();
            }

            if (fakeGameController == null)
            {
                fakeGameController = new GameController();
                fakeGameController.SetFakeController(true, true, true);
            }

            float min = float.MaxValue;
            int minPieceInd = -1;
            int minPieceLoc = -1;

            for (int ind = 0; ind < gameData.pieces.Count; ind++)
            {
                datas.PieceData currentPiece = gameData.pieces[ind];

                for (int i = 0; i < gameData.col - currentPiece.w + 1; i++)
                {

                    if (IsPieceDroppableFromBottomAtX(i, currentPiece))
                    {
                        fakeGameData.CopyDataFrom(gameData);
                        fakeGameController.SetGame(appController, appData, fakeGameData);
                        // The simulation always uses upward gravity, whatever the live game's
                        // gravity is.
                        fakeGameController.SetGravity(Gravity.UP);
                        fakeGameController.DropPieceFromBottomAtX(i, fakeGameData.pieces[ind]);
                        fakeGameController.RemovePiece(fakeGameData.pieces[ind]);

                        fakeGameController.StabilizeGame();

                        float val = fakeGameController.GetBoardValue();

                        if (val < min)
                        {
                            min = val;
                            minPieceInd = ind;
                            minPieceLoc = i;
                        }
                    }
                }
            }

            if (minPieceInd >= 0)
            {
                DropPieceFromBottomAtX(minPieceLoc, gameData.pieces[minPieceInd]);
                RemovePiece(gameData.pieces[minPieceInd]);
                CheckIfAllPiecesAreRemoved();
            }
        }

        /// <summary>
        /// Returns the points a move would score as x and its cascade's number of match steps as y,
        /// by replaying the move on the fake controller; the cascade of 9 then 16 points gives (50,
        /// 2). The live game is not changed.
        /// </summary>
        public Vector2 GetScoreAndComboResultOfAMove(int pieceIndex, int pieceLocation)
        {
            if (fakeGameData == null)
            {
                fakeGameData = new datas.GameData();
                fakeGameData.FirstTimeInitialize(gameData.gameMode, gameData.col, gameData.row, gameData.difficulty, gameData.matchesRequired, gameData.numPieces);
                fakeGameData.Initialize();
            }

            if (fakeGameController == null)
            {
                fakeGameController = new GameController();
                fakeGameController.SetFakeController(true, true, true);
            }

            fakeGameData.CopyDataFrom(gameData);

            // Starts from a fresh cascade so the score difference counts only this move.
            fakeGameData.multiplier = 0;
            fakeGameData.pointsEarnedLastRound = 0;

            int initialScore = fakeGameData.score;

            fakeGameController.SetGame(appController, appData, fakeGameData);
            fakeGameController.SetGravity(Gravity.UP);
            fakeGameController.DropPieceFromBottomAtX(pieceLocation, fakeGameData.pieces[pieceIndex]);

            fakeGameController.StabilizeGame();

            int finalScore = fakeGameData.score;

            return new Vector2(finalScore - initialScore, fakeGameData.multiplier);
        }

        /// <summary>
        /// Scores a board for PlayMoveAutomatically, lower being better. It adds each column's
        /// block count raised to 1.001 and the blocks still held, then subtracts 1.5 times the
        /// group count from GetNumberOfDoubleMatches. The exponent makes uneven columns cost
        /// slightly more: columns of 4 and 0 give about 4.0055, two columns of 2 about 4.0028.
        /// </summary>
        public float GetBoardValue()
        {
            float ret = 0;

            for (int i = 0; i < gameData.col; i++)
            {
                float col_val = 0;

                for (int j = gameData.row - 1; j >= 0; j--)
                {
                    if (gameData.GetBlock(i, j) != null)
                    {
                        col_val += 1;
                    }
                }

                ret += Mathf.Pow(col_val, 1.001f);
            }

            float numDoubles = GetNumberOfDoubleMatches(1.001f);

            for (int i = 0; i < gameData.pieces.Count; i++)
            {
                int blockCount = gameData.pieces[i].GetBlockCount();
                ret += blockCount;
            }

            ret -= numDoubles * 1.5f;

            return ret;
        }

        /// <summary>
        /// particlesFake goes straight to the particle controller; isFake and soundFake are read
        /// throughout this class.
        /// </summary>
        public void SetFakeController(bool isFake, bool particlesFake, bool soundFake)
        {
            this.isFake = isFake;
            this.soundFake = soundFake;
            particleController.SetFake(particlesFake);
        }

        /// <summary>
        /// Replaces the board and held pieces with copies from a snapshot. Block positions are
        /// written to the snapshot's own blocks before cloning, so the snapshot is changed too.
        /// Pieces return to the holder named by their containerId at full piece scale, without the
        /// grow-in that SetGame gives.
        /// </summary>
        public void LoadSnap(datas.GameSnapData snapData)
        {
            RemoveAllBlocks();

            for (int j = 0, jMax = snapData.blocks.Count; j < jMax; j++)
            {
                if (snapData.blocks[j] == null)
                {
                    continue;
                }

                snapData.blocks[j].position = gameData.GetCellPosition(snapData.blocks[j].x, snapData.blocks[j].y);

                AddBlock(snapData.blocks[j].Clone());
            }

            RemoveAllPieces();

            //add pieces held
            for (int i = 0, iMax = snapData.pieces.Count; i < iMax; i++)
            {

                datas.PieceData pd = snapData.pieces[i].Clone();

                pd.startPosition = pd.destPosition = gameData.pieceHolderPositions[pd.containerId];
                pd.startScale = pd.destScale = Constants.PIECE_SCALE;

                for (int j = 0, jMax = pd.blocks.Length; j < jMax; j++)
                {
                    BlockData block = pd.blocks[j];

                    if (block == null)
                    {
                        continue;
                    }

                    block.state = datas.BlockState.IN_PIECE;
                    block.speed = Constants.BLOCK_MOVE_SPEED * 2;
                    block.piecePosition = pd.GetBlockPosition(block.x, block.y);
                    block.pieceScale = pd.destScale;
                    block.position = new Vector2(block.piecePosition.x * pd.destScale + pd.destPosition.x, block.piecePosition.y * pd.destScale + pd.destPosition.y);
                }

                AddPiece(pd);
            }
        }

        /// <summary>
        /// The island's own top-centre block is the target of removal and the source of the streak
        /// particles.
        /// </summary>
        public BlockData GetTopCenterFromIsland(IslandData island)
        {
            return island.GetTopCenterBlock();
        }

        /// <summary>
        /// Gives a held piece's blocks staggered speeds when its preview changes column. With no
        /// move, every block gets 1.5 times the move speed. Moving right (positive dif), each row
        /// starts at its rightmost block with 1.0 to 1.2 times the move speed, and each next block
        /// leftward gets 80 to 90% of the previous one; negative dif does the same from the left.
        /// Acceleration is BLOCK_ACCELERATION plus twice the block's speed. A row starting at 1.1
        /// goes on at about 0.94 and 0.80.
        /// </summary>
        public void SetPieceBlockSpeeds(datas.PieceData piece, int dif)
        {

            if (dif == 0)
            {
                for (int i = 0, iMax = piece.blocks.Length; i < iMax; i++)
                {
                    if (piece.blocks[i] != null)
                    {
                        piece.blocks[i].speed = Constants.BLOCK_MOVE_SPEED * 1.5f;
                    }
                }

                return;
            }

            if (dif > 0)
            {
                for (int j = 0; j < piece.h; j++)
                {
                    float speedForRow = UnityEngine.Random.Range(Constants.BLOCK_MOVE_SPEED * 1.0f, Constants.BLOCK_MOVE_SPEED * 1.2f);

                    for (int i = piece.w - 1; i >= 0; i--)
                    {
                        BlockData block = piece.GetBlock(i, j);

                        if (block != null)
                        {
                            block.speed = speedForRow;
                            block.acceleration = Constants.BLOCK_ACCELERATION + speedForRow * 2;

                            speedForRow = UnityEngine.Random.Range(speedForRow * 0.8f, speedForRow * 0.9f);
                        }
                    }
                }

                return;
            }

            if (dif < 0)
            {

                for (int j = 0; j < piece.h; j++)
                {
                    float speedForRow = UnityEngine.Random.Range(Constants.BLOCK_MOVE_SPEED * 1.0f, Constants.BLOCK_MOVE_SPEED * 1.2f);

                    for (int i = 0; i < piece.w; i++)
                    {
                        BlockData block = piece.GetBlock(i, j);

                        if (block != null)
                        {
                            block.speed = speedForRow;
                            block.acceleration = Constants.BLOCK_ACCELERATION + speedForRow * 2;
                            speedForRow = UnityEngine.Random.Range(speedForRow * 0.8f, speedForRow * 0.9f);
                        }
                    }
                }

                return;
            }
        }

        public void ClearParticles()
        {
            particleController.RemoveAllParticles();
        }

        /// <summary>
        /// Handles picking up, dragging and dropping held pieces with the mouse. Skipped for fake
        /// controllers and during start boost.
        /// </summary>
        public void AdvanceInput(float dt)
        {

            if (isFake)
            {
                return;
            }

            if (gameData.isStartBoosting)
            {
                return;
            }

            if (gameData.input.wasDown)
            {
                // Converts the press to world space at depth 10 using the main camera, then
                // selects the piece in any holder rectangle containing that point and scales it to
                // 1. If rectangles overlap, the last matching holder wins.
                Vector2 screenPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                Vector3 wp = screenPosition;
                wp.z = 10;
                Vector2 worldPosition = Camera.main.ScreenToWorldPoint(wp);

                for (int ind = 0; ind < gameData.pieceHolderPositions.Length; ind++)
                {
                    Rect r = new Rect(gameData.pieceHolderPositions[ind] - gameData.pieceHolderSize * 0.5f, gameData.pieceHolderSize);
                    if (r.Contains(worldPosition))
                    {
                        datas.PieceData piece = gameData.GetPieceWithContainerID(ind);

                        if (piece != null)
                        {
                            gameData.selectedPiece = piece;
                            piece.destScale = 1;
                        }
                    }
                }

                if (gameData.selectedPiece != null)
                {
                    // A fresh selection clears the column history that decides where a release
                    // drops.
                    gameData.prevLocIndex = 0;

                    for (int i = 0, iMax = gameData.numPrevLoc; i < iMax; i++)
                    {
                        gameData.previousPieceLocations[i] = -1;
                    }
                }
            }

            // During ENDING and FALLING, any held piece is let go and its drag settings are reset.
            if (gameData.state == datas.GameState.FALLING || gameData.state == GameState.ENDING)
            {
                if (gameData.selectedPiece != null)
                {
                    SetPieceBlockSpeeds(gameData.selectedPiece, 0);

                    gameData.pieceAvailable = false;
                    gameData.piecePreviousColID = -1;
                    gameData.selectedPiece = null;
                }
            }
            else if (gameData.selectedPiece != null)
            {

                // The dragged piece sits PIECE_GRAB_Y above the pointer. Above PIECE_DROP_Y it
                // snaps to grid columns; below it, it follows the pointer freely.
                Vector3 wp = new Vector3(gameData.input.position.x, gameData.input.position.y, 10);
                Vector2 wp2 = Camera.main.ScreenToWorldPoint(wp);
                wp2.y += Constants.PIECE_GRAB_Y;

                if (wp2.y > Constants.PIECE_DROP_Y)
                {
                    //drop anywhere
                    float distToCheck = wp2.x - datas.PieceData.GetPieceSize(gameData.selectedPiece).x * 0.5f + Constants.GRID_SIZE * 0.5f;
                    // The measured x is the centre of the piece's leftmost column, found from its
                    // left edge plus half a grid cell, so columns are matched by that block.
                    float distToClosest = gameData.GetClosestCellDistance(distToCheck);
                    int closestCol = gameData.GetClosestCellColumn(distToCheck);

                    // Clamped so the piece fits: a 3-wide piece on 6 columns goes no further right
                    // than column 3.
                    if (closestCol > gameData.col - gameData.selectedPiece.w)
                    {
                        closestCol = gameData.col - gameData.selectedPiece.w;
                    }

                    //check if there is a previous column, and change it if should
                    //it needs to be twice as close to another column to change if there is a current one
                    if (gameData.pieceAvailable && gameData.piecePreviousColID != closestCol && gameData.piecePreviousColID >= 0)
                    {
                        // The previous column is kept while the piece is within one grid cell of
                        // it and not within PIECE_CHANGE_OFFSET of the nearer column.
                        float distToPrev = gameData.GetColumnCellDistance(distToCheck, gameData.piecePreviousColID);
                        if (distToPrev < Constants.GRID_SIZE && distToClosest > Constants.PIECE_CHANGE_OFFSET)
                        {
                            closestCol = gameData.piecePreviousColID;
                        }
                    }

                    bool pieceIsAvaiable = IsPieceDroppableFromBottomAtX(closestCol, gameData.selectedPiece);
                    // The preview may show during a cascade, but a drop counts as available only
                    // in WAITING.
                    gameData.pieceAvailable = gameData.state == GameState.WAITING && pieceIsAvaiable;
                    // Each frame's column joins the history that is read on release.
                    SetPrevLoc(closestCol);

                    Vector2 gridLocation = gameData.GetCellPosition(closestCol, 0);
                    // Places the piece so its bottom-left cell lines up with cell (closestCol, 0).
                    Vector2 destPosition = gridLocation + datas.PieceData.GetPieceSize(gameData.selectedPiece) * 0.5f - Vector2.one * Constants.GRID_SIZE * 0.5f;

                    if (pieceIsAvaiable)
                    {
                        gameData.selectedPiece.destPosition = destPosition;

                        // A column change plays the preview sound and staggers block speeds by the
                        // direction of movement.
                        if (closestCol != gameData.piecePreviousColID)
                        {
                            SoundManager.PlaySFX(References.instance.sounds.piece_preview, 0.15f);

                            if (gameData.piecePreviousColID >= 0)
                            {
                                SetPieceBlockSpeeds(gameData.selectedPiece, closestCol - gameData.piecePreviousColID);
                            }
                            else
                            {
                                SetPieceBlockSpeeds(gameData.selectedPiece, 0);
                            }
                        }
                    }
                    else
                    {
                        SetPieceBlockSpeeds(gameData.selectedPiece, 0);

                        // A blocked piece follows the pointer across but stays at the grid's
                        // height.
                        gameData.selectedPiece.destPosition.x = wp2.x;
                        gameData.selectedPiece.destPosition.y = destPosition.y;
                    }

                    if (gameData.pieceAvailable)
                    {
                        HighlightColumns(closestCol, gameData.selectedPiece.w, gameData.selectedPiece);
                    }
                    else
                    {
                        ClearHighlights();
                    }

                    gameData.piecePreviousColID = closestCol;
                }
                else
                {
                    //drop only above
                    SetPrevLoc(-1);

                    // The history receives -1 here, and IsPieceDroppableFromBottomAtX rejects -1,
                    // so a release read from this entry sends the piece back to its holder.
                    SetPieceBlockSpeeds(gameData.selectedPiece, 0);

                    gameData.pieceAvailable = false;
                    gameData.piecePreviousColID = -1;
                    gameData.selectedPiece.destPosition = wp2;

                    ClearHighlights();
                }
            }

            if (gameData.input.wasUp)
            {
                ClearHighlights();

                if (gameData.selectedPiece != null)
                {
                    // Drops at the column read from the history rather than the current one (see
                    // GetPrevPieceLoc). A -1 or unfit column sends the piece back to its holder at
                    // its start scale.
                    int destX = GetPrevPieceLoc();

                    gameData.pieceAvailable = IsPieceDroppableFromBottomAtX(destX, gameData.selectedPiece) && gameData.state == GameState.WAITING;

                    if (gameData.pieceAvailable)
                    {
                        DropPieceFromBottomAtX(destX, gameData.selectedPiece);
                        // The piece is removed after the drop, which still needs it listed for the
                        // best-move record.
                        RemovePiece(gameData.selectedPiece);

                        // Both branches refill the hand; tutorials also hide the hint hand once
                        // the best move has scored.
                        if (!gameData.isTutorial)
                        {
                            CheckIfAllPiecesAreRemoved();
                        }
                        else
                        {
                            CheckIfAllPiecesAreRemoved();

                            if (gameData.bestMove != null && gameData.bestMove.scoreEarned > 0)
                            {
                                gameData.hideHand = true;
                            }
                        }
                    }
                    else
                    {
                        gameData.selectedPiece.destPosition = gameData.selectedPiece.startPosition;
                        gameData.selectedPiece.destScale = gameData.selectedPiece.startScale;
                    }
                }

                // Any release ends the drag, whether or not a piece was held.
                gameData.selectedPiece = null;
                gameData.pieceAvailable = false;
                gameData.piecePreviousColID = -1;
            }

            if (gameData.selectedPiece != null)
            {
                // Dragging raises game speed to 1.8 times GAME_SPEED, which AdvanceTime applies on
                // the next frame.
                SetSpeed(Constants.GAME_SPEED * 1.8f);
            }
            else
            {
                SetSpeed(Constants.GAME_SPEED);
            }
        }

        public bool IsBoardClear()
        {
            for (int i = 0, iMax = gameData.blocks.Length; i < iMax; i++)
            {
                if (gameData.blocks[i] != null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Spawns six small squares above the top row at random x within plus or minus xRange. Each
        /// rises 70 to 120 units while fading to clear; they start 0.05 apart and stay hidden until
        /// they start. Tutorials get none, and the squares are created new rather than taken from
        /// the pool.
        /// </summary>
        public void AddComboParticles(float xRange = 100)
        {
            if (gameData.isTutorial)
            {
                return;
            }


            float yHeigth = gameData.GetCellPosition(0, gameData.row - 1).y + Constants.BLOCK_SIZE * 0.5f;
            Color color = appData.theme.comboScoreColor;

            Color clearColor = new Color(color.r, color.g, color.b, 0);

            for (int i = 0; i < 6; i++)
            {
                datas.ParticleData pd = new ParticleData();

                Vector3 location = new Vector3(UnityEngine.Random.Range(-xRange, xRange), yHeigth + 10, -10);
                Vector3 desLocation = new Vector3(location.x, location.y + UnityEngine.Random.Range(70, 120), -10);

                float size = UnityEngine.Random.Range(0.08f, 0.13f);
                float lifeTime = UnityEngine.Random.Range(0.25f, 0.35f);

                pd.InitParticle(ParticleType.SQUARE, LayerID.UI, location, size * Vector3.one, color, lifeTime, desLocation, size * Vector3.one, clearColor, null, null, null);
                pd.layerOrder = 5;
                pd.delay = i * 0.05f;
                pd.delayVisible = false;

                particleController.AddParticle(pd);

            }
        }

        /// <summary>
        /// Flags each empty cell to flash and clears the flag for occupied ones; cellFlashes uses
        /// the same index as blocks.
        /// </summary>
        public void FlashTheEmptyGrid()
        {
            for (int i = 0, iMax = gameData.blocks.Length; i < iMax; i++)
            {

                if (gameData.blocks[i] == null)
                {
                    gameData.cellFlashes[i] = true;
                }
                else
                {
                    gameData.cellFlashes[i] = false;
                }
            }
        }

        public void UnflashTheGrid()
        {
            for (int i = 0, iMax = gameData.cellFlashes.Length; i < iMax; i++)
            {
                gameData.cellFlashes[i] = false;
            }
        }

        /// <summary>
        /// Jumps the music to the theme's boost point and turns on start boost. While it is on,
        /// input, sounds, best-move records and saves are skipped, and the shown score counts up
        /// every frame.
        /// </summary>
        public void ActivateStartBoost()
        {
            SoundManager.MusicJumpToSeconds(appData.theme.startBoostTimeDelay);

            gameData.isStartBoosting = true;
            gameData.startBoostSpeed = 1f / 30f;
            gameData.startBoostPieceCounter = appData.startBoostPower;
        }

        /// <summary>
        /// Ring buffer of recent preview columns: writes at prevLocIndex and moves it on, wrapping
        /// at numPrevLoc, so the index points at the oldest entry.
        /// </summary>
        public void SetPrevLoc(int col)
        {
            gameData.previousPieceLocations[gameData.prevLocIndex] = col;
            gameData.prevLocIndex = (gameData.prevLocIndex + 1) % gameData.numPrevLoc;
        }

        /// <summary>
        /// Reads the slot after the oldest. With numPrevLoc 3 and writes to slots 0, 1 and 2, the
        /// index is 0 and this returns slot 1, the column recorded one frame before the latest.
        /// </summary>
        public int GetPrevPieceLoc()
        {
            int ret = (gameData.prevLocIndex + gameData.numPrevLoc + 1) % gameData.numPrevLoc;
            return gameData.previousPieceLocations[ret];
        }

        /// <summary>
        /// The time challenge clock runs only in these states, so it pauses while the game is
        /// starting and after it has ended.
        /// </summary>
        public bool IsStatePlaying()
        {
            return gameData.state == GameState.WAITING || gameData.state == GameState.POSITIONING || gameData.state == GameState.MATCHING || gameData.state == GameState.AFTER_REMOVE;
        }

        /// <summary>
        /// Changes only the colour field and raises no event.
        /// </summary>
        public void ChangeColorOfBlock(BlockData blockData, BlockColor color)
        {
            blockData.blockColor = color;
        }
    }
}
