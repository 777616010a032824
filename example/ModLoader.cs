// The host's part: loads each mod folder as the mod loader does (everest.yaml, its DLL, its module and content).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Celeste;
using Celeste.Mod;

public static class ModLoader
{
    public static readonly List<EverestModule> Modules = new();

    /// <summary>The nearest folder, from the working directory up, that holds mod folders.</summary>
    public static string FindRoot()
    {
        DirectoryInfo dir = new(Directory.GetCurrentDirectory());
        while (!dir.GetDirectories().Any(d => File.Exists(Path.Combine(d.FullName, "everest.yaml"))))
            dir = dir.Parent ?? throw new DirectoryNotFoundException("No mod folders above " + Directory.GetCurrentDirectory());
        return dir.FullName;
    }

    /// <summary>The game's content, then every mod folder under the root in name order.</summary>
    public static void LoadAll(string root)
    {
        Host.LoadGameContent();
        foreach (string folder in Directory.GetDirectories(root).Where(d => File.Exists(Path.Combine(d, "everest.yaml"))).OrderBy(d => d))
            LoadMod(folder);
    }

    public static EverestModule LoadMod(string folder)
    {
        string yaml = File.ReadAllText(Path.Combine(folder, "everest.yaml"));
        string name = Regex.Match(yaml, @"Name:\s*(\S+)").Groups[1].Value, dll = Regex.Match(yaml, @"DLL:\s*(\S+)").Groups[1].Value;
        // An assembly already known by name (a test references the mods) is used as it is; else it is read from the mod's folder.
        static Assembly Load(string path)
        {
            try
            {
                return Assembly.Load(Path.GetFileNameWithoutExtension(path));
            }
            catch (FileNotFoundException)
            {
                return Assembly.LoadFrom(path);
            }
        }
        Assembly assembly = Load(Path.Combine(folder, dll));
        // The helper mods it depends on lie beside its DLL: they are loaded with it, so their entities can be placed.
        foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
            if (File.Exists(Path.Combine(Path.GetDirectoryName(assembly.Location), reference.Name + ".dll")))
                Load(Path.Combine(Path.GetDirectoryName(assembly.Location), reference.Name + ".dll"));
        Type type = assembly.GetTypes().First(t => t.IsSubclassOf(typeof(EverestModule)) && !t.IsAbstract);
        EverestModule module = (EverestModule)Activator.CreateInstance(type);
        module._Settings = (EverestModuleSettings)Activator.CreateInstance(module.SettingsType ?? typeof(EverestModuleSettings));
        module._Session = (EverestModuleSession)Activator.CreateInstance(module.SessionType ?? typeof(EverestModuleSession));
        module._SaveData = (EverestModuleSaveData)Activator.CreateInstance(module.SaveDataType ?? typeof(EverestModuleSaveData));
        module.Load();
        GFX.Load(folder);
        module.LoadContent(true);
        Modules.Add(module);
        Console.WriteLine($"loaded {name}: {type.FullName}");
        return module;
    }

    public static void UnloadAll()
    {
        foreach (EverestModule module in Modules)
            module.Unload();
        Modules.Clear();
    }
}
