/*
 * Appends PDFs listed in a set of data rows to the end of a master PDF by driving Acrobat through
 * late-bound COM calls, then saves the master over its own path. MergeMultiplePDFFiles opens the
 * master and keeps a running page count. For each later row whose OUTPUT_PDF_PATH names a .pdf
 * file, it opens that file, inserts all its pages after the master's current last page and closes
 * it. It returns 1 once the save completes, or -1 with the exception message in rsErr, and asks
 * Acrobat to exit once it has been started.
 */
using System;
using System.Reflection;
using System.Data;

namespace PDF_ForceCreator
{
    public class clsMergePDFFiles
    {
        public int MergeMultiplePDFFiles(ref DataRow[] oDrwDocs, ref string sMasterFileName, ref string rsErr)
        {
            // Stays -1 unless every step up to and including the save completes without an
            // exception.
            int iResult = -1;
 
            Type oAppType;

            object objAcrobatB = null;
            object objPDDocF = null;
            object[] argsDocF = null;
            object objNDocF = null;

            string sPDFFilePath = string.Empty;


            try
            {
                // start ACROBAT
                oAppType = Type.GetTypeFromProgID("AcroExch.App");
                objAcrobatB = Activator.CreateInstance(oAppType);

                oAppType = Type.GetTypeFromProgID("AcroExch.PDDoc");
                objPDDocF = Activator.CreateInstance(oAppType);

                argsDocF = new object[1];
                argsDocF[0] = sMasterFileName;
                objPDDocF.GetType().InvokeMember("Open", BindingFlags.InvokeMethod, null, objPDDocF, argsDocF);

                //Last page number for main document
                objNDocF = objPDDocF.GetType().InvokeMember("GetNumPages", BindingFlags.InvokeMethod, null, objPDDocF, null);
                object objDocNF;
                // One source document object is reused for all rows: it is opened, read and closed
                // on each pass of the loop.
                object oPDDocF = Activator.CreateInstance(oAppType);
                int iSerialNoF = 0;
                object[] argsPage;
                foreach (DataRow dr in oDrwDocs)
                {
                    // Only the first row is skipped: the counter becomes 1 here and never changes
                    // again, so every later row goes through.
                    if (iSerialNoF == 0)
                    {
                        iSerialNoF = iSerialNoF + 1;
                        continue;
                    }

                    sPDFFilePath = dr["OUTPUT_PDF_PATH"].ToString();
                    if (sPDFFilePath.Length > 0)
                    {
                        // The comparison ignores case, so ".PDF" and ".Pdf" qualify too; rows with
                        // an empty path or another extension are passed over without error.
                        if (System.IO.Path.GetExtension(sPDFFilePath).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                        {
                            argsDocF = new object[1];
                            argsDocF[0] = sPDFFilePath;
                            oPDDocF.GetType().InvokeMember("Open", BindingFlags.InvokeMethod, null, oPDDocF, argsDocF);

                            //Last page number for output
                            objDocNF = oPDDocF.GetType().InvokeMember("GetNumPages", BindingFlags.InvokeMethod, null, oPDDocF, null);

                            argsPage = new object[5];
                            argsPage[0] = Convert.ToInt32(objNDocF) - 1;
                            argsPage[1] = oPDDocF;
                            argsPage[2] = 0;
                            argsPage[3] = objDocNF;
                            argsPage[4] = false;
                            objPDDocF.GetType().InvokeMember("InsertPages", BindingFlags.InvokeMethod, null, objPDDocF, argsPage);
                            oPDDocF.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, oPDDocF, null);
                            // Keeps the running count in step with the master so the next insert
                            // position is correct.
                            objNDocF = Convert.ToInt32(objNDocF) + Convert.ToInt32(objDocNF);
                            objDocNF = null;
                        }
                    }
                }
                // save the results
                argsDocF = new object[2];
                argsDocF[0] = 1;
                argsDocF[1] = sMasterFileName;
                // Saves over the same path the master was opened from.
                objPDDocF.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, objPDDocF, argsDocF);
                iResult = 1;

                objPDDocF.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, objPDDocF, null);
                objAcrobatB.GetType().InvokeMember("Exit", BindingFlags.InvokeMethod, null, objAcrobatB, null);
                // Clearing the reference after Exit stops the finally block from calling Exit a
                // second time.
                objAcrobatB = null;

            }
            catch (Exception oException)
            {
                // The caller gets -1 and the exception text through rsErr.
                rsErr = oException.Message;
                iResult = -1;
            }
            finally
            {
                if (objAcrobatB != null)
                {
                    objAcrobatB.GetType().InvokeMember("Exit", BindingFlags.InvokeMethod, null, objAcrobatB, null);
                }
                objAcrobatB = null;
                objPDDocF = null;
                argsDocF = null;
                objNDocF = null;
            }

            return iResult;
        }
    }
}
