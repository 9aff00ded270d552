/*
 * Marker interface for the application, and the interface that every command handler implements.
 */
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Protocol;

namespace Pdfcore.Src.Defines
{
    interface IApp
    {
    }

    interface IWork
    {
        void Process(int nTaskId, KCommandType cmd, JObject json);
    }
}
