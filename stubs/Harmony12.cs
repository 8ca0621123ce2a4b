// Stand-in for Harmony12, the copy of Harmony that UnityModManager ships (served by no registry).
// It hands the patching on to the NuGet package Lib.Harmony.
using System;
using System.Reflection;

namespace Harmony12
{
    public class HarmonyInstance
    {
        private readonly HarmonyLib.Harmony harmony;

        private HarmonyInstance(string id)
        {
            harmony = new HarmonyLib.Harmony(id);
        }

        public static HarmonyInstance Create(string id)
        {
            return new HarmonyInstance(id);
        }

        public void PatchAll(Assembly assembly)
        {
            harmony.PatchAll(assembly);
        }
    }

    // Lib.Harmony reads the info of attributes whose class derives directly from HarmonyAttribute.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class HarmonyPatch : HarmonyLib.HarmonyAttribute
    {
        public HarmonyPatch(Type declaringType, string methodName)
        {
            info.declaringType = declaringType;
            info.methodName = methodName;
        }
    }
}
