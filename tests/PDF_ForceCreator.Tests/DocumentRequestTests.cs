/*
 * Each test seeds vault files and table rows through its own Worker, queues one request by queue
 * id, file id, file name and request type, runs the worker once, and then checks the request's
 * STATUS and error and the PDF it filed. STATUS 1 and 2 are the Success and Failed values of
 * UploadStatus. The passing cases cover a text file printed to PostScript, a file that is already
 * a PDF, and an encrypted vault file. The failing cases cover a blank document, a missing
 * FILE_INDEX row, a satellite server without a valid URL, and an empty printer list.
 */
using System.IO;
using Xunit;

namespace PDF_ForceCreator.Tests
{
    /// <summary>
    /// Type 5 requests without a document: fetch, print, convert and file beside the source, and how they fail.
    /// </summary>
    public class DocumentRequestTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets a fresh
        /// Worker and shares no state with the others.
        /// </summary>
        private readonly Worker oWorker = new Worker();

        [Fact]
        public void TextDocumentIsFiledAsPdfBesideItsSourceAndThePublishFoldersAreEmptied()
        {
            // The second line holds parentheses, which CreateFile escapes as \( and \) in the
            // PostScript; the PDF text must still show them as written.
            oWorker.AddFile(10, "docs/hello.txt", "Hello from the vault\nSecond line (of two)\n");
            oWorker.Queue(100, 10, "hello.txt", 5);

            oWorker.Run();

            Assert.Equal(1, oWorker.Status(100));
            // A filed type 5 document leaves PDF_CREATION_STATUS at 2; the failing cases below
            // expect -1 instead.
            Assert.Equal(2, oWorker.Scalar("SELECT PDF_CREATION_STATUS FROM FILE_INDEX WHERE FILE_ID=10"));
            // The PDF goes into a WRENCHPDF folder inside the source's folder, named after the
            // source with a .pdf extension, so docs/hello.txt becomes docs/WRENCHPDF/hello.pdf.
            string sText = Worker.PdfText(Path.Combine(oWorker.Vault, "docs", "WRENCHPDF", "hello.pdf"));
            Assert.Contains("Hello from the vault", sText);
            Assert.Contains("Second line (of two)", sText);
            Assert.Empty(Directory.GetFileSystemEntries(oWorker.ToBePublished));
            Assert.Empty(Directory.GetFileSystemEntries(oWorker.Published));
        }

        [Fact]
        public void PdfDocumentSkipsThePrintStep()
        {
            string sPdf = Path.Combine(oWorker.Vault, "docs", "ready.pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(sPdf));
            // Ghostscript reads the PostScript program from standard input ("-") and writes a
            // one-page PDF into the vault, so the source is already a PDF.
            Worker.Tool("gs", "-q -dNOPAUSE -dBATCH -sDEVICE=pdfwrite -sOutputFile=\"" + sPdf + "\" -", "/Courier findfont 12 scalefont setfont 72 700 moveto (Made as a PDF) show showpage");
            // The FILE_INDEX row is inserted by hand because the file already exists; its path is
            // bound as @p0.
            oWorker.Sql("INSERT INTO FILE_INDEX (FILE_ID, VAULT_PATH, SERVER_ID) VALUES (10, @p0, 1)", sPdf);
            oWorker.Queue(100, 10, "ready.pdf", 5);

            oWorker.Run();

            Assert.Equal(1, oWorker.Status(100));
            Assert.Contains("Made as a PDF", Worker.PdfText(Path.Combine(oWorker.Vault, "docs", "WRENCHPDF", "ready.pdf")));
        }

        [Fact]
        public void EncryptedVaultFileIsDecryptedBeforePrinting()
        {
            string sSecret = Path.Combine(oWorker.Vault, "secret", "plan.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(sSecret));
            Worker.Encrypt("Only the worker reads this\n", "-out \"" + sSecret + "\"");
            // IS_ENCRYPTED is 1 here, so the text can appear in the PDF only if the vault file is
            // decrypted first.
            oWorker.Sql("INSERT INTO FILE_INDEX (FILE_ID, VAULT_PATH, SERVER_ID, IS_ENCRYPTED) VALUES (10, @p0, 1, 1)", sSecret);
            oWorker.Queue(100, 10, "plan.txt", 5);

            oWorker.Run();

            Assert.Equal(1, oWorker.Status(100));
            Assert.Contains("Only the worker reads this", Worker.PdfText(Path.Combine(oWorker.Vault, "secret", "WRENCHPDF", "plan.pdf")));
        }

        [Fact]
        public void BlankDocumentFailsAsBlankOrCorrupted()
        {
            // The text is only whitespace, so ConvertFile's Trim check rejects it with "Ps file
            // not Created" before any PostScript is written.
            oWorker.AddFile(10, "docs/blank.txt", " \n\n");
            oWorker.Queue(100, 10, "blank.txt", 5);

            oWorker.Run();

            Assert.Equal(2, oWorker.Status(100));
            Assert.Equal(Worker.Blank, oWorker.Error(100));
            Assert.Equal(-1, oWorker.Scalar("SELECT PDF_CREATION_STATUS FROM FILE_INDEX WHERE FILE_ID=10"));
        }

        [Fact]
        public void RequestWithoutFileIndexRowFails()
        {
            // No FILE_INDEX row exists for file id 99.
            oWorker.Queue(100, 99, "lost.txt", 5);

            oWorker.Run();

            Assert.Equal(2, oWorker.Status(100));
            Assert.Equal("Failed to read file details", oWorker.Error(100));
        }

        [Fact]
        public void DocumentOfSatelliteWithoutValidUrlFailsWhenFiled()
        {
            // 'satellite' has no http or https scheme, so IsValidURL rejects it.
            oWorker.Sql("UPDATE SERVER_MST SET SERVER_URL='satellite' WHERE SERVER_ID=2");
            // The last argument places the file on server 2.
            oWorker.AddFile(10, "satellite/hello.txt", "Hello\n", 2);
            oWorker.Queue(100, 10, "hello.txt", 5);

            oWorker.Run();

            Assert.Equal(2, oWorker.Status(100));
            Assert.StartsWith("Specified file needs to be saved in a satellite server [2]", oWorker.Error(100));
            Assert.Equal(-1, oWorker.Scalar("SELECT PDF_CREATION_STATUS FROM FILE_INDEX WHERE FILE_ID=10"));
        }

        [Fact]
        public void EmptyPrinterListFailsTheRequest()
        {
            // ManagementObjectSearcher.Get reads printers.txt from the exe's directory; with an
            // empty file it returns no printers.
            File.WriteAllText(Path.Combine(oWorker.CopyExeDir(), "printers.txt"), string.Empty);
            oWorker.AddFile(10, "docs/hello.txt", "Hello\n");
            oWorker.Queue(100, 10, "hello.txt", 5);

            oWorker.Run();

            Assert.Equal(2, oWorker.Status(100));
            Assert.StartsWith("Failed to get printer details.", oWorker.Error(100));
        }
    }
}
