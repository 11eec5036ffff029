using HarmonyLib;
using System.Runtime.CompilerServices;
using Wasteland.VehicleAlerts;
using System.Reflection.Emit;

namespace Harmony
{
    /// <summary>
    /// Mod entry point.
    /// The game will call InitMod(Mod) once your DLL is loaded.
    /// Use this to apply patches dynamically.
    /// </summary>
    public class Wasteland : IModApi
    {
        /// <summary>
        /// Applies every Harmony patch class in this assembly when the game loads the mod.
        /// </summary>
        public void InitMod(Mod _modInstance)
        {
            Log.Out(" Loading Patch: " + GetType());

            // Target all Harmony annotations in this assembly
            var harmony = new HarmonyLib.Harmony(GetType().ToString());
            harmony.PatchAll(System.Reflection.Assembly.GetExecutingAssembly());
        }
    }
}
