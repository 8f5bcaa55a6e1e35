/*
 * Wraps ADO.NET calls that run SQL text against the database named by the static connection
 * string, which every instance shares and which must be set before the first call. Methods that
 * take no connection open their own through getConnection and always close and dispose it in a
 * finally block. Methods that take a connection and transaction use the caller's open connection
 * and leave closing and commit or rollback to the caller. The DataTable helpers load query results
 * and pad them with blank rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;


public class SQL_Access
{

	/// <summary>
	/// Shared by every SQL_Access instance in the process; getConnection reads it on each call.
	/// </summary>
	public static string strSQLConnectionString;

	//Establishes Connection

	public SqlConnection getConnection()
	{

		// Every call returns a new connection that is already open, and the caller owns it and
		// must close it.
		SqlConnection objConn = new SqlConnection(strSQLConnectionString);
		objConn.Open();

		return objConn;
	}
	//Returns a data table . This should be reserved for SELECT queries which return a good amount of data



	public DataTable getDatatable(string Query, SqlConnection SQLCon)
	{
		// Any exception from the adapter is caught and dt is returned, so a failed query looks
		// like an empty or partly filled table.
		DataTable dt = new DataTable();
		try
		{
			SqlDataAdapter da = new SqlDataAdapter(Query, SQLCon);
			da.Fill(dt);
			return dt;
		}
		catch
		{
			return dt;
		}

	}


	/// <summary>
	/// Returns each result row followed by one blank row, which gives 2n rows for n results, with
	/// data at even indexes and blanks at odd ones.
	/// </summary>
	public DataTable getDatatable_Alt(string Query, SqlConnection SQLCon)
	{
		DataTable dt = new DataTable();
		try
		{
			SqlDataAdapter da = new SqlDataAdapter(Query, SQLCon);
			da.Fill(dt);
			int numRows = 1;
			// nr is read once before the loop, so the inserted blanks do not extend it. Trace with
			// rows A,B,C: insert at 1 gives A,_,B,C; insert at 3 gives A,_,B,_,C; insert at 5
			// gives A,_,B,_,C,_.
			for (int i = 0, nr = dt.Rows.Count; i < nr; i++)
			{
				dt.Rows.InsertAt(dt.NewRow(), i + numRows);
				numRows++;
			}
			return dt;
		}
		catch
		{
			return dt;
		}

	}

	//Typically in a page load event, we would like to get one value for a query , which usually would be COUNT. 
	//This method can be used instead of using a SQL adapter

	public string getSingleValue(string Query)
	{
		// Starts as an unopened connection so the finally block can read State and Dispose even
		// when getConnection throws.
		SqlConnection SQLCon = new SqlConnection();
		try
		{
			string strVal = "";
			SQLCon = getConnection();
			SqlCommand SQLCmd = new SqlCommand(Query, SQLCon);
			SqlDataReader SQLDR = SQLCmd.ExecuteReader();
			if (SQLDR.HasRows)
			{
				SQLDR.Read();
				// Only the first column of the first row is read, and it comes back as text. The
				// result stays "" when the query returns no rows.
				strVal = SQLDR.GetValue(0).ToString();

			}
			if (!SQLDR.IsClosed) SQLDR.Close();
			return strVal;
		}
		finally
		{
			if (SQLCon.State == ConnectionState.Open) SQLCon.Close();
			SQLCon.Dispose();
		}

	}

	//Typically in a page load event, we would like to get one value for a query , which usually would be COUNT. 
	//This method can be used instead of using a SQL adapter

	public string getSingleValue_Tran(string Query, SqlConnection SQLCon, SqlTransaction SQLTran)
	{
		// Runs on the caller's connection and transaction and leaves both open. The result is ""
		// when there are no rows.
		string strVal = "";
		SqlCommand SQLCmd = new SqlCommand(Query, SQLCon, SQLTran);
		SqlDataReader SQLDR = SQLCmd.ExecuteReader();
		if (SQLDR.HasRows)
		{
			SQLDR.Read();
			strVal = SQLDR.GetValue(0).ToString();

		}
		if (!SQLDR.IsClosed) SQLDR.Close();
		return strVal;
	}



	//Executes a Query. Typically used in Insert/Update/Delete

	public void executeQuery(string Query)
	{
		SqlConnection SQLCon = new SqlConnection();
		try
		{
			SQLCon = getConnection();
			SqlCommand SQLCmd = new SqlCommand(Query, SQLCon);
			SQLCmd.ExecuteNonQuery();
		}
		finally
		{
			if (SQLCon.State == ConnectionState.Open) SQLCon.Close();
			SQLCon.Dispose();
		}
	}

	/// <summary>
	/// Runs on the caller's transaction, and the caller must commit or roll back.
	/// </summary>
	public void executeQuery_Trans(string Query, SqlConnection SQLCon, SqlTransaction SQLTran)
	{

		SqlCommand SQLCmd = new SqlCommand(Query, SQLCon, SQLTran);
		SQLCmd.ExecuteNonQuery();

	}

	public int executeQuery_Trans_Return(string Query, SqlConnection SQLCon, SqlTransaction SQLTran)
	{
		int iRetInt = 0;
		SqlCommand SQLCmd = new SqlCommand(Query, SQLCon, SQLTran);
		SqlDataReader SQLDR = SQLCmd.ExecuteReader();
		try
		{
			if (SQLDR.HasRows)
			{
				SQLDR.Read();
				// The first column must hold a boxed int, since the cast throws for any other type
				// and for DBNull. With no rows the result is 0.
				iRetInt = (int)SQLDR.GetValue(0);
			}
		}
		finally
		{
			if (!SQLDR.IsClosed) SQLDR.Close();
		}
		return iRetInt;
	}

	//Useful for finding whether a query returns any rows ( ie: INSERT/UPDATE after a few validations) 

	public bool getExistance(string Query)
	{
		SqlConnection SQLCon = new SqlConnection();
		try
		{
			bool boolRow = false;
			SQLCon = getConnection();
			SqlCommand SQLCmd = new SqlCommand(Query, SQLCon);
			SqlDataReader SQLDR = SQLCmd.ExecuteReader();
			// True when the query returns at least one row; the rows themselves are not read.
			if (SQLDR.HasRows) boolRow = true;
			if (!SQLDR.IsClosed) SQLDR.Close();
			return boolRow;
		}
		finally
		{
			if (SQLCon.State == ConnectionState.Open) SQLCon.Close();
			SQLCon.Dispose();
		}
	}

	/* To add blank rows at first or last in a datatable */

	public DataTable buildBlankRows(DataTable dtFrom, int numRows, bool blnSearch)
	{
		// Pads with blank rows at the end up to numRows; a table that already has numRows or more
		// is left as it is.
		if ((dtFrom.Rows.Count < numRows))
		{
			long rowCnt = (numRows - dtFrom.Rows.Count);
			for (int intCounter = 0; intCounter < rowCnt; intCounter++)
			{
				DataRow dr = dtFrom.NewRow();
				dtFrom.Rows.Add(dr);
				dtFrom.AcceptChanges();
			}
		}

		if (blnSearch)
		{
			// The top blank row is added after padding, so 3 rows with numRows 5 and blnSearch
			// true end with 6 rows.
			DataRow dr = dtFrom.NewRow();
			dtFrom.Rows.InsertAt(dr, 0);
			dtFrom.AcceptChanges();
		}


		return dtFrom;
	}
}
