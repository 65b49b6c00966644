/*
 * Each test converts a document for one request type and checks the row that filing writes.
 * Specters go to ASSOCIATED_SPECTER, reports to RECENT_REPORTS, and transmittals to
 * TRANSMITTAL_MST.REPORT_PATH; a query-based report is checked only by its PDF in WRENCHPDF.
 * Request fields that Queue does not take (DOC_ID, revision and version numbers, report view and
 * type) are set afterwards with an UPDATE on PDF_CONVERSION_REQUEST. The two failing cases check
 * that an unknown document version or transmittal fails the request with a message that names it.
 */
using System.IO;
using Xunit;

namespace PDF_ForceCreator.Tests
{
    /// <summary>
    /// Specter (0, and 5 with a document), report (2), query-based report (3) and transmittal (1) requests.
    /// </summary>
    public class FilingTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with its own Worker.
        /// </summary>
        private readonly Worker oWorker = new Worker();

        [Fact]
        public void SpecterIsTiedToTheDocumentVersion()
        {
            oWorker.AddFile(10, "docs/spec.txt", "Specter of revision 2\n");
            oWorker.AddFile(11, "docs/spec5.txt", "Document specter\n");
            // Document 500 exists only at revision 2, version 3.
            oWorker.Sql("INSERT INTO DOC_INFO (IDOC_ID, REVISION_NO, VERSION_NO) VALUES (500, 2, 3)");
            oWorker.Queue(100, 10, "spec.txt", 0);
            oWorker.Queue(101, 11, "spec5.txt", 5);
            // The UPDATE has no WHERE on DOC_ID, so it applies to both queued rows: queue 100 gets
            // version 0 and queue 101 gets version 3. The count of 2 below shows that both
            // specters end up tied to version 3.
            oWorker.Sql("UPDATE PDF_CONVERSION_REQUEST SET DOC_ID=500, DOC_REV_NO=2, DOC_VER_NO=(CASE WHEN QUEUE_ID=100 THEN 0 ELSE 3 END)");

            oWorker.Run();

            Assert.Equal(1, oWorker.Status(100));
            Assert.Equal(1, oWorker.Status(101));
            Assert.Equal(2L, oWorker.Scalar("SELECT COUNT(*) FROM ASSOCIATED_SPECTER WHERE IDOC_ID=500 AND REVISION_NO=2 AND VERSION_NO=3"));
            // VAULT_PATH is stored with backslashes, so they are turned into forward slashes
            // before the file is read.
            string sVaultPath = (string)oWorker.Scalar("SELECT VAULT_PATH FROM ASSOCIATED_SPECTER WHERE QUEUE_ID=100");
            Assert.Contains("Specter of revision 2", Worker.PdfText(sVaultPath.Replace('\\', '/')));
            // The type 5 request with a document still sets PDF_CREATION_STATUS to 2 on its
            // FILE_INDEX row.
            Assert.Equal(2, oWorker.Scalar("SELECT PDF_CREATION_STATUS FROM FILE_INDEX WHERE FILE_ID=11"));
        }

        [Fact]
        public void SpecterOfUnknownDocumentVersionFails()
        {
            oWorker.AddFile(10, "docs/spec.txt", "Specter\n");
            oWorker.Sql("INSERT INTO DOC_INFO (IDOC_ID, REVISION_NO, VERSION_NO) VALUES (500, 2, 3)");
            oWorker.Queue(100, 10, "spec.txt", 0);
            // Version 7 has no DOC_INFO row for document 500 at revision 2.
            oWorker.Sql("UPDATE PDF_CONVERSION_REQUEST SET DOC_ID=500, DOC_REV_NO=2, DOC_VER_NO=7");

            oWorker.Run();

            Assert.Equal(2, oWorker.Status(100));
            Assert.Contains("version is not found", oWorker.Error(100));
            // A failed version lookup leaves no ASSOCIATED_SPECTER row at all.
            Assert.Equal(0L, oWorker.Scalar("SELECT COUNT(*) FROM ASSOCIATED_SPECTER"));
        }

        [Fact]
        public void ReportIsPutOnTheRecentList()
        {
            oWorker.AddFile(10, "reports/sales.txt", "Sales report\n");
            oWorker.Queue(100, 10, "sales.txt", 2);
            // REPORT_VIEW_NAME and REPORT_TYPE are carried into the RECENT_REPORTS row that is
            // matched below.
            oWorker.Sql("UPDATE PDF_CONVERSION_REQUEST SET REPORT_VIEW_NAME='VW_SALES', REPORT_TYPE=3");

            oWorker.Run();

            Assert.Equal(1, oWorker.Status(100));
            Assert.Equal("alice", oWorker.Scalar("SELECT LOGIN_NAME FROM RECENT_REPORTS WHERE QUEUE_ID=100 AND REPORT_VIEW_NAME='VW_SALES' AND REPORT_TYPE=3"));
            string sVaultPath = (string)oWorker.Scalar("SELECT VAULT_PATH FROM RECENT_REPORTS WHERE QUEUE_ID=100");
            Assert.Contains("Sales report", Worker.PdfText(sVaultPath.Replace('\\', '/')));
        }

        [Fact]
        public void QueryBasedReportOfSatelliteFileGoesToTheMainServer()
        {
            // The file is on server 2, whose SERVER_URL is left unchanged, yet the type 3 request
            // succeeds and its PDF is placed beside the source.
            oWorker.AddFile(10, "satellite/query.txt", "Query based report\n", 2);
            oWorker.Queue(100, 10, "query.txt", 3);

            oWorker.Run();

            Assert.Equal(1, oWorker.Status(100));
            Assert.Contains("Query based report", Worker.PdfText(Path.Combine(oWorker.Vault, "satellite", "WRENCHPDF", "query.pdf")));
        }

        [Fact]
        public void TransmittalReportPathIsSet()
        {
            oWorker.AddFile(10, "transmittals/t700.txt", "Transmittal 700\n");
            // The transmittal row must exist; the request reaches it through DOC_ID.
            oWorker.Sql("INSERT INTO TRANSMITTAL_MST (TRANSMITTAL_ID) VALUES (700)");
            oWorker.Queue(100, 10, "t700.txt", 1);
            oWorker.Sql("UPDATE PDF_CONVERSION_REQUEST SET DOC_ID=700");

            oWorker.Run();

            Assert.Equal(1, oWorker.Status(100));
            string sReportPath = (string)oWorker.Scalar("SELECT REPORT_PATH FROM TRANSMITTAL_MST WHERE TRANSMITTAL_ID=700");
            // REPORT_PATH appends \WRENCHPDF\t700.pdf with backslashes to whatever Path.Combine
            // produced, so the separators are mixed on Linux.
            Assert.Equal(Path.Combine(oWorker.Vault, "transmittals") + "\\WRENCHPDF\\t700.pdf", sReportPath);
            Assert.Contains("Transmittal 700", Worker.PdfText(sReportPath.Replace('\\', '/')));
        }

        [Fact]
        public void UnknownTransmittalFails()
        {
            oWorker.AddFile(10, "transmittals/t701.txt", "Transmittal 701\n");
            // No TRANSMITTAL_MST row is inserted for 701.
            oWorker.Queue(100, 10, "t701.txt", 1);
            oWorker.Sql("UPDATE PDF_CONVERSION_REQUEST SET DOC_ID=701");

            oWorker.Run();

            Assert.Equal(2, oWorker.Status(100));
            Assert.Contains("transmittal is not found", oWorker.Error(100));
        }
    }
}
