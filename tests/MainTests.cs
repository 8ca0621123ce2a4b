/*
 * Tests the simplePeople mod against the stub game: its load, toggle, settings window, the Harmony
 * prefixes on the home screen's pick and change handlers, the yes-button move and the work-rate
 * formula. One mod entry in a fresh temp folder is loaded once by the static initializers, and the
 * text that load printed is kept in loadOutput. Most tests call Village, which swaps in new
 * DateFile and HomeSystem instances with a small layout and turns the mod back on. They then drive
 * the game's handlers with console output captured by Output, and check actorsWorkingDate and the
 * printed lines. The patches and instances are static, so tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using simplePeople;
using UnityEngine;
using UnityModManagerNet;
using Xunit;
using static simplePeople.Main.HomeSystem_ChanageWorkingAcotr_Patch;
using Working = System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, int>>>;

// The Harmony patches and the game's instances are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MainTests
{
    /// <summary>
    /// A temp subdirectory of its own keeps the Settings.xml written by the settings test out of
    /// any other folder.
    /// </summary>
    private static readonly UnityModManager.ModEntry entry = new(new UnityModManager.ModInfo { Id = "simplePeople" }, Directory.CreateTempSubdirectory().FullName);

    /// <summary>
    /// Initialized after entry in textual order, so Load runs once with a ready entry before any
    /// test reads it.
    /// </summary>
    private static readonly string loadOutput = Output(() => Load(entry));

    /// <summary>
    /// Workers of part 1, place 2 keyed by building index; it throws if Village's table lacks that
    /// part or place.
    /// </summary>
    private static Dictionary<int, int> Place => DateFile.instance.actorsWorkingDate[1][2];

    // Patches once: a later Load first takes the earlier patches away.
    private static void Load(UnityModManager.ModEntry modEntry)
    {
        // Removes the patches held under the "simplePeople" id, so a second load still leaves
        // exactly one prefix per method.
        new Harmony("simplePeople").UnpatchAll("simplePeople");
        Main.Load(modEntry);
    }

    private static string Output(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter output = new();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            // Restored in finally, so an action that throws does not leave later tests writing
            // into a dead buffer.
            Console.SetOut(console);
        }
        return output.ToString();
    }

    // Part 1, place 2: buildings 0 and 1 of type 1, building 1 open with progress 150; actor 7 works at 120.
    private static void Village(Working working)
    {
        // Toggling on first undoes GameHandlersRunWhileTheModIsOff, which sets Main.enabled to
        // false.
        Assert.True(entry.OnToggle(entry, true));
        DateFile.instance = new DateFile { actorsWorkingDate = working };
        DateFile.instance.massageDate[7006] = new() { [1] = "base" };
        DateFile.instance.basehomePlaceDate[1] = new() { [0] = "Field", [33] = "5", [51] = "50", [91] = "300" };
        DateFile.instance.homeBuildingsDate[1] = new() { [2] = new() { [0] = new int[12], [1] = new int[12] } };
        // The chained assignment gives both buildings type 1.
        DateFile.instance.homeBuildingsDate[1][2][0][0] = DateFile.instance.homeBuildingsDate[1][2][1][0] = 1;
        DateFile.instance.homeBuildingsDate[1][2][1][1] = 1;
        DateFile.instance.homeBuildingsDate[1][2][1][11] = 150;
        DateFile.instance.actorsDate[7] = new() { [4] = "50", [5] = "100" };
        DateFile.instance.actorsFavor[7] = 2;
        HomeSystem.instance = new HomeSystem { homeMapPartId = 1, homeMapPlaceId = 2, homeMapbuildingIndex = 1 };
        // Clears any dialog id a prior test left, such as 10001, so no dialog counts as open.
        OnClick.instance.ID = 0;
    }

    /// <summary>
    /// At(0, 9) builds {1: {2: {0: 9}}}, with actor 9 at building 0 of part 1, place 2.
    /// </summary>
    private static Working At(int building, int actor) => new() { [1] = new() { [2] = new() { [building] = actor } } };

    private static string PickAndChange(int actor) => Output(() =>
    {
        HomeSystem.instance.SetWorkingActor(actor);
        HomeSystem.instance.ChanageWorkingAcotr();
    });

    [Fact]
    public void LoadLogsPatchesAndRegisters()
    {
        Assert.Contains("[simplePeople] one key booty mod start", loadOutput);
        Assert.Single(Harmony.GetPatchInfo(typeof(HomeSystem).GetMethod("SetWorkingActor")).Prefixes);
        Assert.Single(Harmony.GetPatchInfo(typeof(HomeSystem).GetMethod("ChanageWorkingAcotr")).Prefixes);
        Assert.NotNull(entry.OnToggle);
        Assert.NotNull(entry.OnGUI);
        Assert.NotNull(entry.OnSaveGUI);
    }

    [Fact]
    public void ToggleOnAnswersTrueAndOffLeavesTheModOn()
    {
        Assert.True(entry.OnToggle(entry, true));
        // Toggling off answers false, yet Main.enabled stays true.
        Assert.False(entry.OnToggle(entry, false));
        Assert.True(Main.enabled);
    }

    [Fact]
    public void SettingsWindowChoiceIsSavedAndLoadedBack()
    {
        // The next SelectionGrid returns option 2, and the stub then clears clicked.
        GUILayout.clicked = 2;
        Assert.Contains("收获范围", Output(() => entry.OnGUI(entry)));
        Assert.Equal(2, Main.settings.numFavor);
        entry.OnSaveGUI(entry);
        Assert.Contains("<numFavor>2</numFavor>", File.ReadAllText(Path.Combine(entry.Path, "Settings.xml")));
        // Zeroed in memory, so the 2 seen after reloading from a new entry on the same path can
        // only come from the file.
        Main.settings.numFavor = 0;
        Load(new UnityModManager.ModEntry(entry.Info, entry.Path));
        Assert.Equal(2, Main.settings.numFavor);
    }

    [Fact]
    public void PickOnlyRecordsTheActor()
    {
        Village(At(0, 9));
        // No "game:" line means the prefix skipped the game's own SetWorkingActor.
        Assert.DoesNotContain("game:", Output(() => HomeSystem.instance.SetWorkingActor(7)));
        Assert.True(HomeSystem.instance.canChanageActorButton.interactable);
        Assert.Equal(At(0, 9)[1][2], Place);
    }

    [Fact]
    public void ChangeAssignsThePickToAFreeSlotOrOverTheWorkerThere()
    {
        // Building 1 is free here; the second village puts actor 9 on building 1 to check that the
        // pick replaces him.
        Village(At(0, 9));
        string output = PickAndChange(7);
        Assert.Equal(7, Place[1]);
        Assert.Contains("game: actor window closed", output);
        Assert.Contains("game: building 1/2/1 refreshed, worker: actor 7", output);
        Village(At(1, 9));
        PickAndChange(7);
        Assert.Equal(7, Place[1]);
    }

    [Fact]
    public void ChangeMakesAMissingPartOrPlaceWithTheOneAssignmentAndRefreshes()
    {
        // Covers an empty table and a part that has no place 2.
        foreach (Working working in new[] { new Working(), new Working { [1] = new() } })
        {
            Village(working);
            string output = PickAndChange(7);
            Assert.Equal(7, Place[1]);
            Assert.Contains("game: actor window closed", output);
            Assert.Contains("game: building 1/2/1 refreshed, worker: actor 7", output);
        }
    }

    [Fact]
    public void ChangeAsksBeforeMovingAnActorFromAnotherBuilding()
    {
        Village(At(0, 7));
        string output = PickAndChange(7);
        // A dialog opens instead of a move: the open id becomes 10001 and the table is unchanged.
        Assert.Equal(10001, OnClick.instance.ID);
        Assert.Contains("村民派遣", output);
        Assert.Contains("村民正位于0号<color=20004>Field</color>", output);
        Assert.Contains("50% (+40% / base)", output);
        Assert.Equal(At(0, 7)[1][2], Place);
    }

    [Fact]
    public void NoDialogWhileTeachingOpening()
    {
        Village(At(0, 7));
        // Any nonzero teachingOpening suppresses the dialog, so the id stays at Village's 0.
        DateFile.instance.teachingOpening = 1;
        Assert.DoesNotContain("村民派遣", PickAndChange(7));
        Assert.Equal(0, OnClick.instance.ID);
    }

    [Fact]
    public void YesMovesTheActor()
    {
        Village(At(0, 7));
        PickAndChange(7);
        string output = Output(YesOrNoWindow.instance.yes.onClick.Invoke);
        Assert.Equal(At(1, 7)[1][2], Place);
        // Yes frees building 0 and puts actor 7 on building 1, refreshing both buildings.
        Assert.Contains("game: building 1/2/0 refreshed, worker: nobody", output);
        Assert.Contains("game: actor window closed", output);
        Assert.Contains("game: building 1/2/1 refreshed, worker: actor 7", output);
    }

    [Fact]
    public void YesOfAnotherDialogMovesNobody()
    {
        Village(At(0, 7));
        PickAndChange(7);
        // Another dialog's id, so the yes listener leaves the assignment alone.
        OnClick.instance.ID = 5;
        YesOrNoWindow.instance.yes.onClick.Invoke();
        Assert.Equal(At(0, 7)[1][2], Place);
    }

    [Fact]
    public void GameHandlersRunWhileTheModIsOff()
    {
        Village(new Working());
        // With the mod off, both game handlers run as is and nothing is assigned.
        Main.enabled = false;
        string output = PickAndChange(7);
        Assert.Contains("game: SetWorkingActor(7) ran", output);
        Assert.Contains("game: ChanageWorkingAcotr() ran for actor 7", output);
        Assert.Empty(DateFile.instance.actorsWorkingDate);
    }

    [Fact]
    public void WorkRateFollowsFavourAttributeAndLevel()
    {
        Village(new Working());
        // Favour 2, field 4 at 50 and building level 1 give 120.
        Assert.Equal(120, GetBuildingLevelPct(1, 2, 1, 7));
    }

    [Theory]
    [InlineData(0, 60)]
    [InlineData(20, 80)]
    [InlineData(40, 100)]
    [InlineData(60, 140)]
    [InlineData(80, 160)]
    [InlineData(100, 180)]
    public void WorkRateShiftsByField4Band(int field4, int pct)
    {
        Village(new Working());
        DateFile.instance.actorsDate[7][4] = field4.ToString();
        // From 40 to 60 the step is 40 points; the other steps of 20 add 20.
        Assert.Equal(pct, GetBuildingLevelPct(1, 2, 1, 7));
    }

    [Fact]
    public void WorkRateIsClampedAndAttribute18AddsHundred()
    {
        Village(new Working());
        // Favour -4 gives 50, the lowest value the test expects.
        DateFile.instance.actorsFavor[7] = -4;
        Assert.Equal(50, GetBuildingLevelPct(1, 2, 1, 7));
        DateFile.instance.actorsFavor[7] = 2;
        // Building field 33 set to 18 makes actor field 18 count, and at 100 the rate becomes 200.
        DateFile.instance.basehomePlaceDate[1][33] = "18";
        DateFile.instance.actorsDate[7][18] = "100";
        Assert.Equal(200, GetBuildingLevelPct(1, 2, 1, 7));
    }
}
