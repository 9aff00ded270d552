namespace Pdfcore.Src.Protocol.Convert
{
    /// <summary>
    /// The final result of a task: 1 on success, 0 on failure.
    /// </summary>
    class KOutput
    {
        public int result = 0;
    }

    /// <summary>
    /// A task's progress, from 0 to 100.
    /// </summary>
    class KOutputProgress
    {
        public int progress = 0;
    }
}
