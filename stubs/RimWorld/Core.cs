// Stands in for the game: its log, saving and loading (kept in memory), time, randomness and
// the few UnityEngine types that the mod calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public enum LoadSaveMode
    {
        Inactive,
        Saving,
        LoadingVars
    }

    public static class Log
    {
        // Every line is kept, so that a test can read what was shown.
        public static readonly List<string> lines = new List<string>();

        public static void Message(string text)
        {
            lines.Add(text);
            Console.WriteLine(text);
        }

        public static void Warning(string text) => Message("Warning: " + text);
    }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        public static readonly Dictionary<string, object> values = new Dictionary<string, object>();
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            // Saving stores the value even when it equals defaultValue, while RimWorld skips
            // writing such a value unless forceSave is set; the loaded result is the same.
            if (Scribe.mode == LoadSaveMode.Saving)
                Scribe.values[label] = value;
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
                value = Scribe.values.TryGetValue(label, out object saved) ? (T)saved : defaultValue;
        }
    }

    public static class Find
    {
        public static TickManager TickManager = new TickManager();
        public static readonly List<Map> Maps = new List<Map>();
    }

    public class TickManager
    {
        public int TicksGame;

        // Advances one tick and ticks the hediff comps of every living pawn while it stays spawned.
        public void DoSingleTick()
        {
            TicksGame++;
            foreach (Pawn pawn in Find.Maps.SelectMany(m => m.things).OfType<Pawn>().Where(p => !p.Dead).ToList())
            {
                foreach (HediffComp comp in pawn.health.hediffSet.GetAllComps())
                {
                    // The adjustment a comp returns is discarded here, while RimWorld's
                    // HediffWithComps adds it to the hediff's severity.
                    float severityAdjustment = 0f;
                    if (pawn.Spawned)
                        comp.CompPostTick(ref severityAdjustment);
                }
            }
        }
    }

    public static class Rand
    {
        private static readonly Random random = new Random();

        public static int Range(int min, int max) => random.Next(min, max);
    }

    public struct IntRange
    {
        public int min;
        public int max;

        public IntRange(int min, int max)
        {
            this.min = min;
            this.max = max;
        }

        public int RandomInRange => Rand.Range(min, max + 1);
    }

    public static class GenCollection
    {
        public static IEnumerable<T> InRandomOrder<T>(this IEnumerable<T> source) => source.OrderBy(_ => Rand.Range(0, int.MaxValue)).ToList();
    }
}

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);

        public static int CeilToInt(float f) => (int)Math.Ceiling(f);

        public static int RoundToInt(float f) => (int)Math.Round(f);
    }
}
