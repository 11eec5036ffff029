using System.Collections.Generic;

/// <summary>
/// Lookups ignore case, so a differently cased perk name in progression still matches this entry.
/// </summary>
internal static class HideUntilLearnedConfig
{
    // perk names we want to hide until learned
    internal static readonly HashSet<string> PerkNames =
        new HashSet<string>(new[] { "perkWastelandSurvivor" }, System.StringComparer.OrdinalIgnoreCase);
}
