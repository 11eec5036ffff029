// The host: loads the mod folder as the game does, then runs console commands from standard input.
using System;

public static class Program
{
    public static void Main(string[] _args)
    {
        Mod.Load(_args.Length > 0 ? _args[0] : "build/The_Wasteland");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            SdtdConsole.Instance.ExecuteSync(line);
        }
    }
}
