/*
 * Code-behind for a WPF panel that lists the tools in ToolManager's static registry, filters them
 * as the user types and runs one when its Run button is clicked. The constructor binds the panel
 * to itself and fills the list, loading from disk only if the registry is empty. It also hooks
 * size changes so button labels shorten on narrow widths. Reload, Edit and Search handlers all go
 * back to ToolManager and rebuild the view models. Status and errors appear in the status label
 * rather than being thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace PegBoard.UI
{
    public partial class PegBoardPanel : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Snapshot of view models rebuilt on every list update and used as the list's ItemsSource.
        /// Tools loaded later appear only after another update.
        /// </summary>
        private List<ToolViewModel> toolViewModels;
        private bool _showDetails = true;
        /// <summary>
        /// Bound from XAML through DataContext. The setter raises change notification and refreshes
        /// the toggle arrow even when the value is unchanged.
        /// </summary>
        public bool ShowDetails 
        { 
            get => _showDetails; 
            set 
            { 
                _showDetails = value; 
                OnPropertyChanged(nameof(ShowDetails));
                UpdateToggleButton();
            } 
        }

        public PegBoardPanel()
        {
            InitializeComponent();
            // DataContext is set before LoadTools so bindings to ShowDetails work from the first
            // layout. Label sizing waits for Loaded because ActualWidth is still zero before
            // layout.
            DataContext = this;
            LoadTools();
            
            // Adaptive UI: respond to size changes
            SizeChanged += PegBoardPanel_SizeChanged;
            Loaded += (s, e) => UpdateButtonText();
        }

        private void LoadTools()
        {
            try
            {
                // Try to load tools if not already loaded (for external startup or first display)
                if (ToolManager.ToolCount == 0)
                {
                    // Loads from disk only when the shared registry is empty, so tools loaded
                    // elsewhere are reused as they are.
                    ToolManager.LoadToolsFromFilesystem();
                }

                UpdateToolsList();
                
                // Update status for standalone mode
                if (!ToolManager.IsPegBoardAppInstalled())
                {
                    // Overwrites the count text just set by UpdateToolsList.
                    StatusLabel.Text = "Standalone mode - save tools to workspace folder";
                }
            }
            catch (Exception ex)
            {
                StatusLabel.Text = $"Error: {ex.Message}";
            }
        }

        private void UpdateToolsList(string filter = null)
        {
            var tools = ToolManager.GetTools(filter);
            
            toolViewModels = tools.Select(t => new ToolViewModel(t)).ToList();
            ToolsList.ItemsSource = toolViewModels;
            
            int total = ToolManager.ToolCount;
            int filtered = tools.Count;
            
            if (string.IsNullOrEmpty(filter))
            {
                // The plural follows the total, not the filtered count. With 5 tools and 1 match
                // the label reads "Showing 1 of 5 tools"; with no filter and one tool it reads "1
                // tool loaded".
                StatusLabel.Text = $"{total} tool{(total != 1 ? "s" : "")} loaded";
            }
            else
            {
                StatusLabel.Text = $"Showing {filtered} of {total} tool{(total != 1 ? "s" : "")}";
            }
        }

        private void ReloadButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ToolManager.LoadToolsFromFilesystem())
                {
                    // The list is rebuilt unfiltered whatever the search box holds, and the status
                    // then replaces UpdateToolsList's text with a reload count.
                    UpdateToolsList();
                    StatusLabel.Text = $"Reloaded {ToolManager.ToolCount} tool{(ToolManager.ToolCount != 1 ? "s" : "")}";
                }
                else
                {
                    // False comes from failing to create the tools folder or from an error while
                    // listing it.
                    StatusLabel.Text = "Failed to reload tools. Check if workspaces exist.";
                }
            }
            catch (Exception ex)
            {
                StatusLabel.Text = $"Reload error: {ex.Message}";
            }
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            // With the app present, Edit opens the app; otherwise the shell opens the tools
            // folder.
            if (ToolManager.IsPegBoardAppInstalled())
            {
                ToolManager.OpenPegBoardApp();
            }
            else
            {
                // Open workspace folder in standalone mode
                try
                {
                    string toolsDir = ToolManager.GetRevitToolsDir();
                    var processInfo = new ProcessStartInfo
                    {
                        FileName = toolsDir,
                        UseShellExecute = true
                    };
                    Process.Start(processInfo);
                }
                catch (Exception ex)
                {
                    StatusLabel.Text = $"Failed to open folder: {ex.Message}";
                }
            }
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on each keystroke and only re-filters the registry; nothing is reloaded from
            // disk.
            UpdateToolsList(SearchBox.Text);
        }

        private void ToggleViewButton_Click(object sender, RoutedEventArgs e)
        {
            ShowDetails = !ShowDetails;
        }

        private void UpdateToggleButton()
        {
            // Skips the update while the named control does not yet exist.
            if (ToggleViewButton != null)
            {
                ToggleViewButton.Content = ShowDetails ? "▲" : "▼";
                ToggleViewButton.ToolTip = ShowDetails ? "Hide details" : "Show details";
            }
        }

        private void RunButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // Run buttons carry the tool id in Tag. A sender that is not a button, or a missing
            // id, does nothing.
            var toolId = button?.Tag as string;
            
            if (!string.IsNullOrEmpty(toolId) && button != null)
            {
                // Visual feedback that button was clicked
                var originalContent = button.Content;
                
                try
                {
                    // The button shows a running label and is disabled during the call. It is
                    // restored in finally even if execution throws.
                    button.IsEnabled = false;
                    button.Content = "Running...";
                    
                    // Execute the pyRevit tool directly
                    ToolExecutor.Instance.ExecuteTool(toolId);
                }
                finally
                {
                    button.IsEnabled = true;
                    button.Content = originalContent;
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private void PegBoardPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateButtonText();
        }

        private void UpdateButtonText()
        {
            // Both buttons must exist before their contents are touched.
            if (ReloadButton == null || EditButton == null) return;

            // If panel is narrower than 280px, show short text versions
            bool isNarrow = ActualWidth < 280; // Adaptive UI threshold

            // Assumes each button's Content is a TextBlock; any other content throws
            // InvalidCastException here.
            var reloadTextBlock = (TextBlock)ReloadButton.Content;
            var editTextBlock = (TextBlock)EditButton.Content;

            // Example: at 250 units wide the labels shorten to Reload and Edit and get full-name
            // tooltips. At 300 the full labels return and the tooltips are cleared.
            if (isNarrow)
            {
                reloadTextBlock.Text = "Reload";
                editTextBlock.Text = "Edit";
                
                // Set tooltips for narrow mode only
                ReloadButton.ToolTip = "Reload Tools";
                EditButton.ToolTip = "Edit Tools";
            }
            else
            {
                reloadTextBlock.Text = "Reload Tools";
                editTextBlock.Text = "Edit Tools";
                
                // Clear tooltips for wide mode
                ReloadButton.ToolTip = null;
                EditButton.ToolTip = null;
            }
        }
    }

    /// <summary>
    /// Display copy of a Tool taken when the list is built; later changes to that Tool do not show.
    /// </summary>
    public class ToolViewModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string UpdatedTime { get; set; }

        public ToolViewModel(Tool tool)
        {
            Id = tool.Id;
            Name = tool.Name;
            Description = tool.Description;
            // Formats the date as year-month-day and the time as 24-hour hours:minutes, after the
            // Updated prefix.
            UpdatedTime = $"Updated: {tool.UpdatedAt:yyyy-MM-dd HH:mm}";
        }
    }
}
