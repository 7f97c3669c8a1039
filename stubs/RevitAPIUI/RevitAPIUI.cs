// Stand-in for Revit's RevitAPIUI assembly. Revit is a host program that cannot be had here, so
// this holds only the members that PegBoard and the stand-in host call, with plain behaviour.
// Members that Revit types with WPF's types are typed object, so that the namespace imports
// without WPF.
using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Succeeded,
        Failed
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }
    }

    /// <summary>
    /// Raise queues the handler; the host runs the queued handlers with its UIApplication when it
    /// is idle, through ExecuteRaised.
    /// </summary>
    public class ExternalEvent
    {
        private static readonly Queue<ExternalEvent> Raised = new Queue<ExternalEvent>();
        private readonly IExternalEventHandler handler;

        private ExternalEvent(IExternalEventHandler handler)
        {
            this.handler = handler;
        }

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            return new ExternalEvent(handler);
        }

        public ExternalEventRequest Raise()
        {
            // Revit gives Pending for a second Raise before the handler has run; this stub always
            // gives Accepted and queues the event again, so the handler runs once per Raise.
            Raised.Enqueue(this);
            return ExternalEventRequest.Accepted;
        }

        /// <summary>
        /// Host side: runs each handler raised so far, in the order raised.
        /// </summary>
        public static void ExecuteRaised(UIApplication app)
        {
            while (Raised.Count > 0)
            {
                Raised.Dequeue().handler.Execute(app);
            }
        }
    }

    public enum ExternalEventRequest
    {
        Accepted
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    /// <summary>
    /// The running application, made by the host from the application that the add-ins started
    /// with.
    /// </summary>
    public class UIApplication
    {
        private readonly UIControlledApplication controlledApplication;

        public UIApplication(UIControlledApplication controlledApplication)
        {
            this.controlledApplication = controlledApplication;
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; } = new Autodesk.Revit.ApplicationServices.Application();

        public UIDocument ActiveUIDocument { get; private set; }

        public UIDocument OpenAndActivateDocument(string fileName)
        {
            var document = new Document(fileName);
            ActiveUIDocument = new UIDocument(document);
            controlledApplication.ControlledApplication.RaiseDocumentOpened(document);
            return ActiveUIDocument;
        }

        public DockablePane GetDockablePane(DockablePaneId id)
        {
            if (!controlledApplication.DockablePanes.TryGetValue(id.Guid, out var pane))
            {
                throw new InvalidOperationException($"No dockable pane is registered with id {id.Guid}.");
            }
            return pane;
        }
    }

    /// <summary>
    /// The application as add-ins see it during startup: keeps its ribbon panels and its
    /// registered panes.
    /// </summary>
    public class UIControlledApplication
    {
        private readonly List<RibbonPanel> ribbonPanels = new List<RibbonPanel>();

        internal Dictionary<Guid, DockablePane> DockablePanes { get; } = new Dictionary<Guid, DockablePane>();

        public ControlledApplication ControlledApplication { get; } = new ControlledApplication();

        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            // The panel name is ignored here, unlike Revit, which titles the panel with it.
            var panel = new RibbonPanel();
            ribbonPanels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels()
        {
            return new List<RibbonPanel>(ribbonPanels);
        }

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            if (DockablePanes.ContainsKey(id.Guid))
            {
                throw new InvalidOperationException($"A dockable pane is already registered with id {id.Guid}.");
            }
            // The title and provider are ignored here; Revit calls the provider's
            // SetupDockablePane, and this stub never does.
            DockablePanes[id.Guid] = new DockablePane();
        }
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            // This stub takes only PushButtonData and throws InvalidCastException for any other
            // item data, which Revit's AddItem accepts.
            var data = (PushButtonData)itemData;
            var button = new PushButton(data.Name, data.AssemblyName, data.ClassName);
            items.Add(button);
            return button;
        }

        public IList<RibbonItem> GetItems()
        {
            return new List<RibbonItem>(items);
        }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
            : base(name)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
        public object Image { get; set; }
        public object LargeImage { get; set; }
    }

    public class RibbonItem
    {
        public RibbonItem(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class PushButton : RibbonItem
    {
        public PushButton(string name, string assemblyName, string className)
            : base(name)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }
    }

    public enum DockPosition
    {
        Right
    }

    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; }
    }

    public class DockablePaneProviderData
    {
        public object FrameworkElement { get; set; }
        public DockablePaneState InitialState { get; set; }
    }

    /// <summary>
    /// Keeps whether it is shown; drawing it is left to a Windows host.
    /// </summary>
    public class DockablePane
    {
        private bool shown;

        public bool IsShown()
        {
            return shown;
        }

        public void Show()
        {
            shown = true;
        }

        public void Hide()
        {
            shown = false;
        }
    }

    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Cancel = 8
    }

    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Close = 8
    }

    /// <summary>
    /// Writes its texts to standard output and answers as pressing Enter would: with its default
    /// button, else with OK when it has one, else by closing.
    /// </summary>
    public class TaskDialog
    {
        public TaskDialog(string title)
        {
            Title = title;
        }

        public string Title { get; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string ExpandedContent { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public TaskDialogResult DefaultButton { get; set; }

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            return new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
        }

        public TaskDialogResult Show()
        {
            Console.WriteLine($"[TaskDialog] {Title}");
            foreach (var text in new[] { MainInstruction, MainContent, ExpandedContent })
            {
                if (!string.IsNullOrEmpty(text))
                {
                    Console.WriteLine(text);
                }
            }

            if (DefaultButton != TaskDialogResult.None)
            {
                return DefaultButton;
            }
            return CommonButtons.HasFlag(TaskDialogCommonButtons.Ok) ? TaskDialogResult.Ok : TaskDialogResult.Close;
        }
    }
}
