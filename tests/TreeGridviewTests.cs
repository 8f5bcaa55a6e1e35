/*
 * Checks the HTML of the tree-grid example page. The North page is fetched once into a static
 * field that most tests share; they assert exact markup fragments and the order in which they
 * appear. One test fetches the page with no region, and another calls the private setTreeData
 * through reflection.
 */
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// Reads the example page that example/start serves through nginx and mono-fastcgi-server4
public class TreeGridviewTests
{
	/// <summary>
	/// The static initializer runs once, on first use of the class, so all tests that read this
	/// field share one request; if the page can't be fetched, every one of them fails.
	/// </summary>
	static string strNorthPage = getPage("?region=North");

	static string getPage(string strQuery)
	{
		WebClient objClient = new WebClient();
		objClient.Encoding = Encoding.UTF8;
		return objClient.DownloadString("http://127.0.0.1:8080/Default.aspx" + strQuery);
	}

	/// <summary>
	/// Compares each part only with the one before it, by first occurrence: parts "a", "b", "c"
	/// pass when "a" is found before "b" and "b" before "c".
	/// </summary>
	static void assertOrder(string strPage, params string[] strParts)
	{
		for (int intCounter = 1; intCounter < strParts.Length; intCounter++)
			Assert.True(strPage.IndexOf(strParts[intCounter - 1]) < strPage.IndexOf(strParts[intCounter]), strParts[intCounter - 1] + " before " + strParts[intCounter]);
	}

	[Fact]
	public void top_levels_render_with_header_aliases_and_the_request_condition()
	{
		Assert.Contains("<span>Departments</span>", strNorthPage);
		Assert.Contains(">Department</th>", strNorthPage);
		Assert.Contains(">Sales</td>", strNorthPage);
		Assert.Contains(">North</td>", strNorthPage);
		// "Support" must be absent from the whole page, not only from the cells.
		Assert.DoesNotContain("Support", strNorthPage);
	}

	[Fact]
	public void child_levels_render_under_their_parent_rows()
	{
		// Each child level's rows have to come after the row of their parent and before the next
		// parent's rows.
		assertOrder(strNorthPage, ">Archive<", ">Research<", "<tr id=\"treeGV_1_3_1\">", ">Carol<", ">Statistics<", ">Sales<", "<tr id=\"treeGV_1_5_4\">", ">Bob<", ">Forecasting<", ">Ann O&#39;Neil<", ">Negotiation<");
		Assert.Contains("<img class=\"expand\" onclick=\"click_expand(this, &#39;treeGV_1_3_1&#39;, &#39;/&#39;);\" src=\"/images/minusEx.gif\"", strNorthPage);
		// No id with the prefix treeGV_1_1_ may occur.
		Assert.DoesNotContain("treeGV_1_1_", strNorthPage);
		Assert.DoesNotContain(">Dan<", strNorthPage);
		// Every id beginning with IMAGE, BASE_TABLE or treeGV_ must occur only once on the page.
		string[] strIDs = Regex.Matches(strNorthPage, "id=\"(IMAGE|BASE_TABLE|treeGV_)[^\"]*\"").Cast<Match>().Select(objMatch => objMatch.Value).ToArray();
		Assert.Equal(strIDs.Length, strIDs.Distinct().Count());
	}

	[Fact]
	public void columns_and_levels_take_their_presentation()
	{
		// A hidden column is still rendered, with display: none in its style.
		Assert.Contains("<td align=\"Right\" style=\"white-space:nowrap;display: none; width: 40px; \">3</td>", strNorthPage);
		Assert.Contains("<td align=\"Center\" style=\"white-space:nowrap;width: 10em; \">Aomori</td>", strNorthPage);
		Assert.Contains("<table class=\"grid\" cellspacing=\"0\" cellpadding=\"0\" rules=\"all\" border=\"1\" id=\"gv_Items_1\" style=\"background-color:White;color:Navy;font-size:9pt;", strNorthPage);
		Assert.Contains("<tr class=\"gridHead\" style=\"background-color:SteelBlue;color:White;\">", strNorthPage);
		Assert.Contains("<td class=\"caption\" style=\"background-color:Beige;color:DarkRed;font-size:12pt;\"><span>Departments</span>", strNorthPage);
		Assert.Contains("<a href = 'javascript: showTreeDetails(\"0_3\", \"/\");'><img id=\"IMAGE0_3\" src=\"/images/arrowright.gif\"", strNorthPage);
		Assert.Contains("<tr id=\"BASE_TABLE0_3\" style=\"display: none\">", strNorthPage);
	}

	[Fact]
	public void action_columns_open_their_url_with_the_parameters()
	{
		Assert.Contains("type=\"button\" onclick=\"clickme(&#39;details.aspx?DeptID=3&#39;);\" value=\"Details\"", strNorthPage);
		Assert.Contains("<a href=\"details.aspx?mode=view&amp;DeptID=3\">Open</a>", strNorthPage);
		Assert.Contains("<input src=\"/images/arrowright.gif\"", strNorthPage);
		Assert.Contains("type=\"image\" onclick=\"clickme(&#39;employee.aspx?Employee=Carol&#39;);\"", strNorthPage);
	}

	[Fact]
	public void a_level_with_its_own_query_takes_its_own_fields()
	{
		// The third level's grid shows its own Branch header, followed by its row Head office.
		assertOrder(strNorthPage, "id=\"gv_Items_3\"", "<td align=\"Left\" style=\"white-space:nowrap;width: 120px; \">Branch</td>", ">Head office<");
	}

	[Fact]
	public void a_missing_condition_value_renders_no_rows()
	{
		// Without a region the Sales row is gone, but the row from the level with its own query
		// still renders.
		string strPage = getPage("");
		Assert.DoesNotContain(">Sales<", strPage);
		Assert.Contains(">Head office<", strPage);
	}

	[Fact]
	public void a_malformed_connection_string_throws_nothing()
	{
		treeGridview.treeGridview objTree = new treeGridview.treeGridview();
		objTree.connectionString = "Data Source";
		// Invoke wraps an exception from the method in a TargetInvocationException, so a null
		// result means setTreeData threw nothing; if GetMethod found no such method, the lambda
		// would throw and the test would fail.
		Assert.Null(Record.Exception(() => typeof(treeGridview.treeGridview).GetMethod("setTreeData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(objTree, null)));
	}
}
