// Stand-in for the platform client's Shared.Manager: reads a key of a section of an XML configuration file.
using System;
using System.Xml;

namespace Shared
{
    /// <summary>
    /// Reads the configuration files, laid out as &lt;ROOT&gt;&lt;SECTION&gt;&lt;KEY&gt;value&lt;/KEY&gt;...
    /// </summary>
    public static class Manager
    {
        /// <summary>
        /// Returns 1 with sValue set when the file holds sKey under sSection, else -1 with sErr set.
        /// </summary>
        public static int ReadData(string sSection, string sKey, ref string sValue, string sConfigPath, ref string sErr)
        {
            int iReturn = -1;
            try
            {
                XmlDocument oDoc = new XmlDocument();
                oDoc.Load(sConfigPath);
                XmlNode oNode = oDoc.SelectSingleNode("/*/" + sSection + "/" + sKey);
                if (oNode == null)
                {
                    sErr = sSection + "/" + sKey + " is not in " + sConfigPath;
                }
                else
                {
                    sValue = oNode.InnerText;
                    iReturn = 1;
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
