// Stand-in for the Unity engine, a host: Mathf does the real work, GUILayout draws as plain text
// on the console, and UI.Button holds its state and listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Mathf
    {
        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }

        public static int Clamp(int value, int min, int max)
        {
            return Math.Clamp(value, min, max);
        }
    }

    public static class GUILayout
    {
        // The option the player clicks in the next SelectionGrid; the host sets it before drawing.
        public static int? clicked;

        public static void BeginVertical(string style)
        {
            Console.WriteLine("[" + style + "]");
        }

        public static void EndVertical()
        {
            Console.WriteLine("[/]");
        }

        public static void Label(string text)
        {
            Console.WriteLine(text);
        }

        public static int SelectionGrid(int selected, string[] texts, int xCount)
        {
            selected = clicked ?? selected;
            clicked = null;
            for (int i = 0; i < texts.Length; i++)
            {
                Console.Write(i == selected ? "(*) " + texts[i] : "( ) " + texts[i]);
                Console.Write((i + 1) % xCount == 0 ? "\n" : "  ");
            }
            return selected;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners)
            {
                call();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Button
    {
        public bool interactable;

        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}
