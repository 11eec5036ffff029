// Stand-in for the game's API: mod loading, the log, asset loading and the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

public interface IModApi
{
    void InitMod(Mod _modInstance);
}

public class Mod
{
    public static readonly List<Mod> Loaded = new List<Mod>();

    public string Name;
    public string Path;
    public Assembly Assembly;

    /// <summary>
    /// Loads a mod folder as the game does: the name from ModInfo.xml, the DLL, then InitMod on
    /// every IModApi class in it.
    /// </summary>
    public static Mod Load(string _folder)
    {
        var path = System.IO.Path.GetFullPath(_folder);
        var mod = new Mod { Path = path };
        mod.Name = XDocument.Load(System.IO.Path.Combine(path, "ModInfo.xml")).Root.Element("Name").Attribute("value").Value;
        mod.Assembly = Assembly.LoadFrom(System.IO.Path.Combine(path, mod.Name + ".dll"));
        Loaded.Add(mod);
        foreach (var type in mod.Assembly.GetTypes().Where(t => typeof(IModApi).IsAssignableFrom(t) && !t.IsAbstract))
        {
            ((IModApi)Activator.CreateInstance(type)).InitMod(mod);
        }
        return mod;
    }
}

public static class Log
{
    public static void Out(string _text)
    {
        Console.WriteLine(_text);
    }
}

public static class DataLoader
{
    /// <summary>
    /// Resolves "#@modfolder(Name):file?asset" to a loaded mod's folder. The stand-in cannot read
    /// bundles: when the file is there it gives a clip named after the asset, else null.
    /// </summary>
    public static T LoadAsset<T>(string _path) where T : class
    {
        const string prefix = "#@modfolder(";
        if (_path.StartsWith(prefix))
        {
            int close = _path.IndexOf("):", StringComparison.Ordinal);
            var name = _path.Substring(prefix.Length, close - prefix.Length);
            var mod = Mod.Loaded.FirstOrDefault(m => m.Name == name);
            if (mod == null)
            {
                return null;
            }
            _path = System.IO.Path.Combine(mod.Path, _path.Substring(close + 2));
        }
        int query = _path.IndexOf('?');
        if (query < 0 || !File.Exists(_path.Substring(0, query)))
        {
            return null;
        }
        return new UnityEngine.AudioClip { name = _path.Substring(query + 1) } as T;
    }
}

public struct CommandSenderInfo
{
}

public abstract class ConsoleCmdAbstract
{
    public abstract void Execute(List<string> _params, CommandSenderInfo _senderInfo);

    public abstract string[] getCommands();

    public abstract string getDescription();
}

public class SdtdConsole
{
    public static readonly SdtdConsole Instance = new SdtdConsole();

    public void Output(string _line)
    {
        Log.Out(_line);
    }

    /// <summary>
    /// Runs a typed console line through the command of the loaded mods that names it.
    /// </summary>
    public void ExecuteSync(string _line)
    {
        var words = _line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        if (words.Count == 0)
        {
            return;
        }
        var command = Mod.Loaded.SelectMany(m => m.Assembly.GetTypes())
            .Where(t => typeof(ConsoleCmdAbstract).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => (ConsoleCmdAbstract)Activator.CreateInstance(t))
            .FirstOrDefault(c => c.getCommands().Contains(words[0]));
        if (command == null)
        {
            Output("*** ERROR: unknown command '" + words[0] + "'");
            return;
        }
        command.Execute(words.Skip(1).ToList(), new CommandSenderInfo());
    }
}
