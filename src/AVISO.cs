/*
 * Reads lot records from an XML file and writes them to Oracle in array-bound batches inside one
 * transaction. Rows are split into two groups by a flag column, and each group has its own
 * statement. All SQL text, column names and messages come from StringTable.GetString, which reads
 * length-prefixed UTF-16 strings from a resource blob that CompressedResourceReader decodes once,
 * when the type is first used. EmbeddedAssemblyLoader hooks AppDomain resolve events so that an
 * embedded assembly can be loaded and its resources found. The connection held in loLdcommon is
 * closed, disposed and set to null on every path, so each call needs a freshly assigned open
 * connection.
 */
using EmbeddedResources;

namespace tranpluspos
{
    public partial class tranposplus : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the table read from the XML file once both row groups are committed, or null
        /// with gcErrormessage set on any failure. tnAngleselection is not read in the body. Rows
        /// are taken from last to first, and the two groups share one row counter that triggers a
        /// flush.
        /// </summary>
        public System.Data.DataTable savelottransaction(int tnAngleselection, Ldcommon.ldclasslibrary loLdcommon, string tcXmlfile)
        {
            string lcSql = string.Empty;
            // This call sits outside the try, so a null gcConn, for example after an earlier call
            // has released it, throws straight to the caller with no message set.
            Oracle.ManagedDataAccess.Client.OracleCommand loCommand = loLdcommon.gcConn.CreateCommand();
            Oracle.ManagedDataAccess.Client.OracleTransaction loTran = null;
            try
            {
                // A closed connection returns null before any transaction exists, but the finally
                // block still disposes the connection and sets gcConn to null.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(1);
                    return null;
                }
                // The transaction is started once the connection is known to be open, before the
                // checks below, so the catch block can roll it back. Early returns leave it
                // uncommitted, and the connection is closed without it.
                loTran = loLdcommon.gcConn.BeginTransaction();
                // Only a 32-bit process on a 64-bit OS is rejected. On a 32-bit OS this check is
                // skipped entirely.
                if (System.Environment.Is64BitOperatingSystem == true)
                {
                    if (System.Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = StringTable.GetString(153);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // The error message is built from two table strings placed around the missing
                // path.
                if (System.IO.File.Exists(tcXmlfile) == false)
                {
                    loLdcommon.gcErrormessage = StringTable.GetString(285509) + tcXmlfile + StringTable.GetString(285526);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                System.Data.DataTable dtLot = new System.Data.DataTable();
                // ReadXml infers the schema from the file. The columns are then looked up by names
                // taken from the string table, and a missing column throws into the catch, which
                // rolls everything back.
                System.Data.XmlReadMode rr = dtLot.ReadXml(tcXmlfile);
                // These are six parallel lists, three for each group. Each branch below adds one
                // value to each of its three lists, so index k in a group always describes the
                // same row, and the counts stay equal, as array binding requires.
                System.Collections.Generic.List<long> vetVvterminalid = new System.Collections.Generic.List<long>();
                System.Collections.Generic.List<long> vetnVvtraceno = new System.Collections.Generic.List<long>();
                System.Collections.Generic.List<double> vetnVvamount = new System.Collections.Generic.List<double>();
                System.Collections.Generic.List<long> vetVvterminalids = new System.Collections.Generic.List<long>();
                System.Collections.Generic.List<long> vetnVvtracenos = new System.Collections.Generic.List<long>();
                System.Collections.Generic.List<double> vetnVvamounts = new System.Collections.Generic.List<double>();
                // The three parameter objects are reused for both statements and for every batch.
                // Only their Value arrays change between executions.
                Oracle.ManagedDataAccess.Client.OracleParameter prm1 = new Oracle.ManagedDataAccess.Client.OracleParameter(StringTable.GetString(259449), Oracle.ManagedDataAccess.Client.OracleDbType.NChar, (object)10, System.Data.ParameterDirection.Input);
                Oracle.ManagedDataAccess.Client.OracleParameter prm2 = new Oracle.ManagedDataAccess.Client.OracleParameter(StringTable.GetString(259478), Oracle.ManagedDataAccess.Client.OracleDbType.NChar, (object)10, System.Data.ParameterDirection.Input);
                Oracle.ManagedDataAccess.Client.OracleParameter prm3 = new Oracle.ManagedDataAccess.Client.OracleParameter(StringTable.GetString(254522), Oracle.ManagedDataAccess.Client.OracleDbType.NChar, System.Data.ParameterDirection.Input);
                // Counts rows of both groups together since the last flush.
                int np = 0;
                // Reverse iteration means each batch holds rows in reverse file order.
                for (int i = dtLot.Rows.Count - 1; i >= 0; i--)
                {
                    // A flag of 0 sends the row to the first group, and any other value to the
                    // second. A non-numeric flag, or one outside the Int16 range, throws and rolls
                    // the transaction back.
                    if (System.Convert.ToInt16(dtLot.Rows[i][StringTable.GetString(285561)]) == 0)
                    {
                        vetVvterminalid.Add(System.Convert.ToInt64(dtLot.Rows[i][StringTable.GetString(285574)]));
                        vetnVvtraceno.Add(System.Convert.ToInt64(dtLot.Rows[i][StringTable.GetString(285603)]));
                        // The amount is read as a double, so a fractional value such as "12.5" is
                        // kept.
                        vetnVvamount.Add(System.Convert.ToDouble(dtLot.Rows[i][StringTable.GetString(285443)]));
                    }
                    else
                    {
                        vetVvterminalids.Add(System.Convert.ToInt64(dtLot.Rows[i][StringTable.GetString(285574)]));
                        vetnVvtracenos.Add(System.Convert.ToInt64(dtLot.Rows[i][StringTable.GetString(285603)]));
                        vetnVvamounts.Add(System.Convert.ToDouble(dtLot.Rows[i][StringTable.GetString(285443)]));
                    }
                    np++;
                    // The flush happens at 50000 rows combined. For example, 120000 rows flush
                    // after row 50000 and row 100000, and the last 20000 are written after the
                    // loop. Because the count is shared, each group's batch is usually smaller
                    // than 50000.
                    if (np >= 50000)
                    {
                        if (vetVvterminalid.Count > 0)
                        {
                            lcSql = string.Empty;
                            lcSql += StringTable.GetString(285626);
                            lcSql += StringTable.GetString(285657);
                            // The firm number is spliced into the SQL text with its quotes
                            // doubled. The terminal id, trace number and amount go through the
                            // bound parameters.
                            lcSql = lcSql + StringTable.GetString(285730) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + StringTable.GetString(2174);
                            lcSql += StringTable.GetString(285785);
                            lcSql += StringTable.GetString(285872);
                            loCommand.CommandText = lcSql;
                            loCommand.CommandType = System.Data.CommandType.Text;
                            // Binding by name lets prm3 be added first without mismatching the
                            // placeholders.
                            loCommand.BindByName = true;
                            // With ArrayBindCount set, one ExecuteNonQuery runs the statement once
                            // for each array element. Each Value array must therefore have at
                            // least this many elements.
                            loCommand.ArrayBindCount = System.Convert.ToInt32(vetVvterminalid.Count);
                            prm1.Value = vetVvterminalid.ToArray();
                            prm2.Value = vetnVvtraceno.ToArray();
                            prm3.Value = vetnVvamount.ToArray();
                            // The collection is cleared before re-adding the same three objects,
                            // so every execution carries exactly three parameters.
                            loCommand.Parameters.Clear();
                            loCommand.Parameters.Add(prm3);
                            Oracle.ManagedDataAccess.Client.OracleParameter ptr1 = loCommand.Parameters.Add(prm1);
                            loCommand.Parameters.Add(prm2);
                            int pntEffectedrow = loCommand.ExecuteNonQuery();
                        }
                        // The second group uses a statement built from different table strings,
                        // but with the same firm number and the same parameter objects.
                        if (vetVvterminalids.Count > 0)
                        {
                            lcSql = string.Empty;
                            lcSql += StringTable.GetString(285959);
                            lcSql += StringTable.GetString(285657);
                            lcSql = lcSql + StringTable.GetString(285994) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + StringTable.GetString(2174);
                            lcSql += StringTable.GetString(286053);
                            lcSql += StringTable.GetString(286144);
                            loCommand.CommandText = lcSql;
                            loCommand.CommandType = System.Data.CommandType.Text;
                            loCommand.BindByName = true;
                            loCommand.ArrayBindCount = System.Convert.ToInt32(vetVvterminalids.Count);
                            prm1.Value = vetVvterminalids.ToArray();
                            prm2.Value = vetnVvtracenos.ToArray();
                            prm3.Value = vetnVvamounts.ToArray();
                            loCommand.Parameters.Clear();
                            Oracle.ManagedDataAccess.Client.OracleParameter ptr3 = loCommand.Parameters.Add(prm3);
                            Oracle.ManagedDataAccess.Client.OracleParameter ptr5 = loCommand.Parameters.Add(prm1);
                            Oracle.ManagedDataAccess.Client.OracleParameter ptr7 = loCommand.Parameters.Add(prm2);
                            int pntEffectedrow = loCommand.ExecuteNonQuery();
                        }
                        // Both groups are flushed before this reset, so the next batch starts with
                        // empty lists and a counter of zero.
                        np = 0;
                        vetVvterminalid.Clear();
                        vetnVvtraceno.Clear();
                        vetnVvamount.Clear();
                        vetVvterminalids.Clear();
                        vetnVvtracenos.Clear();
                        vetnVvamounts.Clear();
                    }
                }
                // Rows left after the last full flush are written here. With fewer than 50000 rows
                // in total, this is the only write. When the row count is an exact multiple of
                // 50000, the lists are empty and this is skipped.
                if (vetVvterminalid.Count > 0)
                {
                    lcSql = string.Empty;
                    lcSql += StringTable.GetString(285626);
                    lcSql += StringTable.GetString(285657);
                    lcSql = lcSql + StringTable.GetString(285730) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + StringTable.GetString(2174);
                    lcSql += StringTable.GetString(285785);
                    lcSql += StringTable.GetString(285872);
                    loCommand.CommandText = lcSql;
                    loCommand.CommandType = System.Data.CommandType.Text;
                    loCommand.BindByName = true;
                    loCommand.ArrayBindCount = System.Convert.ToInt32(vetVvterminalid.Count);
                    prm1.Value = vetVvterminalid.ToArray();
                    prm2.Value = vetnVvtraceno.ToArray();
                    prm3.Value = vetnVvamount.ToArray();
                    loCommand.Parameters.Clear();
                    Oracle.ManagedDataAccess.Client.OracleParameter ptr9 = loCommand.Parameters.Add(prm3);
                    Oracle.ManagedDataAccess.Client.OracleParameter ptr11 = loCommand.Parameters.Add(prm1);
                    Oracle.ManagedDataAccess.Client.OracleParameter ptr13 = loCommand.Parameters.Add(prm2);
                    int pnEffectedrow = loCommand.ExecuteNonQuery();
                }
                // Writes the second group's leftovers in the same way. An XML file with no rows
                // executes no statement, yet still commits and returns the empty table.
                if (vetVvterminalids.Count > 0)
                {
                    lcSql = string.Empty;
                    lcSql += StringTable.GetString(285959);
                    lcSql += StringTable.GetString(285657);
                    lcSql = lcSql + StringTable.GetString(285994) + EscapeSqlLiteral(loLdcommon.gcFirmnumber) + StringTable.GetString(2174);
                    lcSql += StringTable.GetString(286053);
                    lcSql += StringTable.GetString(286144);
                    loCommand.CommandText = lcSql;
                    loCommand.CommandType = System.Data.CommandType.Text;
                    loCommand.BindByName = true;
                    loCommand.ArrayBindCount = System.Convert.ToInt32(vetVvterminalids.Count);
                    prm1.Value = vetVvterminalids.ToArray();
                    prm2.Value = vetnVvtracenos.ToArray();
                    prm3.Value = vetnVvamounts.ToArray();
                    loCommand.Parameters.Clear();
                    Oracle.ManagedDataAccess.Client.OracleParameter ptr15 = loCommand.Parameters.Add(prm3);
                    Oracle.ManagedDataAccess.Client.OracleParameter ptr17 = loCommand.Parameters.Add(prm1);
                    Oracle.ManagedDataAccess.Client.OracleParameter ptr19 = loCommand.Parameters.Add(prm2);
                    loCommand.ExecuteNonQuery();
                }
                // The commit comes only after every batch has succeeded. A failure in any batch
                // goes to the catch, and the rollback undoes all batches written in this call.
                loTran.Commit();
                loTran?.Dispose();
                loTran = null;
                // Setting loCommand to null makes the Dispose call in the finally block do nothing
                // on this path.
                loCommand?.Parameters.Clear();
                loCommand?.Dispose();
                loCommand = null;
                prm1?.Dispose();
                prm2?.Dispose();
                prm3?.Dispose();
                prm1 = null;
                prm2 = null;
                prm3 = null;
                vetVvterminalid?.Clear();
                vetnVvtraceno?.Clear();
                vetnVvamount?.Clear();
                vetVvterminalids?.Clear();
                vetnVvtracenos?.Clear();
                vetnVvamounts?.Clear();
                vetVvterminalid = null;
                vetnVvtraceno = null;
                vetnVvamount = null;
                vetVvterminalids = null;
                vetnVvtracenos = null;
                vetnVvamounts = null;
                // The connection is closed here and then disposed in the finally block.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return dtLot;
            }
            catch (System.Exception loEx)
            {
                // Keeps the value 0 unless a line number can be parsed from the stack trace.
                int lnLine = 0;
                // The line number is taken from the stack trace text. It is read as the digits
                // starting 6 characters after the marker and stays 0 when the pattern is not
                // found or no digits stand there.
                if (System.Text.RegularExpressions.Regex.IsMatch(loEx.StackTrace, StringTable.GetString(109606)))
                {
                    // The pattern must match at an index greater than 0, so a match at the very
                    // start of the trace is ignored.
                    if (System.Text.RegularExpressions.Regex.Match(loEx.StackTrace, StringTable.GetString(109606)).Index > 0)
                    {
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(loEx.StackTrace.Substring(loEx.StackTrace.IndexOf(StringTable.GetString(109617), 0) + 6), "^[0-9]+").Value, out lnLine);
                    }
                }
                // The message joins the exception text, the name of this method obtained by
                // reflection, and the parsed line number.
                loLdcommon.gcErrormessage = StringTable.GetString(109630) + loEx.Message + System.Environment.NewLine + StringTable.GetString(109677) + System.Reflection.MethodBase.GetCurrentMethod().Name + StringTable.GetString(109696) + lnLine.ToString();
                // loTran is still null if the exception came before BeginTransaction. The rollback
                // runs before the close because it needs the open connection.
                if (loTran != null)
                {
                    loTran.Rollback();
                }
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // lcSql holds the text of the last statement that was built, or an empty string if
                // the failure came before any SQL was assembled.
                loLdcommon.WriteToErrorLog(StringTable.GetString(286235), loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSql);
                return null;
            }
            finally
            {
                // This runs even after the early returns, so gcConn must be non-null on entry, or
                // this block throws. A call made after an earlier one released the adapter finds
                // moDataadapter null.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loCommand?.Dispose();
                // After this, loLdcommon.gcConn is null, and any later use of it needs a new
                // connection object to be assigned first.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal. For
        /// example, a'b becomes a''b. A null value gives an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(object tvValue)
        {
            string lcValue = System.Convert.ToString(tvValue);
            return lcValue == null ? string.Empty : lcValue.Replace("'", "''");
        }
    }
}
namespace EmbeddedResources
{
    /// <summary>
    /// The static constructor installs both resolve handlers and loads the resource assembly whose
    /// name is the executing assembly's simple name plus '&amp;'.
    /// </summary>
    internal class EmbeddedAssemblyLoader
    {
        private static readonly System.Reflection.Assembly resourceAssembly;
        static EmbeddedAssemblyLoader()
        {
            // The handlers are registered before the Assembly.Load below, so that load can be
            // answered by OnAssemblyResolve from the embedded resource.
            System.AppDomain.CurrentDomain.ResourceResolve += new System.ResolveEventHandler(OnResourceResolve);
            System.AppDomain.CurrentDomain.AssemblyResolve += new System.ResolveEventHandler(OnAssemblyResolve);
            System.Reflection.Assembly loCurrent = System.Reflection.Assembly.GetExecutingAssembly();
            string lsPrefix = GetResourcePrefix(loCurrent);
            // During this load, resourceAssembly is still null, so resource lookups raised
            // meanwhile get null from OnResourceResolve.
            resourceAssembly = System.Reflection.Assembly.Load(lsPrefix);
        }
        public EmbeddedAssemblyLoader()
        {
        }
        /// <summary>
        /// The body is empty. Calling it only forces the static constructor to run, which happens
        /// on first use because the class declares one explicitly.
        /// </summary>
        internal static void EnsureInitialized()
        {
        }
        /// <summary>
        /// Answers only requests whose name starts with the prefix, and returns null for all others
        /// so normal resolution continues. The resource is read and decoded again on each matching
        /// request.
        /// </summary>
        private static System.Reflection.Assembly OnAssemblyResolve(object sender, System.ResolveEventArgs args)
        {
            System.Reflection.Assembly loCurrent = System.Reflection.Assembly.GetExecutingAssembly();
            string lsPrefix = GetResourcePrefix(loCurrent);
            switch (args.Name.StartsWith(lsPrefix))
            {
                case true:
                    {
                        System.IO.Stream loStream = loCurrent.GetManifestResourceStream(lsPrefix);
                        byte[] data = CompressedResourceReader.ReadResource(97L, loStream);
                        return System.Reflection.Assembly.Load(data);
                    }
                default:
                    return null;
            }
        }
        private static string GetResourcePrefix(System.Reflection.Assembly assembly)
        {
            string loName = assembly.FullName;
            int num = loName.IndexOf(',');
            if (num >= 0)
            {
                loName = loName.Substring(0, num);
            }
            return string.Concat(loName, '&');
        }
        /// <summary>
        /// Returns resourceAssembly only when one of its manifest resource names equals the
        /// requested name exactly. Otherwise it returns null, which is also the result while
        /// resourceAssembly is unset.
        /// </summary>
        private static System.Reflection.Assembly OnResourceResolve(object sender, System.ResolveEventArgs args)
        {
            if (resourceAssembly != null)
            {
                foreach (string name in resourceAssembly.GetManifestResourceNames())
                {
                    if (name == args.Name)
                    {
                        return resourceAssembly;
                    }
                }
                return null;
            }
            return resourceAssembly;
        }
    }
}
namespace EmbeddedResources
{
    /// <summary>
    /// stringData is decoded once, at type initialisation, and every GetString call indexes into it
    /// by byte offset.
    /// </summary>
    internal class StringTable
    {
        internal static readonly byte[] stringData;
        static StringTable()
        {
            if (stringData == null)
            {
                // The resource name is stored as Base64 of UTF-8 text and is decoded before the
                // lookup.
                string str = "dHJhbnBsdXNwb3Mk";
                byte[] chars = System.Convert.FromBase64String(str);
                str = System.Text.Encoding.UTF8.GetString(chars, 0, chars.Length);
                System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(str);
                stringData = CompressedResourceReader.ReadResource(97L, stream);
            }
        }
        public StringTable()
        {
        }
        /// <summary>
        /// offset is the byte position of a length prefix. The length that follows counts bytes of
        /// UTF-16 text. A clear top bit means a 1-byte prefix for lengths 0 to 127, a top-bit
        /// pattern of 10 means a 2-byte prefix with 14 bits of length, and 11 means a 4-byte prefix
        /// with 30 bits. An offset that does not point at a prefix start gives wrong text or throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal static string GetString(int offset)
        {
            int len = 0;
            if ((stringData[offset] & 128) == 0)
            {
                len = stringData[offset];
                offset++;
            }
            else if ((stringData[offset] & 64) == 0)
            {
                // Example: the bytes 0x81 0x04 give ((0x81 & 0x7F) << 8) | 0x04 = 256 + 4 = 260
                // bytes, which is 130 characters.
                len = (stringData[offset] & ~128) << 8;
                len |= stringData[offset + 1];
                offset += 2;
            }
            else
            {
                // ~192 clears the two marker bits, leaving 30 bits of length in the four bytes.
                len = (stringData[offset] & ~192) << 24;
                len |= stringData[offset + 1] << 16;
                len |= stringData[offset + 2] << 8;
                len |= stringData[offset + 3];
                offset += 4;
            }
            // A zero length returns an empty string without reading any text bytes.
            if (len < 1)
            {
                return string.Empty;
            }
            string result = System.Text.Encoding.Unicode.GetString(stringData, offset, len);
            // Interning makes repeated calls for the same offset return one shared string
            // instance.
            return string.Intern(result);
        }
    }
}
namespace EmbeddedResources
{
    /// <summary>
    /// Decodes resource streams through two static MemoryStream buffers that every call reuses,
    /// which is why the normal path holds a lock.
    /// </summary>
    internal class CompressedResourceReader
    {
        private static readonly object syncRoot;
        private static readonly int decryptCapacity;
        private static readonly int inflateCapacity;
        private static readonly System.IO.MemoryStream decryptBuffer;
        private static readonly System.IO.MemoryStream inflateBuffer;
        private static readonly byte unusedKey;
        static CompressedResourceReader()
        {
            decryptBuffer = null;
            inflateBuffer = null;
            // These sentinel values are compared in the capacity switches of DecodeResource.
            decryptCapacity = System.Int32.MaxValue;
            inflateCapacity = System.Int32.MinValue;
            decryptBuffer = new System.IO.MemoryStream(0);
            inflateBuffer = new System.IO.MemoryStream(0);
            syncRoot = new object();
        }
        public CompressedResourceReader()
        {
        }
        /// <summary>
        /// Returns the text of the full name before the first comma.
        /// </summary>
        private static string GetAssemblyName(System.Reflection.Assembly assembly)
        {
            string s = assembly.FullName;
            int length = s.IndexOf(',');
            if (length >= 0)
            {
                s = s.Substring(0, length);
            }
            return s;
        }
        /// <summary>
        /// Finds the token in either letter case and skips the 15 characters of the marker. A value
        /// starting with n or N returns null. Otherwise 16 hex digits are parsed, and the reversed
        /// BitConverter bytes put them in written order on a little-endian host, so
        /// "0011223344556677" gives the bytes 00 11 22 33 44 55 66 77. Any parse or range error is
        /// swallowed and returns null.
        /// </summary>
        private static byte[] GetPublicKeyToken(System.Reflection.Assembly assembly)
        {
            try
            {
                string name = assembly.FullName;
                int index = name.IndexOf("PublicKeyToken=");
                switch (index < 0)
                {
                    case true:
                        index = name.IndexOf("publickeytoken=");
                        break;
                    default:
                        break;
                }
                switch (index < 0)
                {
                    case true:
                        return null;
                    default:
                        break;
                }
                index += 15;
                switch (name[index])
                {
                    case 'n':
                    case 'N':
                        return null;
                    default:
                        break;
                }
                string s = name.Substring(index, 16);
                long hash = long.Parse(s, System.Globalization.NumberStyles.HexNumber);
                byte[] result = System.BitConverter.GetBytes(hash);
                System.Array.Reverse(result);
                return result;
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Holds the syncRoot lock for the whole decode, because decoding rewrites the shared
        /// static buffers. Enter and Exit in try/finally behave like a lock statement.
        /// </summary>
        internal static byte[] ReadResourceSynchronized(System.IO.Stream source)
        {
            byte[] loDecrypt;
            object loLock;
            System.Threading.Monitor.Enter(loLock = syncRoot);
            try
            {
                loDecrypt = DecodeResource(97L, source);
            }
            finally
            {
                System.Threading.Monitor.Exit(loLock);
            }
            return loDecrypt;
        }
        /// <summary>
        /// When a HostProtectionException is thrown, decoding runs again without the lock.
        /// </summary>
        internal static byte[] ReadResource(long seed, System.IO.Stream source)
        {
            try
            {
                return ReadResourceSynchronized(source);
            }
            catch (System.Security.HostProtectionException)
            {
                return DecodeResource(97L, source);
            }
        }
        /// <summary>
        /// The stream layout is 3 skipped bytes, then a flag byte that is inverted before testing.
        /// Bit 2 means DES decryption of the rest of the stream, and bit 8 means raw deflate
        /// decompression, applied after decryption. For example, a read byte of 0xF5 inverts to
        /// 0x0A in its low byte, so both steps run. At end of stream, ReadByte returns -1, which
        /// inverts to 0, so neither step runs.
        /// </summary>
        internal static byte[] DecodeResource(long seed, System.IO.Stream source)
        {
            byte[] loDecrypted;
            System.IO.Stream loOriginal = source;
            System.IO.MemoryStream loStreamOld = null;
            int i;
            for (i = 1; i < 4; ++i)
            {
                int b = source.ReadByte();
            }
            ushort loFlags = (ushort)source.ReadByte();
            loFlags = (ushort)~loFlags;
            switch (loFlags & 2)
            {
                case 0:
                    break;
                default:
                    {
                        var loDESAlg = new System.Security.Cryptography.DESCryptoServiceProvider();
                        byte[] iv = new byte[8];
                        // An 8-byte IV follows the flag byte. The 8 bytes read after it decide
                        // whether the key is used as read or taken from the assembly's public key
                        // token.
                        source.Read(iv, 0, 8);
                        loDESAlg.IV = iv;
                        byte[] key = new byte[8];
                        int liRead = source.Read(key, 0, 8);
                        bool allZeros = true;
                        foreach (byte b in key)
                        {
                            if (b != 0)
                            {
                                allZeros = false;
                                break;
                            }
                        }
                        switch (allZeros)
                        {
                            case true:
                                key = GetPublicKeyToken(System.Reflection.Assembly.GetExecutingAssembly());
                                break;
                            default:
                                break;
                        }
                        loDESAlg.Key = key;
                        switch (decryptBuffer)
                        {
                            case null:
                                {
                                    switch (decryptCapacity)
                                    {
                                        case System.Int32.MaxValue:
                                            decryptBuffer.Capacity = (int)source.Length;
                                            break;
                                        default:
                                            decryptBuffer.Capacity = decryptCapacity;
                                            break;
                                    }
                                    break;
                                }
                            default:
                                break;
                        }
                        // Emptying the buffer drops whatever an earlier call left in it.
                        decryptBuffer.SetLength(0L);
                        decryptBuffer.Position = 0L;
                        int loDecryptedCount;
                        byte[] loBuffer;
                        {
                            var loDESDecryptor = loDESAlg.CreateDecryptor();
                            int lnBlockSize = loDESDecryptor.InputBlockSize;
                            loDecryptedCount = loDESDecryptor.OutputBlockSize;
                            byte[] encryptedBuffer = new byte[loDESDecryptor.OutputBlockSize];
                            loBuffer = new byte[loDESDecryptor.InputBlockSize];
                            int lnOffset = (int)source.Position;
                            int lnBytesLeft;
                            // The loop decrypts full blocks while more than one block remains, and
                            // the last block goes to TransformFinalBlock, which removes the
                            // padding. For example, 40 ciphertext bytes with 8-byte blocks give
                            // four blocks in the loop and 8 bytes to the final call.
                            while ((lnOffset + lnBlockSize) < source.Length)
                            {
                                int lnReallyRead = source.Read(loBuffer, 0, lnBlockSize);
                                lnBytesLeft = loDESDecryptor.TransformBlock(loBuffer, 0, lnBlockSize, encryptedBuffer, 0);
                                decryptBuffer.Write(encryptedBuffer, 0, lnBytesLeft);
                                lnOffset += lnBlockSize;
                            }
                            int realRead = source.Read(loBuffer, 0, (int)(source.Length - lnOffset));
                            byte[] finalbytes = loDESDecryptor.TransformFinalBlock(loBuffer, 0, (int)(source.Length - lnOffset));
                            decryptBuffer.Write(finalbytes, 0, finalbytes.Length);
                            // The decrypted bytes become the input of the inflate step.
                            loOriginal = decryptBuffer;
                            loOriginal.Position = 0L;
                            loStreamOld = decryptBuffer;
                        }
                        break;
                    }
            }
            {
                // Inflation reads from loOriginal, which is the decrypted buffer when bit 2 was
                // set, and otherwise the source stream from its current position.
                switch (loFlags & 8)
                {
                    case 0:
                        break;
                    default:
                        {
                            switch (inflateBuffer)
                            {
                                case null:
                                    {
                                        switch (inflateCapacity)
                                        {
                                            case System.Int32.MinValue:
                                                inflateBuffer.Capacity = (int)loOriginal.Length * 2;
                                                break;
                                            default:
                                                inflateBuffer.Capacity = inflateCapacity;
                                                break;
                                        }
                                        break;
                                    }
                                default:
                                    break;
                            }
                            inflateBuffer.SetLength(0L);
                            inflateBuffer.Position = 0L;
                            var loComp = new System.IO.Compression.DeflateStream(loOriginal, System.IO.Compression.CompressionMode.Decompress);
                            const int BUFFERSIZE = 1000;
                            byte[] buffer = new byte[BUFFERSIZE];
                            int size;
                            // Data is read in 1000-byte chunks, and the loop ends after the first
                            // read that returns fewer than 1000 bytes.
                            do
                            {
                                size = loComp.Read(buffer, 0, BUFFERSIZE);
                                if (size > 0)
                                {
                                    inflateBuffer.Write(buffer, 0, size);
                                }
                            }
                            while (size >= BUFFERSIZE);
                            // loStreamOld always points at the buffer of the last step that ran.
                            loStreamOld = inflateBuffer;
                            break;
                        }
                }
                if (loStreamOld != null)
                {
                    // ToArray returns a copy, so the result stays intact when a later call reuses
                    // the shared buffer.
                    loDecrypted = loStreamOld.ToArray();
                }
                else
                {
                    // With neither step applied, the bytes left after the header are returned as
                    // they stand, using a single Read call.
                    loDecrypted = new byte[source.Length - source.Position];
                    int nRead = source.Read(loDecrypted, 0, loDecrypted.Length);
                }
            }
            return loDecrypted;
        }
    }
}
