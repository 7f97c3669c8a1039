/*
 * Holds one workspace tool's metadata and derives its file locations from the tool's directory.
 * GetRelativeTime turns UpdatedAt into a short age text.
 */
using System;
using System.IO;

namespace PegBoard
{
    /// <summary>
    /// Represents a workspace tool
    /// </summary>
    public class Tool
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime UpdatedAt { get; set; }
        /// <summary>
        /// Both paths are fixed at construction and cannot be set from outside.
        /// </summary>
        public string FilePath { get; private set; }
        public string WorkspacesDir { get; private set; }

        public Tool(string id, string name, string description, DateTime updatedAt, string toolDirectory)
        {
            Id = id;
            Name = name;
            Description = description;
            UpdatedAt = updatedAt;
            // Two levels up from the tool directory: "C:\data\ws\tools\hammer" gives "C:\data\ws".
            WorkspacesDir = Path.GetDirectoryName(Path.GetDirectoryName(toolDirectory));
            FilePath = Path.Combine(toolDirectory, "tool.py");
        }

        /// <summary>
        /// Check if tool file exists
        /// </summary>
        public bool Exists()
        {
            return File.Exists(FilePath);
        }

        /// <summary>
        /// Get relative time string (e.g., "2 hours ago")
        /// </summary>
        public string GetRelativeTime()
        {
            // Uses local time. An UpdatedAt in the future gives a negative span, which is under 60
            // seconds and so shows "just now".
            var diff = DateTime.Now - UpdatedAt;

            if (diff.TotalSeconds < 60) return "just now";
            if (diff.TotalMinutes < 60) { var minutes = (int)diff.TotalMinutes; return $"{minutes} {(minutes == 1 ? "minute" : "minutes")} ago"; }
            if (diff.TotalHours < 24) { var hours = (int)diff.TotalHours; return $"{hours} {(hours == 1 ? "hour" : "hours")} ago"; }
            if (diff.TotalDays < 30) { var days = (int)diff.TotalDays; return $"{days} {(days == 1 ? "day" : "days")} ago"; }
            // A month counts as 30 days and a year as 365: 45 days gives "1 month ago", and 400
            // days gives "1 year ago".
            if (diff.TotalDays < 365) { var months = (int)(diff.TotalDays / 30); return $"{months} {(months == 1 ? "month" : "months")} ago"; }
            var years = (int)(diff.TotalDays / 365);
            return $"{years} {(years == 1 ? "year" : "years")} ago";
        }
    }
}
