using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;

namespace Wasteland
{
    /// <summary>
    /// Narrows the outside temperature swing by rewriting a constant in the method body.
    /// </summary>
    [HarmonyPatch(typeof(PlayerEntityStats), "GetOutsideTemperature")]
    public class Patch_ShelterTempRange
    {
        private const float OldRange = 30f;
        private const float NewRange = 15f;

        // IEnumerable of instructions -> manipulate -> yield back
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (var ci in instructions)
            {
                // Look for the literal 30f being pushed
                if (ci.opcode == OpCodes.Ldc_R4 && ci.operand is float f)
                {
                    // Any 30f literal in the method is rewritten, not one particular use; a
                    // tolerance is used for the float comparison.
                    if (Math.Abs(f - OldRange) < 0.001f)
                    {
                        // Replace 30f with 15f, keeping the same opcode (ldc.r4)
                        // This keeps jump targets/labels intact.
                        ci.operand = NewRange;
                    }
                }

                // Yield the (possibly modified) instruction
                yield return ci;
            }
        }
    }
}
