/*
 * Holds a filter's display name and its extension list, such as '.txt' or '.*', which the file
 * dialog's filter matches against.
 */
namespace IxneVia.Client.Core.ViewModels.FileDialog
{
    using System.Collections.Generic;

    public class FileFilterDescriptor
    {
        public string Name { get; private set; }
        public List<string> Extensions { get; private set; }

        public FileFilterDescriptor(string name, List<string> extensions)
        {
            Name = name;
            Extensions = extensions;
        }
    }
}
