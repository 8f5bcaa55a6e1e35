using System.Data;
using System.Data.SqlClient;
using Xunit;

// Runs against the SQL Server stand-in that example/start starts with the schema and the sample data
public class SQL_AccessTests
{
	SQL_Access SQLAccess = new SQL_Access();

	public SQL_AccessTests()
	{
		// The connection string is static, so every SQL_Access sees it; xUnit builds a new test
		// object for each test, so it is set again before every one.
		SQL_Access.strSQLConnectionString = "Data Source=127.0.0.1,1433;User ID=sa;Password=stand-in;Encrypt=false";
	}

	[Fact]
	public void buildBlankRows_pads_and_puts_search_row_first()
	{
		DataTable dt = new DataTable();
		dt.Columns.Add("name");
		dt.Rows.Add("a");
		// One data row, a count of 3 and true give four rows, a blank row first and the data row
		// next; called again on those four rows with 2 and false, it adds none.
		DataTable dtResult = SQLAccess.buildBlankRows(dt, 3, true);
		Assert.Equal(4, dtResult.Rows.Count);
		Assert.True(dtResult.Rows[0].IsNull(0));
		Assert.Equal("a", dtResult.Rows[1][0]);
		Assert.Equal(4, SQLAccess.buildBlankRows(dtResult, 2, false).Rows.Count);
	}

	[Fact]
	public void getDatatable_reads_rows_and_an_empty_table_when_the_query_fails()
	{
		using (SqlConnection SQLCon = SQLAccess.getConnection())
		{
			DataTable dt = SQLAccess.getDatatable("SELECT ID, caption, show_expanded FROM tree_levels WHERE grp_ID = 1 ORDER BY ID", SQLCon);
			Assert.Equal(4, dt.Rows.Count);
			Assert.Equal(new object[] { 1, "Departments", true }, dt.Rows[0].ItemArray);
			DataTable dtAlt = SQLAccess.getDatatable_Alt("SELECT ID, caption FROM tree_levels WHERE grp_ID = 1 ORDER BY ID", SQLCon);
			// The Alt reader turns the same four levels into eight rows, with null IDs at indexes
			// 1 and 5 and "Employees" at index 2.
			Assert.Equal(8, dtAlt.Rows.Count);
			Assert.Equal("Employees", dtAlt.Rows[2]["caption"]);
			Assert.True(dtAlt.Rows[1].IsNull("ID") && dtAlt.Rows[5].IsNull("ID"));
			// A query on a missing table gives an empty table instead of throwing.
			Assert.Equal(0, SQLAccess.getDatatable("SELECT ID FROM no_such_table", SQLCon).Rows.Count);
		}
	}

	[Fact]
	public void getSingleValue_returns_the_first_value()
	{
		Assert.Equal("6", SQLAccess.getSingleValue("SELECT COUNT(*) FROM tree_Fields WHERE ID = 1"));
		using (SqlConnection SQLCon = SQLAccess.getConnection())
		{
			// SqlClient refuses commands on a connection with a pending local transaction unless
			// they carry it, hence the _Tran variant.
			SqlTransaction SQLTran = SQLCon.BeginTransaction();
			Assert.Equal("Offices", SQLAccess.getSingleValue_Tran("SELECT caption FROM tree_levels WHERE ID = 3", SQLCon, SQLTran));
			SQLTran.Commit();
		}
	}

	[Fact]
	public void executeQuery_runs_statements_and_transactions_commit_or_roll_back()
	{
		// Dropping first lets the test run again on the same server and still start from the
		// single row 1.
		SQLAccess.executeQuery("DROP TABLE IF EXISTS access_test; CREATE TABLE access_test (ID int); INSERT INTO access_test VALUES (1)");
		using (SqlConnection SQLCon = SQLAccess.getConnection())
		{
			SqlTransaction SQLTran = SQLCon.BeginTransaction();
			SQLAccess.executeQuery_Trans("INSERT INTO access_test VALUES (2)", SQLCon, SQLTran);
			SQLTran.Commit();
			SQLTran = SQLCon.BeginTransaction();
			SQLAccess.executeQuery_Trans("INSERT INTO access_test VALUES (3)", SQLCon, SQLTran);
			// Inside the open transaction the sum is 1 + 2 + 3 = 6; after the rollback only 1 + 2
			// = 3 stays.
			Assert.Equal(6, SQLAccess.executeQuery_Trans_Return("SELECT SUM(ID) FROM access_test", SQLCon, SQLTran));
			SQLTran.Rollback();
		}
		Assert.Equal("3", SQLAccess.getSingleValue("SELECT SUM(ID) FROM access_test"));
	}

	[Fact]
	public void getExistance_tells_whether_the_query_has_rows()
	{
		Assert.True(SQLAccess.getExistance("SELECT ID FROM tree_levels WHERE parent_ID = 1"));
		Assert.False(SQLAccess.getExistance("SELECT ID FROM tree_levels WHERE parent_ID = 4"));
	}
}
