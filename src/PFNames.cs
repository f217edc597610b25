/// <summary>
/// PlayFab statistic (leaderboard) names.
/// </summary>
public static class StatisticNames
{
    /// <summary>
    /// PlayFab stores statistics under these string values, not the constant names. Changing a
    /// value starts a separate statistic, and scores kept under the old name are no longer read or
    /// written.
    /// </summary>
    public const string ALL_TIME_SCORES = "AllTimeScores";
    public const string WEEKLY_SCORES = "WeeklyScores";
    public const string NUM_SESSIONS = "NumSessions";
    public const string TC_ALL_TIME = "TCAllTime";
    public const string TIME_CHALLENGE = "TimeChallenge";
}

/// <summary>
/// PlayFab player event names.
/// </summary>
public static class EventNames
{
    /// <summary>
    /// Events are recorded under these lower-case values. A changed value is reported as a
    /// different event from then on, apart from those already recorded.
    /// </summary>
    public const string GAME_COMPLETED = "game_completed";
    public const string TUTORIAL_PASSED = "tutorial_passed";
    public const string TUTORIAL_FAILED = "tutorial_failed";
    public const string CRASH_REPORT = "crash_report";
    public const string REWARD_AD_CLICKED = "reward_ad_clicked";
    public const string REWARD_AD_SUCCESS = "reward_ad_success";
    public const string RATE_CLICKED = "rate_clicked";
    public const string TWITTER_CLICKED = "twitter_clicked";
    public const string FACEBOOK_CLICKED = "facebook_clicked";
}
