/*
 * Maps a tool's metadata.json onto properties through snake_case JSON names for Newtonsoft
 * deserialization.
 */
using Newtonsoft.Json;

namespace PegBoard
{
    public class ToolMetadata
    {
        /// <summary>
        /// The loader keys tools by folder name and ignores this value.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("author")]
        public string Author { get; set; }

        /// <summary>
        /// Must equal "revit" exactly for the loader to keep the tool.
        /// </summary>
        [JsonProperty("software_type")]
        public string SoftwareType { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public string UpdatedAt { get; set; }

        [JsonProperty("dependencies")]
        public DependencyManager.ToolDependencies Dependencies { get; set; }
    }
}
