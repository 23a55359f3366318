/*
 * Holds a deserialized payload of type T beside a list of strings.
 */
using System.Collections.Generic;

namespace SolriVex.DMS.FileUpload
{
    public class FileUpload<T>
    {
        public T MetaData { get; set; }
        public IList<string> FileList { get; set; }
    }
}
