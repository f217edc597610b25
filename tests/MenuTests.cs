/*
 * Checks the main menu's popups: options with sound, music and social links, themes bought with
 * coins, used and peeked, and purchases with and without payment. Console output is captured to
 * see what the game prints, and sprites and clips are compared by identity to the current Theme's
 * objects, so each button and the music follow the theme in use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using datas;
using references;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class MenuTests : Game
{
	[Fact]
	public void OptionsPopupMutesSoundAndMusicAndOpensTheSocialAddresses()
	{
		Start();
		PlayTutorials();
		Run("click optionsButton\nframes 20");
		Assert.Equal("v1.1", TextOf("versionText"));
		// Assert.Same requires the button's image to be the theme's own soundOn sprite, not an
		// equal copy.
		Assert.Same(data.theme.soundOn, SpriteOf("soundButton"));

		Run("click soundButton\nclick musicButton");
		Assert.True(data.soundSettings.isSoundMuted);
		Assert.True(data.soundSettings.isMusicMuted);
		Assert.Same(data.theme.soundOff, SpriteOf("soundButton"));
		Assert.Same(data.theme.musicOff, SpriteOf("musicButton"));
		// The music is the AudioSource on SoundManager; muting music sets its mute flag, and
		// unmuting clears it.
		Assert.True(Music().mute);
		Run("click musicButton");
		Assert.False(Music().mute);
		Assert.Same(data.theme.musicOn, SpriteOf("musicButton"));

		// OpenURL here prints "OpenURL: " and the address, so the links are read from the captured
		// output.
		string printed = Printed("click twitterButton\nclick facebookButton\nclick contactButton");
		Assert.Contains("OpenURL: https://twitter.com/examplepuzzlegame", printed);
		Assert.Contains("OpenURL: https://www.facebook.com/examplepuzzlegame", printed);
		// The contact mail's body carries the player's PlayFab id and the version, escaped; the id
		// is also asserted to differ from "-".
		Assert.Contains("OpenURL: mailto:support@example.com?subject=Feedback&body=id%3A%20" + PFManager.playFabId + "%20%7C%20version%3A%201.1", printed);
		Assert.NotEqual("-", PFManager.playFabId);
		// The events are read by reflection from the PlayFab client's current account, so the two
		// social clicks must have been sent.
		List<string> events = ServerEvents();
		Assert.Contains(EventNames.TWITTER_CLICKED, events);
		Assert.Contains(EventNames.FACEBOOK_CLICKED, events);

		Run("click optionsPopup/closeButton\nframes 20");
		Assert.False(app.IsPopupOpen(PopupType.OPTIONS));
		// Closing must update both the app's popup state and the popup object's active flag.
		Assert.False(References.instance.optionsPopup.activeSelf);
	}

	[Fact]
	public void ThemesAreBoughtWithCoinsUsedAndPeekedInto()
	{
		Start();
		PlayTutorials();
		Assert.Equal(new[] { ThemeType.DARK }, data.unlockedThemes);
		Run("click themeButton\nframes 20");
		// TextsOf keeps the order of GameObject.all; DARK costs 0 and has no money price, LIGHT
		// 500 and XMAS 1000.
		Assert.Equal(new[] { "0", "500", "1000" }, TextsOf("themePopup", "coinsText"));
		Assert.Equal(new[] { "", "$0.99", "$0.99" }, TextsOf("themePopup", "moneyText"));

		// LIGHT costs 500: with no coins nothing changes.
		Run("click buyWithCoins 2");
		Assert.False(app.IsThemeUnlocked(ThemeType.LIGHT));
		Assert.Equal(ThemeType.DARK, data.themeType);

		// Three Alpha1 presses give 600 coins; LIGHT's 500 leaves 100.
		Run("key Alpha1\nkey Alpha1\nkey Alpha1\nclick buyWithCoins 2");
		Assert.Equal(100, data.coins);
		Assert.True(app.IsThemeUnlocked(ThemeType.LIGHT));
		AssertGameWears(ThemeType.LIGHT);

		// DARK, unlocked, is used again.
		Run("click useButton 1");
		AssertGameWears(ThemeType.DARK);

		// The locked XMAS: a peek, and back to DARK in the theme popup.
		Run("click wholeButton 2\nframes 20");
		AssertGameWears(ThemeType.XMAS);
		Assert.True(app.IsPopupOpen(PopupType.PEEK_THEME));
		Assert.False(app.IsPopupOpen(PopupType.THEME));
		Assert.False(app.IsThemeUnlocked(ThemeType.XMAS));
		// Clicking the peek's background ends the peek, puts DARK back and reopens the theme
		// popup.
		Run("click peekThemePopup/background\nframes 20");
		AssertGameWears(ThemeType.DARK);
		Assert.False(app.IsPopupOpen(PopupType.PEEK_THEME));
		Assert.True(app.IsPopupOpen(PopupType.THEME));
	}

	[Fact]
	public void UnpaidPurchasesUnlockNothingAndKeepTheAds()
	{
		Start();
		PlayTutorials();
		// BillingRecord.paid is off, so the store declines and prints the billing line; the theme
		// stays locked.
		string printed = Printed("click themeButton\nframes 20\nclick buyWithMoney 2\nframes 5");
		Assert.Contains("[billing] light_theme: payment declined", printed);
		Assert.False(app.IsThemeUnlocked(ThemeType.LIGHT));
		Assert.Equal(ThemeType.DARK, data.themeType);

		printed = Printed("click themePopup/closeButton\nframes 20\nclick removeAdButton\nframes 20\nclick buyNowButton\nframes 5");
		Assert.Contains("[billing] remove_ads: payment declined", printed);
		Assert.False(data.adsRemoved);
		Assert.False(app.IsPopupOpen(PopupType.PURCHASING));
		Assert.False(References.instance.purchasePopup.activeSelf);
		// A declined remove-ads purchase closes the purchase popup but leaves the remove-ads
		// button shown.
		Assert.True(References.instance.mainMenu.GetComponent<MainMenuReferences>().removeAdButton.gameObject.activeSelf);
	}

	[Fact]
	public void APaidPurchaseIsValidatedThenGranted()
	{
		Start();
		PlayTutorials();
		// paid is static, so it is switched off again in finally for the tests that expect
		// declines.
		BillingRecord.paid = true;
		try
		{
			// buyWithMoney 3 is the XMAS row; a paid purchase is validated against the server
			// before it is granted, and each validation is printed.
			string printed = Printed("click themeButton\nframes 20\nclick buyWithMoney 3\nframes 5\nclick themePopup/closeButton\nframes 20\nclick removeAdButton\nframes 20\nclick buyNowButton\nframes 5");
			Assert.Contains("Purchase validated: xmas_theme (success)", printed);
			Assert.Contains("Purchase validated: remove_ads (success)", printed);
		}
		finally
		{
			BillingRecord.paid = false;
		}
		Assert.True(app.IsThemeUnlocked(ThemeType.XMAS));
		AssertGameWears(ThemeType.XMAS);
		Assert.True(data.adsRemoved);
		Assert.False(References.instance.mainMenu.GetComponent<MainMenuReferences>().removeAdButton.gameObject.activeSelf);
		Assert.False(app.IsPopupOpen(PopupType.PURCHASING));
	}

	// The theme in use, its colours on the main menu, its background and its music.
	void AssertGameWears(ThemeType type)
	{
		// The expected theme is looked up in References' themes by type, then every visible part
		// is compared with it.
		Theme theme = app.GetThemeFrom(References.instance.themes, type);
		Assert.Equal(type, data.themeType);
		Assert.Same(theme, data.theme);
		Assert.Equal(theme.coinTextColor, References.instance.mainMenu.GetComponent<MainMenuReferences>().coinsText.color);
		Assert.Same(theme.gameBackground, References.instance.background.GetComponent<SpriteRenderer>().sprite);
		Assert.Same(theme.music, Music().clip);
	}

	static AudioSource Music()
	{
		return GameObject.all.First(go => go.name == "SoundManager").GetComponent<AudioSource>();
	}

	static string[] TextsOf(string parent, string name)
	{
		return GameObject.all.Where(go => go.activeInHierarchy && go.name == name && go.path.Contains(parent))
			.Select(go => go.GetComponent<Text>().text).ToArray();
	}

	// What the game prints while the commands run.
	string Printed(string commands)
	{
		// Console.Out is put back in finally, so a failing command does not leave later output
		// captured.
		TextWriter console = Console.Out;
		StringWriter printed = new StringWriter();
		Console.SetOut(printed);
		try
		{
			Run(commands);
		}
		finally
		{
			Console.SetOut(console);
		}
		return printed.ToString();
	}
}
