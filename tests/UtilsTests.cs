/*
 * Xunit tests for the static helpers on Utils and User. They cover string shuffling, the
 * tournament name caches, the profile and owned-theme stores kept on User, the pro championship
 * info and the colour and trophy-name tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class UtilsTests
{
	[Fact]
	public void UtilsAndUserKeepProfileCachesThemesAndProChampionship()
	{
		using (Host host = new Host())
		{
			string[] options = { "a", "b", "c", "d" };
			string[] shuffled = Utils.RandomizeStrings(options);
			// The shuffle returns the same four strings in some order, and the input array's
			// entries are left blank.
			Assert.Equal(new[] { "a", "b", "c", "d" }, shuffled.OrderBy(o => o));
			Assert.All(options, o => Assert.Equal("", o));

			// Tournament names are matched trimmed and case-insensitively, and the running and
			// hidden lists are kept apart; clearing the cache empties them.
			Utils.AddRunningTournamentUser(" Peter ");
			Utils.AddHiddenTournamentUser("Olga");
			Assert.True(Utils.isInTournament("peter") && Utils.isInHiddenTournament(" OLGA"));
			Assert.False(Utils.isInTournament("olga") || Utils.isInHiddenTournament("peter"));
			Utils.ClearTournamentUsersCache();
			Assert.False(Utils.isInTournament("peter"));

			host.LogIn("maria@example.com", "secret");
			UserData me = User.getAsUserData();
			Assert.Equal(("1", "Maria", 1, 2, 3, 60, 45, 70, "email"), (me.UserID, me.Name, me.Level, me.ColorSet, me.Mark, me.ReadingPercentage, me.WritingPercentage, me.ListeningPercentage, me.Provider));
			Assert.Equal((250, 5, "Greenfield Academy"), (User.getCredit(), User.getPowerups(), User.getAcademy()));
			User.clear();
			Assert.True(User.isNew());
			// After clear, the getters return these defaults: level 99, colour set -1, credit 0
			// and no academy.
			Assert.Equal((99, -1, 0, ""), (User.getLevel(), User.getAvatarColorSet(), User.getCredit(), User.getAcademy()));

			User.ClearOwnedThemes();
			// Clearing owned themes still leaves eleven default ids, 0 to 11 without 4. Adding id
			// 4 twice keeps the first name, and an extra id 20 brings the count to 12.
			Assert.Equal(new[] { 0, 1, 2, 3, 5, 6, 7, 8, 9, 10, 11 }, User.GetOwnedThemesIds());
			User.AddOwnedTheme(4, "Sports");
			User.AddOwnedTheme(4, "Other");
			Assert.Equal("Sports", User.GetOwnedThemes()[4]);
			User.ClearOwnedThemes();
			User.AddOwnedTheme(20, "Music");
			Assert.Equal(12, User.GetOwnedThemesIds().Length);
			User.ClearOwnedThemes();

			Dictionary<string, string> info = new Dictionary<string, string> { { "description", "Cup" }, { "prize", "A book" }, { "bannerURL", "b" } };
			User.SetLastProChampionshipInfo(info);
			// Info without webURL is rejected with a logged error, and every stored field reads
			// blank; once webURL is added, the whole dictionary is stored as given.
			Assert.Contains("does not contain all needed info", host.errors.ToString());
			Assert.Equal("", User.GetLastProChampionshipInfo()["description"]);
			info["webURL"] = "w";
			User.SetLastProChampionshipInfo(info);
			Assert.Equal(info.OrderBy(e => e.Key), User.GetLastProChampionshipInfo().OrderBy(e => e.Key));
			User.ClearLastProChampionshipInfo();
			Assert.Equal("", User.GetLastProChampionshipInfo()["prize"]);
		}
	}

	[Fact]
	public void ColourTablesClampAvatarSetsAndWrapListColours()
	{
		// Avatar colour sets out of range, -3 and 20, still return a colour. List colours wrap
		// (indices 45 and 19), paired index 3 equals plain index 6, and a negative list index
		// throws.
		Assert.Equal(new Color32(24, 107, 190, 255), (Color32)Utils.getAvatarColorSet(-3).primaryColor);
		Assert.Equal(new Color32(17, 166, 149, 255), (Color32)Utils.getAvatarColorSet(20).primaryColor);
		Assert.Equal(new Color32(38, 38, 38, 255), (Color32)Utils.getAvatarColorSet(5).secondaryColor);
		Assert.Equal(new Color32(195, 213, 233, 255), Utils.GetColorForIndex(45));
		Assert.Equal(new Color32(242, 245, 250, 255), Utils.GetColorForIndex(19));
		Assert.Equal(Utils.GetColorForIndex(6), Utils.GetColorForIndexPaired(3));
		Assert.ThrowsAny<ArgumentOutOfRangeException>(() => Utils.GetColorForIndex(-1));
	}

	[Fact]
	public void TrophyNamesMapKnownAndEmptyAndKeepUnknown()
	{
		// Trophy keys are matched case-insensitively. Some known keys map to an empty name, and
		// unknown keys are returned unchanged.
		Assert.Equal("Wannabe", Utils.GetTrophyName("luchador DEMOLEDOR i"));
		Assert.Equal("Fibra Óptica", Utils.GetTrophyName("Juego de pies III"));
		Assert.Equal("", Utils.GetTrophyName("Luchador estratega II"));
		Assert.Equal("Mystery Cup IV", Utils.GetTrophyName("Mystery Cup IV"));
	}
}
