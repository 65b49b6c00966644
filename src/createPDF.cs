/*
 * Runs a conversion cycle for queued documents. It stops if another instance is running or a
 * helper DLL is missing, takes the publish server id from an encrypted config file or the command
 * line, opens the shared tools and loads the queue for that server. A product-log row has its main
 * documents printed to PostScript and turned into PDFs before CreateProductLog runs. Any other row
 * is a single file that is fetched, printed unless already a PDF, converted, then passed to a
 * per-type step such as a vault move or report save. Main then calls itself for a second pass,
 * counted by the static iLoop, and each call removes the temp folders in its finally.
 */
using System;
using System.Data;
using CreatePdfFromPs;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Management;    

namespace PDF_ForceCreator
{
    class CreatePDF
    { 
       /// <summary>
       /// Shared by every recursive call of Main: it starts at 1 and keeps whatever the config file
       /// or the arguments last set, so a call with no usable source reuses the previous value.
       /// </summary>
       public static int iPublishServID = 1;    
       /// <summary>
       /// Counts finished passes: 0 on the first call, 1 on the retry pass, and a call that sees
       /// more than 1 exits after loading the queue.
       /// </summary>
       public static int iLoop = 0;

        /// <summary>
        /// Runs the main thread in a single-threaded apartment, which Windows Forms and COM
        /// components expect.
        /// </summary>
        [STAThread]
       public static void Main(string[] vsArgs)
        {             
            string sErr= string.Empty;
            string sUser = Environment.MachineName;
            string sComputer = SystemInformation.ComputerName;
            // This check sits before the try, so returning here skips the temp-folder cleanup in
            // the finally. It runs again on each recursive call, where the current process is
            // excluded by its Id.
            if (ThisRunningAlready(ref sErr) == 1)
            {
                Application.Exit();
                return;
            }
            string sError = string.Empty;

            int iErrLineNum = 0;
            string[] sMysqlQryParm = new string[1];
            string[] sParamVal = new string[1];
            Shared.Tools oTools = null;
            string sPrinterName = string.Empty;
            string sPrinterPort = string.Empty;
            int iRetVal = 0;
            int iMode=-1;
            string sReportViewName = string.Empty;            
            clsTools clsT = null ;
            string sSource = string.Empty;
            string sDest = string.Empty;
            bool bUseConfigFile = true;
            string sDocFileName = string.Empty;
            string sPDFFilePath = string.Empty;
            int iLogPDF = -1;
            int iMailPDF = -1;

            try
            {
                clsT = new clsTools();                
                

                // Every early return inside the try still runs the finally below, so the temp
                // folders are removed on these paths as long as clsT was created.
                if (CheckDllsExisting(ref sErr) != 1)
                {
                    clsT.ErrorLog("Some of the required DLLs are not found", "Required DLLs are not found", "createPDF.cs");
                    Application.Exit();
                    return;
                }

                 string sPubSrvID=string.Empty ;
                 // The config file takes priority over the arguments. A PUBLISH_SERV_ID row is
                 // decrypted and parsed, and the run mode is force. A file without that row falls
                 // back to the arguments. If the file's first table has no rows, bUseConfigFile
                 // stays true, so the arguments are ignored and iRunMode is not set here.
                 if (System.IO.File.Exists(Application.StartupPath + "\\PDFConfiguration.xml"))
                            {
                                DataSet oDts = new DataSet();

                                oDts.ReadXml(Application.StartupPath + "\\PDFConfiguration.xml");
                                if (oDts != null && oDts.Tables.Count > 0 && oDts.Tables[0].Rows.Count > 0)
                                {
                                DataRow[] mrw = oDts.Tables[0].Select("KEY_NAME='PUBLISH_SERV_ID'");
                                if(mrw.Length>0)
                                {                                 
                                string result = string.Empty;
                                Shared.Cryptography.Decrypt_String(mrw[0]["KEY_VALUE"].ToString(), ref result, ref sError);
                                // An empty decrypted value leaves iPublishServID unchanged, but a
                                // non-numeric one sets it to 0, because int.TryParse writes 0 to
                                // its out argument when parsing fails.
                                if (result.Length > 0)
                                {
                                    int.TryParse(result, out iPublishServID);
                                }
                                 clsT.iRunMode = (int)clsTools.RunMode.RunForce;
                                }
                                else
                                {
                                bUseConfigFile = false;
                                }

                                }
                            }
                            else
                            {                                
                                bUseConfigFile = false;
                            }

                         if (bUseConfigFile == false)
                            {
                                 // Four arguments are read as mode, publish server id, document
                                 // file name and a value for iRetVal; any number that fails to
                                 // parse becomes 0. Only this case sets the normal run mode.
                                 if (vsArgs != null && vsArgs.Length == 4)
                                        {
                                            int.TryParse(vsArgs[0], out iMode);
                                            int.TryParse(vsArgs[1], out iPublishServID);
                                            sDocFileName = vsArgs[2];
                                            int.TryParse(vsArgs[3], out iRetVal);
                                            clsT.iRunMode = (int)clsTools.RunMode.RunNormal;
                                        }
                                 else if (vsArgs != null && vsArgs.Length == 2)
                                        {
                                            clsT.iRunMode = (int)clsTools.RunMode.RunForce;
                                            int.TryParse(vsArgs[0], out iPublishServID);
                                           clsT.WriteLog ( "AppplicationStarted(FORCE RUN)","iPublishServID=" + iPublishServID);
                                           clsT.ErrorLog ( "AppplicationStarted(FORCE RUN)","iPublishServID=" + iPublishServID , "createPDF.cs");
                                        }
                                 else
                                        {
                                            // Any other count, including the single "1" the
                                            // recursive call passes, keeps the static
                                            // iPublishServID from the previous pass and leaves
                                            // iMode at -1.
                                            clsT.iRunMode = (int)clsTools.RunMode.RunForce;
                                            clsT.WriteLog ( "AppplicationStarted(User EXE Run)","iPublishServID=" + iPublishServID);
                                            clsT.ErrorLog ( "AppplicationStarted(User EXE Run)","iPublishServID=" + iPublishServID, "createPDF.cs");
                                        }

                            }                           
                            
                     clsT.WriteLog("AppplicationStarted","iProcessQueue=" + iMode + ",iPublishServID=" + iPublishServID);
                     // OpenConfig supplies oTools through its ref argument; a null result or any
                     // error text ends the run.
                     clsT.OpenConfig(ref oTools ,ref sError  );                    
                   
                    clsT.oTools  = oTools ;

                    if (oTools == null || sError.Length >0)
                    {
                        clsT.ErrorLog("oTools not initialized", "oTools initialization error:" + sError , "createPDF.cs");
                        Application.Exit();
                        return;
                    }
                    clsT.oTools = oTools;
                    clsT.WriteLog("oTool-success", "");

                    // The same variable is passed for both ref arguments, so the log line below
                    // shows whatever GetPrinterName leaves in it last.
                    clsT.GetPrinterName (ref sError,ref sError );                   
                    clsT.WriteLog("PrinterName is-" + sError , "");
                    
                    clsT.UpdateWIPQueue(ref sError);                    

                    DataSet oDsQueue = new DataSet();

                    // iMode is -1 unless four arguments were given.
                    clsT.ProcessDocumentQueue(iMode, iPublishServID, ref oDsQueue);

                    // A missing or empty queue ends this call; on the retry pass this is the usual
                    // way out once nothing is left.
                    if (oDsQueue != null && oDsQueue.Tables.Count > 0 && oDsQueue.Tables[0].Rows.Count > 0)
                    {
                        clsT.WriteLog("QueProcessed(success)",oDsQueue.Tables[0].Rows.Count.ToString() );
                    }
                    else
                    {
                        clsT.WriteLog("QueProcess Failed..","");
                        clsT.ErrorLog("Queue contains nothing", "Queue contains nothing" , "createPDF.cs");
                        Application.Exit();
                        return;
                    }              

                    // On the third call Main exits right after reloading the queue, which limits
                    // the recursion to three calls.
                    if (iLoop > 1)
                    {
                        Application.Exit();
                        return;
                    }

                    // Retry pass: it exits when no row has STATUS 0. Otherwise STATUS 2 rows are
                    // dropped, and the pass goes on only if rows remain. Example: reloaded rows
                    // with STATUS 0, 1 and 2 lose the 2, and the 0 and 1 rows are processed again.
                    if (iLoop == 1)
                    {
                        DataRow[] myRows = oDsQueue.Tables[0].Select("STATUS<>0");
                        if (oDsQueue.Tables[0].Rows.Count == myRows.Length)
                        {
                            Application.Exit();
                            return;
                        }
                        else
                        {
                            // Any error while filtering is swallowed by the empty catch, and the
                            // pass continues with the queue as it stands.
                            try
                            {
                                DataRow[] myRow = oDsQueue.Tables[0].Select("STATUS=2");

                                if (myRow.Length > 0)
                                {
                                    // Removing rows is allowed here because the loop walks the
                                    // array that Select returned, not the Rows collection itself.
                                    foreach (DataRow dr in myRow)
                                    {
                                        oDsQueue.Tables[0].Rows.Remove(dr);
                                    }
                                }
                                oDsQueue.AcceptChanges();
                                if (oDsQueue !=null && oDsQueue.Tables.Count>0 && oDsQueue.Tables[0].Rows.Count>0)
                                {
                                }
                                else
                                {
                                    Application.Exit();
                                    return;
                                }
                            }
                            catch
                            { }
                        }
                    }

                    if (oDsQueue == null || oDsQueue.Tables.Count <= 0 || oDsQueue.Tables[0].Rows.Count <= 0)
                    {
                        Application.Exit();                        
                        return;
                    }

                        int iQueObjType = -1;
                        int iQueID = -1;                                              
                        int iFileID = -1;
                        int iDocID = -1;
                        // The loop below walks Tables[0].Rows, and this view sort does not change
                        // that order.
                        oDsQueue.Tables[0].DefaultView.Sort = "STATUS";                                             

                        foreach (DataRow dr in oDsQueue.Tables[0].Rows)
                        {
                            // Rows that failed with this exact message are passed over, so a blank
                            // or corrupted file is not tried again.
                            if (dr["STATUS"].ToString() == "2" && dr["ERROR_MESSAGE"].ToString() == "PDF Conversion failed. Specified file is either blank or corrupted.")
                            {
                                continue;
                            }
                            // Set on the shared oTools before any work on the row, so each row's
                            // calls see that row's LoginName.
                            oTools.LoginName = dr["LOGIN_NAME"].ToString();

                            int.TryParse(dr["QUE_OBJECT_TYPE"].ToString(), out iQueObjType);
                            int.TryParse(dr["QUEUE_ID"].ToString(), out iQueID);                                                                                    

                          // Printer details are looked up again for every row. A failure marks the
                          // row failed by QUEUE_ID in both PDF_CONVERSION_REQUEST and
                          // PRODUCT_DOC_LOG and moves on.
                          if (clsT.GetDefaultPrinterDetails(ref sPrinterName, ref sPrinterPort, ref sError) != 1)
                            {
                                sPrinterName = string.Empty;
                                dr["STATUS"] = (int)clsTools.QueStatus.Failed;
                                dr["ERROR_MESSAGE"] = "Failed to get printer details." + sError;
                                sError = "Failed to get printer details." + sError;
                                clsT.UpdateQueStatus("PDF_CONVERSION_REQUEST", "QUEUE_ID", (int)clsTools.QueStatus.Failed, iQueID, sError, ref sErr);
                                clsT.UpdateQueStatus("PRODUCT_DOC_LOG", "QUEUE_ID", (int)clsTools.QueStatus.Failed, iQueID, sError, ref sErr);
                                continue;
                            }
                            
                            // Product-log rows are handled in this branch, which always ends with
                            // continue; every other object type takes the single-file path below.
                            if (iQueObjType == (int)clsTools.QueObjectType.ProductLog)
                            {
                                clsT.UpdateQueStatus("PDF_CONVERSION_REQUEST", "QUEUE_ID", (int)clsTools.QueStatus.WIP, iQueID, string.Empty, ref sError);
                                DataSet oDs = null;
                                if (clsT.ProcessProductLogDocs(iQueID, iPublishServID, ref oDs, ref sError) == 1)
                                {
                                    clsT.UpdateProductLog(oDs, ref sErr);

                                    DataRow[] drwDocs = null;
                                    drwDocs = oDs.Tables[0].Select("ISNULL(STATUS,0)= 0 AND IS_MAIN=1");
                                    if (drwDocs.Length > 0)
                                    {
                                        // With an empty printer name or port, the whole log fails
                                        // before any document is touched.
                                        if (sPrinterName == string.Empty || sPrinterPort == string.Empty)
                                        {
                                            dr["STATUS"] = (int)clsTools.QueStatus.Failed;
                                            dr["ERROR_MESSAGE"] = "Failed to get printer details." + sError;
                                            sError = "Failed to get printer details." + sError;
                                            clsT.UpdateQueStatus("PDF_CONVERSION_REQUEST", "QUEUE_ID", (int)clsTools.QueStatus.Failed, iQueID, sError, ref sErr);
                                            clsT.UpdateQueStatus("PRODUCT_DOC_LOG", "QUEUE_ID", (int)clsTools.QueStatus.Failed, iQueID, sError, ref sErr);
                                            continue;
                                        }
                                        int iFileIDPDL = -1;
                                        foreach (DataRow drwDoc in drwDocs)
                                        {
                                            iFileIDPDL = -1;
                                            int.TryParse(drwDoc["IDOC_ID"].ToString(), out iFileIDPDL);

                                            if (System.IO.File.Exists(drwDoc["DOC_FILE_PATH"].ToString()))
                                            {
                                                // Only the exact spellings ".pdf" and ".PDF" are
                                                // taken as their own output and marked as succeeded;
                                                // other casings such as ".Pdf" go to ConvertDocToPS
                                                // like any other existing file.
                                                if (System.IO.Path.GetExtension(drwDoc["DOC_FILE_PATH"].ToString()).Equals(".pdf") || System.IO.Path.GetExtension(drwDoc["DOC_FILE_PATH"].ToString()).Equals(".PDF"))
                                                {
                                                    drwDoc["OUTPUT_PDF_PATH"] = drwDoc["DOC_FILE_PATH"];
                                                    drwDoc["STATUS"] = (int)clsTools.QueStatus.Success;
                                                    clsT.UpdateQueStatus("PRODUCT_DOC_LOG", "IDOC_ID", (int)clsTools.QueStatus.Success, iFileIDPDL, string.Empty, ref sErr);
                                                    continue;
                                                }
                                            }
                                            else
                                            {
                                                // A missing file is marked failed and skipped;
                                                // it is not sent to ConvertDocToPS.
                                                sError = "File not Found.";
                                                drwDoc["STATUS"] = (int)clsTools.QueStatus.Failed;
                                                drwDoc["ERROR_MESSAGE"] = sError;
                                                clsT.UpdateQueStatus("PRODUCT_DOC_LOG", "IDOC_ID", (int)clsTools.QueStatus.Failed, iFileIDPDL, sError, ref sErr);
                                                continue;
                                            }

                                            // On success, the document's STATUS is read back as
                                            // ConvertDocToPS left it in the row. A PDF is made
                                            // only when that status is 1 and PS_FILE_PATH is set;
                                            // otherwise nothing more is written for this document.
                                            if (clsT.ConvertDocToPS(drwDoc, sPrinterName, sPrinterPort, ref sError) == 1)
                                            {
                                                int iStatus = -1;
                                                sSource = string.Empty;
                                                sDest = string.Empty;
                                                sPDFFilePath = string.Empty;
                                                int.TryParse(drwDoc["STATUS"].ToString(), out iStatus);
                                              
                                                sDest = clsT.sPublishedFolder + "\\" + "ProductLog (" + iFileIDPDL + ")" + "\\" + Path.GetFileNameWithoutExtension(drwDoc["ORIGINAL_FILENAME"].ToString()) + ".pdf";
                                                if (iStatus == 1 && drwDoc["PS_FILE_PATH"].ToString().Length > 0)
                                                {
                                                    CreatePdf oCreatePDF = new CreatePdf();
                                                    if (System.IO.File.Exists(drwDoc["PS_FILE_PATH"].ToString()))
                                                    {
                                                        sSource = drwDoc["PS_FILE_PATH"].ToString();
                                                        sPDFFilePath = System.IO.Path.GetDirectoryName(drwDoc["PS_FILE_PATH"].ToString());
                                                        // The PDF goes beside the PostScript file, with the
                                                        // same base name. Example: ...\out\Spec.ps gives
                                                        // ...\out\Spec.PDF.
                                                        sDest = sPDFFilePath + "\\" + System.IO.Path.GetFileNameWithoutExtension(drwDoc["PS_FILE_PATH"].ToString()) + ".PDF";
                                                        // sDest is passed by ref, so OUTPUT_PDF_PATH stores
                                                        // the path as it stands after the call.
                                                        if (oCreatePDF.PSConvertToPDF(sSource, ref sDest, ref sError) == 1)
                                                        {
                                                            drwDoc["STATUS"] = (int)clsTools.QueStatus.Success;                                                           
                                                            drwDoc["OUTPUT_PDF_PATH"] = sDest;
                                                            clsT.UpdateQueStatus("PRODUCT_DOC_LOG", "IDOC_ID", (int)clsTools.QueStatus.Success, iFileIDPDL, string.Empty, ref sErr);
                                                        }
                                                        else
                                                        {
                                                            drwDoc["STATUS"] = (int)clsTools.QueStatus.Failed;                                                            
                                                            drwDoc["ERROR_MESSAGE"] = sError;
                                                            clsT.UpdateQueStatus("PRODUCT_DOC_LOG", "IDOC_ID", (int)clsTools.QueStatus.Failed, iFileIDPDL, sError, ref sErr);
                                                        }
                                                    }
                                                    else
                                                    {                                                        
                                                        // The row keeps the error text from the earlier
                                                        // step, while the database record is given "File Not
                                                        // Found.".
                                                        drwDoc["STATUS"] = (int)clsTools.QueStatus.Failed;                                                        
                                                        drwDoc["ERROR_MESSAGE"] = sError;
                                                        clsT.UpdateQueStatus("PRODUCT_DOC_LOG", "IDOC_ID", (int)clsTools.QueStatus.Failed, iFileIDPDL, "File Not Found.", ref sErr);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                drwDoc["STATUS"] = (int)clsTools.QueStatus.Failed;                                                
                                                drwDoc["ERROR_MESSAGE"] = sError;
                                                clsT.UpdateQueStatus("PRODUCT_DOC_LOG", "IDOC_ID", (int)clsTools.QueStatus.Failed, iFileIDPDL, sError, ref sError);
                                                oDs.Tables[0].AcceptChanges();
                                            }
                                        }
                                    }

                                    // Commits the in-memory status edits before the success query
                                    // below.
                                    oDs.Tables[0].AcceptChanges();

                                    // The log succeeds if at least one main document reached
                                    // STATUS 1, even if others failed. Example: of three main
                                    // documents, one is converted and two are missing; the request
                                    // is marked as succeeded, and CreateProductLog runs on oDs.
                                    drwDocs = oDs.Tables[0].Select("STATUS=1 AND IS_MAIN=1");
                                    if (drwDocs.Length > 0)
                                    {
                                        dr["STATUS"] = (int)clsTools.QueStatus.Success;

                                        if (clsT.CreateProductLog(oDs, iQueID, ref sError) == 1)
                                        {
                                            clsT.UpdateQueStatus("PDF_CONVERSION_REQUEST", "QUEUE_ID", (int)clsTools.QueStatus.Success, iQueID, string.Empty, ref sErr);
                                        }
                                        else
                                        {
                                            dr["STATUS"] = (int)clsTools.QueStatus.Failed;
                                            dr["ERROR_MESSAGE"] = sError;
                                            clsT.UpdateQueStatus("PDF_CONVERSION_REQUEST", "QUEUE_ID", (int)clsTools.QueStatus.Failed, iQueID, sError, ref sErr);
                                        }

                                    }
                                    else if (drwDocs.Length == 0)
                                    {
                                        clsT.UpdateQueStatus("PDF_CONVERSION_REQUEST", "QUEUE_ID", (int)clsTools.QueStatus.Failed, iQueID, "Failed to process the document(s).", ref sErr);
                                    }
                                }
                                else
                                {
                                    dr["ERROR_MESSAGE"] = sError;
                                    dr["STATUS"] = (int)clsTools.QueStatus.Failed;                                    
                                    clsT.UpdateQueStatus("PDF_CONVERSION_REQUEST", "QUEUE_ID", (int)clsTools.QueStatus.Failed, iQueID, sError, ref sErr);
                                    clsT.UpdateQueStatus("PRODUCT_DOC_LOG", "QUEUE_ID", (int)clsTools.QueStatus.Failed, iQueID, sError, ref sErr);
                                }

                                continue;

                            }
                            else
                            {
                                sSource = string.Empty;
                                sDest = string.Empty;
                                sPDFFilePath = string.Empty;
                                // A missing or non-numeric FILE_ID parses to 0.
                                int.TryParse(dr["FILE_ID"].ToString(), out iFileID);                                

                                // This failure updates only PDF_CONVERSION_REQUEST, not the file
                                // index.
                                if (sPrinterName == string.Empty || sPrinterPort == string.Empty)
                                {
                                    dr["STATUS"] = (int)clsTools.QueStatus.Failed;                                    
                                    dr["ERROR_MESSAGE"] = "Failed to get printer details." + sError;
                                    sError = "Failed to get printer details." + sError;
                                    clsT.UpdateQueStatus("PDF_CONVERSION_REQUEST", "QUEUE_ID", (int)clsTools.QueStatus.Failed, iQueID, sError, ref sErr);

                                    continue;
                                }
                                else
                                {
                                    sDocFileName = dr["ORIGINAL_FILENAME"].ToString();                                                                        
                                    // The paths are keyed by queue id under the two working
                                    // folders. Example: iQueID 42 and "Spec.docx" give source
                                    // <published>\42\Spec.docx, PostScript
                                    // <to-be-published>\42\Spec.ps and PDF
                                    // <to-be-published>\42\Spec.pdf.
                                    sSource = clsT.sPublishedFolder + "\\" + iQueID + "\\" + sDocFileName;
                                    sDest = clsT.sToBePublishFolder + "\\" + iQueID + "\\" + Path.GetFileNameWithoutExtension( sDocFileName)+ ".ps";
                                    sPDFFilePath = clsT.sToBePublishFolder + "\\" + iQueID + "\\" + Path.GetFileNameWithoutExtension(sDocFileName) + ".pdf";
                                    // The request and the file index are both set to WIP before
                                    // fetching, and each failure below sets both to failed.
                                    clsT.UpdateQueStatus("PDF_CONVERSION_REQUEST", "QUEUE_ID", (int)clsTools.QueStatus.WIP, iQueID, string.Empty, ref sError);

                                    clsT.UpdateFileIndexStatus((int)clsTools.FileStatus.WIP, iFileID, ref sError);

                                    int iRetVLocal = -1;
                                    // A source that is already a PDF is fetched into the .ps
                                    // destination path, which PSConvertToPDF reads without a print
                                    // step; any other file is fetched into the source path for
                                    // printing.
                                    bool bIsPDF = System.IO.Path.GetExtension(sDocFileName).Equals(".pdf") || System.IO.Path.GetExtension(sDocFileName).Equals(".PDF");
                                    if (bIsPDF)
                                    {
                                        iRetVLocal = clsT.ProcessOtherObjectDocs(iQueObjType, dr, ref sDest, ref sError);
                                    }
                                    else
                                    {
                                        iRetVLocal = clsT.ProcessOtherObjectDocs(iQueObjType, dr, ref sSource, ref sError);
                                    }

                                    // An empty error text is replaced with a generic message, so
                                    // the queue record carries a reason.
                                    if (iRetVLocal != 1)
                                    {
                                        dr["STATUS"] = (int)clsTools.QueStatus.Failed;
                                        if (sError.Length <= 0)
                                        {
                                            sError = "Failed to download the file(s).";
                                        }
                                        dr["ERROR_MESSAGE"] = sError;
                                        clsT.UpdateQueStatus("PDF_CONVERSION_REQUEST", "QUEUE_ID", (int)clsTools.QueStatus.Failed, iQueID, sError, ref sErr);
                                        clsT.UpdateFileIndexStatus((int)clsTools.FileStatus.Failed, iFileID, ref sError);
                                        continue;
                                    }

                                    // A PDF skips the print step. On failure the row's in-memory
                                    // STATUS is not set here, unlike the other failure branches.
                                    if (!bIsPDF && clsT.ConvertDocToPS(dr, sPrinterName, sPrinterPort, sSource, ref sDest, ref sError) != 1)
                                    {
                                        clsT.UpdateQueStatus("PDF_CONVERSION_REQUEST", "QUEUE_ID", (int)clsTools.QueStatus.Failed, iQueID, sError, ref sError);
                                        clsT.UpdateFileIndexStatus((int)clsTools.FileStatus.Failed, iFileID, ref sError);
                                        continue;
                                    }

                                    CreatePdf oCreatePDF = new CreatePdf();

                                    // sPDFFilePath is passed by ref; the value after the call goes
                                    // into OUTPUT_PDF_PATH and to every per-type step below.
                                    if (oCreatePDF.PSConvertToPDF(sDest, ref sPDFFilePath, ref sError) != 1)
                                    {
                                        dr["STATUS"] = (int)clsTools.QueStatus.Failed;
                                        dr["ERROR_MESSAGE"] = sError;
                                        clsT.UpdateQueStatus("PDF_CONVERSION_REQUEST", "QUEUE_ID", (int)clsTools.QueStatus.Failed, iQueID, sError, ref sErr);
                                        clsT.UpdateFileIndexStatus((int)clsTools.FileStatus.Failed, iFileID, ref sError);                                        
                                        continue;
                                    }
                                    else
                                    {
                                        // The request is marked as succeeded here, before the
                                        // per-type step. A failing step reports through
                                        // UpdateQueue(iQueID, sError) and does not change the
                                        // row's STATUS.
                                        clsT.UpdateQueStatus("PDF_CONVERSION_REQUEST", "QUEUE_ID", (int)clsTools.QueStatus.Success, iQueID, string.Empty, ref sErr);
                                        dr["STATUS"] = (int)clsTools.QueStatus.Success;
                                        dr["OUTPUT_PDF_PATH"] = sPDFFilePath;
                                    }
                                   
                                    iDocID = -1;
                                    int iRevNo = -1;
                                    int iVerNo = -1;
                                    // Missing or non-numeric values parse to 0. For the Document
                                    // case, a DOC_ID of 0 sends the PDF to the vault instead of to
                                    // AddAssociatedSpecter.
                                    int.TryParse(dr["DOC_ID"].ToString(), out iDocID);
                                    int.TryParse(dr["DOC_REV_NO"].ToString(), out iRevNo);
                                    int.TryParse(dr["DOC_VER_NO"].ToString(), out iVerNo);
                                    // Cleared before the per-type calls, which pass it by ref to
                                    // UpdateQueue.
                                    sErr = string.Empty;
                                    switch (iQueObjType)
                                    {
                                        // A result below 1 counts as failure. The continue inside
                                        // this switch applies to the enclosing foreach, so it
                                        // moves on to the next queue row.
                                        case (int)clsTools.QueObjectType.Specter:
                                            {
                                                clsT.WriteLog("DB updation start", "start");
                                                if (clsT.AddAssociatedSpecter(iDocID, iQueID, iRevNo, iVerNo, sPDFFilePath, ref sError) < 1)
                                                {
                                                    clsT.WriteLog("Db updation Error(AddAssociatedSpecter)", sError);
                                                    clsT.UpdateQueue(iQueID, sError, ref sErr);
                                                    clsT.ErrorLog("Failed to add associcated file", sError, "CreatePDF.cs");
                                                    clsT.UpdateFileIndexStatus((int)clsTools.FileStatus.Failed, iFileID, ref sError);
                                                    continue;
                                                }
                                                else
                                                {
                                                    clsT.UpdateFileIndexStatus((int)clsTools.FileStatus.Success, iFileID, ref sError);
                                                }
                                                break;
                                            }

                                        case (int)clsTools.QueObjectType.Document:
                                            {
                                                // A document with a positive id and a non-negative
                                                // revision is attached to that document; otherwise
                                                // the PDF is moved to the vault under its queue and
                                                // file ids.
                                                if (iDocID > 0 && iRevNo >= 0)
                                                {
                                                    if (clsT.AddAssociatedSpecter(iDocID, iQueID, iRevNo, iVerNo, sPDFFilePath, ref sError) < 1)
                                                    {
                                                        clsT.UpdateQueue(iQueID, sError, ref sErr);
                                                        clsT.UpdateFileIndexStatus((int)clsTools.FileStatus.Failed, iFileID, ref sError);
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        clsT.UpdateFileIndexStatus((int)clsTools.FileStatus.Success, iFileID, ref sError);
                                                    }
                                                    
                                                }
                                                else
                                                {
                                                    if (clsT.MovePDFToVault(iQueID, iFileID, sPDFFilePath, ref sError) != 1)
                                                    {                                                    
                                                        clsT.UpdateQueue(iQueID, sError, ref sErr);
                                                        clsT.UpdateFileIndexStatus((int)clsTools.FileStatus.Failed, iFileID, ref sError);
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        clsT.UpdateFileIndexStatus((int)clsTools.FileStatus.Success, iFileID, ref sError);
                                                    }
                                                }
                                                break;
                                            }

                                        // Report results do not touch the file index status; only
                                        // a failure writes to the queue, with a default message
                                        // when no error text came back.
                                        case (int)clsTools.QueObjectType.Reports:
                                            {
                                                sReportViewName = dr["REPORT_VIEW_NAME"].ToString();
                                                int iReportType = -1;
                                                int.TryParse(dr["REPORT_TYPE"].ToString(), out iReportType);
                                                if (clsT.SaveRecentReportFile(sPDFFilePath, sReportViewName, iReportType, iQueID, ref sError) < 1)
                                                {
                                                    clsT.WriteLog("Db updation Error(SaveRecentReportFile)", sError);
                                                    if (sError.Length <= 0)
                                                    {
                                                        sError = "Failed to update the report into recent list.";
                                                    }
                                                    clsT.UpdateQueue(iQueID, sError, ref sErr);
                                                }
                                                break;
                                            }

                                        // Like the report case, a failure only writes to the queue
                                        // and the file index status is left as WIP.
                                        case (int)clsTools.QueObjectType.ReportsQueryBased:
                                            {
                                                if (clsT.AddQueryBasedReportToMainServer(sPDFFilePath, iFileID, iQueID, ref sError) < 1)
                                                {
                                                    clsT.WriteLog("Db updation Error(AddQueryBasedReportToMainServer)", sError);
                                                    if (sError.Length <= 0)
                                                    {
                                                        sError = "Failed to update the file into main server.";
                                                    }

                                                    clsT.UpdateQueue(iQueID, sError, ref sErr);
                                                }
                                                break;
                                            }

                                        // DOC_ID is used as the transmittal key. Object types not
                                        // matched by any case get no post-step, and their request
                                        // stays marked as succeeded.
                                        case (int)clsTools.QueObjectType.TransmittalReport:
                                            {
                                                if (clsT.UpdateTransmittalReport(iDocID, sPDFFilePath, ref sError) < 1)
                                                {
                                                    clsT.WriteLog("Db updation Error(UpdateTransmittalReport)", sError);
                                                    clsT.UpdateQueue(iQueID, sError, ref sErr);
                                                    clsT.ErrorLog("Failed to add transmittal report", sError, "CreatePDF.cs");
                                                }                                                
                                                break;
                                            }
                                    }
                                }
                            }
                        }
                        sErr = string.Empty;
                        // Writes the in-memory queue back, carrying the STATUS and ERROR_MESSAGE
                        // values set above.
                        clsT.UpdateQueue(oDsQueue, ref sErr);
                    // Counting the pass before recursing sends the next call into the retry branch
                    // and the call after that into the exit branch.
                    iLoop++;
                    string [] vsArgs1 = new string[1];
                    vsArgs1[0] = "1";
                    // The nested call runs its own finally before this call's finally runs, so the
                    // temp folders are removed once per level.
                    Main(vsArgs1);
                }
                catch(Exception exp)
                {                     
                    // An exception ends this call without another pass. It is not rethrown, so an
                    // outer call that recursed here carries on to its own finally.
                    clsT.WriteLog("Main Exception", exp.ToString());
                    sError = exp.Message;
                }
                finally
                {
                    // Removes both working folders, including after early returns inside the try.
                    if (clsT != null)
                    {
                       
                            clsT.RemoveTempFolders(clsT.sToBePublishFolder, ref sError);
                            clsT.RemoveTempFolders(clsT.sPublishedFolder, ref sError);

                       
                    }
                }
        }

        /// <summary>
        /// Returns 1 only when all five DLLs exist beside the executable, and -1 otherwise. Any
        /// exception is swallowed, and sErr is never written.
        /// </summary>
        private static int CheckDllsExisting(ref string sErr)
        {
            int iResult = -1;
 
            try
            {
                string sSharedDll = Application.StartupPath + "\\Shared.dll";
                string sCreatePSDll = Application.StartupPath + "\\CreatePS.dll";
                string sWBizLogicsDll = Application.StartupPath + "\\WBizLogics.dll";
                string sFileManagerDll = Application.StartupPath + "\\FileManager.dll";
                string sCreatePdfFromPsDll = Application.StartupPath + "\\CreatePdfFromPs.dll";
                
                if (File.Exists(sSharedDll) && File.Exists(sCreatePSDll) && File.Exists(sWBizLogicsDll) && File.Exists(sFileManagerDll) && File.Exists(sCreatePdfFromPsDll))
                {
                    iResult = 1;
                }
            }
            catch
            {
               
            }
            return iResult;
        }
        /// <summary>
        /// Returns 1 on the first other process found, -1 if none is found, and -1 with the message
        /// in sErr if listing the processes fails.
        /// </summary>
        private static int ThisRunningAlready(ref string sErr)
        {
            int iResult = -1;
    
            try
            {
                System.Diagnostics.Process[] oProcesses = System.Diagnostics.Process.GetProcesses();
                foreach (System.Diagnostics.Process oProcess in oProcesses)
                {
                    string sProcessName = string.Empty;
                    try
                    {
                        sProcessName = oProcess.ProcessName;
                    }
                    catch (InvalidOperationException)
                    {
                        // The process has ended since it was listed: its name cannot be read, so pass it over.
                        continue;
                    }
                    // This is a substring match, so any process whose name contains
                    // "PDF_ForceCreator" counts; the current process is left out by its Id.
                    if (sProcessName.Contains("PDF_ForceCreator") && oProcess.Id != System.Diagnostics.Process.GetCurrentProcess().Id)
                    {
                        iResult = 1;
                        break;
                    }                
                }
            }
            catch (Exception exp)
            {
                sErr = exp.Message;         
            }
            return iResult;
        }
    }
}
