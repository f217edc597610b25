namespace datas
{
    // Lifecycle of a game: STARTING -> POSITIONING -> (MATCHING -> AFTER_REMOVE -> POSITIONING)* -> WAITING ... -> ENDING -> FALLING -> ENDED.
    // ACTIVE is only checked by GameView (slide-in); the controller never sets it.
    public enum GameState
    {
        STARTING,
        POSITIONING,
        WAITING,
        MATCHING,
        AFTER_REMOVE,
        ENDING,
        FALLING,
        ENDED,
        /// <summary>
        /// ACTIVE is placed last so that adding it did not shift the lifecycle values before it.
        /// </summary>
        ACTIVE
    }

    // STANDARD first: a GameData read from JSON without a mode is a standard game.
    public enum GameMode
    {
        STANDARD,
        TIME_CHALLENGE
    }

    public enum Gravity
    {
        /// <summary>
        /// NONE is default(Gravity); GameData.Initialize also sets it explicitly.
        /// </summary>
        NONE,
        UP,
        DOWN,
        LEFT,
        RIGHT
    }

    // WAITING first: state is not serialized, so blocks read from JSON start at rest.
    public enum BlockState
    {
        WAITING,
        IN_PIECE,
        APPEARING,
        POSITIONING,
        SQUASHING,
        RECOVERING,
        MATCHING,
        REMOVING,
        FALLING_DOWN,
        IDLE
    }

    // A..E are 0..4: PieceData casts (BlockColor)i for i < 5 and Theme indexes its colour lists by them.
    public enum BlockColor
    {
        A,
        B,
        C,
        D,
        E,
        /// <summary>
        /// NONE is 5, just past the playable colours, so a loop below 5 never yields it.
        /// </summary>
        NONE,
        /// <summary>
        /// RAINBOW is 6 and falls outside the range Theme's colour lists are indexed by.
        /// </summary>
        RAINBOW
    }

    // NONE first (GenerateRandom's "pick one" default); then the order of PieceData.pieceChances; RAINBOW last.
    public enum PieceType
    {
        NONE,
        ONE_PIECE,
        TWO_PIECE_HORIZONTAL_1,
        TWO_PIECE_HORIZONTAL_2,
        TWO_PIECE_VERTICAL_1,
        TWO_PIECE_VERTICAL_2,
        TRI_TOP_LEFT,
        TRI_TOP_RIGHT,
        TRI_BOT_LEFT,
        TRI_BOT_RIGHT,
        TWO_LINES_SMALL_VERTICAL,
        SQUARE_1,
        SQUARE_2,
        SQUARE_3,
        Z_LEFT,
        Z_RIGHT,
        N_LEFT,
        N_RIGHT,
        LINE_HORIZONTAL,
        LINE_VERTICAL,
        TRIANGLE_DOWN,
        TRIANGLE_UP,
        TRIANGLE_LEFT,
        TRIANGLE_RIGHT,
        L_BOT_LEFT,
        L_BOT_RIGHT,
        L_TOP_LEFT,
        L_TOP_RIGHT,
        HOOK_BOT_LEFT,
        HOOK_BOT_RIGHT,
        HOOK_TOP_LEFT,
        HOOK_TOP_RIGHT,
        BIG_L_BOT_LEFT,
        BIG_L_BOT_RIGHT,
        BIG_L_TOP_LEFT,
        BIG_L_TOP_RIGHT,
        BIG_T_DOWN,
        BIG_T_UP,
        PLUS,
        TWO_LINES_VERTICAL,
        SPACESHIP_UP,
        SPACESHIP_DOWN,
        U_TOP,
        U_DOWN,
        U_LEFT,
        U_RIGHT,
        BIG_SQUARE_1,
        BIG_SQUARE_2,
        BIG_SQUARE_3,
        BIG_SQUARE_EMPTY_INSIDE_1,
        BIG_SQUARE_EMPTY_INSIDE_2,
        TWO_LINES_BIG_VERTICAL,
        RAINBOW
    }

    // NONE: no category excluded / a type outside the weight table.
    public enum PieceCategory
    {
        NONE,
        SMALL,
        M1,
        M2,
        M3,
        BIG
    }

    public enum ParticleType
    {
        SQUARE,
        ROUNDED_RECT
    }

    // NONE: no popup; the rest in the order AppData registers them.
    public enum PopupType
    {
        NONE,
        PAUSE,
        OPTIONS,
        CREDITS,
        THEME,
        PURCHASING,
        REMOVE_ADS,
        PEEK_THEME,
        UNLOCK_MODE
    }

    // DARK first: the default (free) theme; the order of AppData.allThemes.
    public enum ThemeType
    {
        /// <summary>
        /// AppData saves themeType and unlockedThemes, so inserting or reordering members changes
        /// what saved values refer to.
        /// </summary>
        DARK,
        LIGHT,
        XMAS
    }
}
