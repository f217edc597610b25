using UnityEngine;

/// <summary>
/// The game's sound effects (References.sounds). The theme-specific sounds live in Theme.
/// </summary>
public class SoundArchive : MonoBehaviour
{
    #region UI
    /// <summary>
    /// Clips are set in the inspector; a null clip is ignored by SoundManager.PlaySFX.
    /// </summary>
    public AudioClip play;
    public AudioClip back;
    public AudioClip settings;
    public AudioClip[] coin;
    #endregion

    #region Game
    public AudioClip piece_drop;
    public AudioClip piece_preview;
    public AudioClip countdown;
    public AudioClip game_over;

    // one clip per combo multiplier, the last one for every higher multiplier
    public AudioClip[] disappear;
    #endregion
}
