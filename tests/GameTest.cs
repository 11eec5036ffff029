/*
 * Gives every test the same starting state. The mod loads once per test run through a Lazy. Each
 * constructor replaces GameManager.Instance and ConnectionManager.Instance and sends console
 * output to a private log. Dispose puts back the console and the culture a test may change.
 * Parallel runs are switched off because these statics are shared.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loads the mod once, as the game does, and gives each test a fresh world and a log to read.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected static readonly string ModFolder = Metadata("ModFolder");
    private static readonly Lazy<Mod> Loaded = new Lazy<Mod>(() => Mod.Load(ModFolder));

    private readonly StringWriter log = new StringWriter();
    private readonly TextWriter console = Console.Out;
    private readonly CultureInfo culture = CultureInfo.CurrentCulture;

    protected GameTest()
    {
        _ = Loaded.Value;
        GameManager.Instance = new GameManager();
        GameManager.IsDedicatedServer = false;
        ConnectionManager.Instance = new ConnectionManager();
        Console.SetOut(log);
    }

    protected static Mod LoadedMod => Loaded.Value;

    protected string Log => log.ToString();

    /// <summary>
    /// Counts lines, not occurrences: two log lines holding "Tooltip" give 2.
    /// </summary>
    protected int Logged(string _text) => Log.Split('\n').Count(l => l.Contains(_text));

    /// <summary>
    /// First throws if the test assembly has no metadata with that key.
    /// </summary>
    protected static string Metadata(string _key) =>
        typeof(GameTest).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == _key).Value;

    public void Dispose()
    {
        Console.SetOut(console);
        CultureInfo.CurrentCulture = culture;
    }
}
