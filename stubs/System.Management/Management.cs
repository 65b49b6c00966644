// Stand-in for System.Management (WMI), which throws NotImplementedException under Mono: only the Win32_Printer
// lookups of the worker. This machine's printers come from printers.txt beside the exe, one "name|port|default"
// line a printer; a missing or empty list means no printer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// A WMI query text.
    /// </summary>
    public class ObjectQuery
    {
        public ObjectQuery(string sQueryString)
        {
            QueryString = sQueryString;
        }

        public string QueryString { get; private set; }
    }

    /// <summary>
    /// Lists the printers of this machine.
    /// </summary>
    public class ManagementObjectSearcher
    {
        private readonly ObjectQuery oQuery;

        public ManagementObjectSearcher(ObjectQuery oQuery)
        {
            this.oQuery = oQuery;
        }

        public List<ManagementObject> Get()
        {
            List<ManagementObject> oPrinters = new List<ManagementObject>();
            string sList = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printers.txt");
            if (oQuery.QueryString.IndexOf("Win32_Printer", StringComparison.OrdinalIgnoreCase) < 0 || !File.Exists(sList))
            {
                return oPrinters;
            }
            foreach (string sLine in File.ReadAllLines(sList))
            {
                string[] sFields = sLine.Split('|');
                if (sLine.StartsWith("#") || sFields.Length < 3)
                {
                    continue;
                }
                ManagementObject oPrinter = new ManagementObject();
                oPrinter.Properties["Name"] = new PropertyData(sFields[0].Trim());
                oPrinter.Properties["PortName"] = new PropertyData(sFields[1].Trim());
                oPrinter.Properties["Default"] = new PropertyData(sFields[2].Trim().Equals("true", StringComparison.OrdinalIgnoreCase));
                oPrinters.Add(oPrinter);
            }
            return oPrinters;
        }
    }

    /// <summary>
    /// One printer and its properties.
    /// </summary>
    public class ManagementObject : IDisposable
    {
        public ManagementObject()
        {
            Properties = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Binds to the printer of a path such as win32_printer.DeviceId='name', with \ and ' escaped by \.
        /// </summary>
        public ManagementObject(string sPath) : this()
        {
            Match oMatch = Regex.Match(sPath, @"^win32_printer\.DeviceId='(.*)'$", RegexOptions.IgnoreCase);
            string sName = Regex.Replace(oMatch.Groups[1].Value, @"\\(.)", "$1");
            foreach (ManagementObject oPrinter in new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_Printer")).Get())
            {
                if (oMatch.Success && oPrinter["Name"].Equals(sName))
                {
                    Properties = oPrinter.Properties;
                    return;
                }
            }
            throw new ArgumentException("Not found: " + sPath);
        }

        public Dictionary<string, PropertyData> Properties { get; private set; }

        public object this[string sName]
        {
            get { return Properties[sName].Value; }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The value of one property.
    /// </summary>
    public class PropertyData
    {
        public PropertyData(object oValue)
        {
            Value = oValue;
        }

        public object Value { get; private set; }
    }
}
