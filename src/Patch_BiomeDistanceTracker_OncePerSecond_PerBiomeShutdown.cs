/*
 * Hooks the local player's Update to add horizontal travel, roughly once a second, to a per-biome
 * distance cvar for each tracked biome. Fractions of a meter build up in a per-biome remainder,
 * and whole meters wait in pendingWhole until they are written to the cvar. When a biome's cvar
 * reaches the limit, the biome is disabled and its flag cvar is set to 1. Both cvars are read back
 * whenever a new player instance appears. All state is static, so it follows one local player at a
 * time.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

[HarmonyPatch(typeof(EntityPlayerLocal), "Update")]
public class Patch_BiomeDistanceTracker_OncePerSecond_PerBiomeShutdown
{
    private const float SAMPLE_PERIOD_SEC = 1f;
    /// <summary>
    /// Cap in whole meters: the distance cvar is never raised past it, and reaching it disables the
    /// biome.
    /// </summary>
    private const int SHUTDOWN_METERS = 5050;
    /// <summary>
    /// Moves shorter than this between samples (compared squared, against 0.0025) are ignored, so
    /// small jitter while standing doesn't add up.
    /// </summary>
    private const float MIN_DELTA_TO_COUNT = 0.05f;

    private static Vector3 _lastPos;
    private static bool _hasLastPos;

    private static EntityPlayerLocal _player;
    private static string _lastBiome;
    private static float _lastSampleTime;
    private static bool _initChecked;

    private static readonly BiomeAcc[] Tracked = new BiomeAcc[]
    {
        new BiomeAcc("desert")
    };

    /// <summary>
    /// Declared after Tracked because static initializers run in text order; if they were swapped,
    /// BuildMap would read a null array.
    /// </summary>
    private static readonly Dictionary<string, BiomeAcc> _byName = BuildMap();

    private class BiomeAcc
    {
        public readonly string name;
        public readonly string distCvar;
        public readonly string offCvar;
        /// <summary>
        /// Fraction of a meter carried from one sample to the next.
        /// </summary>
        public float remainder;
        public int pendingWhole;
        public bool disabled;
        public BiomeAcc(string biome)
        {
            name = biome;
            distCvar = "player_m_" + biome;
            offCvar = "biome_disabled_" + biome;
        }
    }

    private static Dictionary<string, BiomeAcc> BuildMap()
    {
        Dictionary<string, BiomeAcc> dict = new Dictionary<string, BiomeAcc>(Tracked.Length);
        for (int i = 0; i < Tracked.Length; i++)
            dict[Tracked[i].name] = Tracked[i];
        return dict;
    }

    private static void Postfix(EntityPlayerLocal __instance)
    {
        GameManager gm = GameManager.Instance;
        if (__instance == null || gm == null || gm.World == null)
            return;

        // Another player, as after loading another save, starts over from its own cvars and a new
        // baseline.
        if (__instance != _player)
        {
            _player = __instance;
            _initChecked = false;
            _hasLastPos = false;
        }

        // Runs once per player; it restores the disabled state from saved cvars.
        if (!_initChecked)
        {
            for (int i = 0; i < Tracked.Length; i++)
            {
                var b = Tracked[i];
                b.disabled = false;
                b.remainder = 0f;
                // A biome starts disabled if its flag is set or its saved distance already reached
                // the cap.
                if (__instance.GetCVar(b.offCvar) > 0f || __instance.GetCVar(b.distCvar) >= SHUTDOWN_METERS)
                {
                    b.disabled = true;
                    __instance.SetCVar(b.offCvar, 1f);
                }
            }
            __instance.bPlayerStatsChanged = true;
            _initChecked = true;
        }

        float now = Time.time;
        // Frames between samples return early, so at most one sample runs per second of game time.
        if (now - _lastSampleTime < SAMPLE_PERIOD_SEC)
            return;
        _lastSampleTime = now;

        Vector3 pos = __instance.position;
        // The first sample after a player change only records a baseline, so no movement is
        // counted before it.
        if (!_hasLastPos)
        {
            _lastPos = pos;
            _hasLastPos = true;
            _lastBiome = GetBiomeName(pos);
            return;
        }

        // Only x and z count, so vertical movement such as falling adds nothing.
        float dx = pos.x - _lastPos.x;
        float dz = pos.z - _lastPos.z;
        float sqrDist = dx * dx + dz * dz;

        string curBiome = GetBiomeName(pos);

        // Leaving a biome drops its fraction, so partial meters don't carry over into a later
        // visit.
        if (_lastBiome != null && curBiome != _lastBiome && _byName.TryGetValue(_lastBiome, out var prev))
            prev.remainder = 0f;

        if (sqrDist >= MIN_DELTA_TO_COUNT * MIN_DELTA_TO_COUNT)
        {
            float dist = Mathf.Sqrt(sqrDist);
            if (_byName.TryGetValue(curBiome, out var acc) && !acc.disabled)
            {
                acc.remainder += dist;
                if (acc.remainder >= 1f)
                {
                    // For example, a remainder of 0.7 plus a move of 1.6 gives 2.3: 2 goes to
                    // pendingWhole and 0.3 stays.
                    int whole = Mathf.FloorToInt(acc.remainder);
                    acc.remainder -= whole;
                    acc.pendingWhole += whole;
                }
            }
        }

        bool changed = false;
        for (int i = 0; i < Tracked.Length; i++)
        {
            var b = Tracked[i];
            if (b.disabled || b.pendingWhole <= 0)
                continue;

            float totalMeters = __instance.GetCVar(b.distCvar);
            if (totalMeters < SHUTDOWN_METERS)
            {
                // For example, a cvar of 5048 with 5 pending gives roomLeft 2, so the cvar becomes
                // 5050 and the check below disables the biome.
                int roomLeft = Mathf.Max(0, SHUTDOWN_METERS - Mathf.FloorToInt(totalMeters));
                int add = b.pendingWhole > roomLeft ? roomLeft : b.pendingWhole;
                if (add > 0)
                {
                    totalMeters += add;
                    __instance.SetCVar(b.distCvar, Mathf.Floor(totalMeters));
                    changed = true;
                }
            }
            // Pending meters are cleared even when they don't fit, so anything beyond the cap is
            // dropped.
            b.pendingWhole = 0;

            if (totalMeters >= SHUTDOWN_METERS && !b.disabled)
            {
                b.disabled = true;
                __instance.SetCVar(b.offCvar, 1f);
                changed = true;
            }
        }

        if (changed)
            __instance.bPlayerStatsChanged = true;

        _lastPos = pos;
        _lastBiome = curBiome;
    }

    private static string GetBiomeName(Vector3 p)
    {
        var b = GameManager.Instance.World.GetBiome((int)p.x, (int)p.z);
        // A spot with no biome yields "unknown", which isn't in the map, so movement there counts
        // toward nothing.
        return b != null ? b.m_sBiomeName : "unknown";
    }
}
