/*
 * Each test queues request 200 as type 4 with file id 0, lists its documents in PRODUCT_DOC_LOG,
 * runs the worker, and checks each document's STATUS and the request's outcome. With one main
 * document, the request succeeds and OUTPUT_PDF_PATH names the PDF. When a document has no
 * FILE_INDEX row, both the document and the request fail. With two main documents, both documents
 * convert but the request still fails with an error.
 */
using System.IO;
using Xunit;

namespace PDF_ForceCreator.Tests
{
    /// <summary>
    /// Product-log requests (type 4): their documents in PRODUCT_DOC_LOG are fetched, converted and made into one PDF.
    /// </summary>
    public class ProductLogTests
    {
        private readonly Worker oWorker = new Worker();

        private void AddDocument(int iDocID, int iFileID, string sFileName)
        {
            oWorker.Sql("INSERT INTO PRODUCT_DOC_LOG (IDOC_ID, QUEUE_ID, FILE_ID, IS_MAIN, ORIGINAL_FILENAME) VALUES (@p0, 200, @p1, 1, @p2)", iDocID, iFileID, sFileName);
        }

        private int DocumentStatus(int iDocID)
        {
            return (int)oWorker.Scalar("SELECT STATUS FROM PRODUCT_DOC_LOG WHERE IDOC_ID=@p0", iDocID);
        }

        [Fact]
        public void LogOfOneMainDocumentIsFiled()
        {
            oWorker.AddFile(10, "products/spec.txt", "Product specification\n");
            // The file id is 0 because the files are named by the PRODUCT_DOC_LOG rows.
            oWorker.Queue(200, 0, "log", 4);
            AddDocument(1, 10, "spec.txt");

            oWorker.Run();

            Assert.Equal(1, oWorker.Status(200));
            Assert.Equal(1, DocumentStatus(1));
            string sOutput = (string)oWorker.Scalar("SELECT OUTPUT_PDF_PATH FROM PDF_CONVERSION_REQUEST WHERE QUEUE_ID=200");
            // The output path joins the source folder to \WRENCHPDF\ with backslashes and uses an
            // upper-case .PDF extension.
            Assert.Equal(Path.Combine(oWorker.Vault, "products") + "\\WRENCHPDF\\spec.PDF", sOutput);
            Assert.Contains("Product specification", Worker.PdfText(sOutput.Replace('\\', '/')));
        }

        [Fact]
        public void DocumentWithoutFileIndexRowFailsTheLog()
        {
            oWorker.Queue(200, 0, "log", 4);
            AddDocument(1, 99, "lost.txt");

            oWorker.Run();

            Assert.Equal(2, DocumentStatus(1));
            Assert.Equal("Failed to read file details", oWorker.Scalar("SELECT ERROR_MESSAGE FROM PRODUCT_DOC_LOG WHERE IDOC_ID=1"));
            Assert.Equal(2, oWorker.Status(200));
            // The request gets this general message, while the document's row keeps the specific
            // one.
            Assert.Equal("Failed to process the document(s).", oWorker.Error(200));
        }

        [Fact]
        public void LogOfTwoMainDocumentsRecordsTheMergeError()
        {
            oWorker.AddFile(10, "products/a.txt", "Part A\n");
            oWorker.AddFile(11, "products/b.txt", "Part B\n");
            oWorker.Queue(200, 0, "log", 4);
            AddDocument(1, 10, "a.txt");
            AddDocument(2, 11, "b.txt");

            oWorker.Run();

            Assert.Equal(1, DocumentStatus(1));
            Assert.Equal(1, DocumentStatus(2));
            Assert.Equal(2, oWorker.Status(200));
            // Only two things are checked: the request error differs from the per-document failure
            // message, and it is not empty.
            Assert.NotEqual("Failed to process the document(s).", oWorker.Error(200));
            Assert.False(string.IsNullOrEmpty(oWorker.Error(200)));
        }
    }
}
