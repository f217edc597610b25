/// <summary>
/// Game-wide settings. Lengths are world units (one screen pixel of the 1080x1920 reference screen),
/// durations seconds of game time, speeds world units per second, chances probabilities 0..1.
/// </summary>
public static class Constants
{
    // ---------- APP ----------

    public const string version = "1.1";

    /// <summary>
    /// Every keyboard shortcut in Main.Update except Escape is read only while this is true.
    /// </summary>
    public const bool cheatEnabled = true;
    public const bool isDebugging = false;
    public const bool isRecording = false;

    /// <summary>
    /// Toggled by Space in Main; while on, Main advances the game 100 steps a frame and plays a
    /// move whenever the game waits.
    /// </summary>
    public static bool autoPlayIsOn = false;

    // Main's arrow keys step through this table; UpArrow goes back to index 4 (normal speed).
    public static float[] timeMultiplierTable = { 0.1f, 0.25f, 0.5f, 0.75f, 1f, 2f, 4f, 8f };
    /// <summary>
    /// Must point at the 1f entry; Main's UpArrow resets to the same literal 4, so change both
    /// together with the table.
    /// </summary>
    public static int timeMulIndex = 4;
    /// <summary>
    /// Static initializers run in text order, so this must stay below the table it reads, or the
    /// type fails to load.
    /// </summary>
    public static float timeMultiplier = timeMultiplierTable[timeMulIndex];

    public const string CONTACT_MAIL = "support@example.com";
    public const string CONTACT_SUBJECT = "Feedback";

    // ---------- TAGS AND TEXTS ----------

    public const string COUNTDOWN_TAG = "countdown";
    public const string COMBO_TEXT = "x";

    // ---------- LAYOUT ----------

    public const float REFERENCE_HEIGHT = 1920f;
    public const float REFERENCE_PLAYABLE_WIDTH = 1080f;

    public const float BLOCK_SIZE = 86f;
    public const float GRID_SIZE = 86f;             // a cell's size
    public const float CELL_SPACE_BETWEEN = 4f;     // gap between cells: a 9x9 board is 810 wide

    public const float GAME_BOARD_OFFSET_Y = 100f;
    public const float PIECE_START_POSITION_OFFSET_Y = 320f;   // holders at y = -640
    public const float PIECE_SCALE = 0.6f;                     // pieces in the holders
    public const float PIECE_GRAB_Y = 200f;                    // a dragged piece is held above the finger
    public const float PIECE_DROP_Y = -350f;                   // above this the piece snaps to the board's columns
    public const float PIECE_CHANGE_OFFSET = 30f;              // a third of a cell: leave a column only when twice as close to the next

    // ---------- BLOCK MOTION ----------

    public const float GAME_SPEED = 1f;

    public const float BLOCK_MOVE_SPEED = 1200f;
    public const float BLOCK_ACCELERATION = 3000f;
    public const float BLOCK_MAX_SPEED = 3000f;

    public const float BLOCK_SPEED_SQUASH_THRESHOLD = 1200f;
    public const float BLOCK_MAX_SQUASH_AMOUNT = 0.25f;
    public const float BLOCK_SQUASH_SPEED = 6f;
    public const float BLOCK_SQUASH_RECOVER_SPEED = 2f;

    public const float BLOCK_APPEAR_TIME = 0.3f;
    public const float BLOCK_MATCH_TIME = 0.2f;
    public const float BLOCK_REMOVE_TIME = 0.2f;
    public const float BLOCK_REMOVE_BIG_SCALE = 1.2f;
    public const float BLOCK_REMOVE_DEST_OFFSET_MUL = 0.25f;

    // ---------- GAME STATES ----------

    public const float STARTING_DURATION = 0.5f;
    public const float MATCHING_DURATION = 0.25f;
    public const float AFTER_REMOVE_DURATION = 0.2f;
    public const float ENDING_TIME = 1.5f;
    public const float FALLING_TIME = 2f;   // more than 1: GridView fades over (FALLING_TIME - 1)

    // ---------- DIFFICULTY ----------

    public const float DIFFICULTY_MAX_PIECES = 200f;
    public const int TIME_CHALLENGE_INITIAL_DIFFICULTY = 50;
    public const float RAINBOW_PIECE_CHANCE = 0.05f;
    public const float RAINBOW_PIECE_CHANCE_FOR_STANDARD = 0.02f;

    public const int NUM_TUTORIALS = 3;
    public const int TIME_CHALLENGE_UNLOCK_SCORE_AMOUNT = 1000;
}

/// <summary>
/// Sorting layers, from back to front. Set by Main at start.
/// </summary>
public static class LayerID
{
    /// <summary>
    /// All four stay 0 until Initialize runs, so read them only after Main.Start has called it.
    /// </summary>
    public static int DEFAULT;
    public static int PIECE;
    public static int PARTICLE_TOP;
    public static int UI;

    public static void Initialize()
    {
        DEFAULT = 0;
        PIECE = 1;
        PARTICLE_TOP = 2;
        UI = 3;
    }
}
