using UnityEngine;
using datas;

/// <summary>
/// One visual theme (DARK, LIGHT, XMAS): its sprites, colours, sounds, prices and music timing.
/// The themes live in References.themes; AppController picks the active one into appData.theme.
/// </summary>
[System.Serializable]
public class Theme : ScriptableObject {

	public ThemeType type;

	// ---------- PRICE ----------

	public int coinCost;

	public string moneyCost;

	// ---------- BLOCKS ----------

	// colour of each BlockColor A..E, in BlockColor order
	public Color[] blockColors;

	// sprite of each BlockColor A..E, in BlockColor order
	public Sprite[] blockSprites;

	// sprite of an inner block of each BlockColor A..E, in BlockColor order
	public Sprite[] childBlockSprites;

	public Sprite rainbowBlockSprite;

	public RuntimeAnimatorController rainbowController;

	// ---------- GAME ----------

	public Sprite gameBackground;

	// null when the theme has no bottom background
	public Sprite bgBottom;

	public Sprite gridSprite;
	public Sprite gridHighlightSprite;
	public Sprite flashChip;
	public Sprite spawnArea;
	public Sprite comboGlow;

	public Color bgParticleStartColor;
	public Color bgParticleEndColor;

	public Color gameScoreColor;
	public Color comboScoreColor;
	public Color flashColor;
	public Color timerColor;
	public Color tutorialTextColor;
	public Color notEnoughCoinsColor;
	public Color coinTextColor;

	public Sprite placeholderBannerSprite;
	public Color placeholderBannerBgColor;

	// ---------- BUTTONS AND ICONS ----------

	public Sprite home;
	public Sprite pause;
	public Sprite play;
	public Sprite options;
	public Sprite restart;
	public Sprite restore;
	public Sprite contact;
	public Sprite rate;
	public Sprite share;
	public Sprite facebook;
	public Sprite twitter;
	public Sprite tutorial;
	public Sprite closePopup;
	public Sprite switchTheme;
	public Sprite changeThemeIcon;
	public Sprite removeAdsIcon;
	public Sprite buyNowSprite;
	public Sprite coinMedium;

	public Sprite soundOn;
	public Sprite soundOff;
	public Sprite musicOn;
	public Sprite musicOff;

	// ---------- MAIN MENU ----------

	public Sprite logo_m1;
	public Sprite logo_m2;
	public Sprite logo_i1;
	public Sprite logo_i2;
	public Sprite logo_n1;
	public Sprite logo_n2;
	public Sprite logo_end_1;
	public Sprite logo_end_2;
	public Sprite logo_end_3;
	public Sprite logo_end_4;

	public Sprite standardTabIcon;
	public Sprite timeChallengeTabIcon;
	public Sprite standardScoreIcon;

	public Sprite leaderboardBackground;
	public Sprite leaderboardTabActive;
	public Sprite leaderboardTabInactive;
	public Sprite leaderboardPlayer;
	public Sprite leaderboardFriend;

	public Color defaultHighscoreText;
	public Color facebookConnectColor;
	public Color playerNameText;
	public Color playerScoreText;
	public Color friendScoreText;

	// ---------- END SCREENS ----------

	public Sprite logo;
	public Sprite endScreenHome;
	public Sprite endScreenReplay;
	public Sprite tcEndScreenReplay;
	public Sprite endScreenAllTimeIcon;

	public Color scoreColor;
	public Color highScoreColor;
	public Color comboTextColor;
	public Color shareBgColor;

	// ---------- POPUPS ----------

	public Sprite popupBgBot;
	public Sprite popupBgTop;
	public Color popupBgColor;

	public Color versionText;

	public Color removeAdsTitleColor;
	public Color removeAdsDescriptionColor;
	public Color removeAdCostColor;

	public Color ribbonColor;

	// ---------- THEME SELECTION ----------

	public Sprite themeIcon;
	public Sprite themeViewBackground;
	public Sprite themeButtonBackground;
	public Sprite themeSelectedIcon;
	public Sprite themeNotSelectedIcon;
	public Color themeSelectionOrTextColor;

	// ---------- SOUND ----------

	public AudioClip music;

	public AudioClip theme_change;

	// music pitch while the start boost plays
	public float startBoostPitchValue;

	// where the music jumps to (seconds) when the start boost begins
	public float startBoostTimeDelay;

	// ---------- BLOCK LOOKUP ----------

	// RAINBOW blocks show white, NONE (no block) is transparent.
	public Color GetBlockColor(BlockColor color) {
		// Checked first so RAINBOW never indexes blockColors.
		if (color == BlockColor.RAINBOW) {
			return Color.white;
		}
		// The enum value is the array index, so blockColors, blockSprites and childBlockSprites
		// must follow BlockColor's order. Reorder the enum and the arrays together.
		int index = (int)color;
		// NONE, a missing array or an index past its end all give transparent black. For example,
		// a three-entry array and a colour whose value is 3 give transparent.
		if (color == BlockColor.NONE || blockColors == null || index < 0 || index >= blockColors.Length) {
			return new Color(0, 0, 0, 0);
		}
		return blockColors[index];
	}

	/// <summary>
	/// RAINBOW uses the single rainbowBlockSprite; the other colours come from blockSprites by enum
	/// value.
	/// </summary>
	public Sprite GetBlockSprite(BlockColor color) {
		if (color == BlockColor.RAINBOW) {
			return rainbowBlockSprite;
		}
		return GetSprite(blockSprites, color);
	}

	public Sprite GetChildBlockSprite(BlockColor color) {
		// Inner rainbow blocks reuse the outer rainbow sprite; there is no separate child sprite
		// for it.
		if (color == BlockColor.RAINBOW) {
			return rainbowBlockSprite;
		}
		return GetSprite(childBlockSprites, color);
	}

	// NONE (and a colour the list lacks) has no sprite
	private static Sprite GetSprite(Sprite[] sprites, BlockColor color) {
		int index = (int)color;
		if (color == BlockColor.NONE || sprites == null || index < 0 || index >= sprites.Length) {
			return null;
		}
		return sprites[index];
	}
}
