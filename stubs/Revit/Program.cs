// Stand-in host for Revit, which cannot be had here. It reads an add-in manifest, loads the
// add-in's assembly, creates the class that the manifest names and calls OnStartup with the
// stand-in UIControlledApplication. Then it takes typed commands, one a line:
//   open <path>     opens a document: raises DocumentOpened and makes it the active document
//   press <name>    presses a ribbon button: creates the class that it names and runs Execute
//   quit            calls OnShutdown and ends
// After each command it runs the external events raised so far, as Revit does when idle.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

if (args.Length != 1)
{
    Console.WriteLine("usage: Revit <add-in manifest>");
    return 2;
}

var manifest = Path.GetFullPath(args[0]);
var addIn = XDocument.Load(manifest).Root.Elements("AddIn").First(e => (string)e.Attribute("Type") == "Application");
var assemblyPath = Path.Combine(Path.GetDirectoryName(manifest), (string)addIn.Element("Assembly"));
var className = (string)addIn.Element("FullClassName");
var assembly = PlugInLoader.Load(assemblyPath);
var application = (IExternalApplication)Activator.CreateInstance(assembly.GetType(className, true));
var controlledApplication = new UIControlledApplication();

Console.WriteLine($"[Revit] Starting {className} from {Path.GetFileName(assemblyPath)}");
Result startup;
try
{
    startup = application.OnStartup(controlledApplication);
}
catch (Exception ex)
{
    Console.WriteLine($"[Revit] OnStartup threw {ex.GetType().Name}: {ex.Message}");
    return 1;
}
Console.WriteLine($"[Revit] OnStartup: {startup}");
if (startup != Result.Succeeded)
{
    return 1;
}

var uiApplication = new UIApplication(controlledApplication);
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    var parts = line.Trim().Split(' ', 2);
    var argument = parts.Length > 1 ? parts[1].Trim() : "";
    switch (parts[0])
    {
        case "open":
            uiApplication.OpenAndActivateDocument(argument);
            Console.WriteLine($"[Revit] Opened {argument}");
            break;
        case "press":
            var button = controlledApplication.GetRibbonPanels()
                .SelectMany(panel => panel.GetItems())
                .OfType<PushButton>()
                .FirstOrDefault(item => item.Name == argument);
            if (button == null)
            {
                Console.WriteLine($"[Revit] No ribbon button named {argument}");
                break;
            }
            var command = (IExternalCommand)Activator.CreateInstance(
                Assembly.LoadFrom(button.AssemblyName).GetType(button.ClassName, true));
            var message = "";
            var result = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
            Console.WriteLine($"[Revit] {argument}: {result} {message}".TrimEnd());
            break;
        default:
            Console.WriteLine($"[Revit] Unknown command: {line}");
            break;
    }
    ExternalEvent.ExecuteRaised(uiApplication);
}

application.OnShutdown(controlledApplication);
return 0;
