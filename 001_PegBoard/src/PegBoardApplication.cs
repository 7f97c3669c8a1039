/*
 * Revit calls OnStartup when it loads this add-in, which builds the PegBoard ribbon panel and
 * button, registers the dockable pane and creates the external event for running tools. The
 * UIControlledApplication and this DLL's path are kept in static fields for other classes to read.
 * A DocumentOpened handler loads tools from the filesystem the first time a document opens while
 * none are loaded.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Events;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace PegBoard
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class PegBoardApplication : IExternalApplication
    {
        /// <summary>
        /// Null until OnStartup runs. Set once and exposed through the Application property.
        /// </summary>
        private static UIControlledApplication application;
        private static string assemblyPath;

        public static UIControlledApplication Application => application;
        public static string AssemblyPath => assemblyPath;
        /// <summary>
        /// The pane is registered under this fixed GUID, so it keeps the same id on every start.
        /// </summary>
        public static DockablePaneId PaneId = new DockablePaneId(new Guid("D7F8E9A0-1B2C-4D5E-6F7A-8B9C0D1E2F3A"));

        public Result OnStartup(UIControlledApplication app)
        {
            application = app;
            // Passed to PushButtonData below, so Revit loads the button's command class from this
            // same DLL.
            assemblyPath = Assembly.GetExecutingAssembly().Location;

            try
            {
                // Create PegBoard panel
                var pegboardPanel = app.CreateRibbonPanel("PegBoard");

                // Add button to show/hide PegBoard panel
                var showPanelData = new PushButtonData(
                    "ShowPanelCommand",
                    "PegBoard",
                    assemblyPath,
                    "PegBoard.Commands.ShowPanelCommand"
                );

                // The same image is used for the large and small button icons.
                showPanelData.LargeImage = GetEmbeddedImage("pegboard.png");
                showPanelData.Image = GetEmbeddedImage("pegboard.png");
                showPanelData.ToolTip = "PegBoard Tools";
                showPanelData.LongDescription = "Show/Hide the PegBoard tools panel";

                // The button must be fully set up before AddItem, because the data object is read
                // when the item is created.
                pegboardPanel.AddItem(showPanelData);

                // Register dockable pane
                RegisterDockablePane(app);

                // Create the external event used to run tools
                ToolExecutor.Initialize();

                // Subscribe to document opened event to load tools
                app.ControlledApplication.DocumentOpened += OnDocumentOpened;

                // RegisterDockablePane catches its own exceptions, so a failed pane registration
                // still lets startup succeed.
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // An exception here may leave the executor and the DocumentOpened handler unset,
                // so tools will not load or run this session.
                TaskDialog.Show("PegBoard Error", $"Failed to initialize: {ex.Message}");
                // Returning Failed tells Revit that this add-in's startup did not complete.
                return Result.Failed;
            }
        }

        /// <summary>
        /// Register the dockable pane provider
        /// </summary>
        private void RegisterDockablePane(UIControlledApplication app)
        {
            try
            {
                var provider = new PegBoardPaneProvider();
                // Revit accepts pane registration only during startup, so the pane cannot be
                // registered later if this fails. The provider builds the panel contents when
                // Revit asks for them.
                app.RegisterDockablePane(PaneId, "PegBoard", provider);
            }
            catch (Exception ex)
            {
                TaskDialog.Show("PegBoard", $"Failed to register dockable pane: {ex.Message}");
            }
        }

        /// <summary>
        /// Load tools when a document is opened
        /// </summary>
        private void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            // Check if workspaces exist, load tools if needed
            if (ToolManager.WorkspacesExist() && ToolManager.ToolCount == 0)
            {
                // The ToolCount check means tools load only while none are loaded, so opening a
                // second document does not reload them.
                ToolManager.LoadToolsFromFilesystem();
            }
        }

        /// <summary>
        /// Get embedded image from assembly resources using pre-generated PNG files
        /// </summary>
        private BitmapImage GetEmbeddedImage(string imageName)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();

                // Load from resources as PNG
                var resourcePath = $"PegBoard.Resources.pegboard.png";

                // A null stream means the resource name was not found in the assembly, and the
                // fallback icon below is used.
                using (var stream = assembly.GetManifestResourceStream(resourcePath))
                {
                    if (stream != null)
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        // OnLoad reads the whole stream during EndInit, so disposing the stream
                        // when the using block ends does not break the image.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.StreamSource = stream;
                        bitmap.EndInit();
                        // Freezing makes the bitmap read-only and usable from threads other than
                        // the one that created it.
                        bitmap.Freeze();

                        return bitmap;
                    }
                }

                // Fallback to Revit's built-in icon if our icon isn't found
                var fallbackImage = new BitmapImage();
                fallbackImage.BeginInit();
                // A pack URI into a Revit UI assembly, decoded when EndInit runs.
                fallbackImage.UriSource = new Uri("pack://application:,,,/RevitAPIUI;component/Images/RibbonItems/About-16x16.png");
                fallbackImage.EndInit();
                return fallbackImage;
            }
            catch
            {
                // Any failure gives a button with no image instead of stopping startup.
                return null;
            }
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            // Nothing is cleaned up, and the DocumentOpened subscription stays in place until
            // Revit exits.
            return Result.Succeeded;
        }
    }
}
