/*
 * Shows a dockable Eto panel that lists tools from ToolManager and lets the user search, reload,
 * edit and run them. The constructor builds the fixed controls once, then LoadTools fills
 * currentTools and RefreshToolList builds a fresh layout of tool views inside the scrollable area.
 * The search box, the reload button and the view toggle each change currentTools or showDetails
 * and then call RefreshToolList again, and the status label reports each outcome. When ToolManager
 * reports that the PegBoard app is not installed, the list area is replaced by a prompt with
 * buttons to open the tools folder or a download page. Running a tool goes through ExecuteTool,
 * which passes the tool's Id to ToolManager on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Rhino;
using Rhino.UI;
using Eto.Forms;
using Eto.Drawing;

using Size = Eto.Drawing.Size;

namespace PegBoard
{
    /// <summary>
    /// The Guid attribute below is what PanelId reads through typeof(UIPanel).GUID, so the panel
    /// registration and the open, close and visibility calls in PegBoardCommand all key on this
    /// value.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Interoperability", "CA1422:This call site is reachable on all platforms", Justification = "<Pending>")]
[Guid("D7F8E9A0-1B2C-4D5E-6F7A-8B9C0D1E2F3A")]
    public class UIPanel : Panel, Rhino.UI.IPanel
    {
        /// <summary>
        /// Backing field for Instance, filled lazily on first read and then reused.
        /// </summary>
        private static UIPanel instance;

        #pragma warning disable CS0414
        /// <summary>
        /// Holds the runtime serial number given to the constructor; Instance passes 0 when no
        /// document is active.
        /// </summary>
        private readonly uint m_document_sn;
        #pragma warning restore CS0414

        private TextBox searchBox;
        private Scrollable toolScrollable;
        private DynamicLayout toolLayout;
        private Button reloadButton;
        private Button editButton;
        private Button toggleViewButton;
        private Label statusLabel;
        /// <summary>
        /// True selects the detailed card view, matching the initial "▼" text of the toggle button.
        /// </summary>
        private bool showDetails = true;
        /// <summary>
        /// The list RefreshToolList draws; LoadTools, the search handler and reload each replace it
        /// with a whole new list from ToolManager.
        /// </summary>
        private List<Tool> currentTools = new List<Tool>();

        private const int PanelPadding = 8;
        private const int ToolBoxPadding = 6;
        private const int ToolBoxSpacing = 3;
        /// <summary>
        /// Subtracted from the scrollable's width to get the label width; see the worked example in
        /// RefreshToolList.
        /// </summary>
        private const int ScrollbarBuffer = 32; // Increased buffer for scrollbar
        private const int MinimumWidth = 150;
        private const int ButtonHeight = 30;
        private const int RunButtonHeight = 24;

        public static Guid PanelId => typeof(UIPanel).GUID;

        /// <summary>
        /// Creates one panel on first access, using the active document's serial number or 0 when
        /// none is open; later reads return that same object.
        /// </summary>
        public static UIPanel Instance
        {
            get
            {
                // Always return current instance, even after Eto rebinds it
                if (instance == null)
                {
                    var doc = RhinoDoc.ActiveDoc;
                    instance = new UIPanel(doc?.RuntimeSerialNumber ?? 0);
                }
                return instance;
            }
        }

        public UIPanel(uint documentSerialNumber)
        {
            m_document_sn = documentSerialNumber;

            // InitializeComponents must run first, because RefreshToolList writes to statusLabel
            // and toolScrollable, which are null until it has run.
            InitializeComponents();
            LoadTools();
        }

        private void InitializeComponents()
        {
            var mainLayout = new DynamicLayout
            {
                Padding = new Padding(PanelPadding),
                Spacing = new Size(3, 3)
            };

            // Action buttons
            var buttonLayout = new DynamicLayout();
            // BeginHorizontal and EndHorizontal put both buttons on one row, and passing true lets
            // them share the spare width.
            buttonLayout.BeginHorizontal();

            reloadButton = new Button
            {
                Text = "Reload Tools",
                ToolTip = "Reload tools from database"
            };
            reloadButton.Click += ReloadButton_Click;
            buttonLayout.Add(reloadButton, true);

            editButton = new Button
            {
                Text = "Edit Tools",
                ToolTip = "Open PegBoard app to edit tools"
            };
            editButton.Click += EditButton_Click;
            buttonLayout.Add(editButton, true);

            buttonLayout.EndHorizontal();
            mainLayout.Add(buttonLayout);

            // Search and view controls
            var searchLayout = new DynamicLayout();
            searchLayout.BeginHorizontal();

            searchBox = new TextBox { PlaceholderText = "Search tools..." };
            searchBox.TextChanged += SearchBox_TextChanged;
            searchLayout.Add(searchBox, true);

            toggleViewButton = new Button
            {
                Text = "▼", // Default to detailed view
                Width = ButtonHeight,
                ToolTip = "Toggle detailed view"
            };
            toggleViewButton.Click += ToggleViewButton_Click;
            // Passing false keeps the toggle at its fixed width while the search box takes the
            // rest of the row.
            searchLayout.Add(toggleViewButton, false);

            searchLayout.EndHorizontal();
            mainLayout.Add(searchLayout);

            // Tool list
            toolLayout = new DynamicLayout();
            toolLayout.Spacing = new Size(2, 1); // Tight spacing between tool boxes
            toolLayout.Padding = new Padding(2);

            toolScrollable = new Scrollable
            {
                Content = toolLayout,
                Border = BorderType.Line
            };
            // yscale lets the tool list take all vertical space left over by the button, search
            // and status rows.
            mainLayout.Add(toolScrollable, yscale: true);

            statusLabel = new Label
            {
                Text = "Ready",
                TextAlignment = TextAlignment.Left
            };
            mainLayout.Add(statusLabel);

            Content = mainLayout;
        }

        private void LoadTools()
        {
            currentTools = ToolManager.GetTools();
            RefreshToolList();
        }

        private void RefreshToolList()
        {
            // A new layout is built on every refresh instead of clearing the old one; it is
            // swapped into toolScrollable.Content at the end or in the empty-list branch, so all
            // old controls are dropped at once.
            toolLayout = new DynamicLayout();
            toolLayout.Spacing = new Size(2, 1); // Tight spacing between tool boxes
            toolLayout.Padding = new Padding(2);

            // The install check comes before the empty check, so when it fails the prompt replaces
            // the list even if tools were loaded.
            if (!ToolManager.IsPegBoardAppInstalled())
            {
                ShowInstallPrompt();
                return;
            }

            // A null or empty list still swaps in the empty layout, clearing any tool views from
            // an earlier search.
            if (currentTools == null || currentTools.Count == 0)
            {
                statusLabel.Text = "No tools loaded";
                toolScrollable.Content = toolLayout;
                return;
            }

            // Calculate available width for labels - be more conservative with space
            int scrollableWidth = toolScrollable.Width > 0 ? toolScrollable.Width : toolScrollable.ClientSize.Width;
            // For example, a 300-pixel scrollable gives 268 for labels, and a scrollable not yet
            // sized (width 0) falls back to 200 and gives 168.
            int availableWidth = Math.Max(scrollableWidth, 200) - ScrollbarBuffer;
            availableWidth = Math.Max(availableWidth, MinimumWidth);

            foreach (var tool in currentTools)
            {
                // In detailed mode a separator follows each card, so N tools add 2N rows.
                if (showDetails)
                {
                    toolLayout.Add(CreateDetailedToolView(tool, availableWidth));
                    toolLayout.Add(CreateSeparator());
                }
                else
                {
                    toolLayout.Add(CreateSimpleToolView(tool));
                }
            }

            // Add some flexible space only for simple view
            if (!showDetails && currentTools.Count > 0)
            {
                // An empty stretching panel takes up the spare height so the fixed-height buttons
                // stay packed at the top.
                toolLayout.Add(new Panel(), yscale: true);
            }

            statusLabel.Text = $"{currentTools.Count} tools loaded";
            toolScrollable.Content = toolLayout;
        }

        private void SearchBox_TextChanged(object sender, EventArgs e)
        {
            // Each keystroke queries ToolManager again with the full search text and rebuilds the
            // entire list.
            currentTools = ToolManager.GetTools(searchBox.Text);
            RefreshToolList();
        }

        private void ToggleViewButton_Click(object sender, EventArgs e)
        {
            showDetails = !showDetails;
            // The arrow shows the current mode: "▼" for detailed cards, "▶" for plain run buttons.
            toggleViewButton.Text = showDetails ? "▼" : "▶";
            RefreshToolList();
        }

        private void ReloadButton_Click(object sender, EventArgs e)
        {
            statusLabel.Text = "Reloading tools...";

            // On failure currentTools and the visible list are left as they were, and only the
            // status text changes.
            if (ToolManager.LoadToolsFromFilesystem())
            {
                // The current search text is applied again, so the filter the user typed survives
                // a reload.
                currentTools = ToolManager.GetTools(searchBox.Text);
                RefreshToolList();
                // Set after RefreshToolList, which would otherwise overwrite it; ToolCount is the
                // total, which can differ from the filtered count just shown.
                statusLabel.Text = $"Reloaded {ToolManager.ToolCount} tools";
            }
            else
            {
                statusLabel.Text = $"Failed to reload: {ToolManager.LastError}";
            }
        }

        private void EditButton_Click(object sender, EventArgs e)
        {
            // Without the app installed, the button opens the tools folder instead.
            if (ToolManager.IsPegBoardAppInstalled())
            {
                ToolManager.OpenPegBoardApp();
                statusLabel.Text = "Opening PegBoard...";
            }
            else
            {
                // Open tools folder in file explorer
                try
                {
                    string toolsDir = ToolManager.GetRhinoToolsDir();
                    // UseShellExecute lets the operating system open the directory path in its
                    // default file browser; any exception is shown in the status label.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = toolsDir,
                        UseShellExecute = true
                    });
                    statusLabel.Text = "Opening tools folder...";
                }
                catch (Exception ex)
                {
                    statusLabel.Text = $"Failed to open folder: {ex.Message}";
                }
            }
        }

        private void ShowInstallPrompt()
        {
            var promptLayout = new DynamicLayout();

            // This stretching panel and the one added after the content center the prompt
            // vertically in the scroll area.
            promptLayout.Add(new Panel(), yscale: true);

            var contentLayout = new DynamicLayout
            {
                Spacing = new Size(5, 10),
                Padding = new Padding(10)
            };

            // Icon/emoji
            contentLayout.AddCentered(new Label
            {
                Text = "ℹ️",
                Font = SystemFonts.Default(24)
            });

            // Main message
            contentLayout.AddCentered(new Label
            {
                Text = "Standalone Mode",
                Font = SystemFonts.Bold(12)
            });

            // Instructions
            contentLayout.AddCentered(new Label
            {
                Text = "Save your tool scripts to the tools folder",
                Font = SystemFonts.Default(10)
            });

            contentLayout.AddSpace(); // Fill space

            var buttonLayout = new DynamicLayout();
            buttonLayout.BeginHorizontal();
            // Spaces before, between and after the two buttons center them in the row.
            buttonLayout.AddSpace(); // Center alignment
            var folderButton = new Button
            {
                Text = "Open Tools Folder",
                Height = 28
            };
            // The handler reports failure through statusLabel, which stays part of the panel even
            // while the prompt fills the list area.
            folderButton.Click += (sender, e) =>
            {
                try
                {
                    string toolsDir = ToolManager.GetRhinoToolsDir();
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = toolsDir,
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    statusLabel.Text = $"Failed to open folder: {ex.Message}";
                }
            };
            buttonLayout.Add(folderButton);

            buttonLayout.AddSpace();

            var downloadButton = new Button
            {
                Text = "Get PegBoard",
                Height = 28
            };
            downloadButton.Click += (sender, e) => OpenPegBoardDownload();
            buttonLayout.Add(downloadButton);
            buttonLayout.AddSpace(); // Center alignment

            buttonLayout.EndHorizontal();
            contentLayout.Add(buttonLayout);
            promptLayout.Add(contentLayout);

            promptLayout.Add(new Panel(), yscale: true);

            // Replaces the list area, so the empty toolLayout built in RefreshToolList is never
            // shown in this state.
            toolScrollable.Content = promptLayout;
            statusLabel.Text = "PegBoard not installed";
        }

        private void OpenPegBoardDownload()
        {
            try
            {
                // Opens a fixed web address through the shell's default handler; any failure only
                // changes the status text.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://www.tooldownloads.example/docs/getting-started/installation",
                    UseShellExecute = true
                });
                statusLabel.Text = "Opening download page...";
            }
            catch
            {
                statusLabel.Text = "Failed to open browser";
            }
        }

        private Control CreateDetailedToolView(Tool tool, int availableWidth)
        {
            var layout = new DynamicLayout
            {
                Padding = new Padding(ToolBoxPadding, 4),
                Spacing = new Size(ToolBoxSpacing, ToolBoxSpacing)
            };

            // A light grey background sets each card apart from the white separators between
            // cards.
            layout.BackgroundColor = Color.FromArgb(248, 248, 248);

            // Tool name header
            layout.Add(CreateToolLabel(tool.Name, SystemFonts.Bold(10), Colors.Black, availableWidth, tool));

            // Description (if exists)
            if (!string.IsNullOrEmpty(tool.Description))
            {
                // The description is drawn in a muted grey below the name and is left out entirely
                // when it is null or empty.
                layout.Add(CreateToolLabel(tool.Description, SystemFonts.Default(9),
                          Color.FromArgb(100, 100, 100), availableWidth, tool));
            }

            // Footer with timestamp and run button
            layout.Add(CreateToolFooter(tool));

            return layout;
        }

        private Control CreateSimpleToolView(Tool tool)
        {
            var button = new Button
            {
                Text = "▶ " + tool.Name,
                Height = ButtonHeight,
                ToolTip = GetToolTooltip(tool)
            };
            // The lambda captures this tool, so each button runs the tool it was built for.
            button.Click += (sender, e) => ExecuteTool(tool);
            return button;
        }

        private Control CreateSeparator()
        {
            var separator = new Panel();
            // A 1-pixel-high grey panel drawn as a horizontal rule between detailed cards.
            separator.Height = 1;
            separator.BackgroundColor = Color.FromArgb(220, 220, 220);
            return separator;
        }

        private Label CreateToolLabel(string text, Font font, Color color, int availableWidth, Tool tool)
        {
            // Word wrap with a fixed width and a height of -1 lets the label grow taller to fit
            // its text within availableWidth.
            var label = new Label
            {
                Text = text,
                Font = font,
                TextColor = color,
                TextAlignment = TextAlignment.Left,
                Wrap = WrapMode.Word,
                Size = new Size(availableWidth, -1) // Fixed width constraint
            };
            label.ToolTip = GetToolTooltip(tool);
            return label;
        }

        private Control CreateToolFooter(Tool tool)
        {
            // The footer timestamp uses "MMM dd, HH:mm", so it omits the year; the tooltip shows
            // the full date.
            var layout = new DynamicLayout();
            layout.BeginHorizontal();

            // Timestamp
            var timestampLabel = new Label
            {
                Text = tool.UpdatedAt.ToString("MMM dd, HH:mm"),
                Font = SystemFonts.Default(8),
                TextColor = Color.FromArgb(120, 120, 120),
                TextAlignment = TextAlignment.Left
            };
            layout.Add(timestampLabel, false);

            // The flexible space pushes the run button to the right edge of the card.
            layout.AddSpace();

            // Run button
            var runButton = new Button
            {
                Text = "▶ Run",
                Height = RunButtonHeight,
                ToolTip = $"Execute {tool.Name}"
            };
            runButton.Click += (sender, e) => ExecuteTool(tool);
            layout.Add(runButton, false);

            layout.EndHorizontal();
            return layout;
        }

        private string GetToolTooltip(Tool tool)
        {
            // Three lines: name, description and date; an empty description leaves a blank middle
            // line.
            return $"{tool.Name}\n{tool.Description}\nUpdated: {tool.UpdatedAt:yyyy-MM-dd HH:mm}";
        }

        private void ExecuteTool(Tool tool)
        {
            // This text is set first, then replaced inside the Invoke callback by the success or
            // failure message.
            statusLabel.Text = $"Executing: {tool.Name}";

            // Execute script on main thread in Rhino (Eto UI operations must be on main thread)
            Application.Instance.Invoke(() =>
            {
                // The tool is looked up by Id, not by name, so tools that share a name are still
                // run separately.
                if (ToolManager.ExecuteTool(tool.Id))
                {
                    statusLabel.Text = $"Successfully executed: {tool.Name}";
                }
                else
                {
                    statusLabel.Text = $"Failed to execute: {tool.Name}";
                }
            });
        }

        /// <summary>
        /// Title is shown as the panel's caption.
        /// </summary>
        public string Title => "PegBoard";

        /// <summary>
        /// Called when the panel is shown. Supports multi-document interface.
        /// </summary>
        public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
        {
            // Refresh tool list when panel becomes visible (only on Unix)
            if (System.Environment.OSVersion.Platform == System.PlatformID.Unix)
            {
                // The refresh is queued to run after this call returns; it redraws currentTools
                // without querying ToolManager again.
                Eto.Forms.Application.Instance.AsyncInvoke(() =>
                {
                    RefreshToolList();
                });
            }
        }

        /// <summary>
        /// Called when the panel is hidden.
        /// </summary>
        public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
        {
        }

        /// <summary>
        /// Called when the panel is closing.
        /// </summary>
        public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
        {
        }
    }
}
