// Stand-in for the game's own classes, a host: its data tables, the home screen's handlers,
// the yes-or-no dialog and the id of the dialog that is open. Its handlers print what they do.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.UI;

public class DateFile
{
    public static DateFile instance = new DateFile();

    public int teachingOpening;

    // part -> place -> building index -> actor id
    public Dictionary<int, Dictionary<int, Dictionary<int, int>>> actorsWorkingDate = new Dictionary<int, Dictionary<int, Dictionary<int, int>>>();

    // part -> place -> building index -> [0] type, [1] level, [11] progress
    public Dictionary<int, Dictionary<int, Dictionary<int, int[]>>> homeBuildingsDate = new Dictionary<int, Dictionary<int, Dictionary<int, int[]>>>();

    // building type -> field -> value
    public Dictionary<int, Dictionary<int, string>> basehomePlaceDate = new Dictionary<int, Dictionary<int, string>>();

    public Dictionary<int, Dictionary<int, string>> massageDate = new Dictionary<int, Dictionary<int, string>>();

    // actor id -> field -> value
    public Dictionary<int, Dictionary<int, string>> actorsDate = new Dictionary<int, Dictionary<int, string>>();

    // actor id -> favour level towards the main actor
    public Dictionary<int, int> actorsFavor = new Dictionary<int, int>();

    public int mainActorId;

    public string GetActorDate(int id, int field, bool applyBonus)
    {
        return actorsDate.TryGetValue(id, out var fields) && fields.TryGetValue(field, out var value) ? value : "0";
    }

    public int GetActorFavor(bool isEnemy, int mainActorId, int actorId, bool getLevel, bool showText)
    {
        return actorsFavor.TryGetValue(actorId, out var favor) ? favor : 0;
    }

    public int MianActorID()
    {
        return mainActorId;
    }

    public string SetColoer(int colorId, string text, bool inverse)
    {
        return "<color=" + colorId + ">" + text + "</color>";
    }
}

public class HomeSystem
{
    public static HomeSystem instance = new HomeSystem();

    public int homeMapPartId;

    public int homeMapPlaceId;

    public int homeMapbuildingIndex;

    public Button canChanageActorButton = new Button();

    private int workingActorId;

    // Not inlined, so that the Harmony patches reach every caller.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetWorkingActor(int key)
    {
        workingActorId = key;
        Console.WriteLine("game: SetWorkingActor(" + key + ") ran");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChanageWorkingAcotr()
    {
        Console.WriteLine("game: ChanageWorkingAcotr() ran for actor " + workingActorId);
    }

    public void CloseActorWindow()
    {
        Console.WriteLine("game: actor window closed");
    }

    private void UpdateWorkingActor(int partId, int placeId, int buildingIndex)
    {
        string worker = DateFile.instance.actorsWorkingDate.TryGetValue(partId, out var places) && places.TryGetValue(placeId, out var buildings) && buildings.TryGetValue(buildingIndex, out var actor) ? "actor " + actor : "nobody";
        Console.WriteLine("game: building " + partId + "/" + placeId + "/" + buildingIndex + " refreshed, worker: " + worker);
    }
}

public class YesOrNoWindow
{
    public static YesOrNoWindow instance = new YesOrNoWindow();

    public Button yes = new Button();

    public void SetYesOrNoWindow(int clickId, string title, string text, bool backText, bool canClose)
    {
        OnClick.instance.ID = clickId;
        Console.WriteLine("dialog " + clickId + ": " + title + "\n" + text);
    }
}

public class OnClick
{
    public static OnClick instance = new OnClick();

    public int ID;
}
