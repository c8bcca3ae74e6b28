using System.Collections.Generic;

namespace FTP_Manager.Utilities
{
    /// <summary>
    /// A file or folder on the server by its full path, with the tree below a folder in Resources.
    /// </summary>
    public class NetworkResource
    {
        public enum ResourceType { File, Folder }

        public ResourceType Type { get; }
        public long Size { get; }
        public string Path { get; }
        public string Name => GetName(Path);
        public List<NetworkResource> Resources { get; } = new List<NetworkResource>();

        private NetworkResource(ResourceType type, string path, long size)
        {
            Type = type;
            Path = path;
            Size = size;
        }

        public static NetworkResource File(string path, long size) => new NetworkResource(ResourceType.File, path, size);

        public static NetworkResource Folder(string path) => new NetworkResource(ResourceType.Folder, path, 0);

        /// <summary>
        /// The parent folder: "/a/b" gives "/a", "/a" and "/" give "/".
        /// </summary>
        public static string BackPath(string path)
        {
            string trimmed = path.TrimEnd('/');
            int index = trimmed.LastIndexOf('/');

            return index <= 0 ? @"/" : trimmed.Substring(0, index);
        }

        /// <summary>
        /// The folder that holds the path.
        /// </summary>
        public static string GetDir(string path) => BackPath(path);

        public static string GetFullPath(string folder, string name) => folder.TrimEnd('/') + @"/" + name;

        /// <summary>
        /// The last segment of a server or local path.
        /// </summary>
        public static string GetName(string path)
        {
            string trimmed = path.TrimEnd('/', '\\');

            return trimmed.Substring(trimmed.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }

        /// <summary>
        /// Swaps the leading oldStart of path for newStart.
        /// </summary>
        public static string ReplacePathSegment(string path, string oldStart, string newStart)
        {
            return path.StartsWith(oldStart) ? newStart + path.Substring(oldStart.Length) : path;
        }
    }
}
