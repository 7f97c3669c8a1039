// Stand-in for Rhino's RhinoCommon assembly. Rhino is a host program that cannot be had here, so
// this holds only the members that PegBoard and the stand-in host call, with plain behaviour: the
// command line is standard input and output, and panels keep only whether they are visible.
using System;
using System.Collections.Generic;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }

    /// <summary>
    /// The one open document.
    /// </summary>
    public class RhinoDoc
    {
        private RhinoDoc(uint runtimeSerialNumber)
        {
            RuntimeSerialNumber = runtimeSerialNumber;
        }

        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc(1);

        public uint RuntimeSerialNumber { get; }
    }
}

namespace Rhino.PlugIns
{
    public enum LoadReturnCode
    {
        Success
    }

    public abstract class PlugIn
    {
        protected virtual LoadReturnCode OnLoad(ref string errorMessage)
        {
            return LoadReturnCode.Success;
        }

        internal LoadReturnCode Load(ref string errorMessage)
        {
            return OnLoad(ref errorMessage);
        }
    }
}

namespace Rhino.Commands
{
    public enum Result
    {
        Success,
        Cancel,
        Failure
    }

    public enum RunMode
    {
        Interactive
    }

    public abstract class Command
    {
        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        internal Result Run(RhinoDoc doc)
        {
            return RunCommand(doc, RunMode.Interactive);
        }
    }
}

namespace Rhino.Input
{
    public enum GetResult
    {
        Cancel,
        Option
    }
}

namespace Rhino.Input.Custom
{
    public class CommandLineOption
    {
        internal CommandLineOption(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }

    /// <summary>
    /// Prints its prompt with its options and takes the option named on the next line of standard
    /// input. An empty line, the end of input or a name that is not offered cancels.
    /// </summary>
    public class GetOption
    {
        private readonly List<string> options = new List<string>();
        private string prompt = "";
        private CommandLineOption chosen;

        public void SetCommandPrompt(string prompt)
        {
            this.prompt = prompt;
        }

        /// <summary>
        /// An option name starts with a letter and holds only letters, digits and underscores;
        /// any other name is not added, and 0 is returned in place of its index.
        /// </summary>
        public int AddOption(string englishName)
        {
            if (!System.Text.RegularExpressions.Regex.IsMatch(englishName, "^[A-Za-z][A-Za-z0-9_]*$"))
            {
                return 0;
            }
            options.Add(englishName);
            return options.Count;
        }

        public Rhino.Input.GetResult Get()
        {
            Console.WriteLine($"{prompt} ( {string.Join("  ", options)} ):");
            var answer = Console.ReadLine()?.Trim();
            var index = options.FindIndex(o => string.Equals(o, answer, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                chosen = null;
                return Rhino.Input.GetResult.Cancel;
            }
            chosen = new CommandLineOption(index + 1);
            return Rhino.Input.GetResult.Option;
        }

        public CommandLineOption Option()
        {
            return chosen;
        }
    }
}

namespace Rhino.UI
{
    public enum ShowPanelReason
    {
        Show
    }

    public interface IPanel
    {
        void PanelShown(uint documentSerialNumber, ShowPanelReason reason);
        void PanelHidden(uint documentSerialNumber, ShowPanelReason reason);
        void PanelClosing(uint documentSerialNumber, bool onCloseDocument);
    }

    /// <summary>
    /// Keeps the registered panel types and which of them are visible. Opening or closing one is
    /// written to standard output, since there is no window to show it in.
    /// </summary>
    public static class Panels
    {
        private static readonly Dictionary<Guid, string> Registered = new Dictionary<Guid, string>();
        private static readonly HashSet<Guid> Visible = new HashSet<Guid>();

        public static void RegisterPanel(Rhino.PlugIns.PlugIn plugin, Type panelType, string caption, System.Drawing.Icon icon)
        {
            Registered[panelType.GUID] = caption;
        }

        public static bool IsPanelVisible(Guid panelId)
        {
            return Visible.Contains(panelId);
        }

        public static void OpenPanel(Guid panelId)
        {
            var caption = CaptionOf(panelId);
            Visible.Add(panelId);
            Console.WriteLine($"[Rhino] Panel {caption} opened");
        }

        public static void ClosePanel(Guid panelId)
        {
            var caption = CaptionOf(panelId);
            Visible.Remove(panelId);
            Console.WriteLine($"[Rhino] Panel {caption} closed");
        }

        private static string CaptionOf(Guid panelId)
        {
            if (!Registered.TryGetValue(panelId, out var caption))
            {
                throw new InvalidOperationException($"No panel is registered with id {panelId}.");
            }
            return caption;
        }
    }
}
