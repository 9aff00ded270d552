/*
 * Names one input file by its path. KQueryFileInfo may rewrite the path to a temporary copy.
 */
using Newtonsoft.Json.Linq;

namespace Pdfcore.Src.Protocol
{
    class KFilePointer
    {
        public string path;
    }

}
