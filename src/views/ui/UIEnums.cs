namespace views.ui
{
    // NONE first: AppData starts on no screen, so the first ChangeScreen always opens one.
    public enum ScreenType
    {
        NONE,
        MAIN_MENU,
        GAME_HUD,
        END_SCREEN,
        TC_END_SCREEN,
        EDITOR
    }

    public enum MainMenuState
    {
        IS_OPENING
    }

    public enum MainMenuSubscreenType
    {
    }

    // EndScreen's replay cycle: LOOP_START -> LOOP -> LOOP_END -> LOOP_START; RECORD_START -> RECORD -> RECORD_END -> LOOP_START.
    public enum EndScreenState
    {
        LOOP_START,
        LOOP,
        LOOP_END,
        RECORD_START,
        RECORD,
        RECORD_END
    }
}
