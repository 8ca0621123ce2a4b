/*
 * A mod lets a villager who already works at one building in a home place be reassigned to another
 * building there. It asks first, and on confirmation it removes the villager's old post. It also
 * gives the mod a small settings panel. Two Harmony prefixes replace the game's actor-selection
 * and assignment methods, reading and writing DateFile.instance.actorsWorkingDate, which is nested
 * as part, then place, then building index, then actor id. The assignment prefix stores the target
 * part, place, building and worker in static fields. The confirmation callback and the reflective
 * refresh read those fields later, so they act on the most recent assignment request.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Harmony12;
using UnityEngine;
using UnityEngine.UI;
using UnityModManagerNet;

namespace simplePeople
{


    public static class Main
    {
        public static bool enabled;

        public static UnityModManager.ModEntry.ModLogger Logger;

        public static Settings settings;

        /// <summary>
        /// Runs once when the mod manager loads the mod. PatchAll applies every [HarmonyPatch]
        /// class in this assembly, nested ones included. Returning true reports a successful load.
        /// </summary>
        public static bool Load(UnityModManager.ModEntry modEntry)
        {
            Logger = modEntry.Logger;
            Logger.Log("one key booty mod start");
            settings = Settings.Load<Settings>(modEntry);
            HarmonyInstance.Create(modEntry.Info.Id).PatchAll(Assembly.GetExecutingAssembly());
            modEntry.OnToggle = OnToggle;
            modEntry.OnGUI = OnGUI;
            modEntry.OnSaveGUI = OnSaveGUI;

            return true;
        }
        private static void OnSaveGUI(UnityModManager.ModEntry modEntry)
        {
            settings.Save(modEntry);
        }
        /// <summary>
        /// Returning false when asked to turn off refuses the toggle. Main.enabled is only written
        /// on the turning-on path.
        /// </summary>
        public static bool OnToggle(UnityModManager.ModEntry modEntry, bool value)
        {
            if (!value)
                return false;

            Main.enabled = value;

            return true;
        }

        private static void OnGUI(UnityModManager.ModEntry modEntry)
        {
            GUILayout.BeginVertical("Box");
            GUILayout.Label("收获范围");
            string[] rangeOptions = { "单个建筑", "同类资源", "我全都要" };
            // SelectionGrid returns the clicked index, 0 to 2 across three columns. It is written
            // straight back into settings so the choice persists through OnSaveGUI.
            settings.numFavor = GUILayout.SelectionGrid(settings.numFavor, rangeOptions, 3);
            GUILayout.EndVertical();
        }
        [HarmonyPatch(typeof(HomeSystem), "SetWorkingActor")]
        public static class HomeSystem_SetWorkingActor_Patch
        {
            /// <summary>
            /// Returning false skips the game's own SetWorkingActor. It only records the chosen
            /// actor key into the private workingActorId field, injected by Harmony through the
            /// triple-underscore name, and enables the change button.
            /// </summary>
            static bool Prefix(HomeSystem __instance,ref int key ,ref int ___workingActorId)
            {
                if (!Main.enabled)
                {
                    return true;
                }
                ___workingActorId = key; 
                __instance.canChanageActorButton.interactable = true;
                return false;
            }
        }

        [HarmonyPatch(typeof(HomeSystem), "ChanageWorkingAcotr")]
        public static class HomeSystem_ChanageWorkingAcotr_Patch
        {

            /// <summary>
            /// These statics carry one assignment request from Prefix into setPeople,
            /// showPeopleDialog, setWorkId and update, which may run later from a dialog click.
            /// </summary>
            private static int newWorker;

            private static int partId;

            private static int placeId;

            private static int buildingIndex;

            private static string info;

            /// <summary>
            /// True once setWorkId has been added to the shared Yes button, so later dialogs do not
            /// stack duplicate listeners.
            /// </summary>
            private static bool listenState;

            /// <summary>
            /// Missing part or place levels of actorsWorkingDate are created with the assignment
            /// already inside, so no conflict check is needed there. An existing place goes through
            /// setPeople. Any exception is logged and returns true, letting the game's original
            /// method run.
            /// </summary>
            public static bool Prefix(HomeSystem __instance, ref int ___workingActorId)
            {
                if (!Main.enabled)
                {
                    return true;
                }
                partId = __instance.homeMapPartId;
                placeId = __instance.homeMapPlaceId;
                buildingIndex = __instance.homeMapbuildingIndex;
                newWorker = ___workingActorId;
                try
                {
                if (DateFile.instance.actorsWorkingDate.ContainsKey(partId))
                    {
                        if (DateFile.instance.actorsWorkingDate[partId].ContainsKey(placeId))
                        {
                            setPeople(__instance, ___workingActorId);
                        }
                        else
                        {
                            DateFile.instance.actorsWorkingDate[partId].Add(placeId, new Dictionary<int, int> { { buildingIndex, ___workingActorId } });
                            __instance.CloseActorWindow();
                            update(buildingIndex);
                        }
                    }
                    else
                    {
                        DateFile.instance.actorsWorkingDate.Add(partId, new Dictionary<int, Dictionary<int, int>>
                        {
                            { placeId, new Dictionary<int, int> { { buildingIndex, ___workingActorId } } }
                        });
                        __instance.CloseActorWindow();
                        update(buildingIndex);
                    }
                }
                catch (Exception ex)
                {

                    Main.Logger.Log("HomeSystem_ChanageWorkingAcotr_Patch_Prefix :" + ex);
                    return true;
                }
                return false;
            }
            /// <summary>
            /// 更新
            /// </summary>
            private static void update(int pos)
            {
                // UpdateWorkingActor is non-public, so it is called through reflection with the
                // captured partId and placeId. Prefix must have set those fields first.
                MethodInfo method = HomeSystem.instance.GetType().GetMethod("UpdateWorkingActor", BindingFlags.NonPublic | BindingFlags.Instance);
                object[] parameters = new object[3]
                {
                    partId,
                    placeId,
                    pos
                };
                method.Invoke(HomeSystem.instance, parameters);
            }

            /// <summary>
            /// Integer percentages against the place's base value at column 91. For example,
            /// building[11] = 300, base 1000 and a level pct of 84 give "30% (+8% / …)", with
            /// division truncating.
            /// </summary>
            private static string getProgress(int partId, int placeId, int buildingIndex, int id)
            {
                int[] building = DateFile.instance.homeBuildingsDate[partId][placeId][buildingIndex];
                int progressBase = int.Parse(DateFile.instance.basehomePlaceDate[building[0]][91]);
                int buildingLevelPct = GetBuildingLevelPct(partId, placeId, buildingIndex, id);
                return string.Format("{0}% (+{1}% / {2})", building[11] * 100 / progressBase, buildingLevelPct * 100 / progressBase, DateFile.instance.massageDate[7006][1]);
            }
            /// <summary>
            /// Rate starts at 40 plus ten per favor level. Actor field 4 then shifts it: at most 0
            /// gives −30, at most 20 gives −20, at most 40 gives −10, at least 100 gives +30, at
            /// least 80 gives +20, at least 60 gives +10, and 41–59 leaves it unchanged. For
            /// example, favor 3 and field 4 of 50 give rate 70. An attribute of 120 scales to 84,
            /// and a divisor of 12 turns that into 700, which is clamped to 200.
            /// </summary>
            public static int GetBuildingLevelPct(int partId, int placeId, int buildingIndex, int id)
            {
                int[] building = DateFile.instance.homeBuildingsDate[partId][placeId][buildingIndex];
                int attributeId = int.Parse(DateFile.instance.basehomePlaceDate[building[0]][33]);
                int actorField4 = int.Parse(DateFile.instance.GetActorDate(id, 4, false));
                int rate = 40 + DateFile.instance.GetActorFavor(false, DateFile.instance.MianActorID(), id, true, false) * 10;
                if (actorField4 <= 0)
                {
                    rate -= 30;
                }
                else if (actorField4 <= 20)
                {
                    rate -= 20;
                }
                else if (actorField4 <= 40)
                {
                    rate -= 10;
                }
                else if (actorField4 >= 100)
                {
                    rate += 30;
                }
                else if (actorField4 >= 80)
                {
                    rate += 20;
                }
                else if (actorField4 >= 60)
                {
                    rate += 10;
                }
                // An attribute id of 0 or less means the place uses no attribute, so the value is
                // 0 before scaling and the clamp lifts the result to 50.
                int attributeValue = (attributeId <= 0) ? 0 : int.Parse(DateFile.instance.GetActorDate(id, attributeId, true));
                if (attributeId == 18)
                {
                    attributeValue += 100;
                }
                // Column 51 plus the building level minus one. Mathf.Max keeps it at least 1 so
                // the division below cannot divide by zero.
                int divisor = Mathf.Max(int.Parse(DateFile.instance.basehomePlaceDate[building[0]][51]) + (building[1] - 1), 1);
                attributeValue = attributeValue * Mathf.Max(rate, 0) / 100;
                return Mathf.Clamp(attributeValue * 100 / divisor, 50, 200);
            }
            private static void setPeople(HomeSystem homeSystem, int workingActorId)
            {
                if (!Main.enabled)
                {
                    return;
                }
                bool worksElsewhere = false;
                try
                {
                    // ToList takes a snapshot, so the dictionary can be changed safely while
                    // iterating. Only the first other building holding this actor is reported.
                    foreach (KeyValuePair<int, int> item in DateFile.instance.actorsWorkingDate[partId][placeId].ToList())
                    {
                        if (item.Value == workingActorId && item.Key != buildingIndex)
                        {
                            string progress = getProgress(partId, placeId, buildingIndex, workingActorId);
                            int[] building = DateFile.instance.homeBuildingsDate[partId][placeId][item.Key];
                            string buildingName = DateFile.instance.SetColoer(20004, DateFile.instance.basehomePlaceDate[building[0]][0], false);
                            info = string.Format("村民正位于{1}号{2}\n\n预期进度<color=#E3C66DFF>{0}</color>\n\n确认派遣村民吗？", progress, item.Key, buildingName);
                            worksElsewhere = true;
                            break;
                        }
                    }
                    // A conflict defers the write until the player confirms. Otherwise the target
                    // building is set or added directly, and the window closes and refreshes.
                    if (worksElsewhere)
                    {
                        showPeopleDialog();
                    }
                    else
                    {
                        if (DateFile.instance.actorsWorkingDate[partId][placeId].ContainsKey(buildingIndex))
                        {
                            DateFile.instance.actorsWorkingDate[partId][placeId][buildingIndex] = newWorker;
                        }
                        else
                        {
                            DateFile.instance.actorsWorkingDate[partId][placeId].Add(buildingIndex, newWorker);
                        }
                        homeSystem.CloseActorWindow();
                        update(buildingIndex);
                    }
                }
                catch (Exception ex)
                {
                    Main.Logger.Log("HomeSystem_ChanageWorkingAcotr_Patch_Postfix :" + ex);
                }
            }
            public static void showPeopleDialog()
            {
                // While teachingOpening is positive, no dialog appears, so nothing is assigned for
                // this request.
                if (DateFile.instance.teachingOpening <= 0)
                {
                    if (!listenState)
                    {
                        // The Yes button is shared by all yes/no windows, so setWorkId fires for
                        // every confirmation and must filter by window id itself.
                        YesOrNoWindow.instance.yes.onClick.AddListener(setWorkId);
                        listenState = true;
                    }
                    YesOrNoWindow.instance.SetYesOrNoWindow(10001, "村民派遣", info, false, true);
                }
            }
            public static void setWorkId()
            {
                // Acts only when the confirmed window is the one opened with id 10001 in
                // showPeopleDialog.
                if (OnClick.instance.ID == 10001)
                {
                    // The actor's old building is searched for again at click time. The target is
                    // set first, the old entry is removed, and the old building is refreshed. If
                    // no old entry remains, only the target refresh below runs.
                    foreach (KeyValuePair<int, int> item in DateFile.instance.actorsWorkingDate[partId][placeId].ToList())
                    {
                        if (item.Value == newWorker && item.Key != buildingIndex)
                        {
                            if (DateFile.instance.actorsWorkingDate[partId][placeId].ContainsKey(buildingIndex))
                            {
                                DateFile.instance.actorsWorkingDate[partId][placeId][buildingIndex] = newWorker;
                            }
                            else
                            {
                                DateFile.instance.actorsWorkingDate[partId][placeId].Add(buildingIndex, newWorker);
                            }
                            DateFile.instance.actorsWorkingDate[partId][placeId].Remove(item.Key);
                            update(item.Key);
                            break;
                        }
                    }
                    HomeSystem.instance.CloseActorWindow();
                    update(buildingIndex);
                }
            }
        }

        /// <summary>
        /// Values persist through ModSettings.Save and Load. Among the shown code, only numFavor is
        /// written, by OnGUI.
        /// </summary>
        public class Settings : UnityModManager.ModSettings
        {
            public int numChild = 1;
            public bool skip = true;
            public bool simpleMake = true;
            public bool unBuildLimit = true;
            public bool npcUpLimit;
            public int numBuild;
            public bool unlockAll;
            public int numFavor;
            public override void Save(UnityModManager.ModEntry modEntry)
            {
                Save(this, modEntry);
            }
        }
    }
}
