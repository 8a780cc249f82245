/*
 * Describes a remote file or folder: optional dates, size and type, a property bag, and a set of
 * child resources. Static helpers split and join paths that use '/' or backslash as separators,
 * and BackPath and GetDir return forward slashes through NormalizePath. CompareTo orders resources
 * by name and then by path, ignoring case; NetworkResources relies on that order as a sorted set.
 */
using System.Collections.Generic;
using System.IO;

namespace System.Net
{
    public class NetworkResource : IComparable<NetworkResource>
    {
        public enum ResourceType
        {
            Unknown,
            File,
            Folder
        }

        public DateTime? Created { get; set; }
        public DateTime? Modified { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public Dictionary<string, object> Properties { get; private set; }
        public long? Size { get; set; }
        public ResourceType? Type { get; set; }
        /// <summary>
        /// As a sorted set, it drops any child whose name and path match an existing one, ignoring
        /// case.
        /// </summary>
        public NetworkResources Resources { get; private set; }

        public NetworkResource()
        {
            Properties = new Dictionary<string, object>();
            Resources = new NetworkResources();
        }

        /// <summary>
        /// Returns the parent path by removing characters from the end back to the last separator,
        /// then normalizing. For example, /a/b/c becomes /a/b/ and then /a/b. A root stays as it
        /// is, a path with no separator comes back unchanged, and any exception, such as null
        /// input, yields /.
        /// </summary>
        public static string BackPath(string path)
        {
            try
            {
                string originalPath = path;

                if (path == "/" || path == "\\")
                    return path;

                for (int i = path.Length - 1; i >= 0; i--)
                {
                    if (path[i] == '/' || path[i] == '\\')
                        break;

                    path = path.Remove(i);
                }

                if (path == string.Empty)
                    path = originalPath;

                return NormalizePath(path);
            }
            catch (Exception)
            {
                return "/";
            }
        }

        /// <summary>
        /// Trims whitespace and trailing separators, except on a lone root, and turns backslashes
        /// into slashes; for example, " a\b\ " becomes "a/b".
        /// </summary>
        public static string NormalizePath(string path)
        {
            string result = path;

            result = result.Trim();
            if (result != "/" && result != "\\")
                result = result.TrimEnd(new char[2] { '/', '\\' });

            return result.Replace('\\', '/');
        }

        /// <summary>
        /// Removes characters from the end back to the last separator, keeping the separator, then
        /// normalizes; for example, a/b/c.txt gives a/b. A path without any separator is only
        /// normalized.
        /// </summary>
        public static string GetDir(string path)
        {
            for (int i = path.Length - 1; i != 0; i--)
            {
                if ((!path.Contains("/") && !path.Contains("\\")) ||
                 (path[i] == '/' || path[i] == '\\'))
                    break;

                path = path.Remove(i);
            }

            return NormalizePath(path);
        }

        /// <summary>
        /// Returns the text after the last separator, which is empty when the path ends with one;
        /// for example, a/b/ gives an empty string.
        /// </summary>
        public static string GetName(string path)
        {
            string[] tmp = path.Split(new char[2] { '/', '\\' });
            if (tmp.Length > 0)
                return tmp[tmp.Length - 1];

            return path;
        }

        /// <summary>
        /// Joins with a single slash, except after a root, which already supplies the separator;
        /// for example, / and x give /x, and /a and x give /a/x.
        /// </summary>
        public static string GetFullPath(string path, string name)
        {
            string result = string.Empty;

            if (path == "/" || path == "\\")
                result = path + name;
            else
                result = path + "/" + name;

            return result;
        }

        /// <summary>
        /// Replaces only the first occurrence, wherever it sits; for example, /a/b with /a replaced
        /// by /z gives /z/b. An empty sourcePath matches at 0, so destPath is prepended.
        /// </summary>
        public static string ReplacePathSegment(string path, string sourcePath, string destPath)
        {
            int pos = path.IndexOf(sourcePath);

            if (pos < 0)
                return path;
            else
                return path.Substring(0, pos) + destPath + path.Substring(pos + sourcePath.Length);
        }

        /// <summary>
        /// Name is taken with System.IO.Path.GetFileName rather than the GetName helper above.
        /// </summary>
        public static NetworkResource File(string path, long size)
        {
            return new NetworkResource()
            {
                Path = path,
                Name = System.IO.Path.GetFileName(path),
                Size = size,
                Type = ResourceType.File
            };
        }

        public static NetworkResource Folder(string path)
        {
            return new NetworkResource()
            {
                Path = path,
                Name = System.IO.Path.GetFileName(path),
                Type = ResourceType.Folder
            };
        }

        /// <summary>
        /// Compares Name and then Path with CaseInsensitiveComparer; resources equal on both
        /// compare as 0, so a sorted set keeps only the first one added.
        /// </summary>
        public int CompareTo(NetworkResource other)
        {
            var comparer = new System.Collections.CaseInsensitiveComparer();

            int result = comparer.Compare(Name, other.Name);
            if (result != 0)
                return result;

            return comparer.Compare(Path, other.Path);
        }
    }
}
