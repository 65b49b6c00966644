// Stand-in for the platform client's Shared.Tools (Shared.dll cannot be had): it runs the platform's SQL on
// PostgreSQL through Npgsql and keeps the vault as folders of this machine.
using System;
using System.Data;
using System.IO;
using Npgsql;

namespace Shared
{
    /// <summary>
    /// Database, configuration and vault client of the platform. ServerURL, the decrypted SERVER_URL of the
    /// configuration file, is the Npgsql connection string.
    /// </summary>
    public class Tools
    {
        /// <summary>
        /// Signature of the CallLights event.
        /// </summary>
        public delegate void DelegateCallLights(object Sender, ToolsArgs e);

        /// <summary>
        /// Arguments of the CallLights event.
        /// </summary>
        public class ToolsArgs : EventArgs
        {
        }

        /// <summary>
        /// Raised by the platform client to signal its activity.
        /// </summary>
        public event DelegateCallLights CallLights;

        public string LoginName { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationPath { get; set; }
        public string ServerURL { get; set; }
        public string ProxyURL { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyPassword { get; set; }
        public int DocumentPublishing { get; set; }
        public int LocalServerID { get; set; }
        public int MainServerID { get; set; }

        /// <summary>
        /// The server this worker is logged on to: OPTIONS/LOCAL_SERVER of the configuration file.
        /// </summary>
        public int LogOnServerID
        {
            get { return LocalServerID; }
        }

        /// <summary>
        /// The connection that GetData and ExecuteSQL take as their first argument.
        /// </summary>
        public string Native
        {
            get { return ServerURL; }
        }

        /// <summary>
        /// Connects to the database of ServerURL and reads the main server's id from SERVER_MST. Returns 1,
        /// or -1 when the database cannot be reached.
        /// </summary>
        public int Initilise()
        {
            int iReturn = -1;
            DataSet oDs = null;
            string sErr = string.Empty;
            string[] sSQL = new string[] { "*,SELECT SERVER_ID FROM SERVER_MST WHERE IS_MAIN_SERVER=1" };
            try
            {
                if (GetData(Native, sSQL, ref oDs, ref sErr) == 1 && oDs.Tables[0].Rows.Count > 0)
                {
                    MainServerID = Convert.ToInt32(oDs.Tables[0].Rows[0]["SERVER_ID"]);
                    iReturn = 1;
                }
            }
            catch
            {
                iReturn = -1;
            }
            return iReturn;
        }

        /// <summary>
        /// Runs each "NAME,SELECT ..." item into table i of a new DataSet, named NAME ("*" keeps the default
        /// name). oParams are bound as @p0, @p1, ... Returns 1, or -1 with sErr set.
        /// </summary>
        public int GetData(string sNative, string[] sSQL, ref DataSet oDs, ref string sErr, params object[] oParams)
        {
            int iReturn = -1;
            NpgsqlConnection oCon = null;
            try
            {
                oDs = new DataSet();
                oCon = new NpgsqlConnection(sNative);
                oCon.Open();
                for (int i = 0; i < sSQL.Length; i++)
                {
                    int iComma = sSQL[i].IndexOf(',');
                    string sName = sSQL[i].Substring(0, iComma).Trim();
                    if (sName == "*")
                    {
                        sName = "Table" + (i == 0 ? string.Empty : i.ToString());
                    }
                    using (NpgsqlDataAdapter oDa = new NpgsqlDataAdapter(CreateCommand(oCon, sSQL[i].Substring(iComma + 1), oParams)))
                    {
                        oDa.Fill(oDs, sName);
                    }
                }
                iReturn = 1;
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
            }
            finally
            {
                if (oCon != null)
                    oCon.Dispose();
            }
            return iReturn;
        }

        /// <summary>
        /// Runs each item, which may hold several statements separated by ';'; sOut[i] gets the rows that
        /// item i changed. oParams are bound as @p0, @p1, ... Returns 1, or -1 with sErr set.
        /// </summary>
        public int ExecuteSQL(string sNative, string[] sSQL, ref string[] sOut, ref string sErr, params object[] oParams)
        {
            int iReturn = -1;
            NpgsqlConnection oCon = null;
            try
            {
                sOut = new string[sSQL.Length];
                oCon = new NpgsqlConnection(sNative);
                oCon.Open();
                for (int i = 0; i < sSQL.Length; i++)
                {
                    using (NpgsqlCommand oCmd = CreateCommand(oCon, sSQL[i], oParams))
                    {
                        sOut[i] = oCmd.ExecuteNonQuery().ToString();
                    }
                }
                iReturn = 1;
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
            }
            finally
            {
                if (oCon != null)
                    oCon.Dispose();
            }
            return iReturn;
        }

        private static NpgsqlCommand CreateCommand(NpgsqlConnection oCon, string sSQL, object[] oParams)
        {
            NpgsqlCommand oCmd = new NpgsqlCommand(sSQL, oCon);
            for (int i = 0; oParams != null && i < oParams.Length; i++)
            {
                oCmd.Parameters.AddWithValue("p" + i, oParams[i] ?? DBNull.Value);
            }
            return oCmd;
        }

        /// <summary>
        /// Returns the value ready to stand inside a quoted SQL literal.
        /// </summary>
        public string CompileSQL(string sValue)
        {
            return (sValue ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Copies the vault file to sDestination. The vault is a folder of this machine, whichever server is
        /// named. Returns 1, or -1 with sErr set.
        /// </summary>
        public int GetFile(string sVaultPath, string sDestination, object oServerURL, ref string sErr)
        {
            return CopyFile(sVaultPath, sDestination, null, ref sErr);
        }

        /// <summary>
        /// Copies sSource into the vault at sVaultPath. Returns 1, or -1 with sErr set.
        /// </summary>
        public int PutFile(string sSource, string sVaultPath, object oServerURL, ref string sErr)
        {
            return CopyFile(sSource, sVaultPath, null, ref sErr);
        }

        /// <summary>
        /// Writes the decrypted vault file to sDestination, with the cipher of Cryptography. Returns 1, or -1
        /// with sErr set.
        /// </summary>
        public int FileDecrypt(string sVaultPath, string sDestination, int iFileID, object oServerURL, ref string sErr)
        {
            return CopyFile(sVaultPath, sDestination, Cryptography.Decrypt_Bytes, ref sErr);
        }

        private static int CopyFile(string sSource, string sDestination, Func<byte[], byte[]> oConvert, ref string sErr)
        {
            int iReturn = -1;
            try
            {
                sSource = sSource.Replace('\\', '/');
                sDestination = sDestination.Replace('\\', '/');
                byte[] oData = File.ReadAllBytes(sSource);
                Directory.CreateDirectory(Path.GetDirectoryName(sDestination));
                File.WriteAllBytes(sDestination, oConvert == null ? oData : oConvert(oData));
                iReturn = 1;
            }
            catch (Exception ex)
            {
                sErr = ex.Message;
            }
            return iReturn;
        }
    }
}
