/*
 * Drives the application end to end in three ways: through a host that feeds it JSON commands and
 * collects the JSON messages sent back, through a task file given as the only argument, and with
 * bad arguments. The assertions fix the order and shape of the notify messages, the exit codes,
 * and that a per-task log is written only while a switch file sits in the binaries directory.
 */
using Newtonsoft.Json.Linq;
using Pdfcore.App;
using System.IO;
using System.Linq;
using Xunit;

namespace Pdfcore.Tests
{
    public class KAppTests
    {
        [Fact]
        public void HostRunsPageCountWithPasswordAndMissingFile()
        {
            string strDir = KTestUtil.NewDir();
            string strPlain = KTestUtil.MakePdf(Path.Combine(strDir, "plain.pdf"), null, "a", "b", "c");
            string strLocked = KTestUtil.MakePdf(Path.Combine(strDir, "locked.pdf"), "pw", "a", "b");
            string strMissing = Path.Combine(strDir, "missing.pdf");

            int nExit;
            // Three commands in a row: a locked PDF with its password, two files of which the
            // second is missing, and a conversion with an empty file list.
            var messages = KTestUtil.RunHost(out nExit,
                new { cmd = "get_page_count", password = "pw", files = new[] { new { path = strLocked } } },
                new { cmd = "get_page_count", files = new[] { new { path = strPlain }, new { path = strMissing } } },
                new { cmd = "pdf_to_html", files = new object[0] });

            Assert.Equal(0, nExit);
            // Only notify messages are indexed. The first command gives [0] for its file and [1]
            // as its final result, which has no path. The second gives [2] and [3] for its two
            // files and [4] as its final result. [5] ends the empty conversion, and its task_id 3
            // shows commands are numbered in order.
            var notify = messages.Where(m => m.Value<string>("cmd") == "notify").ToList();
            Assert.Equal(2, notify[0].Value<int>("page_count"));
            Assert.Equal(1, notify[1].Value<int>("result"));
            Assert.Null(notify[1]["path"]);
            Assert.Equal(2, notify[2].Value<int>("task_id"));
            Assert.Equal(3, notify[2].Value<int>("page_count"));
            Assert.Equal("file not exist.", notify[3].Value<string>("error"));
            Assert.Equal(0, notify[3].Value<int>("result"));
            // The second command as a whole reports failure because one of its two files is
            // missing.
            Assert.Equal(0, notify[4].Value<int>("result"));
            Assert.Equal(3, notify[5].Value<int>("task_id"));
            // An empty file list ends in failure too.
            Assert.Equal(0, notify[5].Value<int>("result"));
            Assert.Equal("exit", messages.Last().Value<string>("cmd"));
        }

        [Fact]
        public void LogModeWritesTaskLogOnlyWithSwitchFile()
        {
            string strDir = KTestUtil.NewDir();
            string strPdf = KTestUtil.MakePdf(Path.Combine(strDir, "a.pdf"), null, "a");
            string strTask = Path.Combine(strDir, "task.json");
            // The task file holds one command object, and its task_id 77 names the log file
            // cvtcore_77.log checked below.
            File.WriteAllText(strTask, new JObject { ["cmd"] = "get_page_count", ["task_id"] = 77, ["files"] = new JArray(new JObject { ["path"] = strPdf }) }.ToString());
            string strSwitch = Path.Combine(KTestUtil.BinDir, "cvtcore.log");
            string strLog = Path.Combine(KTestUtil.BinDir, "cvtcore_77.log");
            // Deleting it first keeps a log from an earlier run from passing the check that
            // follows.
            File.Delete(strLog);

            Assert.Equal(0, new KApp().Run(new[] { strTask }));
            Assert.False(File.Exists(strLog));

            // An empty switch file turns logging on, and the finally removes it even when the run
            // fails, so later tests run without logging.
            File.WriteAllText(strSwitch, "");
            try
            {
                Assert.Equal(0, new KApp().Run(new[] { strTask }));
            }
            finally
            {
                File.Delete(strSwitch);
            }
            string strText = File.ReadAllText(strLog);
            // The log records each sent notify with its JSON, where the page count appears as
            // "page_count": 1.
            Assert.Contains("SendNotify:", strText);
            Assert.Contains("\"page_count\": 1", strText);
        }

        [Fact]
        public void WrongArgumentsOrNoHostFail()
        {
            // Exit code 1 covers no arguments, two arguments naming a host that does not exist,
            // and a task file that does not exist.
            Assert.Equal(1, new KApp().Run(new string[0]));
            Assert.Equal(1, new KApp().Run(new[] { "no_such_pipe_host", "1" }));
            Assert.Equal(1, new KApp().Run(new[] { Path.Combine(KTestUtil.NewDir(), "missing.json") }));
        }
    }
}
