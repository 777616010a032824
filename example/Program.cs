// The host's start: loads the four mods, then plays the map file named on the command line.
using System;
using Celeste;

if (args.Length < 1)
{
    Console.WriteLine("usage: dotnet run --project example -- <map.json>");
    return 1;
}
ModLoader.LoadAll(ModLoader.FindRoot());
Host.Play(args[0]);
ModLoader.UnloadAll();
return 0;
