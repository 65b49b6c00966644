/*
 * Processes PDF conversion requests on a publishing server. It reads the server settings from a
 * configuration file and loads pending rows of PDF_CONVERSION_REQUEST. For each request it fetches
 * the source file from a local vault or a remote server into a publishing folder and prints it to
 * PostScript through the default printer. Finished PDFs are then filed back in the vault, together
 * with the database rows that point at them. Every query and file transfer goes through the shared
 * oTools object, so it must be set before any of them runs; OpenConfig builds such an object
 * through its ref parameter. ProcessDocumentQueue and RaiseReplicationRequest fill
 * sToBePublishFolder and sPublishedFolder, which the download and conversion methods read.
 * Per-request failures are kept on each DataRow's STATUS and ERROR_MESSAGE until UpdateQueue or
 * UpdateProductLog writes them back, and errors are also logged to text files under
 * StartupPath\LogDetails.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Management;
using System.Security.Principal;
using System.Data.SqlClient;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Shared;
using PDF_ForceCreator.Utilities;

namespace PDF_ForceCreator
{
    /// <summary>
    /// Holds the shared Tools object, the two publishing folders found for the current publish
    /// server and the run mode. Its methods are the separate queue, download, conversion and
    /// vault-filing steps that a caller runs one after another on the same instance.
    /// </summary>
    class clsTools
    {
        #region GolbalDefs

        /// <summary>
        /// This object holds data base and server setting readed from the configuration file
        /// </summary>
        public Shared.Tools oTools;

        #endregion
        /// <summary>
        /// Folder that fetched source documents are copied into before conversion. It comes from
        /// PUBLISH_MST.DOC_PUBLISH_FOLDER, or is the user's temp path when RaiseReplicationRequest
        /// finds no PUBLISH_MST row, and it stays empty until one of those methods runs.
        /// </summary>
        public string sToBePublishFolder = string.Empty;
        /// <summary>
        /// Folder under which PS and PDF output is placed; the download methods copy it into each
        /// row's OUTPUT_PDF_PATH. It comes from PUBLISH_MST.PDF_PUBLISH_FOLDER and is set by the
        /// same two methods as sToBePublishFolder.
        /// </summary>
        public string sPublishedFolder = string.Empty;
        /// <summary>
        /// Compared with RunMode.RunForce in ProcessDocumentQueue. The starting value -1 matches
        /// neither RunMode member, so the force branch is not taken until a caller sets this field.
        /// </summary>
        public int iRunMode = -1;
        private int iCounter = 1;

        /// <summary>
        /// Logon type and provider passed to the Win32 LogonUser call in ImpersonateUser; they are
        /// advapi32's LOGON32_LOGON_INTERACTIVE and LOGON32_PROVIDER_DEFAULT.
        /// </summary>
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        public enum FileStatus : int
        {
            NoPDF = 0,
            WIP = 1,
            Success = 2,
            Failed = -1,
        }

        /// <summary>
        /// Values of the QUE_OBJECT_TYPE column. ProductLog is 4, the value that ConvertDocToPS
        /// writes as the literal QUE_OBJECT_TYPE&lt;&gt;4 and GetRecentQueues writes through this
        /// member, so the literal and the member must stay equal.
        /// </summary>
        public enum QueObjectType : int
        {
            Specter = 0,
            TransmittalReport = 1,
            Reports = 2,
            ReportsQueryBased = 3,
            ProductLog = 4,
            Document = 5,
        }

        /// <summary>
        /// STATUS values as this class writes them to PDF_CONVERSION_REQUEST and PRODUCT_DOC_LOG.
        /// Rows are selected as new at 0, set to 4 while a row is being converted (UpdateWIPQueue
        /// turns 4 back into 0), and set to 2 on failure, together with ERROR_MESSAGE.
        /// </summary>
        public enum QueStatus : int
        {
            Created = 0,
            Success = 1,
            Failed = 2,
            WIP = 4,
        }

        /// <summary>
        /// RunForce makes ProcessDocumentQueue select by publish server instead of by process
        /// queue; see iRunMode.
        /// </summary>
        public enum RunMode : int
        {
            RunForce = 0,
            RunNormal = 1,
        }

        public enum TaskStatus : int
        {
            S_Created = 0,
            S_Scheduled = 1,
            S_WorkInProgress = 2,
            S_Released = 3,
            S_Closed = 4,
        }


        /// <summary>
        /// Logon the Platform Server application
        /// </summary>
        /// <param name="roTools">Reference of Application Tools object</param>
        /// <param name="rsErr">Reference of error</param>
        public void OpenConfig(ref Shared.Tools roTools, ref string rsErr)
        {
            // iReturn is reused for every read and decryption. Only the SERVER_URL read decides an
            // early return; the proxy reads and all four decryptions go on whatever they return.
            int iReturn = -1;
            string sConfigPath = "";
            string sErr = "";
            string sUrl = "";
            string sProxyUrl = "";
            string sProxyUserName = "";
            string sProxyPassword = "";
            string sDecrytedURL = "";
            string sDecProxyUrl = "";
            string sDecProxyUserName = "";
            string sDecProxyPassword = "";
            DataSet oDs = new DataSet();

            try
            {
                // The wait cursor is shown while the configuration file is located and read.
                Cursor.Current = Cursors.WaitCursor;

                ////Read web config into the tools object
                roTools = new Shared.Tools();
                // Fixed application name set on the new Tools object before any setting is read
                // into it.
                roTools.ApplicationName = "PDF_FORCE_CREATOR";

                //get the current application path
                string dir = Application.StartupPath;
                dir.Remove(dir.Length - 6, 6);
                roTools.ApplicationPath = dir;

                // Adds a backslash only when the path does not already end with one, so both
                // C:\App and C:\App\ become C:\App\ before the file name is appended.
                sConfigPath = roTools.ApplicationPath;
                if (!sConfigPath[sConfigPath.Length - 1].ToString().Equals("\\"))
                    sConfigPath += "\\";
                sConfigPath += "WrenchConfig.xml";
                // A missing file sets rsErr and asks the application to close. The return that
                // follows keeps the reads below from running against a file that is not there.
                if (!System.IO.File.Exists(sConfigPath))
                {
                    rsErr = "Configuration file is missing.";
                    try
                    {
                        Application.Exit();
                        return;
                    }
                    catch (Exception ex)
                    {
                        Application.Exit();
                    }
                }

                //set the global variable to decrypt the config file
                roTools.CallLights += new Shared.Tools.DelegateCallLights(CallLights);

                // ReadData returning anything but 1 for SERVER_URL ends the method with an error,
                // because no server can be reached without it.
                iReturn = Shared.Manager.ReadData("SERVER", "SERVER_URL", ref sUrl, sConfigPath, ref sErr);
                if (iReturn != 1)
                {
                    rsErr = "Configuration URL is missing";
                    try
                    {
                        Application.Exit();
                    }
                    catch (Exception ex)
                    {
                    }
                    // Application.Exit only asks the message loop to close and does not stop this
                    // method, so the return is needed to skip the rest.
                    return;
                }
                // The proxy settings are optional: their results are not tested, and any that
                // cannot be read stay as the strings they were before the call.
                iReturn = Shared.Manager.ReadData("SERVER", "PROXY_URL", ref sProxyUrl, sConfigPath, ref sErr);
                iReturn = Shared.Manager.ReadData("SERVER", "PROXY_USER_NAME", ref sProxyUserName, sConfigPath, ref sErr);
                iReturn = Shared.Manager.ReadData("SERVER", "PROXY_PASSWORD", ref sProxyPassword, sConfigPath, ref sErr);

                // The four stored values are encrypted in the file; each is decrypted into its own
                // string, and sErr keeps only the message of the last failing step.
                iReturn = Shared.Cryptography.Decrypt_String(sUrl, ref sDecrytedURL, ref sErr);
                iReturn = Shared.Cryptography.Decrypt_String(sProxyUrl, ref sDecProxyUrl, ref sErr);
                iReturn = Shared.Cryptography.Decrypt_String(sProxyUserName, ref sDecProxyUserName, ref sErr);
                iReturn = Shared.Cryptography.Decrypt_String(sProxyPassword, ref sDecProxyPassword, ref sErr);

                // Removes every NUL character from the decrypted values so that none of them
                // reaches the URL or the proxy credentials.
                sDecrytedURL = sDecrytedURL.Replace("\0", "");
                sDecProxyUrl = sDecProxyUrl.Replace("\0", "");
                sDecProxyUserName = sDecProxyUserName.Replace("\0", "");
                sDecProxyPassword = sDecProxyPassword.Replace("\0", "");

                // ServerURL is set before Initilise and set again below together with the proxy
                // values. Initilise runs before the empty-URL check, so it also runs when the URL
                // is blank.
                roTools.ServerURL = sDecrytedURL;
                roTools.Initilise();
                // A blank decrypted URL sets rsErr and asks for exit, but with no return here, so
                // the proxy values and LOCAL_SERVER are still copied onto roTools.
                if (sDecrytedURL.Trim().Equals(""))
                {
                    rsErr = "Invalid target server specified in configuration file.  Please contact your administor";
                    try
                    {
                        Application.Exit();
                    }
                    catch (Exception ex)
                    {
                    }
                }

                roTools.ServerURL = sDecrytedURL;
                roTools.ProxyURL = sDecProxyUrl;
                roTools.ProxyUserName = sDecProxyUserName;
                roTools.ProxyPassword = sDecProxyPassword;

                // LocalServerID defaults to -1 and takes OPTIONS/LOCAL_SERVER only when ReadData
                // returns 1. A value that Convert.ToInt32 cannot parse throws into the empty catch
                // before the assignment, which leaves LocalServerID as it was.
                int slocalserverId;
                string stLocServerId;
                try
                {
                    slocalserverId = -1;
                    stLocServerId = "-1";
                    if (Shared.Manager.ReadData("OPTIONS", "LOCAL_SERVER", ref stLocServerId, sConfigPath, ref sErr) == 1)
                        slocalserverId = Convert.ToInt32(stLocServerId);
                    roTools.LocalServerID = slocalserverId;
                }
                catch
                {
                }
            }
            catch (Exception ex) { rsErr = ex.Message; }
        }
        /// <summary>
        /// Handler attached to roTools.CallLights in OpenConfig; it ignores the event.
        /// </summary>
        private void CallLights(object Sender, Shared.Tools.ToolsArgs e)
        {
        }

        #region New implementaion

        /// <summary>
        /// Main function for creating PS
        /// </summary>
        /// <param name="iProcessQue"></param>
        /// <param name="iPublishServID"></param>
        /// <param name="oDsQueue"></param>
        /// <returns></returns>
        public int ProcessDocumentQueue(int iProcessQue, int iPublishServID, ref DataSet oDsQueue)
        {
            string[] sSQL = null;
            string sErr = string.Empty;
            string sSqlCond = string.Empty;
            int nReturn = -1;
            int iIsRepublish = 0;

            try
            {
                sSQL = new string[2];
                // oDsQueue is replaced by a new DataSet at the start, so whatever the caller
                // passed is dropped even when the query later fails.
                oDsQueue = new DataSet();
                WriteLog("ProcessDocumentQueue-1 (fun entered)", "");

                DataSet odsDetails = null;
                // Reads the publish server's IS_REPUBLISH. The return code is not tested: a failed
                // read leaves an empty DataSet and iIsRepublish stays 0.
                GetPublishServerDetails(iPublishServID, ref odsDetails, ref sErr);
                
                if (odsDetails != null && odsDetails.Tables.Count > 0 && odsDetails.Tables[0].Rows.Count > 0)
                {
                    // A value that TryParse cannot read also gives 0.
                    int.TryParse(odsDetails.Tables[0].Rows[0]["IS_REPUBLISH"].ToString(),out iIsRepublish);
                }
                // IS_REPUBLISH 1 gives " AND (STATUS=0 OR STATUS=2) ", so failed requests are read
                // again along with new ones; 0 reads only new ones. The condition is used only in
                // the force branch below.
                if (iIsRepublish.Equals(0))
                {
                    sSqlCond=" AND STATUS =0 "; 
                }
                else
                {
                    sSqlCond=" AND (STATUS=0 OR STATUS=2) "; 
                }

                // Three selections: in force mode with a server id, that server's rows under the
                // republish condition; with iProcessQue -1, every new row of any queue and server;
                // otherwise the new rows of one process queue. ORDER BY STATUS puts rows at 0
                // before rows at 2 when both are read.
                if (iRunMode == (int)RunMode.RunForce && iPublishServID > 0)
                {
                    sSQL[0] = "*,SELECT QUEUE_ID,PS_FILE_PATH,FILE_ID,DOC_FILE_PATH,OUTPUT_PDF_PATH,IS_MAIN,LOGIN_NAME,STATUS,CREATED_BY,CREATED_ON,PROCESS_QUEUE,ORIGINAL_FILENAME,PUBLISH_SERV_ID,ERROR_MESSAGE,DOC_ID,DOC_REV_NO,QUE_OBJECT_TYPE,QUE_OBJECT_ID,PARENT_ID,DOC_VER_NO,RUN_MODE,REPORT_TYPE,REPORT_VIEW_NAME " +
                               " FROM PDF_CONVERSION_REQUEST where PUBLISH_SERV_ID=" + iPublishServID + sSqlCond + " ORDER BY STATUS";
                }
                else if (iProcessQue == -1)
                {
                    sSQL[0] = "*,SELECT QUEUE_ID,PS_FILE_PATH,FILE_ID,DOC_FILE_PATH,OUTPUT_PDF_PATH,IS_MAIN,LOGIN_NAME,STATUS,CREATED_BY,CREATED_ON,PROCESS_QUEUE,ORIGINAL_FILENAME,PUBLISH_SERV_ID,ERROR_MESSAGE,DOC_ID,DOC_REV_NO,QUE_OBJECT_TYPE,QUE_OBJECT_ID,PARENT_ID,DOC_VER_NO,RUN_MODE,REPORT_TYPE,REPORT_VIEW_NAME " +
                            " FROM PDF_CONVERSION_REQUEST where STATUS=0 order by STATUS";
                }
                else
                {
                    sSQL[0] = "*,SELECT QUEUE_ID,PS_FILE_PATH,FILE_ID,DOC_FILE_PATH,OUTPUT_PDF_PATH,IS_MAIN,LOGIN_NAME,STATUS,CREATED_BY,CREATED_ON,PROCESS_QUEUE,ORIGINAL_FILENAME,PUBLISH_SERV_ID,ERROR_MESSAGE,DOC_ID,DOC_REV_NO,QUE_OBJECT_TYPE,QUE_OBJECT_ID,PARENT_ID,DOC_VER_NO,RUN_MODE,REPORT_TYPE,REPORT_VIEW_NAME " +
                                " FROM PDF_CONVERSION_REQUEST where PROCESS_QUEUE=" + iProcessQue + " AND STATUS=0 order by STATUS";
                }
                // The PUBLISH_MST folders are read for iPublishServID in every case, even when the
                // request query does not filter on that server; they come back as table 1.
                sSQL[1] = "*, SELECT DOC_PUBLISH_FOLDER,PDF_PUBLISH_FOLDER,PUBLISH_SERVER_URL FROM PUBLISH_MST WHERE PUBLISH_SERV_ID=" + iPublishServID;

                // The GetData code is what the caller gets back. The folder fields change only
                // when table 1 has a row; otherwise they keep their earlier values.
                nReturn = oTools.GetData(oTools.Native, sSQL, ref oDsQueue, ref sErr);
                if (oDsQueue != null && oDsQueue.Tables.Count > 1 && oDsQueue.Tables[1].Rows.Count > 0)
                {
                    sToBePublishFolder = oDsQueue.Tables[1].Rows[0]["DOC_PUBLISH_FOLDER"].ToString();
                    sPublishedFolder = oDsQueue.Tables[1].Rows[0]["PDF_PUBLISH_FOLDER"].ToString();
                }
                // sErr is logged whether or not GetData reported an error.
                WriteLog("ProcessDocumentQueue-2", sErr);
            }
            catch (Exception ex)
            {
                // An exception leaves nReturn at the GetData result if GetData had already run, or
                // -1 if it had not.
                WriteLog("ProcessDocumentQueue(Exception)", ex.ToString());
                ErrorLog("ProcessDocumentQueue()-" + ex.Message, ex.ToString(), "clsTools");
            }
            finally
            {
                sSQL = null;
            }
            return nReturn;
        }

        /// <summary>
        /// returns printer name
        /// </summary>
        /// <param name="printerName"></param>
        /// <param name="sErr"></param>
        /// <returns></returns>

        public int GetPrinterName(ref string sPrinterName, ref string sErr)
        {
            // Returns 1 with a printer name or -1 without one; sErr is set only when the WMI query
            // throws.
            int iRes = -1;
            System.Management.ObjectQuery objQuery = null;
            System.Management.ManagementObjectSearcher searcher = null;
            sPrinterName = string.Empty;
            try
            {
                //Get the management object collection
                objQuery = new System.Management.ObjectQuery("SELECT * FROM Win32_Printer");
                searcher = new System.Management.ManagementObjectSearcher(objQuery);

                //Looping printers collection
                foreach (System.Management.ManagementObject printer in searcher.Get())
                {
                    sPrinterName = printer["Name"].ToString();

                    //Get the other properties
                    bool? bIsDefaultPrinter = (bool?)printer["Default"];
                    if (bIsDefaultPrinter == true)
                    {
                        sPrinterName = printer["Name"].ToString();
                        break;
                    }
                }

                // An empty name, as when there are no printers at all, gives -1.
                if (sPrinterName.Length > 0)
                {
                    iRes = 1;
                }
                else
                {
                    iRes = -1;
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
                this.WriteLog("Filed to get printer name", ex.ToString());
                ErrorLog(ex.Message, ex.ToString(), "clsTools");
            }
            finally
            {
                objQuery = null;
                searcher = null;
            }
            return iRes;
        }

        /// <summary>
        /// retrun default pritner and the port details
        /// </summary>
        /// <param name="sPrinterName"></param>
        /// <param name="sPrintPortName"></param>
        /// <param name="sErr"></param>
        /// <returns></returns>
        public int GetDefaultPrinterDetails(ref string sPrinterName, ref string sPrintPortName, ref string sErr)
        {
            int iRetVal = -1;
            try
            {
                string sErrMsg = string.Empty;
                // The port is looked up only when GetPrinterName returned 1; otherwise its message
                // is passed on in sErr.
                if (GetPrinterName(ref sPrinterName, ref sErrMsg) == 1)
                {
                    //Set up the object with the name of the default printer
                    string devId = "win32_printer.DeviceId='" + sPrinterName.Replace("\\", "\\\\").Replace("'", "\\'") + "'";

                    //get the default printer information
                    using (ManagementObject defaultPrinter = new ManagementObject(devId))
                    {
                        // The using block disposes the WMI object. A PortName of null throws at
                        // ToString, which the catch turns into -1.
                        sPrintPortName = defaultPrinter.Properties["PortName"].Value.ToString();
                    }
                    iRetVal = 1;
                }
                else
                {
                    iRetVal = -1;
                    sErr = "Failed to get default printer name:" + sErrMsg;
                }
            }
            catch (Exception excep)
            {
                iRetVal = -1;
                sErr = excep.Message;
                this.WriteLog("Failed to get printer details", excep.ToString());
                this.ErrorLog("Failed to get print name or port" + excep.ToString(), excep.Message, "");
            }
            return iRetVal;
        }

        /// <summary>
        /// returns 1 if the file is encupted in the vault
        /// </summary>
        /// <param name="iFileID"></param>
        /// <returns></returns>
        private int IsFileSecure(int iFileID)
        {
            try
            {
                int IsSecure = 0;
                string sErr = string.Empty;
                string[] sqry = new string[1];
                DataSet dsSecure = new DataSet();
                // Returns FILE_INDEX.IS_ENCRYPTED as an int: 1 means encrypted, a value TryParse
                // cannot read gives 0, and a failed read gives -1. Callers compare with 1, so 0
                // and -1 both mean not encrypted.
                sqry[0] = "*, SELECT IS_ENCRYPTED FROM FILE_INDEX WHERE FILE_ID = " + iFileID + "";
                // A GetData result below 1 is thrown so that the catch returns -1.
                if (oTools.GetData(oTools.Native, sqry, ref dsSecure, ref sErr) < 1)
                {
                    throw new Exception(sErr);
                }
                // With no FILE_INDEX row, Rows[0] throws and the catch returns -1.
                int.TryParse(dsSecure.Tables[0].Rows[0]["IS_ENCRYPTED"].ToString(), out IsSecure);
                return IsSecure;
            }
            catch (Exception ex)
            {
                // Errors while logging are swallowed so that the method still returns -1.
                try
                {
                    ErrorLog(ex.Message, ex.ToString(), "clsTools");
                }
                catch
                {
                }
                return -1;
            }
        }

        /// <summary>
        /// Returns the status of a task
        /// </summary>
        /// <param name="iTaskID"></param>
        /// <param name="sErr"></param>
        /// <returns></returns>
        public int GetTaskStatus(int iTaskID, ref string sErr)
        {
            string[] sSQL = null;
            DataSet oDSTaskStatus = null;
            int nStatus = -1;

            try
            {
                sSQL = new string[1];
                // Returns WBS_DETAILS.STATUS for the task. No row or a failed read gives -1, but a
                // non-numeric value gives 0, because TryParse sets its out value to 0 when it
                // fails.
                sSQL[0] = "*, SELECT STATUS FROM  WBS_DETAILS WHERE TASK_ID=" + iTaskID;
                oTools.GetData(oTools.Native, sSQL, ref oDSTaskStatus, ref sErr);
                if (oDSTaskStatus != null && oDSTaskStatus.Tables.Count > 0 && oDSTaskStatus.Tables[0].Rows.Count > 0)
                {
                    int.TryParse(oDSTaskStatus.Tables[0].Rows[0]["STATUS"].ToString(), out nStatus);
                }
                return nStatus;
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
                WriteLog("get task status()-Exception", ex.ToString());
                ErrorLog(ex.Message, ex.ToString(), "clsTools");
            }
            finally
            {
                sSQL = null;
                oDSTaskStatus = null;
            }
            return nStatus;
        }

        /// <summary>
        /// Get version of a document passing document ID
        /// </summary>
        /// <param name="iDocID"></param>
        /// <param name="sErr"></param>
        /// <returns></returns>
        public int GetVersionOfDoc(int iDocID,int iRevNo, ref string sErr)
        {
            string[] sSQL = null;
            DataSet oDS = null;
            int nVersion = 0;
            try
            {
                sSQL = new string[1];
                // Returns DOC_INFO.VERSION_NO for the document and revision, or 0 when there is no
                // row or the value is not an integer. If several rows match, the first one
                // returned is used, since the query sets no order.
                sSQL[0] = "*, SELECT VERSION_NO FROM  DOC_INFO WHERE IDOC_ID=" + iDocID + " AND REVISION_NO="+iRevNo;

                oTools.GetData(oTools.Native, sSQL, ref oDS, ref sErr);
                if (oDS != null && oDS.Tables.Count > 0 && oDS.Tables[0].Rows.Count > 0)
                {
                    int.TryParse(oDS.Tables[0].Rows[0]["VERSION_NO"].ToString(), out nVersion);
                }
        
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
                WriteLog("get document version -Exception", ex.ToString());
                ErrorLog(ex.Message, ex.ToString(), "clsTools");
            }
            finally
            {
                sSQL = null;
                oDS = null;
            }
            return nVersion;
        }

        /// <summary>
        /// This function is used for getting the default revision series id, internal / external rev no for the doc to be published
        /// </summary>
        /// <param name="sRevSerId"></param>
        /// <param name="iGenoKey"></param>
        /// <param name="sErr"></param>
        /// <returns></returns>
        private int getRevisionDetails(ref int iRevSerId, ref int iRevno, ref string sUserRevno,int iGenoKey, ref string sErr)
        {
            sErr = string.Empty;
            string[] sSQL = null;
            int iRetVal = -1;
            DataSet oDs = null;

            try
            {
                sSQL = new string[1];
                // The first query looks for the revision series attached to the document's
                // GENO_KEY in DP_LEVEL_DOC, joined to the series header and detail rows. It
                // aliases the id as REV_SERIES_ID so that the same column name works for either
                // query.
                sSQL[0] = "*,SELECT DP_LEVEL_DOC.REVISION_SERIES_ID as REV_SERIES_ID, REV_SERIES_HDR_MST.DESCR,REV_SERIES_DTL_MSTR.EXTERNAL_REV_NO,REV_SERIES_DTL_MSTR.INTERNAL_REV_NO " +
                          "FROM  DP_LEVEL_DOC " +
                          "INNER JOIN REV_SERIES_HDR_MST ON DP_LEVEL_DOC.REVISION_SERIES_ID = REV_SERIES_HDR_MST.REV_SERIES_ID " +
                          "INNER JOIN REV_SERIES_DTL_MSTR ON REV_SERIES_HDR_MST.REV_SERIES_ID = REV_SERIES_DTL_MSTR.REV_SERIES_ID " +
                          "WHERE DP_LEVEL_DOC.GENO_KEY=" + iGenoKey;
                oTools.GetData(oTools.Native, sSQL, ref oDs, ref sErr);

                // With no row, it falls back to the default series named in
                // CONFIG_DOC.REV_SERIES_ID; isnull turns a null setting into series 0.
                if (oDs == null || oDs.Tables.Count <= 0 || oDs.Tables[0].Rows.Count <= 0)
                {
                    sSQL[0] = "*,SELECT REV_SERIES_HDR_MST.REV_SERIES_ID, REV_SERIES_HDR_MST.DESCR, REV_SERIES_DTL_MSTR.INTERNAL_REV_NO, REV_SERIES_DTL_MSTR.EXTERNAL_REV_NO " +
                              "FROM REV_SERIES_DTL_MSTR,REV_SERIES_HDR_MST " +
                              "WHERE REV_SERIES_DTL_MSTR.REV_SERIES_ID= (SELECT isnull(REV_SERIES_ID,0)  AS ICOUNT FROM CONFIG_DOC) " +
                              "AND  REV_SERIES_HDR_MST.REV_SERIES_ID = REV_SERIES_DTL_MSTR.REV_SERIES_ID"; //checking default revision series.
                    oTools.GetData(oTools.Native, sSQL, ref oDs, ref sErr);
                }
                // Only the first row is used, and the queries set no order, so the internal and
                // external numbers come from whichever detail row is returned first. With no row
                // at all, the ref values stay as passed.
                if (oDs != null && oDs.Tables.Count > 0 && oDs.Tables[0].Rows.Count > 0)
                {
                    int.TryParse(oDs.Tables[0].Rows[0]["REV_SERIES_ID"].ToString(), out iRevSerId);
                    int.TryParse(oDs.Tables[0].Rows[0]["INTERNAL_REV_NO"].ToString(), out iRevno);
                    sUserRevno = oDs.Tables[0].Rows[0]["EXTERNAL_REV_NO"].ToString();
                }
                // The result is 1 even when neither query found a row; only an exception leaves
                // -1, and its message is not passed back.
                iRetVal = 1;
            }
            catch
            {
            }
            finally
            {
                sSQL = null;
                oDs = null;
            }
            return iRetVal;
        }

        /// <summary>
        /// This function checks whether the queue exists
        /// </summary>
        /// <param name="iQueId"></param>
        /// <param name="sErr"></param>
        /// <returns></returns>
        private int CheckQueueExists(int iQueId, ref string sErr)
        {
            // Returns 1 when at least one request has this QUEUE_ID, and -1 when none does or the
            // read throws.
            int iReturn = -1;
            string[] sSQL = new string[1];
            DataSet oDs = null;
            try
            {
                oDs = new DataSet();
                // COUNT returns a single row even when the count is zero, so the check below
                // reads the count value.
                sSQL[0] = "*, Select COUNT(QUEUE_ID)AS ICOUNT from PDF_CONVERSION_REQUEST WHERE QUEUE_ID=" + iQueId;
                oTools.GetData(oTools.Native, sSQL, ref oDs, ref sErr);
                if (oDs != null && oDs.Tables.Count > 0 && oDs.Tables[0].Rows.Count > 0 && Convert.ToInt32(oDs.Tables[0].Rows[0]["ICOUNT"]) > 0)
                {
                    iReturn = 1;
                }
            }
            catch (Exception ee)
            {
                ErrorLog("CheckQueueExists()" + ee.Message, ee.ToString(), "clsTools");
                sErr = ee.Message;
            }
            finally
            {
                sSQL = null;
                oDs = null;
            }
            return iReturn;

        }

        /// <summary>
        /// give Id of the pupublish engin
        /// </summary>
        /// <param name="oDs"></param>
        /// <param name="sErr"></param>
        /// <returns></returns>
        public int GetPublishServerDetails(int iPubServerID, ref DataSet oDs, ref string sErr)
        {
            // Loads every PUBLISH_MST column of the server into table 0 of oDs, and returns 1 only
            // when GetData returns exactly 1. oDs is replaced first, so on failure the caller gets
            // the new DataSet with whatever GetData left in it.
            string[] sSql = null;
            int iRetVal = -1;
            try
            {
                sSql = new string[1];
                oDs = new DataSet();
                sSql[0] = "*,SELECT * FROM PUBLISH_MST WHERE PUBLISH_SERV_ID=" + iPubServerID;
                if (oTools.GetData(oTools.Native, sSql, ref oDs, ref sErr) != 1)
                {
                    // The GetData message goes into the exception and ends up in sErr; the log
                    // entry is labelled GetServerID.
                    throw (new ApplicationException("Failed to read server details." + sErr));
                }
                iRetVal = 1;
            }
            catch (Exception ex)
            {
                ErrorLog("GetServerID()-" + ex.Message, ex.ToString(), "clsTools");
                sErr = ex.Message;
            }
            finally
            {
                sSql = null;
            }
            return iRetVal;
        }

        /// <summary>
        /// Creats error log when ever any error caught
        /// </summary>
        /// <param name="sError"></param>
        /// <param name="sErrShownToUser"></param>
        /// <param name="sFormName"></param>
        public void ErrorLog(string sError, string sErrShownToUser, string sFormName)
        {
            Byte[] sFileData = null;
            FileStream FS = null;
            string sLogFormat = string.Empty;
            string sPathName = string.Empty;
            // StackFrame(1) is the method that called ErrorLog, so the log names the reporting
            // method and not ErrorLog itself; JIT inlining of that caller can change which frame
            // it is.
            StackFrame stackFrame = new System.Diagnostics.StackFrame(1, true);
            string sMethodName = stackFrame.GetMethod().Name;

            // A file name is built per minute from the date and H:m, with no zero padding. 9:05
            // gives 95 and 9:50 gives 950, while 1:55 and 15:05 both give 155 and so share a file.
            // The "/" in the format is the culture's date separator, so only a "/" separator is
            // removed below.
            string sFileName = DateTime.Now.Date.ToString("dd/MM/yy") + "_" + DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString();
            string sFileFormat = sFileName.Replace("/", "");
            string sFileNews = sFileFormat.Replace(":", "");
            try
            {
                // LogDetails under StartupPath is created when it is missing; if that throws, the
                // log goes straight into StartupPath instead.
                if (!System.IO.Directory.Exists(System.Windows.Forms.Application.StartupPath + "\\LogDetails"))
                {
                    System.IO.Directory.CreateDirectory(System.Windows.Forms.Application.StartupPath + "\\LogDetails");
                }
                sPathName = System.Windows.Forms.Application.StartupPath + "\\LogDetails\\" + sFileNews + "_PDF_FORCECREATOR_" + sFormName + "_ErrorLog.txt";
            }
            catch
            {
                sPathName = System.Windows.Forms.Application.StartupPath + "\\" + sFileNews + "_PDF_FORCECREATOR_" + sFormName + "_ErrorLog.txt";
            }
            if (System.IO.File.Exists(sPathName) == false)
            {
                StreamWriter sw = new StreamWriter(sPathName);
                sw.Close();
            }

            string sMachineName = System.Environment.MachineName;

            // One entry holds the machine, date and time, the calling method, sFormName, the text
            // meant for the user and the detailed error, each on its own line between separator
            // rows.
            sLogFormat = "-----------------------------------------\r\n" +
            "Machine Name      :" + sMachineName + "\r\nDate              :"
            + System.DateTime.Now.ToString("dd/MM/yy") + "\r\nTime              :" + System.DateTime.Now.Hour.ToString() + ":" + System.DateTime.Now.Minute.ToString() + ":" + System.DateTime.Now.Second.ToString()
            + "\r\nMethod Name       :" + sMethodName + "\r\nClass(Form)       :" + sFormName + "\r\n"
            + "Error message displayed to the User\r\n*******------*************-----****\r\n" + sErrShownToUser
            + "\r\n" + "Error Messages Followings\r\n" + "***--*-**-****-*****-****\r\n" + sError + "\r\n\r\n";

            try
            {
                // ASCII encoding writes characters outside ASCII as '?'.
                sFileData = System.Text.Encoding.ASCII.GetBytes(sLogFormat);

                //Open the file
                FS = new FileStream(sPathName, System.IO.FileMode.Append, System.IO.FileAccess.Write);
                // A stream that cannot be written returns early; the finally still closes it.
                if (FS.CanWrite == false)
                {
                    return;
                }
                FS.Write(sFileData, 0, sLogFormat.Length);
            }
            catch
            {
            }
            finally
            {
                // Write errors are swallowed by the empty catch, and the stream is closed in any
                // case.
                if (FS != null)
                    FS.Close();
            }
        }

        /// <summary>
        /// gemerats log file
        /// </summary>
        /// <param name="sFileName"></param>
        /// <param name="sText"></param>

        public void WriteLog(string sFileName, string sText)
        {
            // Appends one line a call to StartupPath\LogDetails\<ddMMyy>_PDF_FORCECREATOR_Log.txt. Write
            // failures are swallowed so that logging never throws back into the caller.
            try
            {
                string sFolder = System.Windows.Forms.Application.StartupPath + "\\LogDetails";
                // CreateDirectory does nothing when the folder already exists, so no separate
                // check is needed before it.
                System.IO.Directory.CreateDirectory(sFolder);
                // WriteLog("Step-1", "ok") at 14:03:09 appends "14:03:09 Step-1 : ok" to that
                // day's file; the first argument is a label, not a file name.
                System.IO.File.AppendAllText(sFolder + "\\" + DateTime.Now.ToString("ddMMyy") + "_PDF_FORCECREATOR_Log.txt", DateTime.Now.ToString("HH:mm:ss") + " " + sFileName + " : " + sText + "\r\n");
            }
            catch
            {
            }
        }

        /// <summary>
        /// marks as failed in WIP 
        /// </summary>
        /// <param name="sErr"></param>
        /// <returns></returns>
        public int UpdateWIPQueue(ref string sErr)
        {
            int iReturn = -1;
            string[] sSQL = new string[1];
            string[] sSQL1 = new string[1];
            try
            {
                // Returns every request left at STATUS 4 (the in-progress value ConvertDocToPS
                // sets) to 0, so that requests of an interrupted run are selected again. The
                // statement is not limited to a process queue or publish server. The ExecuteSQL
                // result is returned as is.
                sSQL[0] = "UPDATE PDF_CONVERSION_REQUEST SET STATUS=0 WHERE STATUS=4";
                iReturn = oTools.ExecuteSQL(oTools.Native, sSQL, ref sSQL1, ref sErr);
            }
            catch (Exception ee)
            {
                ErrorLog("UpdateWIPQueue()" + ee.Message, ee.ToString(), "clsTools");
                sErr = ee.Message;
            }
            finally
            {
                sSQL = null;
                sSQL1 = null;
            }
            return iReturn;
        }

        /// <summary>
        /// Writes failures held in the DataSet back to the database: each table-0 row at STATUS 2
        /// with a message becomes one UPDATE, and all of them go to ExecuteSQL as one batch
        /// separated by semicolons.
        /// </summary>
        public int UpdateQueue(DataSet oDsQue, ref string sErr)
        {
            sErr = string.Empty;
            string[] sSQL = null;
            int nReturn = -1;
            string[] sSQL1 = new string[1];
            System.Text.StringBuilder sUpdateText = new System.Text.StringBuilder();
            try
            {
                sSQL = new string[1];
                if (oDsQue != null && oDsQue.Tables.Count > 0 && oDsQue.Tables[0].Rows.Count > 0)
                {
                    // In DataTable expressions ISNULL(ERROR_MESSAGE,'') treats a null message as
                    // empty, so failed rows without a message are not written.
                    DataRow[] Fail = oDsQue.Tables[0].Select("STATUS=2 AND ISNULL(ERROR_MESSAGE,'')<>'' ");
                    if (Fail.Length > 0)
                    {
                        foreach (DataRow row in Fail)
                        {
                            sUpdateText.Append("UPDATE PDF_CONVERSION_REQUEST SET STATUS=2, ERROR_MESSAGE='");
                            sUpdateText.Append(oTools.CompileSQL(row["ERROR_MESSAGE"].ToString()));
                            sUpdateText.Append("'");
                            // A QUEUE_ID that Convert.ToInt32 cannot read throws before anything
                            // runs, so none of the batch is written.
                            sUpdateText.Append("  WHERE QUEUE_ID=" + Convert.ToInt32(row["QUEUE_ID"].ToString()) + ";");
                        }
                        if (sUpdateText.Length > 0)
                        {
                            sSQL[0] = sUpdateText.ToString();
                        }
                        // ExecuteSQL runs only when at least one row matched. An empty table or
                        // one with no failures returns 1 without touching the database.
                        if (oTools.ExecuteSQL(oTools.Native, sSQL, ref sSQL1, ref sErr) < 1)
                        {
                            throw (new Exception(sErr));
                        }
                    }
                }
                nReturn = 1;
            }
            catch (Exception ee)
            {
                // Failures return -1. sErr holds what ExecuteSQL put in it, and stays empty for
                // other exceptions because it was cleared at the start.
                ErrorLog("UpdateQueue()-" + ee.Message, ee.ToString(), "clsTools");
            }
            return nReturn;
        }

        /// <summary>
        /// updates the  response values
        /// </summary>
        /// <param name="iQueID"></param>
        /// <param name="sErrMsg"></param>
        /// <param name="sErr"></param>
        /// <returns></returns>
        public int UpdateQueue(int iQueID, string sErrMsg, ref string sErr)
        {
            string[] sSQL = null;
            string[] sSQLOut = null;
            int nReturn = -1;
            try
            {
                sSQL = new string[1];
                sSQLOut = new string[1];

                // Marks one request failed (STATUS 2) with the message. A null message writes an
                // empty one, and single quotes are doubled so that a message such as it's stays
                // inside one SQL string literal.
                sSQL[0] = "UPDATE PDF_CONVERSION_REQUEST SET STATUS = 2," +
                          "ERROR_MESSAGE='" + (sErrMsg ?? string.Empty).Replace("'", "''") + "' WHERE QUEUE_ID=" + iQueID;

                // The ExecuteSQL result is not tested, so 1 is returned whenever no exception
                // occurs.
                oTools.ExecuteSQL(oTools.Native, sSQL, ref sSQLOut, ref sErr);
                nReturn = 1;
            }
            catch (Exception err)
            {
                sErr = err.Message;
                ErrorLog("UpdateQueue()-" + err.Message, err.ToString(), "clsTools");
            }
            finally
            {
                sSQL = null;
                sSQLOut = null;
            }
            return nReturn;
        }

        /// <summary>
        /// Changed NOPDF & WIP Status here. No success status moved here Pls.Ref To: MovePDFToVault()
        /// </summary>
        /// <param name="sTableName"></param>
        /// <param name="sColumnName"></param>
        /// <param name="iStatus"></param>
        /// <param name="iObjID"></param>
        /// <param name="sErrorMsg"></param>
        /// <param name="sErr"></param>
        public void UpdateQueStatus(string sTableName, string sColumnName, int iStatus, int iObjID, string sErrorMsg, ref string sErr)
        {
            string[] sSQL = null;
            string[] sSQLOut = null;
            sErr = string.Empty;
            try
            {
                sSQL = new string[1];
                sSQLOut = new string[1];

                // Sets STATUS, plus ERROR_MESSAGE when the message is not blank, on the row of
                // sTableName whose sColumnName equals iObjID. A null sErrorMsg throws at Trim into
                // the empty catch, and then nothing is updated.
                if (sErrorMsg.Trim().Length > 0)
                {
                    sSQL[0] = "UPDATE " + sTableName + " SET STATUS=" + iStatus + ",ERROR_MESSAGE='" + sErrorMsg.Replace("'", "''") + "' WHERE " + sColumnName + "=" + iObjID;
                }
                else
                {
                    sSQL[0] = "UPDATE " + sTableName + " SET STATUS=" + iStatus + " WHERE " + sColumnName + "=" + iObjID;
                }
                // Neither the result nor an exception reaches the caller; sErr carries only what
                // ExecuteSQL wrote into it.
                oTools.ExecuteSQL(oTools.Native, sSQL, ref sSQLOut, ref sErr);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                sSQL = null;
                sSQLOut = null;
            }
        }
        public void UpdateFileIndexStatus(int iStatus, int iFileID, ref string sErr)
        {
           
            string[] sSQL = null;
            string[] sSQLOut = null;
            sErr = string.Empty;
            try
            {
                sSQL = new string[1];
                sSQLOut = new string[1];


                // Sets FILE_INDEX.PDF_CREATION_STATUS for one file. As with UpdateQueStatus,
                // nothing is returned and exceptions are swallowed.
                sSQL[0] = "UPDATE FILE_INDEX SET PDF_CREATION_STATUS=" + iStatus + " WHERE FILE_ID =" + iFileID;
                oTools.ExecuteSQL(oTools.Native, sSQL, ref sSQLOut, ref sErr);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                sSQL = null;
                sSQLOut = null;
            }
        }



        /// <summary>
        /// This function clears the application data folder
        /// </summary>
        /// <param name="sFolderName"></param>
        /// <param name="sErr"></param>
        /// <returns></returns>
        public int RemoveTempFolders(string sFolderName, ref string sErr)
        {
            int iRetVal = -1;
            string[] subFiles = null;
            string[] subFolders = null;

            try
            {
                // Empties sFolderName without removing it: first the files directly inside, then
                // each subfolder with all its contents.
                if (Directory.Exists(sFolderName))
                {
                    subFiles = Directory.GetFiles(sFolderName);
                    subFolders = Directory.GetDirectories(sFolderName);

                    //removing files
                    if (subFiles.Length > 0)
                    {
                        foreach (string file in subFiles)
                        {
                            try
                            {
                                // A file that cannot be deleted, for example one that is locked,
                                // is skipped and the rest continue; the same holds for subfolders
                                // below.
                                if (File.Exists(file))
                                {
                                    File.Delete(file);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }

                    //removning folders
                    if (subFolders.Length > 0)
                    {
                        foreach (string folder in subFolders)
                        {
                            try
                            {
                                if (Directory.Exists(folder))
                                {
                                    Directory.Delete(folder, true);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                else
                {
                    // A missing folder is not treated as a failure: sErr explains it but the
                    // method still returns 1.
                    sErr = sFolderName + ",this folder does not exists";
                }
                iRetVal = 1;
            }
            catch (Exception exx)
            {
                // Only a failure to list the folder's contents returns -1.
                sErr = exx.Message;
            }
            finally
            {
                subFiles = null;
                subFolders = null;
            }

            return iRetVal;
        }

        /// <summary>
        /// for identifying weather the document should be published or not
        /// </summary>
        /// <param name="sErr"></param>
        /// <returns></returns>

        public int GetDocumentPublishStatus(ref string sErr)
        {
            string[] sSQL = null;
            int iReturn = -1;
            DataSet oDsDocPublish = null;
            try
            {
                sSQL = new string[1];
                oDsDocPublish = new DataSet();
                // Copies CONFIG_DOC.ENABLE_PUBLISHING into oTools.DocumentPublishing. iReturn
                // briefly holds the flag, then is overwritten with 1, so a flag of 0 still returns
                // 1 and callers read the flag from oTools. With no row, DocumentPublishing stays
                // unchanged.
                sSQL[0] = "*,SELECT ENABLE_PUBLISHING FROM CONFIG_DOC ";

                if (oTools.GetData(oTools.Native, sSQL, ref oDsDocPublish, ref sErr) != 1)
                {
                    throw (new ApplicationException("Failed to read server details." + sErr));
                }
                if (oDsDocPublish != null && oDsDocPublish.Tables.Count > 0 && oDsDocPublish.Tables[0].Rows.Count > 0)
                {
                    int.TryParse(oDsDocPublish.Tables[0].Rows[0]["ENABLE_PUBLISHING"].ToString(), out iReturn);
                    oTools.DocumentPublishing = iReturn;
                }
                iReturn = 1;
            }
            catch (Exception ex)
            {
                ErrorLog(ex.Message, ex.ToString(), "clsTools");
                sErr = ex.Message;
            }
            finally
            {
                sSQL = null;
                oDsDocPublish = null;
            }
            return iReturn;
        }

        /// <summary>
        /// checks weather the current selected document is latest rev or not for diffren user rev
        /// </summary>
        /// <param name="iDocId"></param>
        /// <param name="iRevNo"></param>
        /// <param name="iVersion"></param>
        /// <param name="bIsLatest"></param>
        /// <param name="sErr"></param>
        /// <returns></returns>
        public int isLatestDocument(int iDocId, int iRevNo, int iVersion, ref bool bIsLatest, ref string sErr)
        {
            string[] sSQL = null;
            int iReturn = -1;
            DataSet oDs = null;
            bIsLatest = false;
            try
            {
                sSQL = new string[1];
                oDs = new DataSet();
                // bIsLatest becomes true only when DOC_INFO has a row with exactly this document,
                // revision and version; the query tests that this combination exists. The return
                // is 1 whenever the read succeeds, whether or not a row was found.
                sSQL[0] = "*,SELECT 1 FROM DOC_INFO WHERE IDOC_ID=" + iDocId + " AND REVISION_NO=" + iRevNo + " AND VERSION_NO=" + iVersion + "";

                if (oTools.GetData(oTools.Native, sSQL, ref oDs, ref sErr) != 1)
                {
                    throw (new ApplicationException("Failed to read server details." + sErr));
                }
                if (oDs != null && oDs.Tables.Count > 0 && oDs.Tables[0].Rows.Count > 0)
                {
                    bIsLatest = true;
                }
                iReturn = 1;
            }
            catch (Exception ex)
            {
                ErrorLog(ex.Message, ex.ToString(), "clsTools");
                sErr = ex.Message;
            }
            finally
            {
                sSQL = null;
                oDs = null;
            }
            return iReturn;
        }
        /// <summary>
        /// for movin all the files which are present in Product Log to DataRow[]
        /// </summary>
        /// <param name="oDrParents"></param>
        /// <param name="rsErr"></param>
        /// <returns></returns> 
        private int DownLoadProductLogFiles(ref DataRow[] oDrwParents, ref string rsErr)
        {
            int iReturn = -1;
            rsErr = string.Empty;
            string[] sSQL = null;
            DataSet oDstSelectCheck = null;
            int iSecure = -1;
            string sSourceFilePath = string.Empty;
            string sServerUrl = string.Empty;
            string sAlternateServerURL = string.Empty;
            int iServerID = -1;
            int iFileId = -1;
            string destinationPath = string.Empty;
            int iDocID = 0;
            try
            {
                // Fetches the file of each product log row and points DOC_FILE_PATH at the copy. A
                // row that fails gets a failed STATUS and an ERROR_MESSAGE, and the loop moves on.
                // An exception that escapes returns -1 at once and leaves the remaining rows
                // untouched.
                foreach (DataRow oDrDocQueue in oDrwParents)
                {
                    int.TryParse(oDrDocQueue["FILE_ID"].ToString(), out iFileId);
                    // The folder is named after IDOC_ID unless PARENT_ID holds a positive number:
                    // IDOC_ID 12 with PARENT_ID 7 goes under "ProductLog (7)", so rows with the
                    // same parent share one folder.
                    int.TryParse(oDrDocQueue["IDOC_ID"].ToString(),out iDocID);
                    if (oDrDocQueue["PARENT_ID"] != System.DBNull.Value && oDrDocQueue["PARENT_ID"].ToString().Length > 0)
                    {
                        int iParentID = 0;
                        int.TryParse(oDrDocQueue["PARENT_ID"].ToString(), out iParentID);
                        if (iParentID > 0)
                        {
                            iDocID = iParentID;
                        }
                    }

                    //get the document from satellite
                    oDstSelectCheck = new DataSet();
                    sSQL = new string[1];
                    // Reads where the file is held (vault path and server id) and that server's
                    // main and alternate URLs.
                    sSQL[0] = "*, SELECT FILE_INDEX.VAULT_PATH, FILE_INDEX.SERVER_ID, SERVER_MST.SERVER_URL, SERVER_MST.ALTERNATE_SERVER_URL FROM FILE_INDEX INNER JOIN SERVER_MST ON FILE_INDEX.SERVER_ID = SERVER_MST.SERVER_ID WHERE FILE_INDEX.FILE_ID = " + iFileId;
                    if (oTools.GetData(oTools.Native, sSQL, ref oDstSelectCheck, ref rsErr) < 1)
                    {
                        oDrDocQueue["STATUS"] = UploadStatus.Failed;
                        oDrDocQueue["ERROR_MESSAGE"] = rsErr;
                        continue;
                    }

                    if (oDstSelectCheck == null || oDstSelectCheck.Tables.Count == 0 || oDstSelectCheck.Tables[0].Rows.Count == 0)
                    {
                        oDrDocQueue["STATUS"] = UploadStatus.Failed;
                        oDrDocQueue["ERROR_MESSAGE"] = "Failed to read file details";
                        continue;
                    }

                    sSourceFilePath = oDstSelectCheck.Tables[0].Rows[0]["VAULT_PATH"].ToString();
                    sServerUrl = oDstSelectCheck.Tables[0].Rows[0]["SERVER_URL"].ToString();
                    sAlternateServerURL = oDstSelectCheck.Tables[0].Rows[0]["ALTERNATE_SERVER_URL"].ToString();
                    int.TryParse(oDstSelectCheck.Tables[0].Rows[0]["SERVER_ID"].ToString(), out iServerID);
                    // OUTPUT_PDF_PATH is set to the published folder for each row whose file
                    // details were found.
                    oDrDocQueue["OUTPUT_PDF_PATH"] = sPublishedFolder;
                    // A source with the extension exactly .pdf or .PDF goes to the published
                    // folder, and any other file (including .Pdf) goes to the to-be-published
                    // folder. Path.GetFileName keeps only the name of ORIGINAL_FILENAME.
                    if (Path.GetExtension(sSourceFilePath).Equals(".pdf") || Path.GetExtension(sSourceFilePath).Equals(".PDF"))
                    {
                        destinationPath = sPublishedFolder + "\\ProductLog (" + iDocID.ToString() + ")\\" + Path.GetFileName(oDrDocQueue["ORIGINAL_FILENAME"].ToString());
                    }
                    else
                    {
                        destinationPath = sToBePublishFolder + "\\ProductLog (" + iDocID.ToString() + ")\\" + Path.GetFileName(oDrDocQueue["ORIGINAL_FILENAME"].ToString());
                    }
                    try
                    {
                        // Errors creating the folder are ignored here and show up later when the
                        // copy or fetch fails.
                        if (!Directory.Exists(Path.GetDirectoryName(destinationPath)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                        }
                    }
                    catch
                    {

                    }
                    // IsFileSecure returns -1 on a failed read, which the tests below treat as not
                    // encrypted.
                    iSecure = IsFileSecure(iFileId);
                    Cursor.Current = Cursors.WaitCursor;

                    // When the file is held by the server this program is logged on to and
                    // VAULT_PATH is set, DOC_FILE_PATH is replaced with the vault path so that the
                    // local copy below reads the vault file itself; otherwise the row's own
                    // DOC_FILE_PATH is tried.
                    if (iServerID == oTools.LogOnServerID && oDstSelectCheck.Tables[0].Rows.Count > 0 && oDstSelectCheck.Tables[0].Rows[0]["VAULT_PATH"] != System.DBNull.Value && oDstSelectCheck.Tables[0].Rows[0]["VAULT_PATH"].ToString().Length > 0)
                    {
                        oDrDocQueue["DOC_FILE_PATH"] = oDstSelectCheck.Tables[0].Rows[0]["VAULT_PATH"].ToString();
                    }
                    if (File.Exists(oDrDocQueue["DOC_FILE_PATH"].ToString()))
                    {
                        // An earlier copy is deleted first, because File.Copy without the
                        // overwrite flag throws when the target exists.
                        if (File.Exists(destinationPath))
                        {
                            File.Delete(destinationPath);
                        }

                        File.Copy(oDrDocQueue["DOC_FILE_PATH"].ToString(), destinationPath);
                        oDrDocQueue["DOC_FILE_PATH"] = destinationPath;
                        WriteLog("RaiseReplicationRequest()-1", "file avilable in the same machine");
                    }
                    else
                    {
                        WriteLog("RaiseReplicationRequest()-2", "file is NOT avilable in the same machine");
                        if (oDstSelectCheck.Tables[0].Rows.Count > 0)
                        {
                            // The file is not on disk. An encrypted file goes through FileDecrypt,
                            // whichever server holds it. A plain file on this server uses GetFile
                            // with no URL (Type.Missing), and a plain file on another server uses
                            // GetFile with that server's SERVER_URL.
                            if (oTools.LogOnServerID == iServerID)
                            {
                                if (iSecure == 1)
                                {
                                    if (oTools.FileDecrypt(oDstSelectCheck.Tables[0].Rows[0]["VAULT_PATH"].ToString(), destinationPath, iFileId, Type.Missing, ref rsErr) < 1)
                                    {
                                        iReturn = -1;
                                        oDrDocQueue["STATUS"] = UploadStatus.Failed;
                                        oDrDocQueue["ERROR_MESSAGE"] = rsErr;
                                        continue;
                                    }
                                    else
                                    {
                                        oDrDocQueue["DOC_FILE_PATH"] = destinationPath;
                                    }
                                }
                                else
                                {
                                    if (oTools.GetFile(oDstSelectCheck.Tables[0].Rows[0]["VAULT_PATH"].ToString(), destinationPath, Type.Missing, ref rsErr) < 1)
                                    {

                                        oDrDocQueue["STATUS"] = UploadStatus.Failed;
                                        oDrDocQueue["ERROR_MESSAGE"] = rsErr;
                                        continue;
                                    }
                                    else
                                    {
                                        oDrDocQueue["DOC_FILE_PATH"] = destinationPath;
                                    }
                                }
                            }
                            else
                            {
                                if (iSecure == 1)
                                {
                                    if (oTools.FileDecrypt(oDstSelectCheck.Tables[0].Rows[0]["VAULT_PATH"].ToString(), destinationPath, iFileId, Type.Missing, ref rsErr) < 1)
                                    {
                                        oDrDocQueue["STATUS"] = UploadStatus.Failed;
                                        oDrDocQueue["ERROR_MESSAGE"] = rsErr;
                                        continue;
                                    }
                                    else
                                    {
                                        oDrDocQueue["DOC_FILE_PATH"] = destinationPath;
                                    }
                                }
                                else
                                {
                                    // With no SERVER_URL, nothing is fetched, and the row keeps
                                    // its status and DOC_FILE_PATH with no error set.
                                    if (sServerUrl.Length > 0)
                                    {
                                        if (oTools.GetFile(oDstSelectCheck.Tables[0].Rows[0]["VAULT_PATH"].ToString(), destinationPath, sServerUrl, ref rsErr) < 1)
                                        {
                                            oDrDocQueue["STATUS"] = UploadStatus.Failed;
                                            oDrDocQueue["ERROR_MESSAGE"] = rsErr;
                                            continue;
                                        }
                                        else
                                        {
                                            oDrDocQueue["DOC_FILE_PATH"] = destinationPath;
                                        }
                                    }
                                }
                            }
                        }
                        // This is logged after the fetch branches, including the case where
                        // nothing was fetched.
                        WriteLog("RaiseReplicationRequest()-3", "successfully get");
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("RaiseReplicationRequest()-Exception", ex.ToString());
                iReturn = -1;
                rsErr = ex.Message;
                // The cursor is reset in the finally block as well, so this line only resets it
                // before the error is logged.
                Cursor.Current = Cursors.Default;
                ErrorLog(ex.Message, ex.ToString(), "clsTools");
                return iReturn;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            return 1;
        }
        /// <summary>
        /// For converting Prodct Log Documents
        /// </summary>
        /// <param name="iProcessQueue"></param>
        /// <param name="roDsDocDetails"></param>
        /// <param name="oTools"></param>
        /// <param name="rsErr"></param>
        /// <returns></returns>
        public int ConvertDocToPS(int iProcessQueue, ref DataSet roDsDocDetails, ref Tools oTools, ref string rsErr)
        {
            // The oTools parameter hides the field: the ExecuteSQL calls in this method use the
            // Tools object passed in, while GetDefaultPrinterDetails and UpdateQueue use the
            // field.
            int iResult = -1;
            int iReturn = -1;
            CreatePS.CreateFile createPS = new CreatePS.CreateFile();
            string sPrinterPortName = string.Empty;
            string sPrinterName = string.Empty;
            string sSourceFilePath = string.Empty;
            string sOutPutPSPath = string.Empty;
            int iQueID = 0;
            try
            {
                // An empty queue asks the application to exit and throws; the catch turns this
                // into -1 with rsErr "Queue is blank".
                if (roDsDocDetails == null || roDsDocDetails.Tables.Count <= 0 || roDsDocDetails.Tables[0].Rows.Count <= 0)
                {
                    Application.Exit();
                    throw new ApplicationException("Queue is blank");
                }

                string[] sqry = null;

                #region
                DataRow[] oDrProcessed = null;
                // Collects rows already failed (STATUS 2) that are not product logs, limited to
                // one process queue unless iProcessQueue is -1.
                if (iProcessQueue == -1)
                {
                    oDrProcessed = roDsDocDetails.Tables[0].Select("STATUS=2" + " AND QUE_OBJECT_TYPE<>4");
                }  
                else
                {
                    oDrProcessed = roDsDocDetails.Tables[0].Select("PROCESS_QUEUE=" + iProcessQueue + " AND STATUS=2" + " AND QUE_OBJECT_TYPE<>4");
                }
                // If every row is already failed, for example 3 rows all at STATUS 2, the failures
                // are written back with UpdateQueue and the method ends with "Contains no
                // unprocessed queue." A product log row in the table counts in Rows but not in the
                // failed list, so such a table never takes this exit.
                if (roDsDocDetails.Tables[0].Rows.Count == oDrProcessed.Length)
                {

                    UpdateQueue(roDsDocDetails, ref rsErr);

                    Application.Exit();
                    throw new ApplicationException("Contains no unprocessed queue.");
                }

                #endregion

                DataRow[] oDrPreProcess = null;
                // The rows to convert are the new main documents that are not product logs; this
                // filter does not use iProcessQueue.
                oDrPreProcess = roDsDocDetails.Tables[0].Select("STATUS=0 AND IS_MAIN=1" + " AND QUE_OBJECT_TYPE<>4");

                //Getting printer name
                if (GetDefaultPrinterDetails(ref sPrinterName, ref sPrinterPortName, ref rsErr) != 1)
                {
                    #region getting printer faild
                    // Without a printer no PostScript can be made, so the new requests that are
                    // not product logs (of the process queue, or of all queues with -1) are marked
                    // failed with the printer error, quotes doubled. The UPDATE acts on the table
                    // itself, so it also covers STATUS 0 rows that were never loaded; the rows in
                    // memory are left as they were.
                    if (oDrPreProcess.Length > 0)
                    {
                        sqry = new string[1];
                        string[] sqryOut = new string[1];
                        string sUpdateErr = string.Empty;
                        string sPrinterErr = (rsErr ?? string.Empty).Replace("'", "''");
                        if (iProcessQueue == -1)
                            sqry[0] = "UPDATE PDF_CONVERSION_REQUEST SET STATUS=2," +
                          "ERROR_MESSAGE='Failed to get printer details." + sPrinterErr + "' WHERE STATUS=0 AND QUE_OBJECT_TYPE<>4";
                        else
                            sqry[0] = "UPDATE PDF_CONVERSION_REQUEST SET STATUS=2, " +
                          "ERROR_MESSAGE='Failed to get printer details." + sPrinterErr + "' " + "WHERE PROCESS_QUEUE=" + iProcessQueue + " AND STATUS=0" + " AND QUE_OBJECT_TYPE<>4";

                        oTools.ExecuteSQL(oTools.Native, sqry, ref sqryOut, ref sUpdateErr);
                    }
                    // -1 is returned whether or not any row was marked.
                    return -1;
                    #endregion
                }

                //process each document which is in the queue
                foreach (DataRow oDrDocDetails in oDrPreProcess)
                {
                    try
                    {
                        sqry = new string[1];
                        string[] out1 = new string[1];
                        string soutput = string.Empty;
                        int iID = -1;
                        int.TryParse(oDrDocDetails["QUEUE_ID"].ToString(), out iID);
                        // The row is set to STATUS 4 in the database before its conversion, so
                        // that UpdateWIPQueue can set it back to 0 if the run stops. A failure of
                        // this update is ignored and conversion still goes ahead.
                        sqry[0] = "UPDATE PDF_CONVERSION_REQUEST SET STATUS=4 where QUEUE_ID=" + iID;
                        oTools.ExecuteSQL(oTools.Native, sqry, ref out1, ref soutput);
                    }
                    catch (Exception ex)
                    {
                    }

                    //get the local path 
                    try
                    {
                        // A source file that is not on disk fails the row in memory, and the loop
                        // moves to the next document.
                        if (File.Exists(oDrDocDetails["DOC_FILE_PATH"].ToString()))
                        {
                            sSourceFilePath = oDrDocDetails["DOC_FILE_PATH"].ToString();
                        }
                        else
                        {
                            oDrDocDetails["STATUS"] = UploadStatus.Failed;
                            oDrDocDetails["ERROR_MESSAGE"] = "The document desnot existing in the publishing server.";
                            continue;
                        }

                        iQueID = 0;
                        int.TryParse(oDrDocDetails["QUEUE_ID"].ToString(), out iQueID);
                        // The PS path is <OUTPUT_PDF_PATH>\<queue id>\<original name without
                        // extension>.ps: queue 42 with Spec.docx under D:\Pub gives
                        // D:\Pub\42\Spec.ps, so each request gets its own folder.
                        sOutPutPSPath = oDrDocDetails["OUTPUT_PDF_PATH"].ToString() + "\\" + iQueID.ToString() + "\\" + Path.GetFileNameWithoutExtension(oDrDocDetails["ORIGINAL_FILENAME"].ToString()) + ".ps";
                        try
                        {
                            if (!Directory.Exists(Path.GetDirectoryName(sOutPutPSPath)))
                            {
                                // Errors creating the folder are ignored; ConvertFile then reports
                                // the failure.
                                Directory.CreateDirectory(Path.GetDirectoryName(sOutPutPSPath));
                            }
                        }
                        catch
                        {
                        }
                        WriteLog("InConvertDocToPS2", "Reading the File Path " + sSourceFilePath);
                        // ConvertFile can change sOutPutPSPath through ref; PS_FILE_PATH stores
                        // the value as it is after the call.
                        iResult = createPS.ConvertFile(sSourceFilePath, sPrinterName, sPrinterPortName, ref sOutPutPSPath, ref rsErr);
                        if (iResult != 1)
                        {
                            ErrorLog("Failed to Convert PS file.", rsErr, "clsTools.cs");
                            oDrDocDetails["STATUS"] = UploadStatus.Failed;

                            if (rsErr.Length > 0)
                            {
                                // Two known failure texts, including the .NET message of a
                                // TargetInvocationException, become a message saying the file is
                                // blank or corrupted. Any other non-empty text is kept as is, and
                                // an empty one gets a generic message.
                                if (rsErr.Trim() == "Ps file not Created" || rsErr.Trim() == "Exception has been thrown by the target of an invocation.")
                                {
                                    oDrDocDetails["ERROR_MESSAGE"] = "PDF Conversion failed. Specified file is either blank or corrupted.";
                                }
                                else
                                {
                                    oDrDocDetails["ERROR_MESSAGE"] = rsErr;
                                }
                            }
                            else
                            {
                                oDrDocDetails["ERROR_MESSAGE"] = "Failed to convert document to '.ps' file.";
                            }
                        }
                        else
                        {
                            // On success only PS_FILE_PATH is recorded. STATUS keeps the value it
                            // was loaded with, unlike the DataRow overloads, which set
                            // UploadStatus.Success.
                            oDrDocDetails["PS_FILE_PATH"] = sOutPutPSPath;
                        }
                        // AcceptChanges commits the row edits after each document, so the table no
                        // longer shows them as modified.
                        roDsDocDetails.Tables[0].AcceptChanges();
                    }
                    catch (Exception ex)
                    {
                        oDrDocDetails["STATUS"] = UploadStatus.Failed;
                        oDrDocDetails["ERROR_MESSAGE"] = ex.Message;
                        ErrorLog("Failed to Convert PS file." + ex.Message, ex.Message, "clsTools.cs");
                    }
                }
                // 1 is returned even when every document failed; the results of each row are in
                // roDsDocDetails.
                iReturn = 1;
            }
            catch (Exception exc)
            {
                rsErr = exc.Message;
                iResult = -1;
                WriteLog("ConvertDocToPS()Exption", exc.ToString());
                ErrorLog(exc.ToString(), exc.Message, "clsTools.cs");
            }
            return iReturn;
        }



        /// <summary>
        /// Copies the queued document into the publishing folder, fetching it from the vault when it is not on this machine
        /// </summary>
        /// <param name="oDrDocQueue"></param>
        /// <param name="sLoginName"></param>
        /// <param name="rsErr"></param>
        /// <returns></returns>
        public int RaiseReplicationRequest(DataRow oDrDocQueue, string sLoginName, ref string rsErr)
        {
            int iResult = -1;
            rsErr = string.Empty;

            string[] sSQL = null;
            DataSet oDstSelectCheck = null;
            int iSecure = -1;
            string sSourceFilePath = string.Empty;
            string sServerUrl = string.Empty;
            string sAlternateServerURL = string.Empty;
            int iPublishServerID = -1;
            int iFileId = -1;
            int iServerID = -1;
            string destinationPath = string.Empty;
            int iDocID = 0;
            try
            {
                // QUEUE_ID is read into iDocID: the destination folder is named after the request
                // unless PARENT_ID is positive.
                int.TryParse(oDrDocQueue["PUBLISH_SERV_ID"].ToString(), out iPublishServerID);
                int.TryParse(oDrDocQueue["FILE_ID"].ToString(), out iFileId);
                int.TryParse(oDrDocQueue["QUEUE_ID"].ToString(), out iDocID);

                //Here note that oTools.GetFile would get the document expects that the DP is having the data in primary or sateteliate
                oDstSelectCheck = new DataSet();
                // Three reads in one call: where the file is held, the publish server's folders,
                // and a FILE_REPLICA row for this server. Tables 0 and 1 are used below.
                sSQL = new string[3];
                sSQL[0] = "*, SELECT FILE_INDEX.VAULT_PATH, FILE_INDEX.SERVER_ID, SERVER_MST.SERVER_URL, SERVER_MST.ALTERNATE_SERVER_URL FROM FILE_INDEX INNER JOIN SERVER_MST ON FILE_INDEX.SERVER_ID = SERVER_MST.SERVER_ID WHERE FILE_INDEX.FILE_ID = " + iFileId;
                sSQL[1] = "*, SELECT DOC_PUBLISH_FOLDER,PDF_PUBLISH_FOLDER,PUBLISH_SERVER_URL FROM PUBLISH_MST WHERE PUBLISH_SERV_ID=" + iPublishServerID;
                sSQL[2] = "*, SELECT VAULT_PATH FROM FILE_REPLICA WHERE VAULT_PATH IS NOT NULL AND FILE_ID = " + iFileId + " AND SERVER_ID = " + oTools.LogOnServerID;

                // A failed read returns -1 with rsErr as GetData left it.
                if (oTools.GetData(oTools.Native, sSQL, ref oDstSelectCheck, ref rsErr) < 1)
                {
                    iResult = -1;
                    return iResult;
                }

                if (oDstSelectCheck == null || oDstSelectCheck.Tables.Count == 0 || oDstSelectCheck.Tables[0].Rows.Count == 0)
                {

                    rsErr = "Failed to read file details";
                    iResult = -1;
                    return iResult;
                }

                sSourceFilePath = oDstSelectCheck.Tables[0].Rows[0]["VAULT_PATH"].ToString();
                sServerUrl = oDstSelectCheck.Tables[0].Rows[0]["SERVER_URL"].ToString();
                sAlternateServerURL = oDstSelectCheck.Tables[0].Rows[0]["ALTERNATE_SERVER_URL"].ToString();
                int.TryParse(oDstSelectCheck.Tables[0].Rows[0]["SERVER_ID"].ToString(), out iServerID);

                // When the publish server has a PUBLISH_MST row, both folders must exist on disk,
                // or the call fails with a message. They then replace the class fields that later
                // conversion and filing read. Without a row, both fields fall back to the user's
                // temp folder.
                if (oDstSelectCheck.Tables.Count > 1 && oDstSelectCheck.Tables[1].Rows.Count > 0)
                {
                    if (Directory.Exists(oDstSelectCheck.Tables[1].Rows[0]["DOC_PUBLISH_FOLDER"].ToString()))
                        sToBePublishFolder = oDstSelectCheck.Tables[1].Rows[0]["DOC_PUBLISH_FOLDER"].ToString();
                    else
                    {
                        rsErr = "The 'To be publishing folder' doesnot exists.";
                        iResult = -1;
                        return iResult;
                    }
                    if (Directory.Exists(oDstSelectCheck.Tables[1].Rows[0]["PDF_PUBLISH_FOLDER"].ToString()))
                        sPublishedFolder = oDstSelectCheck.Tables[1].Rows[0]["PDF_PUBLISH_FOLDER"].ToString();
                    else
                    {
                        rsErr = "The 'Published folder' doesnot exists.";
                        iResult = -1;
                        return iResult;
                    }

                }
                else
                {
                    sToBePublishFolder = System.IO.Path.GetTempPath();
                    sPublishedFolder = System.IO.Path.GetTempPath();
                }

                if (oDrDocQueue["PARENT_ID"] != System.DBNull.Value && oDrDocQueue["PARENT_ID"].ToString().Length > 0)
                {
                    int iParentID = 0;
                    int.TryParse(oDrDocQueue["PARENT_ID"].ToString(), out iParentID);
                    if (iParentID > 0)
                    {
                        iDocID = iParentID;
                    }

                }
                // With ORIGINAL_FILENAME Spec.docx, QUEUE_ID 42 and no parent, the destination is
                // <to-be-published>\42\Spec.docx; with PARENT_ID 7 it is
                // <to-be-published>\7\Spec.docx.
                destinationPath = sToBePublishFolder + "\\" + iDocID.ToString() + "\\" + Path.GetFileName(oDrDocQueue["ORIGINAL_FILENAME"].ToString());
                try
                {
                    // Errors creating the folder are ignored and surface when the copy or fetch
                    // fails.
                    if (!Directory.Exists(Path.GetDirectoryName(destinationPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                    }
                }
                catch
                {

                }
                // OUTPUT_PDF_PATH is set before the fetch, so it holds the published folder even
                // if the fetch fails.
                oDrDocQueue["OUTPUT_PDF_PATH"] = sPublishedFolder;
                iSecure = IsFileSecure(iFileId);
                Cursor.Current = Cursors.WaitCursor;

                // On the logged-on server, DOC_FILE_PATH is replaced with the vault path so that
                // the local copy below can read the vault file directly.
                if (iServerID == oTools.LogOnServerID && oDstSelectCheck.Tables[0].Rows.Count > 0 && oDstSelectCheck.Tables[0].Rows[0]["VAULT_PATH"] != System.DBNull.Value && oDstSelectCheck.Tables[0].Rows[0]["VAULT_PATH"].ToString().Length > 0)
                {
                    oDrDocQueue["DOC_FILE_PATH"] = oDstSelectCheck.Tables[0].Rows[0]["VAULT_PATH"].ToString();
                }

                // Return codes: 1 when a file on disk was copied, 2 when it was fetched through
                // FileDecrypt or GetFile, -1 on failure with rsErr holding the reason.
                // GetRecentQueues treats only negative values as failure.
                if (File.Exists(oDrDocQueue["DOC_FILE_PATH"].ToString()))
                {
                    // An existing copy is deleted first, because File.Copy without overwrite
                    // throws when the target exists.
                    if (File.Exists(destinationPath))
                    {
                        File.Delete(destinationPath);
                    }

                    File.Copy(oDrDocQueue["DOC_FILE_PATH"].ToString(), destinationPath);
                    oDrDocQueue["DOC_FILE_PATH"] = destinationPath;
                    WriteLog("RaiseReplicationRequest()-1", "file avilable in the same machine");
                    return 1;
                }
                else
                {
                    WriteLog("RaiseReplicationRequest()-2", "file is NOT avilable in the same machine");
                    if (oDstSelectCheck.Tables[0].Rows.Count > 0)
                    {
                        // The fetch branches match DownLoadProductLogFiles: FileDecrypt for
                        // encrypted files, GetFile without a URL on this server, and GetFile with
                        // SERVER_URL for another server.
                        if (oTools.LogOnServerID == iServerID)
                        {
                            if (iSecure == 1)
                            {
                                if (oTools.FileDecrypt(oDstSelectCheck.Tables[0].Rows[0]["VAULT_PATH"].ToString(), destinationPath, iFileId, Type.Missing, ref rsErr) < 1)
                                {
                                    iResult = -1;
                                    return iResult;
                                }
                                else
                                {
                                    oDrDocQueue["DOC_FILE_PATH"] = destinationPath;
                                    return 2;
                                }
                            }
                            else
                            {
                                if (oTools.GetFile(oDstSelectCheck.Tables[0].Rows[0]["VAULT_PATH"].ToString(), destinationPath, Type.Missing, ref rsErr) < 1)
                                {
                                    iResult = -1;
                                    return iResult;
                                }
                                else
                                {
                                    oDrDocQueue["DOC_FILE_PATH"] = destinationPath;
                                    return 2;
                                }
                            }
                        }
                        else
                        {
                            if (iSecure == 1)
                            {
                                if (oTools.FileDecrypt(oDstSelectCheck.Tables[0].Rows[0]["VAULT_PATH"].ToString(), destinationPath, iFileId, Type.Missing, ref rsErr) < 1)
                                {
                                    iResult = -1;
                                    return iResult;
                                }
                                else
                                {
                                    oDrDocQueue["DOC_FILE_PATH"] = destinationPath;
                                    return 2;
                                }
                            }
                            else
                            {


                                // A plain remote file with no SERVER_URL cannot be fetched and fails.
                                if (sServerUrl.Length > 0)
                                {
                                    if (oTools.GetFile(oDstSelectCheck.Tables[0].Rows[0]["VAULT_PATH"].ToString(), destinationPath, sServerUrl, ref rsErr) < 1)
                                    {
                                        iResult = -1;
                                        return iResult;
                                    }
                                    else
                                    {
                                        oDrDocQueue["DOC_FILE_PATH"] = destinationPath;
                                        return 2;
                                    }
                                }
                                else
                                {
                                    rsErr = "Failed to download the files from the server.";
                                    iResult = -1;
                                    return iResult;
                                }
                            }
                        }
                    }
                    WriteLog("RaiseReplicationRequest()-3", "successfully get");
                }
            }
            catch (Exception exx)
            {
                // The exception message becomes rsErr and -1 is returned; the finally block resets
                // the cursor again.
                WriteLog("RaiseReplicationRequest()-Exception", exx.ToString());
                iResult = -1;
                rsErr = exx.Message;
                Cursor.Current = Cursors.Default;
                ErrorLog(exx.Message, exx.ToString(), "clsTools");
                return iResult;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            return 1;
        }

        /// <summary>
        /// reads the pending queues of the other process queues of the publish server and copies their documents to the publishing folder
        /// </summary>
        /// <param name="iProcessQue"></param>
        /// <param name="oDsRecentQue"></param>
        /// <param name="iPubServerID"></param>
        /// <param name="sErr"></param>
        /// <returns></returns>
        public int GetRecentQueues(int iProcessQue, ref DataSet oDsRecentQue, int iPubServerID, ref string sErr)
        {
            string[] sSQL = null;
            int iReturn = -1;
            try
            {
                // A publish server id of 0 or less returns 1 without reading anything and leaves
                // oDsRecentQue as passed.
                if (iPubServerID <= 0)
                {
                    return 1;
                }
                sSQL = new string[1];
                oDsRecentQue = new DataSet();
                // Reads the new requests of the same publish server that belong to other process
                // queues, leaving out product logs, and fetches their files now.
                sSQL[0] = "*,SELECT QUEUE_ID,PS_FILE_PATH,FILE_ID,DOC_FILE_PATH,OUTPUT_PDF_PATH,IS_MAIN,LOGIN_NAME,STATUS,CREATED_BY,CREATED_ON,PROCESS_QUEUE,ORIGINAL_FILENAME,PUBLISH_SERV_ID,ERROR_MESSAGE,DOC_ID,DOC_REV_NO,QUE_OBJECT_TYPE,PARENT_ID FROM PDF_CONVERSION_REQUEST WHERE STATUS=0 AND PUBLISH_SERV_ID=" + iPubServerID +
                          " AND PROCESS_QUEUE<>" + iProcessQue + " AND QUE_OBJECT_TYPE<>" + (int)QueObjectType.ProductLog;

                if (oTools.GetData(oTools.Native, sSQL, ref oDsRecentQue, ref sErr) > 0 && oDsRecentQue != null && oDsRecentQue.Tables.Count > 0 && oDsRecentQue.Tables[0].Rows.Count > 0)
                {
                    // Sorting DefaultView does not reorder Rows, which the loop walks, so rows are
                    // handled in the order GetData returned them.
                    oDsRecentQue.Tables[0].DefaultView.Sort = "QUEUE_ID";
                    foreach (DataRow oDrQueue in oDsRecentQue.Tables[0].Rows)
                    {
                        // oTools.LoginName is set to each row's LOGIN_NAME before its fetch and
                        // keeps the last row's value afterwards; SaveRecentReportFile later writes
                        // oTools.LoginName.
                        oTools.LoginName = oDrQueue["LOGIN_NAME"].ToString();
                        // A failed fetch marks the row failed in memory only; nothing is written
                        // to the database here.
                        if (RaiseReplicationRequest(oDrQueue, oTools.LoginName, ref sErr) < 0)
                        {
                            oDrQueue["ERROR_MESSAGE"] = sErr;
                            oDrQueue["STATUS"] = (int)QueStatus.Failed;
                        }
                        oDsRecentQue.Tables[0].AcceptChanges();
                    }
                }
                // 1 is returned even when some fetches failed; their results are on the rows.
                iReturn = 1;
            }
            catch (Exception exRecent)
            {
                sErr = exRecent.Message;
                ErrorLog("GetRecentQueues()-" + exRecent.Message, exRecent.ToString(), "clsTools");
            }
            finally
            {
                sSQL = null;
            }
            return iReturn;
        }

        /// <summary>
        /// converts doc to PS
        /// </summary>
        /// <param name="oDrDocument"></param>
        /// <param name="sPrinterName"></param>
        /// <param name="sPortName"></param>
        /// <param name="sLocalFilePath"></param>
        /// <param name="sOutPutPsName"></param>
        /// <returns></returns>
        public int ConvertDocToPS(DataRow oDrDocument, string sPrinterName, string sPortName, string sLocalFilePath, ref string sOutPutPsName, ref string rsErr)
        {
            int iResult = -1;
            int iReturn = -1;
            CreatePS.CreateFile createPS = null;
            try
            {
                try
                {
                    // The caller supplies both the source path and the PS path. A missing source
                    // marks the row failed and throws into the inner catch, which sets the same
                    // fields again and returns -1.
                    if (!File.Exists(sLocalFilePath))
                    {
                        oDrDocument["STATUS"] = UploadStatus.Failed;
                        oDrDocument["ERROR_MESSAGE"] = "The document desnot existing in the publishing server.";
                        throw (new ApplicationException("The document desnot existing in the publishing server."));
                    }

                    try
                    {
                        // A folder that cannot be created fails the row, unlike the other
                        // overloads, which ignore this.
                        if (!Directory.Exists(Path.GetDirectoryName(sOutPutPsName)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(sOutPutPsName));
                        }
                    }
                    catch (Exception exDir)
                    {
                        throw (new ApplicationException("Failed to create the published folder." + exDir.Message));
                    }

                    WriteLog("InConvertDocToPS2", "Reading the File Path " + sLocalFilePath);
                    createPS = new CreatePS.CreateFile();
                    // sOutPutPsName can be changed by ConvertFile through ref, so the caller sees
                    // the path actually written.
                    iResult = createPS.ConvertFile(sLocalFilePath, sPrinterName, sPortName, ref sOutPutPsName, ref rsErr);
                    if (iResult != 1)
                    {
                        ErrorLog("Failed to Convert PS file.", rsErr, "clsTools.cs");
                        oDrDocument["STATUS"] = UploadStatus.Failed;

                        if (rsErr.Length > 0)
                        {
                            if (rsErr.Trim() == "Ps file not Created" || rsErr.Trim() == "Exception has been thrown by the target of an invocation.")
                            {
                                oDrDocument["ERROR_MESSAGE"] = "PDF Conversion failed. Specified file is either blank or corrupted.";
                            }
                            else
                            {
                                oDrDocument["ERROR_MESSAGE"] = rsErr;
                            }
                        }
                        else
                        {
                            oDrDocument["ERROR_MESSAGE"] = "Failed to convert document to '.ps' file.";
                        }
                    }
                    else
                    {
                        // Only this overload and the product log overload set the row's STATUS to
                        // UploadStatus.Success.
                        oDrDocument["STATUS"] = UploadStatus.Success;
                        oDrDocument["PS_FILE_PATH"] = sOutPutPsName;
                        iReturn = 1;
                    }
                }
                catch (Exception ex)
                {
                    iReturn = -1;
                    rsErr = ex.Message;
                    oDrDocument["STATUS"] = UploadStatus.Failed;
                    oDrDocument["ERROR_MESSAGE"] = ex.Message;
                    ErrorLog("Failed to Convert PS file." + ex.Message, ex.Message, "clsTools.cs");
                }
            }
            catch (Exception exc)
            {
                // The outer catch is reached only if the inner catch itself throws, for example
                // when the row lacks the STATUS or ERROR_MESSAGE column.
                rsErr = exc.Message;
                iResult = -1;
                WriteLog("ConvertDocToPS()Exption", exc.ToString());
                ErrorLog(exc.ToString(), exc.Message, "clsTools.cs");
            }
            finally
            {
                createPS = null;
            }
            return iReturn;
        }
        public int ConvertDocToPS(DataRow oDrDocument, string sPrinterName, string sPortName,  ref string rsErr)
        {
            int iResult = -1;
            int iReturn = -1;
            CreatePS.CreateFile createPS = new CreatePS.CreateFile();
            string sOutPutPsName = string.Empty;
            string sLocalFilePath = string.Empty;
            int iDocID = 0;
            try
            {
                //Update Queue Status To Running
                string sErr = string.Empty;
                // The document's PRODUCT_DOC_LOG row is set to QueStatus.WIP before conversion.
                // The final failure status is written later by UpdateProductLog from the row in
                // memory.
                iDocID = -1;
                int.TryParse(oDrDocument["IDOC_ID"].ToString(), out iDocID);
                UpdateQueStatus("PRODUCT_DOC_LOG", "IDOC_ID", (int)QueStatus.WIP, iDocID, string.Empty, ref sErr);

                try
                {
                    if (File.Exists(oDrDocument["DOC_FILE_PATH"].ToString()))
                    {
                        sLocalFilePath = oDrDocument["DOC_FILE_PATH"].ToString();
                    }
                    else
                    {
                        // A missing source returns -1 directly, with rsErr unchanged.
                        oDrDocument["STATUS"] = UploadStatus.Failed;
                        oDrDocument["ERROR_MESSAGE"] = "The document desnot existing in the publishing server.";
                        return -1;
                    }

                    int.TryParse(oDrDocument["IDOC_ID"].ToString(), out iDocID);
                    // The PS goes to <sPublishedFolder>\ProductLog (<IDOC_ID>)\<name>.ps. The
                    // folder uses IDOC_ID even when DownLoadProductLogFiles filed the source under
                    // the PARENT_ID folder.
                    sOutPutPsName = sPublishedFolder + "\\ProductLog (" + iDocID.ToString() + ")\\" + Path.GetFileNameWithoutExtension(oDrDocument["ORIGINAL_FILENAME"].ToString()) + ".ps";
                    try
                    {
                        if (!Directory.Exists(Path.GetDirectoryName(sOutPutPsName)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(sOutPutPsName));
                        }
                    }
                    catch
                    {
                    }
                    WriteLog("InConvertDocToPS2", "Reading the File Path " + sLocalFilePath);
                    iResult = createPS.ConvertFile(sLocalFilePath, sPrinterName, sPortName, ref sOutPutPsName, ref rsErr);
                    if (iResult != 1)
                    {
                        ErrorLog("Failed to Convert PS file.", rsErr, "clsTools.cs");
                        oDrDocument["STATUS"] = UploadStatus.Failed;

                        if (rsErr.Length > 0)
                        {
                            if (rsErr.Trim() == "Ps file not Created" || rsErr.Trim() == "Exception has been thrown by the target of an invocation.")
                            {
                                oDrDocument["ERROR_MESSAGE"] = "PDF Conversion failed. Specified file is either blank or corrupted.";
                            }
                            else
                            {
                                oDrDocument["ERROR_MESSAGE"] = rsErr;
                            }
                        }
                        else
                        {
                            oDrDocument["ERROR_MESSAGE"] = "Failed to convert document to '.ps' file.";
                        }
                    }
                    else
                    {
                        oDrDocument["STATUS"] = UploadStatus.Success;
                        oDrDocument["PS_FILE_PATH"] = sOutPutPsName;
                        iReturn = 1;
                    }
                }
                catch (Exception ex)
                {
                    // A conversion exception fails the row, but rsErr is not set; the method
                    // returns -1.
                    oDrDocument["STATUS"] = UploadStatus.Failed;
                    oDrDocument["ERROR_MESSAGE"] = ex.Message;
                    ErrorLog("Failed to Convert PS file." + ex.Message, ex.Message, "clsTools.cs");
                }
            }
            catch (Exception exc)
            {
                rsErr = exc.Message;
                iResult = -1;
                WriteLog("ConvertDocToPS()Exption", exc.ToString());
                ErrorLog(exc.ToString(), exc.Message, "clsTools.cs");
            }
            return iReturn;
        }

        /// <summary>
        ///  marks the failed Product Log Documents with their error messages
        /// </summary>
        /// <param name="oDsQue"></param>
        /// <param name="sErr"></param>
        /// <returns></returns>
        public int UpdateProductLog(DataSet oDsQue, ref string sErr)
        {
            // Same batch pattern as UpdateQueue(DataSet), keyed on PRODUCT_DOC_LOG.IDOC_ID.
            sErr = string.Empty;
            string[] sSQL = null;
            int nReturn = -1;
            string[] sSQL1 = new string[1];
            System.Text.StringBuilder sUpdateText = new System.Text.StringBuilder();
            int iDocID = -1; 
            try
            {
                sSQL = new string[1];
                if (oDsQue != null && oDsQue.Tables.Count > 0 && oDsQue.Tables[0].Rows.Count > 0)
                {
                    DataRow[] Fail = oDsQue.Tables[0].Select("STATUS=2 AND ISNULL(ERROR_MESSAGE,'')<>'' ");
                    if (Fail.Length > 0)
                    {
                        foreach (DataRow row in Fail)
                        {
                            iDocID = -1;
                            // An IDOC_ID that TryParse cannot read becomes 0, so its UPDATE
                            // targets IDOC_ID=0.
                            int.TryParse(row["IDOC_ID"].ToString(), out iDocID);
                            sUpdateText.Append("UPDATE PRODUCT_DOC_LOG SET STATUS=2, ERROR_MESSAGE='");
                            sUpdateText.Append(oTools.CompileSQL(row["ERROR_MESSAGE"].ToString()));
                            sUpdateText.Append("'");
                            sUpdateText.Append(" WHERE IDOC_ID=" + iDocID + ";");
                        }
                        if (sUpdateText.Length > 0)
                        {
                            sSQL[0] = sUpdateText.ToString();
                        }
                        if (oTools.ExecuteSQL(oTools.Native, sSQL, ref sSQL1, ref sErr) < 1)
                        {
                            throw (new Exception(sErr));
                        }
                    }
                }
                nReturn = 1;
            }
            catch (Exception ee)
            {
                ErrorLog("UpdateQueue()-" + ee.Message, ee.ToString(), "clsTools");
            }
            return nReturn;
        }

        /// <summary>
        /// Fetches the file of a queued request of any type but the product log into sPath
        /// </summary>
        /// <param name="iQueObjType"></param>
        /// <param name="oDrQueue"></param>
        /// <param name="sPath"></param>
        /// <param name="sErr"></param>
        /// <returns>1 on success, -1 with sErr set on failure</returns>
        public int ProcessOtherObjectDocs(int iQueObjType, DataRow oDrQueue, ref string sPath, ref string sErr)
        {
            // iQueObjType is only logged: every object type takes the same fetch path.
            WriteLog("ProcessOtherObjectDocs", "QUE_OBJECT_TYPE=" + iQueObjType + ",Path=" + sPath);
            // sPath must be the full destination file path; DownLoadOtherObjectFiles creates its
            // folder and may report the error through sErr.
            return DownLoadOtherObjectFiles(oDrQueue, ref sPath, ref sErr);
        }

        /// <summary>
        /// Loads the documents of a product log request into table 0 of oDs and fetches their files
        /// </summary>
        /// <param name="iQueID"></param>
        /// <param name="iPublishServID"></param>
        /// <param name="oDs"></param>
        /// <param name="sErr"></param>
        /// <returns>1 on success, -1 with sErr set on failure</returns>
        public int ProcessProductLogDocs(int iQueID, int iPublishServID, ref DataSet oDs, ref string sErr)
        {
            // A document whose fetch fails is marked failed on its own row, as DownLoadProductLogFiles does;
            // only a failed read of the rows fails the call.
            string[] sSQL = null;
            int iReturn = -1;
            try
            {
                sSQL = new string[1];
                // @p0 is bound to iQueID through GetData's extra arguments. Rows come back ordered
                // by IDOC_ID, which fixes the order of fetching and later of merging.
                sSQL[0] = "*,SELECT IDOC_ID,QUEUE_ID,FILE_ID,PARENT_ID,IS_MAIN,ORIGINAL_FILENAME,DOC_FILE_PATH,OUTPUT_PDF_PATH,PS_FILE_PATH,STATUS,ERROR_MESSAGE FROM PRODUCT_DOC_LOG WHERE QUEUE_ID=@p0 ORDER BY IDOC_ID";
                if (oTools.GetData(oTools.Native, sSQL, ref oDs, ref sErr, iQueID) != 1)
                {
                    throw (new ApplicationException("Failed to read the product log documents." + sErr));
                }
                // iPublishServID is only logged here; the folders used are the class fields as
                // they stand.
                WriteLog("ProcessProductLogDocs", "iQueID=" + iQueID + ",iPublishServID=" + iPublishServID + ",Documents=" + oDs.Tables[0].Rows.Count);
                // Select() with no filter returns all rows of table 0 as an array. The rows are
                // the same objects, so the edits DownLoadProductLogFiles makes show up in oDs.
                DataRow[] oDrwDocs = oDs.Tables[0].Select();
                iReturn = DownLoadProductLogFiles(ref oDrwDocs, ref sErr);
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
                ErrorLog("ProcessProductLogDocs()-" + ex.Message, ex.ToString(), "clsTools");
            }
            finally
            {
                sSQL = null;
            }
            return iReturn;
        }

    #endregion

    #region old

        /// <summary>
        /// copies the file of the queued object from the vault into the given destination path
        /// </summary>
        /// <param name="oDrDocQueue"></param>
        /// <param name="sDocDestinationPath"></param>
        /// <param name="rsErr"></param>
        /// <returns></returns>
        private int DownLoadOtherObjectFiles(DataRow oDrDocQueue, ref string sDocDestinationPath, ref string rsErr)
        {
            int iReturn = -1;
            rsErr = string.Empty;
            string[] sSQL = null;
            DataSet oDstSelect = null;
            int iSecure = -1;
            string sSourceFilePath = string.Empty;
            string sServerUrl = string.Empty;
            string sAlternateServerURL = string.Empty;
            int iServerID = -1;
            int iFileId = -1;

            try
            {
                //get the document from satellite
                int.TryParse(oDrDocQueue["FILE_ID"].ToString(), out iFileId);
                oDstSelect = new DataSet();
                sSQL = new string[1];
                sSQL[0] = "*, SELECT FILE_INDEX.VAULT_PATH, FILE_INDEX.SERVER_ID, SERVER_MST.SERVER_URL, SERVER_MST.ALTERNATE_SERVER_URL FROM FILE_INDEX INNER JOIN SERVER_MST ON FILE_INDEX.SERVER_ID = SERVER_MST.SERVER_ID WHERE FILE_INDEX.FILE_ID = " + iFileId;

                // Each failure marks the row, then throws; the catch logs it and returns -1, and
                // the finally block supplies a default message if rsErr is empty.
                if (oTools.GetData(oTools.Native, sSQL, ref oDstSelect, ref rsErr) < 1)
                {
                    oDrDocQueue["STATUS"] = UploadStatus.Failed;
                    oDrDocQueue["ERROR_MESSAGE"] = rsErr;
                    throw (new ApplicationException(rsErr));
                }
                if (oDstSelect == null || oDstSelect.Tables.Count == 0 || oDstSelect.Tables[0].Rows.Count == 0)
                {
                    oDrDocQueue["STATUS"] = UploadStatus.Failed;
                    oDrDocQueue["ERROR_MESSAGE"] = "Failed to read file details";
                    throw (new ApplicationException("Failed to read file details"));
                }
                sSourceFilePath = oDstSelect.Tables[0].Rows[0]["VAULT_PATH"].ToString();
                sServerUrl = oDstSelect.Tables[0].Rows[0]["SERVER_URL"].ToString();
                sAlternateServerURL = oDstSelect.Tables[0].Rows[0]["ALTERNATE_SERVER_URL"].ToString();
                int.TryParse(oDstSelect.Tables[0].Rows[0]["SERVER_ID"].ToString(), out iServerID);

                oDrDocQueue["OUTPUT_PDF_PATH"] = sPublishedFolder;
                try
                {
                    // sDocDestinationPath is the full file path chosen by the caller. Its folder
                    // is created here, and a failure stops the fetch.
                    if (!Directory.Exists(Path.GetDirectoryName(sDocDestinationPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(sDocDestinationPath));
                    }
                }
                catch (Exception exDir)
                {
                    throw new ApplicationException(exDir.Message);
                }
                iSecure = IsFileSecure(iFileId);
                Cursor.Current = Cursors.WaitCursor;

                if (iServerID == oTools.LogOnServerID && oDstSelect.Tables[0].Rows.Count > 0 && oDstSelect.Tables[0].Rows[0]["VAULT_PATH"] != System.DBNull.Value && oDstSelect.Tables[0].Rows[0]["VAULT_PATH"].ToString().Length > 0)
                {
                    oDrDocQueue["DOC_FILE_PATH"] = oDstSelect.Tables[0].Rows[0]["VAULT_PATH"].ToString();
                }
                // A file on disk is copied only when it is not encrypted. An encrypted file goes
                // through FileDecrypt below even when it is present locally.
                if (File.Exists(oDrDocQueue["DOC_FILE_PATH"].ToString()) && iSecure != 1)
                {
                    if (File.Exists(sDocDestinationPath))
                    {
                        File.Delete(sDocDestinationPath);
                    }

                    // The target is deleted first because File.Copy without overwrite throws when
                    // it exists.
                    File.Copy(oDrDocQueue["DOC_FILE_PATH"].ToString(), sDocDestinationPath);
                    oDrDocQueue["DOC_FILE_PATH"] = sDocDestinationPath;
                    WriteLog("RaiseReplicationRequest()-1", "file avilable in the same machine");
                    iReturn = 1;
                    return iReturn;
                }

                WriteLog("RaiseReplicationRequest()-2", "file is NOT avilable in the same machine");
                if (oDstSelect.Tables[0].Rows.Count > 0)
                {
                    // The fetch branches: FileDecrypt for encrypted files wherever they are held,
                    // GetFile without a URL on this server, and GetFile with SERVER_URL for
                    // another server.
                    if (oTools.LogOnServerID == iServerID)
                    {
                        if (iSecure == 1)
                        {
                            if (oTools.FileDecrypt(oDstSelect.Tables[0].Rows[0]["VAULT_PATH"].ToString(), sDocDestinationPath, iFileId, Type.Missing, ref rsErr) < 1)
                            {
                                iReturn = -1;
                                oDrDocQueue["STATUS"] = UploadStatus.Failed;
                                oDrDocQueue["ERROR_MESSAGE"] = rsErr;
                                throw (new ApplicationException(rsErr));
                            }
                            oDrDocQueue["DOC_FILE_PATH"] = sDocDestinationPath;
                        }
                        else
                        {
                            if (oTools.GetFile(oDstSelect.Tables[0].Rows[0]["VAULT_PATH"].ToString(), sDocDestinationPath, Type.Missing, ref rsErr) < 1)
                            {
                                oDrDocQueue["STATUS"] = UploadStatus.Failed;
                                oDrDocQueue["ERROR_MESSAGE"] = rsErr;
                                throw (new ApplicationException(rsErr));
                            }
                            oDrDocQueue["DOC_FILE_PATH"] = sDocDestinationPath;
                        }
                    }
                    else if (iSecure == 1)
                    {
                        if (oTools.FileDecrypt(oDstSelect.Tables[0].Rows[0]["VAULT_PATH"].ToString(), sDocDestinationPath, iFileId, Type.Missing, ref rsErr) < 1)
                        {
                            oDrDocQueue["STATUS"] = UploadStatus.Failed;
                            oDrDocQueue["ERROR_MESSAGE"] = rsErr;
                            throw (new ApplicationException(rsErr));
                        }
                        oDrDocQueue["DOC_FILE_PATH"] = sDocDestinationPath;
                    }
                    else
                    {
                        // A plain remote file with no SERVER_URL cannot be fetched and fails.
                        if (sServerUrl.Length <= 0 || oTools.GetFile(oDstSelect.Tables[0].Rows[0]["VAULT_PATH"].ToString(), sDocDestinationPath, sServerUrl, ref rsErr) < 1)
                        {
                            oDrDocQueue["STATUS"] = UploadStatus.Failed;
                            oDrDocQueue["ERROR_MESSAGE"] = rsErr;
                            throw (new ApplicationException(rsErr));
                        }
                        oDrDocQueue["DOC_FILE_PATH"] = sDocDestinationPath;
                    }
                    iReturn = 1;
                }
                WriteLog("RaiseReplicationRequest()-3", "successfully get");
            }
            catch (Exception exDownload)
            {
                WriteLog("RaiseReplicationRequest()-Exception", exDownload.ToString());
                iReturn = -1;
                rsErr = exDownload.Message;
                Cursor.Current = Cursors.Default;
                ErrorLog(exDownload.Message, exDownload.ToString(), "clsTools");
            }
            finally
            {
                Cursor.Current = Cursors.Default;
                // A -1 result with no message gets a generic download message, so the caller has
                // text to show.
                if (iReturn == -1 && rsErr.Length <= 0)
                    rsErr = "Failed to download the files from the server.";
            }
            return iReturn;
        }

    #endregion

    #region PORTAL

        /// <summary>
        /// moving the PDF to vault by putting
        /// </summary>
        /// <param name="iQueueID"></param>
        /// <param name="iFileId"></param>
        /// <param name="SourceFileName"></param>
        /// <param name="rsErr"></param>
        /// <returns></returns>
        public int MovePDFToVault(int iQueueId, int iFileId, string SourceFileName, ref string rsErr)
        {
            int iResult = -1;
            DataSet oDs = null;
            string[] sSQL = null;
            string sErr = string.Empty;
            string sVaultPath = string.Empty;
            string sServerURL = string.Empty;
            string sAlternateServerURL = string.Empty;
            string sFileFormat = string.Empty;
            string sPDFFileName = string.Empty;
            string sPublishingFolder = string.Empty;
            int iServerId = -1;
            string sSourceFolderName = string.Empty;

            try
            {
                // The PDF is filed only when the request exists; for an unknown QUEUE_ID nothing
                // is put, yet the method still returns 1.
                if (CheckQueueExists(iQueueId, ref rsErr) == 1)
                {
                    sSQL = new string[1];
                    oDs = new DataSet();
                    sSQL[0] = "*, SELECT FI.SERVER_ID,SERVER_URL,VAULT_PATH,ALTERNATE_SERVER_URL FROM SERVER_MST SM " +
                              " INNER JOIN  FILE_INDEX FI ON FI.SERVER_ID=SM.SERVER_ID " +
                              " WHERE FILE_ID=" + iFileId;


                    if (oTools.GetData(oTools.Native, sSQL, ref oDs, ref sErr) < 1)
                    {
                        throw (new Exception(sErr));
                    }
                    if (oDs == null || oDs.Tables.Count == 0 || oDs.Tables[0].Rows.Count == 0)
                    {
                        throw (new Exception("Failed to read file details"));
                    }
                    // The target is the folder of the file's VAULT_PATH, plus the fixed PDF
                    // subfolder, plus the PDF's own name: VAULT_PATH X:\Vault\12\a.docx with
                    // source C:\Out\a.pdf gives X:\Vault\12\<subfolder>\a.pdf.
                    sPDFFileName = Path.GetFileName(SourceFileName);
                    string sFolderPath = Path.GetDirectoryName(oDs.Tables[0].Rows[0]["VAULT_PATH"].ToString());

                    sVaultPath = sFolderPath + "\\WRENCHPDF\\" + sPDFFileName;
                    sServerURL = oDs.Tables[0].Rows[0]["SERVER_URL"].ToString();
                    sAlternateServerURL = oDs.Tables[0].Rows[0]["ALTERNATE_SERVER_URL"].ToString();

                    int.TryParse(oDs.Tables[0].Rows[0]["SERVER_ID"].ToString(), out iServerId);

                    // A file held by the main server is put with no URL. Otherwise SERVER_URL must
                    // be a valid URL. A set and valid ALTERNATE_SERVER_URL is tried first, with
                    // SERVER_URL as the fallback; without one, SERVER_URL is used directly.
                    if (oTools.MainServerID == iServerId)
                    {
                        if (oTools.PutFile(SourceFileName, sVaultPath, Type.Missing, ref rsErr) < 0)
                        {
                            throw (new Exception(rsErr));
                        }
                    }
                    else
                    {
                        if (!Shared.CustomRegularExpressions.IsValidURL(sServerURL))
                        {
                            throw new Exception("Specified file needs to be saved in a satellite server [" + iServerId + "] and this server is not yet configured or not responding at this moment, Please contact your administrator");
                        }

                        if (!sAlternateServerURL.Equals(string.Empty) && Shared.CustomRegularExpressions.IsValidURL(sAlternateServerURL))
                        {

                            //If local server is not primary (i.e main) and the file is a image file the icon needs to be copied to the primary server.
                            if (oTools.PutFile(SourceFileName, sVaultPath, sAlternateServerURL, ref rsErr) < 0)
                            {
                                if (oTools.PutFile(SourceFileName, sVaultPath, sServerURL, ref rsErr) < 0)
                                {
                                    throw new Exception("Specified file needs to be saved in a satellite server [" + iServerId + "] and this server is not yet configured or not responding at this moment, Please contact your administrator" + System.Environment.NewLine + System.Environment.NewLine + "SYSTEM ERROR: " + rsErr);
                                }
                            }
                        }
                        else
                        {
                            if (oTools.PutFile(SourceFileName, sVaultPath, sServerURL, ref rsErr) < 0)
                            {
                                throw new Exception("Specified file needs to be saved in a satellite server [" + iServerId + "] and this server is not yet configured or not responding at this moment, Please contact your administrator" + System.Environment.NewLine + System.Environment.NewLine + "SYSTEM ERROR: " + rsErr);
                            }
                        }
                    }
                }
                iResult = 1;
            }
            catch (Exception ex)
            {
                // Any failure gives -1 with the exception message in rsErr.
                rsErr = ex.Message;
                WriteLog("HasXref()Expception:", ex.Message);
                ErrorLog(" HasXref()Expception-" + ex.Message, ex.ToString(), "clsTools");
            }
            finally
            {
                sSQL = null;
                oDs = null;
                sAlternateServerURL = string.Empty;
                sErr = string.Empty;
                sFileFormat = string.Empty;
                sPDFFileName = string.Empty;
                sPublishingFolder = string.Empty;
                sSourceFolderName = string.Empty;
                sServerURL = string.Empty;
                sVaultPath = string.Empty;
            }
            return iResult;
        }

        /// <summary>
        /// Reads the vault file of iFileId, or of the FILE_ID of request iQueueId when iFileId is 0 or less, sets
        /// iFileId to it and returns the path in the WRENCHPDF folder beside it that MovePDFToVault puts
        /// sSourceFileName at. Throws when the file is not found.
        /// </summary>
        private string GetVaultPDFPath(int iQueueId, ref int iFileId, string sSourceFileName)
        {
            DataSet oDs = null;
            string sErr = string.Empty;
            string[] sSQL = new string[1];
            // @p1 is iFileId and @p0 is iQueueId: a positive file id is used directly, and
            // otherwise the request's FILE_ID is looked up. Both values are bound as parameters by
            // GetData.
            sSQL[0] = "*,SELECT FILE_ID,VAULT_PATH FROM FILE_INDEX WHERE FILE_ID=(CASE WHEN @p1>0 THEN @p1 ELSE (SELECT FILE_ID FROM PDF_CONVERSION_REQUEST WHERE QUEUE_ID=@p0) END)";
            if (oTools.GetData(oTools.Native, sSQL, ref oDs, ref sErr, iQueueId, iFileId) != 1)
            {
                throw (new ApplicationException(sErr));
            }
            if (oDs.Tables[0].Rows.Count == 0)
            {
                throw (new ApplicationException("Failed to read file details"));
            }
            // iFileId is written back, so callers that pass -1 receive the id the path was built
            // from.
            int.TryParse(oDs.Tables[0].Rows[0]["FILE_ID"].ToString(), out iFileId);
            return Path.GetDirectoryName(oDs.Tables[0].Rows[0]["VAULT_PATH"].ToString()) + "\\WRENCHPDF\\" + Path.GetFileName(sSourceFileName);
        }

        /// <summary>
        /// Moves the PDF into the vault through MovePDFToVault, beside the vault file that GetVaultPDFPath
        /// reads, and gives back the PDF's vault path
        /// </summary>
        /// <param name="iQueueId"></param>
        /// <param name="iFileId"></param>
        /// <param name="sSourceFileName"></param>
        /// <param name="rsVaultPath"></param>
        /// <param name="rsErr"></param>
        /// <returns>1 on success, -1 with rsErr set on failure</returns>
        private int MovePDFToVault(int iQueueId, int iFileId, string sSourceFileName, ref string rsVaultPath, ref string rsErr)
        {
            int iResult = -1;
            try
            {
                // The path is worked out first and the file id resolved. The four-argument
                // overload then rebuilds the same path from that id, so rsVaultPath matches where
                // the PDF is put.
                rsVaultPath = GetVaultPDFPath(iQueueId, ref iFileId, sSourceFileName);
                if (MovePDFToVault(iQueueId, iFileId, sSourceFileName, ref rsErr) != 1)
                {
                    throw (new ApplicationException(rsErr));
                }
                iResult = 1;
            }
            catch (Exception ex)
            {
                rsErr = ex.Message;
                ErrorLog("MovePDFToVault()-" + ex.Message, ex.ToString(), "clsTools");
            }
            return iResult;
        }

        /// <summary>
        /// Ties the PDF of a request to a document version as its associated specter file
        /// </summary>
        /// <param name="iDocID"></param>
        /// <param name="iQueID"></param>
        /// <param name="iRevNo"></param>
        /// <param name="iVerNo"></param>
        /// <param name="sPDFFilePath"></param>
        /// <param name="sErr"></param>
        /// <returns>1 on success, -1 with sErr set on failure</returns>
        public int AddAssociatedSpecter(int iDocID, int iQueID, int iRevNo, int iVerNo, string sPDFFilePath, ref string sErr)
        {
            // A version of 0 or less stands for the version of that revision in DOC_INFO. The PDF is filed only
            // when DOC_INFO holds the document, revision and version.
            string[] sSQL = null;
            string[] sSQLOut = null;
            string sVaultPath = string.Empty;
            bool bIsLatest = false;
            int iReturn = -1;
            try
            {
                if (iVerNo <= 0)
                {
                    // GetVersionOfDoc gives 0 when no version is found, and the check below then
                    // fails for version 0.
                    iVerNo = GetVersionOfDoc(iDocID, iRevNo, ref sErr);
                }
                if (isLatestDocument(iDocID, iRevNo, iVerNo, ref bIsLatest, ref sErr) != 1)
                {
                    throw (new ApplicationException(sErr));
                }
                if (!bIsLatest)
                {
                    throw (new ApplicationException("The document version is not found (document " + iDocID + ", revision " + iRevNo + ", version " + iVerNo + ")."));
                }
                // -1 makes GetVaultPDFPath use the request's FILE_ID, so the PDF is filed beside
                // that file.
                if (MovePDFToVault(iQueID, -1, sPDFFilePath, ref sVaultPath, ref sErr) != 1)
                {
                    throw (new ApplicationException(sErr));
                }
                sSQL = new string[1];
                // @p0 to @p4 are bound in order from the extra ExecuteSQL arguments: document,
                // revision, version, request and vault path.
                sSQL[0] = "INSERT INTO ASSOCIATED_SPECTER (IDOC_ID,REVISION_NO,VERSION_NO,QUEUE_ID,VAULT_PATH) VALUES (@p0,@p1,@p2,@p3,@p4)";
                if (oTools.ExecuteSQL(oTools.Native, sSQL, ref sSQLOut, ref sErr, iDocID, iRevNo, iVerNo, iQueID, sVaultPath) != 1)
                {
                    throw (new ApplicationException(sErr));
                }
                iReturn = 1;
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
                ErrorLog("AddAssociatedSpecter()-" + ex.Message, ex.ToString(), "clsTools");
            }
            finally
            {
                sSQL = null;
                sSQLOut = null;
            }
            return iReturn;
        }

        /// <summary>
        /// Files the PDF of a report request and puts it on the recent reports list
        /// </summary>
        /// <param name="sPDFFilePath"></param>
        /// <param name="sReportViewName"></param>
        /// <param name="iReportType"></param>
        /// <param name="iQueID"></param>
        /// <param name="sErr"></param>
        /// <returns>1 on success, -1 with sErr set on failure</returns>
        public int SaveRecentReportFile(string sPDFFilePath, string sReportViewName, int iReportType, int iQueID, ref string sErr)
        {
            string[] sSQL = null;
            string[] sSQLOut = null;
            string sVaultPath = string.Empty;
            int iReturn = -1;
            try
            {
                // -1 files the PDF beside the file of the request's FILE_ID.
                if (MovePDFToVault(iQueID, -1, sPDFFilePath, ref sVaultPath, ref sErr) != 1)
                {
                    throw (new ApplicationException(sErr));
                }
                sSQL = new string[1];
                sSQL[0] = "INSERT INTO RECENT_REPORTS (QUEUE_ID,REPORT_VIEW_NAME,REPORT_TYPE,LOGIN_NAME,VAULT_PATH) VALUES (@p0,@p1,@p2,@p3,@p4)";
                // LOGIN_NAME is taken from oTools.LoginName, which GetRecentQueues sets from queue
                // rows.
                if (oTools.ExecuteSQL(oTools.Native, sSQL, ref sSQLOut, ref sErr, iQueID, sReportViewName, iReportType, oTools.LoginName, sVaultPath) != 1)
                {
                    throw (new ApplicationException(sErr));
                }
                iReturn = 1;
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
                ErrorLog("SaveRecentReportFile()-" + ex.Message, ex.ToString(), "clsTools");
            }
            finally
            {
                sSQL = null;
                sSQLOut = null;
            }
            return iReturn;
        }

        /// <summary>
        /// Puts the PDF of a query based report onto the main server, into the WRENCHPDF folder beside the file
        /// </summary>
        /// <param name="sPDFFilePath"></param>
        /// <param name="iFileID"></param>
        /// <param name="iQueID"></param>
        /// <param name="sErr"></param>
        /// <returns>1 on success, -1 with sErr set on failure</returns>
        public int AddQueryBasedReportToMainServer(string sPDFFilePath, int iFileID, int iQueID, ref string sErr)
        {
            // No server URL is named, so PutFile stores the PDF on the main server, whichever server holds
            // the file itself.
            string sVaultPath = string.Empty;
            int iReturn = -1;
            try
            {
                // An iFileID of 0 or less falls back to the request's FILE_ID.
                sVaultPath = GetVaultPDFPath(iQueID, ref iFileID, sPDFFilePath);
                // A PutFile result below 1 fails the call, so 0 counts as failure here.
                if (oTools.PutFile(sPDFFilePath, sVaultPath, Type.Missing, ref sErr) < 1)
                {
                    throw (new ApplicationException(sErr));
                }
                WriteLog("AddQueryBasedReportToMainServer", "iQueID=" + iQueID + ",VaultPath=" + sVaultPath);
                iReturn = 1;
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
                ErrorLog("AddQueryBasedReportToMainServer()-" + ex.Message, ex.ToString(), "clsTools");
            }
            return iReturn;
        }

        /// <summary>
        /// Files the PDF of a transmittal and sets it as the transmittal's report
        /// </summary>
        /// <param name="iDocID">The transmittal's id</param>
        /// <param name="sPDFFilePath"></param>
        /// <param name="sErr"></param>
        /// <returns>1 on success, -1 with sErr set on failure</returns>
        public int UpdateTransmittalReport(int iDocID, string sPDFFilePath, ref string sErr)
        {
            // The PDF goes beside the file of the transmittal's newest request.
            string[] sSQL = null;
            string[] sSQLOut = null;
            DataSet oDs = null;
            string sVaultPath = string.Empty;
            int iQueID = -1;
            int iReturn = -1;
            try
            {
                sSQL = new string[2];
                // Both reads share @p0. The first confirms that the transmittal exists; the second
                // lists its TransmittalReport requests with the highest QUEUE_ID first. If either
                // is empty, the call fails.
                sSQL[0] = "*,SELECT TRANSMITTAL_ID FROM TRANSMITTAL_MST WHERE TRANSMITTAL_ID=@p0";
                sSQL[1] = "*,SELECT QUEUE_ID FROM PDF_CONVERSION_REQUEST WHERE DOC_ID=@p0 AND QUE_OBJECT_TYPE=@p1 ORDER BY QUEUE_ID DESC";
                if (oTools.GetData(oTools.Native, sSQL, ref oDs, ref sErr, iDocID, (int)QueObjectType.TransmittalReport) != 1)
                {
                    throw (new ApplicationException(sErr));
                }
                if (oDs.Tables[0].Rows.Count == 0 || oDs.Tables[1].Rows.Count == 0)
                {
                    throw (new ApplicationException("The transmittal is not found (transmittal " + iDocID + ")."));
                }
                // Row 0 is the newest request, whose FILE_ID decides where the PDF is filed.
                int.TryParse(oDs.Tables[1].Rows[0]["QUEUE_ID"].ToString(), out iQueID);
                if (MovePDFToVault(iQueID, -1, sPDFFilePath, ref sVaultPath, ref sErr) != 1)
                {
                    throw (new ApplicationException(sErr));
                }
                sSQL = new string[1];
                // REPORT_PATH receives the vault path that MovePDFToVault reported, bound as @p0.
                sSQL[0] = "UPDATE TRANSMITTAL_MST SET REPORT_PATH=@p0 WHERE TRANSMITTAL_ID=@p1";
                if (oTools.ExecuteSQL(oTools.Native, sSQL, ref sSQLOut, ref sErr, sVaultPath, iDocID) != 1)
                {
                    throw (new ApplicationException(sErr));
                }
                iReturn = 1;
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
                ErrorLog("UpdateTransmittalReport()-" + ex.Message, ex.ToString(), "clsTools");
            }
            finally
            {
                sSQL = null;
                sSQLOut = null;
                oDs = null;
            }
            return iReturn;
        }

        /// <summary>
        /// Makes the product log PDF of a request from its converted main documents and its PDF supporting
        /// documents, and files it in the vault
        /// </summary>
        /// <param name="oDs"></param>
        /// <param name="iQueID"></param>
        /// <param name="sErr"></param>
        /// <returns>1 on success, -1 with sErr set on failure</returns>
        public int CreateProductLog(DataSet oDs, int iQueID, ref string sErr)
        {
            // The main documents at STATUS 1 come first, then the supporting documents whose fetched file is a
            // PDF. The first PDF is the master: the others are appended to it, and it goes into the vault
            // beside the first main document's file. OUTPUT_PDF_PATH of the request becomes its vault path.
            string[] sSQL = null;
            string[] sSQLOut = null;
            List<DataRow> oDrwLog = new List<DataRow>();
            string sVaultPath = string.Empty;
            int iFileID = -1;
            int iReturn = -1;
            try
            {
                // Main documents are taken with OUTPUT_PDF_PATH as the conversion left it.
                oDrwLog.AddRange(oDs.Tables[0].Select("STATUS=1 AND IS_MAIN=1"));
                foreach (DataRow oDrSupport in oDs.Tables[0].Select("IS_MAIN=0"))
                {
                    string sSupportFile = oDrSupport["DOC_FILE_PATH"].ToString();
                    // The extension test ignores case, so supporting files ending in .PDF or .Pdf
                    // are included.
                    if (File.Exists(sSupportFile) && Path.GetExtension(sSupportFile).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        oDrSupport["OUTPUT_PDF_PATH"] = sSupportFile;
                        oDrwLog.Add(oDrSupport);
                    }
                }
                DataRow[] oDrwDocs = oDrwLog.ToArray();
                // With no main row and no PDF supporting file, oDrwDocs is empty and [0] throws,
                // which fails the call with -1.
                string sMasterFileName = oDrwDocs[0]["OUTPUT_PDF_PATH"].ToString();
                // Merging runs only with two or more documents; a single document is filed as it
                // is. MergeMultiplePDFFiles can change sMasterFileName through ref.
                if (oDrwDocs.Length > 1 && new clsMergePDFFiles().MergeMultiplePDFFiles(ref oDrwDocs, ref sMasterFileName, ref sErr) != 1)
                {
                    throw (new ApplicationException(sErr));
                }
                // The master is filed beside the file of the first row, which is the first main
                // document when there is one.
                int.TryParse(oDrwDocs[0]["FILE_ID"].ToString(), out iFileID);
                if (MovePDFToVault(iQueID, iFileID, sMasterFileName, ref sVaultPath, ref sErr) != 1)
                {
                    throw (new ApplicationException(sErr));
                }
                sSQL = new string[1];
                // The request's OUTPUT_PDF_PATH is changed from the output folder to the filed
                // PDF's vault path.
                sSQL[0] = "UPDATE PDF_CONVERSION_REQUEST SET OUTPUT_PDF_PATH=@p0 WHERE QUEUE_ID=@p1";
                if (oTools.ExecuteSQL(oTools.Native, sSQL, ref sSQLOut, ref sErr, sVaultPath, iQueID) != 1)
                {
                    throw (new ApplicationException(sErr));
                }
                iReturn = 1;
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
                ErrorLog("CreateProductLog()-" + ex.Message, ex.ToString(), "clsTools");
            }
            finally
            {
                sSQL = null;
                sSQLOut = null;
            }
            return iReturn;
        }

        /// <summary>
        /// Values of the Win32 SECURITY_IMPERSONATION_LEVEL enumeration, passed to DuplicateToken
        /// as an int.
        /// </summary>
        public enum SECURITY_IMPERSONATION_LEVEL : int
        {
            SecurityAnonymous = 0,
            SecurityIdentification = 1,
            SecurityImpersonation = 2,
            SecurityDelegation = 3,
        }

        /// <summary>
        /// SetLastError makes the Win32 error code available through Marshal.GetLastWin32Error
        /// after a failed call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool LogonUser(string pszUsername, string pszDomain, string pszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);
        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);

        [System.Runtime.InteropServices.DllImport("advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern bool DuplicateToken(IntPtr ExistingTokenHandle, int SECURITY_IMPERSONATION_LEVEL, ref IntPtr DuplicateTokenHandle);
        /// <summary>
        /// Logs on with the given credentials, duplicates the token at impersonation level and
        /// starts impersonating with it. The caller must Undo or Dispose the returned context to
        /// return to its own identity. null comes back when DuplicateToken fails, with the reason
        /// in sErr.
        /// </summary>
        public WindowsImpersonationContext ImpersonateUser(string sUsername, string sDomain, string sPassword, ref string sErr)
        {
            WindowsImpersonationContext impersonatedUser;
            // initialize tokens
            IntPtr pExistingTokenHandle = IntPtr.Zero;
            IntPtr pDuplicateTokenHandle = IntPtr.Zero;

            // if domain name was blank, assume local machine
            if (sDomain == "")
                sDomain = System.Environment.MachineName;

            try
            {
                string sErrMsg = null;
                // Get handle to token from LogonUser.
                if (LogonUser(sUsername, sDomain, sPassword, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref pExistingTokenHandle))
                {
                    sErrMsg = string.Empty;
                }
                else
                {
                    // Get error code.
                    int dwCreateErr = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                    // When logon fails, the error code is recorded but the method goes on with a
                    // zero token handle, so DuplicateToken then fails and null is returned.
                    sErrMsg = "LogonUser() failed with error code: " + dwCreateErr + "\r\n";
                    sErr = sErrMsg;
                }

                // show the existing user
                sErrMsg += "Before impersonation: "
                    + WindowsIdentity.GetCurrent().Name + "\r\n";

                // Use the token handle returned by LogonUser.
                if (DuplicateToken(pExistingTokenHandle, (int)SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, ref pDuplicateTokenHandle))
                {
                    // The WindowsIdentity constructor duplicates the handle it gets, so closing
                    // pDuplicateTokenHandle in the finally block does not end the impersonation.
                    WindowsIdentity newId = new WindowsIdentity(pDuplicateTokenHandle);
                    impersonatedUser = newId.Impersonate();

                    // check the identity after impersonation
                    sErrMsg += "After impersonation: "
                        + WindowsIdentity.GetCurrent().Name + "\r\n";
                    // On success sErr holds the identity names before and after impersonation, not
                    // an error.
                    sErr = sErrMsg;
                    return impersonatedUser;
                }
                else
                {
                    // Get error code.
                    int dwCreateErr = System.Runtime.InteropServices.Marshal.GetLastWin32Error();

                    CloseHandle(pExistingTokenHandle);

                    sErrMsg += "DuplicateToken() failed with error code: " + dwCreateErr + "\r\n";
                    sErr = sErrMsg;
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // close open handles
                if (pExistingTokenHandle != IntPtr.Zero)
                    CloseHandle(pExistingTokenHandle);
                // The duplicate handle is closed on every path once it is set, including after a
                // successful impersonation.
                if (pDuplicateTokenHandle != IntPtr.Zero)
                    CloseHandle(pDuplicateTokenHandle);
            }
        }


    #endregion
    }
}
