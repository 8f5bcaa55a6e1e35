// Stand-in for Microsoft SQL Server, which can't be had on these machines.
// It listens on 127.0.0.1, speaks the part of TDS 7.4 that System.Data.SqlClient uses here
// (prelogin without encryption, login, SQL batches, begin/commit/rollback requests)
// and hands every batch to SQLite in a fresh database file.
// Start: dotnet run --project stubs -- PORT [file.sql ...]   (the .sql files run first)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

/// <summary>
/// Resets the SQLite file and runs the scripts given, then gives each accepted connection its own
/// thread and SQLite connection, in which serve reads each message, builds the reply tokens in
/// memory and sends them back as packets.
/// </summary>
class SqlServerStub
{
	static string strDatabase;

	static void Main(string[] args)
	{
		string strFile = Path.Combine(Path.GetTempPath(), "sqlstub_" + args[0] + ".db");
		foreach (string strSuffix in new string[] { "", "-wal", "-shm" }) File.Delete(strFile + strSuffix);
		strDatabase = "Data Source=" + strFile;
		using (SqliteConnection objConn = new SqliteConnection(strDatabase))
		{
			objConn.Open();
			new SqliteCommand("PRAGMA journal_mode=WAL", objConn).ExecuteNonQuery();
			for (int intFile = 1; intFile < args.Length; intFile++)
				new SqliteCommand(removeNPrefix(File.ReadAllText(args[intFile])), objConn).ExecuteNonQuery();
		}
		TcpListener objListener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
		objListener.Start();
		Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + args[0]);
		while (true)
		{
			TcpClient objClient = objListener.AcceptTcpClient();
			new Thread(() => serve(objClient)).Start();
		}
	}

	// SQL Server's N'...' literals are plain '...' literals to SQLite
	static string removeNPrefix(string strSQL)
	{
		return Regex.Replace(strSQL, @"(\bN)?('[^']*')", "$2", RegexOptions.IgnoreCase);
	}

	static void serve(TcpClient objClient)
	{
		using (objClient)
		using (SqliteConnection objConn = new SqliteConnection(strDatabase))
		{
			objConn.Open();
			NetworkStream objStream = objClient.GetStream();
			byte[] bytMessage;
			byte bytType;
			try
			{
				while ((bytMessage = readMessage(objStream, out bytType)) != null)
				{
					MemoryStream objResponse = new MemoryStream();
					BinaryWriter w = new BinaryWriter(objResponse);
					if (bytType == 0x12) writePrelogin(w);
					// The login message is never read, so any user name and password are accepted,
					// unlike SQL Server, which checks them and refuses a failed login.
					if (bytType == 0x10) writeLogin(w);
					if (bytType == 0x01 || bytType == 0x0E)
					{
						// both start with ALL_HEADERS, whose first 4 bytes give its length
						int intHeaders = BitConverter.ToInt32(bytMessage, 0);
						if (bytType == 0x01) runBatch(w, objConn, Encoding.Unicode.GetString(bytMessage, intHeaders, bytMessage.Length - intHeaders));
						else runTransaction(w, objConn, BitConverter.ToUInt16(bytMessage, intHeaders));
					}
					// Any other message type, such as an RPC request or an attention, gets a reply
					// with no tokens here, unlike SQL Server, which runs the call or cancels the
					// batch.
					writeMessage(objStream, objResponse.ToArray());
				}
			}
			catch (IOException)
			{
			}
		}
	}

	// A message is one or more packets: an 8-byte header (type, status, big-endian length, ...) and data, the last with status bit 1
	static byte[] readMessage(Stream objStream, out byte bytType)
	{
		MemoryStream objMessage = new MemoryStream();
		byte[] bytHeader = new byte[8];
		do
		{
			if (!readFully(objStream, bytHeader)) { bytType = 0; return null; }
			byte[] bytData = new byte[(bytHeader[2] << 8 | bytHeader[3]) - 8];
			if (!readFully(objStream, bytData)) { bytType = 0; return null; }
			objMessage.Write(bytData, 0, bytData.Length);
		}
		while ((bytHeader[1] & 1) == 0);
		bytType = bytHeader[0];
		return objMessage.ToArray();
	}

	static bool readFully(Stream objStream, byte[] bytBuffer)
	{
		for (int intRead = 0, intCount; intRead < bytBuffer.Length; intRead += intCount)
			if ((intCount = objStream.Read(bytBuffer, intRead, bytBuffer.Length - intRead)) == 0) return false;
		return true;
	}

	static void writeMessage(Stream objStream, byte[] bytData)
	{
		int intOffset = 0;
		int intPacket = 1;
		do
		{
			int intLength = Math.Min(4088, bytData.Length - intOffset);
			bool blnLast = intOffset + intLength == bytData.Length;
			objStream.Write(new byte[] { 0x04, (byte)(blnLast ? 1 : 0), (byte)((intLength + 8) >> 8), (byte)(intLength + 8), 0, 0, (byte)intPacket++, 0 }, 0, 8);
			objStream.Write(bytData, intOffset, intLength);
			intOffset += intLength;
		}
		while (intOffset < bytData.Length);
	}

	// Options VERSION, ENCRYPTION (2: not supported), INSTOPT, MARS (off): token, big-endian offset and length; then their data
	static void writePrelogin(BinaryWriter w)
	{
		w.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2, 0, 0 });
	}

	static void writeLogin(BinaryWriter w)
	{
		MemoryStream objAck = new MemoryStream();
		BinaryWriter a = new BinaryWriter(objAck);
		a.Write(new byte[] { 1, 0x74, 0, 0, 4 });
		a.Write(bVarchar("SQL Server stand-in"));
		a.Write(new byte[] { 16, 0, 0, 0 });
		writeToken(w, 0xAD, objAck.ToArray());
		writeEnvChange(w, 4, bVarchar("4096"), bVarchar("4096"));
		writeDone(w, 0, 0);
	}

	static void runTransaction(BinaryWriter w, SqliteConnection objConn, int intRequest)
	{
		// 5 begin, 7 commit, 8 rollback; ENVCHANGE 8, 9, 10 hands the transaction's descriptor on
		string strSQL = intRequest == 5 ? "BEGIN" : intRequest == 7 ? "COMMIT" : "ROLLBACK";
		try
		{
			new SqliteCommand(strSQL, objConn).ExecuteNonQuery();
			// Every transaction gets this same descriptor, whereas SQL Server hands out a distinct
			// one for each transaction.
			byte[] bytDescriptor = { 8, 1, 0, 0, 0, 0, 0, 0, 0 };
			if (intRequest == 5) writeEnvChange(w, 8, bytDescriptor, new byte[] { 0 });
			else writeEnvChange(w, (byte)(intRequest + 2), new byte[] { 0 }, bytDescriptor);
			writeDone(w, 0, 0);
		}
		catch (SqliteException ex)
		{
			writeError(w, ex.Message);
		}
	}

	static void runBatch(BinaryWriter w, SqliteConnection objConn, string strSQL)
	{
		try
		{
			using (SqliteDataReader dr = new SqliteCommand(removeNPrefix(strSQL), objConn).ExecuteReader())
			{
				do
				{
					if (dr.FieldCount == 0) continue;
					string[] strTypes = new string[dr.FieldCount];
					for (int intCol = 0; intCol < dr.FieldCount; intCol++) strTypes[intCol] = dr.GetDataTypeName(intCol).ToLower();
					List<object[]> rows = new List<object[]>();
					while (dr.Read())
					{
						object[] values = new object[dr.FieldCount];
						dr.GetValues(values);
						rows.Add(values);
					}
					writeResult(w, dr, strTypes, rows);
				}
				while (dr.NextResult());
				writeDone(w, 0x10, Math.Max(dr.RecordsAffected, 0));
			}
		}
		catch (SqliteException ex)
		{
			writeError(w, ex.Message);
		}
	}

	// TDS type of a column: from its declared type, else from its first value; integers are Int32 as on SQL Server
	static byte columnType(string strDeclared, List<object[]> rows, int intCol)
	{
		if (strDeclared == "bit") return 0x68;
		if (strDeclared.Contains("int")) return 0x26;
		if (strDeclared.Contains("float") || strDeclared == "real") return 0x6D;
		if (strDeclared.Contains("char") || strDeclared.Contains("text")) return 0xE7;
		foreach (object[] values in rows)
		{
			if (values[intCol] is long) return 0x26;
			if (values[intCol] is double) return 0x6D;
			if (!(values[intCol] is DBNull)) break;
		}
		return 0xE7;
	}

	static void writeResult(BinaryWriter w, SqliteDataReader dr, string[] strTypes, List<object[]> rows)
	{
		byte[] bytTypes = new byte[dr.FieldCount];
		w.Write((byte)0x81);
		w.Write((ushort)dr.FieldCount);
		for (int intCol = 0; intCol < dr.FieldCount; intCol++)
		{
			bytTypes[intCol] = columnType(strTypes[intCol], rows, intCol);
			w.Write(0);
			w.Write((ushort)1);
			w.Write(bytTypes[intCol]);
			if (bytTypes[intCol] == 0xE7) w.Write(new byte[] { 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });
			else w.Write((byte)(bytTypes[intCol] == 0x68 ? 1 : strTypes[intCol] == "bigint" ? 8 : bytTypes[intCol] == 0x6D ? 8 : 4));
			string strName = dr.GetName(intCol);
			w.Write(bVarchar(strName.Substring(0, Math.Min(strName.Length, 128))));
		}
		foreach (object[] values in rows)
		{
			w.Write((byte)0xD1);
			for (int intCol = 0; intCol < values.Length; intCol++)
			{
				object value = values[intCol];
				if (bytTypes[intCol] == 0xE7)
				{
					if (value is DBNull) { w.Write((ushort)0xFFFF); continue; }
					byte[] bytText = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
					w.Write((ushort)bytText.Length);
					w.Write(bytText);
				}
				else if (value is DBNull) w.Write((byte)0);
				else if (bytTypes[intCol] == 0x68) w.Write(new byte[] { 1, (byte)(Convert.ToInt64(value) != 0 ? 1 : 0) });
				else if (bytTypes[intCol] == 0x6D) { w.Write((byte)8); w.Write(Convert.ToDouble(value)); }
				else if (strTypes[intCol] == "bigint") { w.Write((byte)8); w.Write(Convert.ToInt64(value)); }
				else { w.Write((byte)4); w.Write(Convert.ToInt32(value)); }
			}
		}
		writeDone(w, 0x11, rows.Count);
	}

	static void writeError(BinaryWriter w, string strMessage)
	{
		MemoryStream objError = new MemoryStream();
		BinaryWriter e = new BinaryWriter(objError);
		// Every error goes out as number 50000, state 1 and class 16, whereas SQL Server sends the
		// number, state and class of the actual error.
		e.Write(50000);
		e.Write(new byte[] { 1, 16 });
		e.Write((ushort)strMessage.Length);
		e.Write(Encoding.Unicode.GetBytes(strMessage));
		e.Write(bVarchar("stand-in"));
		e.Write((byte)0);
		e.Write(1);
		writeToken(w, 0xAA, objError.ToArray());
		writeDone(w, 0x02, 0);
	}

	static void writeEnvChange(BinaryWriter w, byte bytType, byte[] bytNew, byte[] bytOld)
	{
		byte[] bytBody = new byte[1 + bytNew.Length + bytOld.Length];
		bytBody[0] = bytType;
		bytNew.CopyTo(bytBody, 1);
		bytOld.CopyTo(bytBody, 1 + bytNew.Length);
		writeToken(w, 0xE3, bytBody);
	}

	static void writeToken(BinaryWriter w, byte bytToken, byte[] bytBody)
	{
		w.Write(bytToken);
		w.Write((ushort)bytBody.Length);
		w.Write(bytBody);
	}

	// DONE: status (1 more, 2 error, 0x10 count), current command, row count
	static void writeDone(BinaryWriter w, ushort intStatus, long lngRows)
	{
		w.Write((byte)0xFD);
		w.Write(intStatus);
		w.Write((ushort)0);
		w.Write(lngRows);
	}

	static byte[] bVarchar(string strText)
	{
		byte[] bytText = Encoding.Unicode.GetBytes(strText);
		byte[] bytResult = new byte[bytText.Length + 1];
		bytResult[0] = (byte)strText.Length;
		bytText.CopyTo(bytResult, 1);
		return bytResult;
	}
}
