/*
 * Entry point: it logs startup and every argument, runs KApp with the arguments, logs shutdown and
 * returns Run's value as the process exit code.
 */
using Pdfcore.App;
using Pdfcore.Src.Log;
using System;

namespace Pdfcore
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            KLog.WriteLog("_______  application started  _______");

            foreach (string arg in args)
            {
                KLog.WriteLog("args:" + arg);
            }

            KApp app = new KApp();
            int nRet = app.Run(args);

            KLog.WriteLog("_______  application stoped  _______");
            return nRet;
        }
    }
}
