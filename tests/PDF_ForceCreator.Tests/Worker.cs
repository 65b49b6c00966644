using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PDF_ForceCreator.Tests
{
    /// <summary>
    /// Makes the rows, vault files and configuration of a run, starts the exe with the README's run.sh and
    /// reads back rows, files and LogDetails. Every test starts from empty tables and a new folder tree.
    /// </summary>
    public class Worker
    {
        public const string ConnectionString = "Host=localhost;Port=5432;Database=pdf_forcecreator;Username=pdf_forcecreator;Password=pdf_forcecreator";
        public const string Blank = "PDF Conversion failed. Specified file is either blank or corrupted.";

        public static readonly string Repo = FindRepo();
        public readonly string Root = Path.Combine(Path.GetTempPath(), "pdf_forcecreator_tests");
        public string Vault { get { return Path.Combine(Root, "vault"); } }
        public string ToBePublished { get { return Path.Combine(Root, "topublish"); } }
        public string Published { get { return Path.Combine(Root, "published"); } }

        /// <summary>
        /// The folder run.sh starts the exe from: out/, or a copy of it that a test may change.
        /// </summary>
        public string ExeDir = Path.Combine(Repo, "out");

        public Worker()
        {
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            Directory.CreateDirectory(Vault);
            Directory.CreateDirectory(ToBePublished);
            Directory.CreateDirectory(Published);
            Sql("TRUNCATE SERVER_MST, PUBLISH_MST, FILE_INDEX, PDF_CONVERSION_REQUEST, PRODUCT_DOC_LOG, DOC_INFO, ASSOCIATED_SPECTER, RECENT_REPORTS, TRANSMITTAL_MST");
            Sql("INSERT INTO SERVER_MST (SERVER_ID, SERVER_URL, IS_MAIN_SERVER) VALUES (1, 'http://localhost/main', 1), (2, 'http://localhost/satellite', 0)");
            Sql("INSERT INTO PUBLISH_MST (PUBLISH_SERV_ID, DOC_PUBLISH_FOLDER, PDF_PUBLISH_FOLDER) VALUES (1, @p0, @p1), (2, @p0, @p1)", ToBePublished, Published);
        }

        /// <summary>
        /// Copies out/ into the test's folder tree and starts later runs from that copy.
        /// </summary>
        public string CopyExeDir()
        {
            string sCopy = Path.Combine(Root, "exe");
            Directory.CreateDirectory(sCopy);
            foreach (string sFile in Directory.GetFiles(ExeDir))
                File.Copy(sFile, Path.Combine(sCopy, Path.GetFileName(sFile)));
            return ExeDir = sCopy;
        }

        public void Sql(string sSql, params object[] oParams)
        {
            Scalar(sSql, oParams);
        }

        public object Scalar(string sSql, params object[] oParams)
        {
            using (NpgsqlConnection oCon = new NpgsqlConnection(ConnectionString))
            {
                oCon.Open();
                using (NpgsqlCommand oCmd = new NpgsqlCommand(sSql, oCon))
                {
                    for (int i = 0; i < oParams.Length; i++)
                        oCmd.Parameters.AddWithValue("p" + i, oParams[i]);
                    return oCmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Writes a vault file under vault/ and indexes it as iFileID on iServerID.
        /// </summary>
        public string AddFile(int iFileID, string sRelativePath, string sText, int iServerID = 1)
        {
            string sPath = Path.Combine(Vault, sRelativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(sPath));
            File.WriteAllText(sPath, sText);
            Sql("INSERT INTO FILE_INDEX (FILE_ID, VAULT_PATH, SERVER_ID) VALUES (@p0, @p1, @p2)", iFileID, sPath, iServerID);
            return sPath;
        }

        /// <summary>
        /// Queues a request of publish server iPublishServID and process queue 1.
        /// </summary>
        public void Queue(int iQueueID, int iFileID, string sFileName, int iType, int iPublishServID = 1)
        {
            Sql("INSERT INTO PDF_CONVERSION_REQUEST (QUEUE_ID, FILE_ID, ORIGINAL_FILENAME, QUE_OBJECT_TYPE, PUBLISH_SERV_ID, PROCESS_QUEUE, LOGIN_NAME) VALUES (@p0, @p1, @p2, @p3, @p4, 1, 'alice')",
                iQueueID, iFileID, sFileName, iType, iPublishServID);
        }

        public int Status(int iQueueID)
        {
            return (int)Scalar("SELECT STATUS FROM PDF_CONVERSION_REQUEST WHERE QUEUE_ID=@p0", iQueueID);
        }

        public string Error(int iQueueID)
        {
            return Scalar("SELECT ERROR_MESSAGE FROM PDF_CONVERSION_REQUEST WHERE QUEUE_ID=@p0", iQueueID) as string;
        }

        /// <summary>
        /// Starts the exe as the README does, with the LogDetails of earlier runs removed, and waits for it.
        /// </summary>
        public void Run(params string[] sArgs)
        {
            if (Directory.Exists(Path.Combine(ExeDir, "LogDetails")))
                Directory.Delete(Path.Combine(ExeDir, "LogDetails"), true);
            ProcessStartInfo oStart = new ProcessStartInfo("bash", Path.Combine(Repo, "run.sh") + " " + string.Join(" ", sArgs));
            oStart.UseShellExecute = false;
            oStart.EnvironmentVariables["PDF_FORCECREATOR_DIR"] = ExeDir;
            using (Process oRun = Process.Start(oStart))
            {
                Assert.True(oRun.WaitForExit(180000), "the worker did not end");
            }
        }

        /// <summary>
        /// All that the run wrote to LogDetails, error logs and log lines alike; null when it wrote nothing.
        /// </summary>
        public string Logs()
        {
            string sFolder = Path.Combine(ExeDir, "LogDetails");
            if (!Directory.Exists(sFolder))
                return null;
            return string.Concat(Directory.GetFiles(sFolder).Select(File.ReadAllText));
        }

        /// <summary>
        /// The text of a PDF, through Ghostscript's txtwrite device.
        /// </summary>
        public static string PdfText(string sPdf)
        {
            Assert.True(File.Exists(sPdf), sPdf + " is missing");
            return Tool("gs", "-q -dNOPAUSE -dBATCH -dSAFER -sDEVICE=txtwrite -sOutputFile=- \"" + sPdf + "\"", null);
        }

        /// <summary>
        /// Encrypts as the README says, with openssl and the stand-in's key.
        /// </summary>
        public static string Encrypt(string sPlain, string sOptions = "-base64 -A")
        {
            return Tool("openssl", "enc -aes-256-cbc -K " + Shared.Cryptography.KeyHex + " -iv " + Shared.Cryptography.IvHex + " " + sOptions, sPlain);
        }

        public static string Tool(string sFile, string sArgs, string sInput)
        {
            ProcessStartInfo oStart = new ProcessStartInfo(sFile, sArgs);
            oStart.UseShellExecute = false;
            oStart.RedirectStandardInput = true;
            oStart.RedirectStandardOutput = true;
            using (Process oTool = Process.Start(oStart))
            {
                oTool.StandardInput.Write(sInput ?? string.Empty);
                oTool.StandardInput.Close();
                string sOutput = oTool.StandardOutput.ReadToEnd();
                oTool.WaitForExit();
                Assert.Equal(0, oTool.ExitCode);
                return sOutput;
            }
        }

        private static string FindRepo()
        {
            string sDir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(sDir, "run.sh")))
                sDir = Path.GetDirectoryName(sDir.TrimEnd('/'));
            return sDir;
        }
    }
}
