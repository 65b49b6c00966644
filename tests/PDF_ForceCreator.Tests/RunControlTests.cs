/*
 * Each test queues text-file requests in a new database and folder tree through a Worker,
 * sometimes changes a copy of the exe folder or the rows first, then calls Run and checks request
 * STATUS values and LogDetails text once the exe has exited. The tests cover configuration files,
 * how command-line arguments pick requests, requests left from earlier runs, republishing, and
 * guards that end a run before it reaches the queue.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PDF_ForceCreator.Tests
{
    /// <summary>
    /// Configuration, run selection, queue housekeeping and the guards that end a run before the queue.
    /// </summary>
    public class RunControlTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own Worker, whose
        /// constructor empties the tables and rebuilds the folder tree.
        /// </summary>
        private readonly Worker oWorker = new Worker();

        /// <summary>
        /// The file ID sets both the vault path and the original name, so file 10 becomes
        /// docs/f10.txt and f10.txt, with object type 5.
        /// </summary>
        private void QueueText(int iQueueID, int iFileID, int iPublishServID)
        {
            oWorker.AddFile(iFileID, "docs/f" + iFileID + ".txt", "File " + iFileID + "\n");
            oWorker.Queue(iQueueID, iFileID, "f" + iFileID + ".txt", 5, iPublishServID);
        }

        [Fact]
        public void EmptyQueueEndsWithErrorLogAndLogLines()
        {
            oWorker.Run();

            string sLogs = oWorker.Logs();
            Assert.Contains("Queue contains nothing", sLogs);
            Assert.Contains("AppplicationStarted(User EXE Run) : iPublishServID=1", sLogs);
        }

        [Fact]
        public void MissingConfigurationFileEndsTheRun()
        {
            // The file is deleted from a copy of out/, so out/ stays whole for the other tests.
            File.Delete(Path.Combine(oWorker.CopyExeDir(), "WrenchConfig.xml"));
            QueueText(100, 10, 1);

            oWorker.Run();

            Assert.Contains("Configuration file is missing.", oWorker.Logs());
            Assert.Equal(0, oWorker.Status(100));
        }

        [Fact]
        public void BlankServerUrlEndsTheRun()
        {
            string sConfig = Path.Combine(oWorker.CopyExeDir(), "WrenchConfig.xml");
            // The server URL is an encrypted empty string, so the element is present but holds
            // nothing.
            File.WriteAllText(sConfig, "<CONFIG><SERVER><SERVER_URL>" + Worker.Encrypt(string.Empty) + "</SERVER_URL></SERVER></CONFIG>");
            QueueText(100, 10, 1);

            oWorker.Run();

            Assert.Contains("Invalid target server specified in configuration file.", oWorker.Logs());
            Assert.Equal(0, oWorker.Status(100));
        }

        [Fact]
        public void PdfConfigurationWinsOverTheArguments()
        {
            File.WriteAllText(Path.Combine(oWorker.CopyExeDir(), "PDFConfiguration.xml"),
                "<NewDataSet><CONFIG><KEY_NAME>PUBLISH_SERV_ID</KEY_NAME><KEY_VALUE>" + Worker.Encrypt("2") + "</KEY_VALUE></CONFIG></NewDataSet>");
            QueueText(100, 10, 1);
            QueueText(101, 11, 2);

            // The arguments name publish server 1 but the configuration gives 2, and only request
            // 101, queued for server 2, is expected to finish with status 1.
            oWorker.Run("1", "x");

            Assert.Equal(0, oWorker.Status(100));
            Assert.Equal(1, oWorker.Status(101));
        }

        [Fact]
        public void TwoArgumentsProcessOnlyThatPublishServer()
        {
            QueueText(100, 10, 1);
            QueueText(101, 11, 2);

            oWorker.Run("2", "x");

            Assert.Equal(0, oWorker.Status(100));
            Assert.Equal(1, oWorker.Status(101));
        }

        [Fact]
        public void FourArgumentsProcessTheQueueThenTheServerForced()
        {
            QueueText(100, 10, 2);
            QueueText(101, 11, 2);
            QueueText(102, 12, 1);
            // Request 100 goes to process queue 7 and the other two to queue 8.
            oWorker.Sql("UPDATE PDF_CONVERSION_REQUEST SET PROCESS_QUEUE=(CASE WHEN QUEUE_ID=100 THEN 7 ELSE 8 END)");

            // Requests 100 and 102 are expected at status 1 and request 101, on server 2 in queue
            // 8, at 0.
            oWorker.Run("7", "1", "f10.txt", "0");

            Assert.Equal(1, oWorker.Status(100));
            Assert.Equal(0, oWorker.Status(101));
            Assert.Equal(1, oWorker.Status(102));
        }

        [Fact]
        public void RequestLeftInProgressIsProcessed()
        {
            QueueText(100, 10, 1);
            // Status 4 is set before the run starts.
            oWorker.Sql("UPDATE PDF_CONVERSION_REQUEST SET STATUS=4");

            oWorker.Run();

            Assert.Equal(1, oWorker.Status(100));
        }

        [Fact]
        public void RepublishRetriesFailedRequestsButNotBlankOnes()
        {
            oWorker.Sql("UPDATE PUBLISH_MST SET IS_REPUBLISH=1");
            QueueText(100, 10, 1);
            QueueText(101, 11, 1);
            // Both requests start at status 2; only 100's error text differs from Worker.Blank.
            oWorker.Sql("UPDATE PDF_CONVERSION_REQUEST SET STATUS=2, ERROR_MESSAGE=(CASE WHEN QUEUE_ID=100 THEN 'Failed to read file details' ELSE @p0 END)", Worker.Blank);

            oWorker.Run();

            Assert.Equal(1, oWorker.Status(100));
            Assert.Equal(2, oWorker.Status(101));
            Assert.Equal(Worker.Blank, oWorker.Error(101));
        }

        [Fact]
        public void MissingHelperDllEndsTheRun()
        {
            File.Delete(Path.Combine(oWorker.CopyExeDir(), "WBizLogics.dll"));
            QueueText(100, 10, 1);

            oWorker.Run();

            Assert.Contains("Some of the required DLLs are not found", oWorker.Logs());
            Assert.Equal(0, oWorker.Status(100));
        }

        [Fact]
        public void RunningCopyEndsTheRunAtOnce()
        {
            // A copy of sleep under this name gives the run a process with that name for 60
            // seconds.
            string sGuard = Path.Combine(oWorker.Root, "PDF_ForceCreator_running");
            File.Copy("/bin/sleep", sGuard);
            Worker.Tool("chmod", "+x \"" + sGuard + "\"", null);
            QueueText(100, 10, 1);
            using (Process oRunning = Process.Start(sGuard, "60"))
            {
                try
                {
                    oWorker.Run();
                }
                finally
                {
                    // The kill sits in finally so the sleep process ends even when Run throws.
                    oRunning.Kill();
                }
            }

            // Logs returns null when no LogDetails folder exists, and its text is the failure
            // message otherwise.
            Assert.True(oWorker.Logs() == null, oWorker.Logs());
            Assert.Equal(0, oWorker.Status(100));
        }
    }
}
