// Stand-in for the printer driver CreatePS.dll: "prints" a document by writing the lines of its text as a
// PostScript document, which the PDF step then turns into a PDF.
using System;
using System.IO;
using System.Text;

namespace CreatePS
{
    public class CreateFile
    {
        private const int LinesPerPage = 60;

        /// <summary>
        /// Writes the text of sSource as PostScript at sPSPath. Returns 1, or -1 with sErr set: "Ps file not
        /// Created" for a blank document.
        /// </summary>
        public int ConvertFile(string sSource, string sPrinterName, string sPortName, ref string sPSPath, ref string sErr)
        {
            int iReturn = -1;
            try
            {
                string sText = File.ReadAllText(sSource);
                if (sText.Trim().Length == 0)
                {
                    sErr = "Ps file not Created";
                    return iReturn;
                }
                string[] sLines = sText.Replace("\r\n", "\n").Split('\n');
                StringBuilder sPS = new StringBuilder("%!PS-Adobe-3.0\n%%Creator: " + sPrinterName + " on " + sPortName + "\n");
                for (int i = 0; i < sLines.Length; i++)
                {
                    if (i % LinesPerPage == 0)
                    {
                        sPS.Append(i == 0 ? string.Empty : "showpage\n").Append("/Courier findfont 10 scalefont setfont\n");
                    }
                    sPS.Append("72 ").Append(750 - (i % LinesPerPage) * 12).Append(" moveto (").Append(Escape(sLines[i])).Append(") show\n");
                }
                sPS.Append("showpage\n%%EOF\n");
                File.WriteAllText(sPSPath, sPS.ToString(), Encoding.ASCII);
                iReturn = 1;
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
            }
            return iReturn;
        }

        private static string Escape(string sLine)
        {
            StringBuilder sOut = new StringBuilder();
            foreach (char c in sLine)
            {
                if (c == '(' || c == ')' || c == '\\')
                    sOut.Append('\\').Append(c);
                else
                    sOut.Append(c < 32 || c > 126 ? '?' : c);
            }
            return sOut.ToString();
        }
    }
}
