// Stand-in for the PostScript-to-PDF library CreatePdfFromPs.dll: hands on to Ghostscript's pdfwrite device.
using System;
using System.Diagnostics;
using System.IO;

namespace CreatePdfFromPs
{
    public class CreatePdf
    {
        /// <summary>
        /// Turns the PostScript file into the PDF sPDFPath. Returns 1 when the PDF exists, else -1 with
        /// Ghostscript's message in sErr.
        /// </summary>
        public int PSConvertToPDF(string sPSPath, ref string sPDFPath, ref string sErr)
        {
            int iReturn = -1;
            try
            {
                string sOutput = sPDFPath.Replace('\\', '/');
                ProcessStartInfo oStart = new ProcessStartInfo("gs", "-q -dBATCH -dNOPAUSE -dSAFER -sDEVICE=pdfwrite -sOutputFile=\"" + sOutput + "\" \"" + sPSPath.Replace('\\', '/') + "\"");
                oStart.UseShellExecute = false;
                oStart.RedirectStandardOutput = true;
                oStart.RedirectStandardError = true;
                using (Process oGs = Process.Start(oStart))
                {
                    string sMessage = oGs.StandardOutput.ReadToEnd() + oGs.StandardError.ReadToEnd();
                    oGs.WaitForExit();
                    if (oGs.ExitCode == 0 && File.Exists(sOutput))
                        iReturn = 1;
                    else
                        sErr = sMessage.Trim().Length > 0 ? sMessage.Trim() : "Ghostscript failed with exit code " + oGs.ExitCode;
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
            }
            return iReturn;
        }
    }
}
