using System.Collections.Generic;

namespace TORVALIX.Data.Documents.Access
{
    /// <summary>
    /// Path handling for parts inside book packages.
    /// </summary>
    public static class PathHelper
    {
        /// <summary>
        /// Splits a part path on '/' and '\' and resolves "." and ".." components, e.g.
        /// "OEBPS\Text\..\img/a.png" gives { "OEBPS", "img", "a.png" }. A ".." above the root is
        /// dropped.
        /// </summary>
        public static string[] NormalizeRelativePathComponents(string path)
        {
            var components = new List<string>();
            foreach (string component in path.Split('/', '\\'))
            {
                if (component.Length == 0 || component == ".")
                    continue;

                if (component == "..")
                {
                    if (components.Count > 0)
                        components.RemoveAt(components.Count - 1);
                }
                else
                {
                    components.Add(component);
                }
            }
            return components.ToArray();
        }
    }
}
