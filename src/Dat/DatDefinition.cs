/*
 * Plain container for a dat definition: a target path, a list of paths and a header.
 */
using System.Collections.Generic;

namespace DatScan
{
    class DatDefinition
    {
        public string targetPath;
        public List<string> paths = new List<string>();
        public DatHeader header = new DatHeader();
    }
}
