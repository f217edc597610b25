/// <summary>
/// Outcome of a rewarded video (AdManager.ShowRewardVideo). FAILED first so a default value never rewards.
/// </summary>
public enum WatchVideoResultEnum
{
    /// <summary>
    /// Value 0, so default(WatchVideoResultEnum) and any unset field read as FAILED.
    /// </summary>
    FAILED,
    SUCCESS
}
