// Stand-in host for Rhino, which cannot be had here. It loads the plug-in assembly named on its
// command line, creates its PlugIn subclass and then each Command subclass, as Rhino does, and
// calls OnLoad. Then it reads command names from standard input and runs each with the active
// document until the input ends.
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;

if (args.Length != 1)
{
    Console.WriteLine("usage: Rhino <plug-in assembly>");
    return 2;
}

var assemblyPath = System.IO.Path.GetFullPath(args[0]);
var types = PlugInLoader.Load(assemblyPath).GetTypes()
    .Where(type => !type.IsAbstract)
    .ToList();
var plugIn = (PlugIn)Activator.CreateInstance(types.Single(type => type.IsSubclassOf(typeof(PlugIn))));
var commands = types
    .Where(type => type.IsSubclassOf(typeof(Command)))
    .Select(type => (Command)Activator.CreateInstance(type))
    .ToList();

var errorMessage = "";
var loaded = plugIn.Load(ref errorMessage);
Console.WriteLine($"[Rhino] {plugIn.GetType().Name} loaded: {loaded} {errorMessage}".TrimEnd());
if (loaded != LoadReturnCode.Success)
{
    return 1;
}

string line;
while ((line = Console.ReadLine()) != null)
{
    var name = line.Trim();
    if (name.Length == 0)
    {
        continue;
    }
    var command = commands.FirstOrDefault(c => string.Equals(c.EnglishName, name, StringComparison.OrdinalIgnoreCase));
    if (command == null)
    {
        Console.WriteLine($"Unknown command: {name}");
        continue;
    }
    Console.WriteLine($"[Rhino] {command.EnglishName}: {command.Run(RhinoDoc.ActiveDoc)}");
}
return 0;
