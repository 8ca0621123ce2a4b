// Plays UnityModManager and the player: loads the mod, then runs one command a line from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityModManagerNet;

// The mod folder is the program's own directory, so Settings.xml is written and read next to the
// executable.
var entry = new UnityModManager.ModEntry(new UnityModManager.ModInfo { Id = "simplePeople" }, AppContext.BaseDirectory);
// Load must run before any command, because it assigns the OnToggle, OnGUI and OnSaveGUI callbacks
// that toggle, settings and save call.
simplePeople.Main.Load(entry);
DateFile game = DateFile.instance;
HomeSystem home = HomeSystem.instance;
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (word.Length == 0)
    {
        continue;
    }
    Console.WriteLine("> " + line);
    // number[i] is word[i + 1] parsed as an int, and 0 where it does not parse: "building 1 2 0 1
    // 1 150" gives [1, 2, 0, 1, 1, 150].
    int[] number = word.Skip(1).Select(w => int.TryParse(w, out int n) ? n : 0).ToArray();
    switch (word[0])
    {
        case "message":
            // Text is everything from the fourth word on, rejoined with single spaces.
            Table(game.massageDate, number[0])[number[1]] = string.Join(" ", word.Skip(3));
            break;
        case "type":
            // Words 2 to 5 are stored as text in fields 0, 33, 51 and 91 of that building type.
            game.basehomePlaceDate[number[0]] = new Dictionary<int, string> { [0] = word[2], [33] = word[3], [51] = word[4], [91] = word[5] };
            break;
        case "building":
            // Only type [0], level [1] and progress [11] are filled; the other slots stay 0.
            int[] building = new int[12];
            building[0] = number[3];
            building[1] = number[4];
            building[11] = number[5];
            Table(Table(game.homeBuildingsDate, number[0]), number[1])[number[2]] = building;
            break;
        case "actor":
            game.actorsFavor[number[0]] = number[1];
            // Each word from the fourth on is a field=value pair such as 4=50; the value is stored
            // as text.
            foreach (string[] field in word.Skip(3).Select(w => w.Split('=')))
            {
                Table(game.actorsDate, number[0])[int.Parse(field[0])] = field[1];
            }
            break;
        case "toggle":
            Console.WriteLine(entry.OnToggle(entry, word[1] == "on"));
            break;
        case "open":
            // Picks the open building by part, place and index, which pick and change then act on.
            home.homeMapPartId = number[0];
            home.homeMapPlaceId = number[1];
            home.homeMapbuildingIndex = number[2];
            break;
        case "pick":
            home.SetWorkingActor(number[0]);
            Console.WriteLine("change button interactable: " + home.canChanageActorButton.interactable);
            break;
        case "change":
            home.ChanageWorkingAcotr();
            break;
        case "yes":
            YesOrNoWindow.instance.yes.onClick.Invoke();
            break;
        case "settings":
            // "settings 2" makes the next SelectionGrid return option 2; a bare "settings" clears
            // any pending click, so the grid keeps its current choice.
            GUILayout.clicked = word.Length > 1 ? number[0] : null;
            entry.OnGUI(entry);
            break;
        case "save":
            entry.OnSaveGUI(entry);
            Console.WriteLine(File.ReadAllText(Path.Combine(entry.Path, "Settings.xml")));
            break;
        default:
            Console.WriteLine("unknown command: " + word[0]);
            break;
    }
}

// Gets the inner table for key, creating and storing an empty one first, so commands can name keys
// the game has not filled yet.
static Dictionary<int, T> Table<T>(Dictionary<int, Dictionary<int, T>> table, int key)
{
    if (!table.TryGetValue(key, out var inner))
    {
        table[key] = inner = new Dictionary<int, T>();
    }
    return inner;
}
