/*
 * Renders a nested tree of GridViews whose levels and columns are read from the tree_levels and
 * tree_Fields tables for one group ID. On Load it registers the client scripts, opens one
 * connection and calls fetchLevels for parent 0 into panel P1. For each level, fetchLevels has
 * fetchFields and createQuery build a SELECT, and createQuery writes shared fields that
 * fetchLevels and createGridView read right away. Each grid binds to data rows with blank rows
 * between them. GV1_RowDataBound turns each blank row into a container and calls fetchLevels again
 * with the level's ID, so binding recurses. RenderContents outputs only P1.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Data;
using System.Collections;
using Color = System.Drawing.Color;

namespace treeGridview
{
	/// <summary>
	/// Holds per-column settings for one grid, so they survive later recursive calls that overwrite
	/// the control's shared fields. Array element k describes grid column k+1, because column 0 is
	/// the blank leading column.
	/// </summary>
	class GridViewEx : GridView
	{
		public string[] VisibleItems { get; set; }
		public string[] WidthItems { get; set; }
		public string[] AlignItems { get; set; }
		public string[] PopupURL_Items { get; set; }
		public string[] ParamItems { get; set; }
		public int RowCount { get; set; }
		public bool showChild { get; set; }
	}

	[ToolboxData("<{0}:treeGridview runat=server></{0}:treeGridview>")]
	[DefaultProperty("Text")]
	public class treeGridview : WebControl
	{
		/// <summary>
		/// Query template; fetchLevels replaces GGG with groupID and PPP with the parent level ID.
		/// </summary>
		[Bindable(true)]
		[Category("Appearance")]
		[DefaultValue("")]
		[Localizable(true)]
		string strMainQuery = "SELECT * FROM tree_levels WHERE grp_ID = GGG AND parent_ID = PPP";
		/// <summary>
		/// fetchFields replaces GGG with groupID and III with the level ID.
		/// </summary>
		string strFieldQuery = "SELECT * FROM tree_Fields WHERE grp_ID = GGG AND [ID] = III ORDER BY order_By";

		/// <summary>
		/// Root container that receives the top-level table and is the only thing rendered.
		/// </summary>
		Panel P1 = new Panel();
		string strServerPath = "";
		private int int_groupID = new int();

		/// <summary>
		/// createQuery rebuilds these four fields for each level, and fetchLevels and
		/// createGridView read them before the next level's createQuery runs.
		/// </summary>
		string strSortSet = "";
		string strProperties = "";
		string strAddressProperties = "";
		SqlConnection SQLCon = new SqlConnection();
		SQL_Access SQLAccess;
		string strCondition = "";
		/// <summary>
		/// Set from the current level row just before createGridView copies it into the grid.
		/// </summary>
		bool blnShow = false;
		/// <summary>
		/// Incremented for each table built, including nested ones, so each table gets a distinct
		/// number for element ids.
		/// </summary>
		int intTableCount = 0;
		int intChildRowCount = 0;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Building happens at Load on every request, so the control tree is recreated each
			// time.
			this.Load += new EventHandler(treeGridview_Load);

		}


		private void treeGridview_Load(object sender, EventArgs e)
		{
			// Application root URL, used as the prefix for image paths and passed to the client
			// functions.
			strServerPath = this.Parent.Page.ResolveUrl("~");
			// click_expand shows or hides a child row and swaps the plus and minus images.
			// showTreeDetails does the same for a grid row and arrow image, using ids that
			// fetchLevels builds as "BASE_TABLE" and "IMAGE" plus table_row.
			string strClientScript = @"function click_expand(img1, row_id, pth){var det_row = document.getElementById(row_id);"
				+ "if(det_row.style.display==''){det_row.style.display = 'none';img1.src = pth + 'images/plusEx.gif';}else{det_row.style.display = '';img1.src = pth + 'images/minusEx.gif';}}";
			strClientScript += @" function showTreeDetails(cmID, pth){var det_row = document.getElementById('BASE_TABLE'+cmID);var img1 = document.getElementById('IMAGE'+cmID);" +
				"if(det_row.style.display==''){det_row.style.display = 'none';img1.src = pth + 'images/arrowright.gif';}else{det_row.style.display = '';img1.src = pth + 'images/arrowdown.gif';}}";
			string strCoreCSS = @"<style>body{font-family: Verdana;font-size: 11px;}.sideBar{}.expand{cursor: pointer;}</style>";
			// Registration by type and key means several instances on one page add each block only
			// once.
			this.Parent.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "keyScript", strClientScript, true);
			this.Parent.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "keyStyle", strCoreCSS, false);

			// clickme opens the given URL in a new window whose opener is this page; refresh
			// reloads the page.
			string RefreshStuffScript = @"function clickme(pth){var wnd = window.open(pth);wnd.opener=self;}function refresh(){window.location = window.location;}";
			this.Parent.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "keyScriptRefresh", RefreshStuffScript, true);
			setTreeData();
		}



		public string connectionString
		{
			get
			{

				Object connectionStringObject = this.ViewState["connectionString"];
				// Kept in ViewState and read as the empty string when it has not been set.
				return (connectionStringObject == null ? string.Empty : (string)connectionStringObject);
			}
			set
			{
				this.ViewState["connectionString"] = value;
			}
		}

		public int groupID
		{
			get
			{

				// Kept in a plain field rather than ViewState, so it must be set on every request;
				// it defaults to 0.
				return int_groupID;
			}
			set
			{
                int_groupID = value;
			}
		}


		private void setTreeData()
		{
			try
			{
				// This connection stays open through the whole recursive build, because nested
				// fetchLevels calls run inside DataBind.
				SQLCon = new SqlConnection( connectionString);
				SQLCon.Open();
				SQLAccess = new SQL_Access();
				fetchLevels(0, P1, null, null);
			}
			catch
			{

			}
			finally 
			{
				if( SQLCon.State == ConnectionState.Open) SQLCon.Close();
				SQLCon.Dispose();
				SQLAccess = null;
			}

		}


		/// <summary>
		/// Builds one table for the levels under intParent and adds it to wc_Container. It returns
		/// true only when at least one of those grids has rows, which GV1_RowDataBound uses to hide
		/// empty child rows.
		/// </summary>
		private bool fetchLevels( int intParent, WebControl wc_Container, GridViewRow PrevRow, GridViewRow HeadRow)
		{

			string strQuery = strMainQuery.Replace("GGG", groupID.ToString()).Replace("PPP",intParent.ToString());
			string strChildQuery = "" ;
			DataTable dt_Levels = SQLAccess.getDatatable(strQuery, SQLCon);

            if (dt_Levels.Rows.Count > 0)
			{
				// Each level gets two rows: a title row at intRow-1 and a grid row at intRow. For
				// example, two levels give rows 0 and 1 and then rows 2 and 3.
				Table T1 = createTable(dt_Levels.Rows.Count*2);
				// Captured before any recursion, since nested fetchLevels calls inside
				// createGridView increment intTableCount.
				int intTable = intTableCount++;
				int intMaxRowCount = 0;
				int intRow = 1;
				for (int intCounter = 0; intCounter < dt_Levels.Rows.Count; intCounter++)
				{

					int intID = (int)dt_Levels.Rows[intCounter].ItemArray[0];
					// A query in column 12 replaces the generated one. fetchFields still runs,
					// because createGridView needs the strProperties it builds.
					strChildQuery = (dt_Levels.Rows[intCounter].ItemArray[12] + "").Trim();
					string strFields = fetchFields(intID, PrevRow, HeadRow);
					// Column 13 supplies the text that follows FROM, and the WHERE and ORDER BY
					// clauses come from the fields createQuery just set.
					if (strChildQuery == "") strChildQuery = strFields + dt_Levels.Rows[intCounter].ItemArray[13] + strCondition + ( strSortSet.Trim()=="" ? "" : " ORDER BY " + strSortSet);
					blnShow = false;
					// Column 24 decides whether this grid's child rows start expanded.
					if ((dt_Levels.Rows[intCounter].ItemArray[24] + "") != "") blnShow = (bool)dt_Levels.Rows[intCounter].ItemArray[24];
					GridView GV1 = createGridView(strChildQuery, intID);
					string strGVWCssClass = (dt_Levels.Rows[intCounter].ItemArray[15] + "").Trim();
					string strGVHCssClass = (dt_Levels.Rows[intCounter].ItemArray[16] + "").Trim();

					string strGVWFcolor = (dt_Levels.Rows[intCounter].ItemArray[7] + "").Trim();
					string strGVWBcolor = (dt_Levels.Rows[intCounter].ItemArray[8] + "").Trim();
					string strGVHFcolor = (dt_Levels.Rows[intCounter].ItemArray[9] + "").Trim();
					string strGVHBcolor = (dt_Levels.Rows[intCounter].ItemArray[10] + "").Trim();
					if (strGVWCssClass != "") GV1.CssClass = strGVWCssClass;
					// HeaderRow is checked for null because a grid bound to no rows may have no
					// header row.
					if (strGVHCssClass != "" && GV1.HeaderRow != null) GV1.HeaderRow.CssClass = strGVHCssClass;

					if (strGVWFcolor != "") GV1.ForeColor = Color.FromName(strGVWFcolor);
					if (strGVWBcolor != "") GV1.BackColor = Color.FromName(strGVWBcolor);
					if (GV1.Rows.Count > 0)
					{
						if (strGVHFcolor != "") GV1.HeaderRow.ForeColor = Color.FromName(strGVHFcolor);
						if (strGVHBcolor != "") GV1.HeaderRow.BackColor = Color.FromName(strGVHBcolor);
					}

					string strPointSize = (dt_Levels.Rows[intCounter].ItemArray[11] + "").Trim();
					// int.Parse throws when the size is not an integer, which ends the build in
					// setTreeData.
					if (strPointSize != "") GV1.Font.Size = FontUnit.Point(int.Parse(strPointSize));
					// Counts blank rows too, so any data row makes this positive.
					intMaxRowCount += GV1.Rows.Count;

					T1.Rows[intRow].Cells[0].Controls.Add(GV1);

					// A grid with no rows gets no title, so its title row stays empty.
					if (GV1.Rows.Count > 0)
					{
						bool blnExpand = false;
						// When column 4 is true, the title links to showTreeDetails and the grid
						// row starts hidden. Table 0, intRow 1 gives the ids "IMAGE0_1" and
						// "BASE_TABLE0_1", which match what the script joins.
						if ((dt_Levels.Rows[intCounter].ItemArray[4] + "") != "") blnExpand = (bool)dt_Levels.Rows[intCounter].ItemArray[4];
						if (blnExpand)
						{
							Literal LH1 = new Literal();
							LH1.Text = "<a href = 'javascript: showTreeDetails(\"" + intTable.ToString() + "_" + intRow.ToString() + "\", \"" + strServerPath + "\");'>";
							T1.Rows[intRow - 1].Cells[0].Controls.Add(LH1);

							Image IMG1 = new Image();
							IMG1.ImageUrl = strServerPath + "images/arrowright.gif";
							IMG1.ImageAlign = ImageAlign.Middle;
							IMG1.Attributes.Add("id", "IMAGE" + intTable.ToString() + "_" + intRow.ToString());
							T1.Rows[intRow - 1].Cells[0].Controls.Add(IMG1);
							T1.Rows[intRow].Attributes.Add("style", "display: none");
							T1.Rows[intRow].Attributes.Add("id", "BASE_TABLE" + intTable.ToString() + "_" + intRow.ToString());
						}
						Label LG1 = new Label();
						LG1.Text = dt_Levels.Rows[intCounter].ItemArray[3] + "";
						T1.Rows[intRow - 1].Cells[0].Controls.Add(LG1);
						Literal LH2 = new Literal();
						LH2.Text = "</a>";
						// The closing tag is added only when the opening anchor was.
						if (blnExpand) T1.Rows[intRow - 1].Cells[0].Controls.Add(LH2);

						string strCCssClass = (dt_Levels.Rows[intCounter].ItemArray[17] + "").Trim();
						string strCFcolor = (dt_Levels.Rows[intCounter].ItemArray[18] + "").Trim();
						string strCBcolor = (dt_Levels.Rows[intCounter].ItemArray[19] + "").Trim();
						if (strCCssClass != "") T1.Rows[intRow - 1].Cells[0].CssClass = strCCssClass;
						if (strCFcolor != "") T1.Rows[intRow - 1].Cells[0].ForeColor = Color.FromName(strCFcolor);
						if (strCBcolor != "") T1.Rows[intRow - 1].Cells[0].BackColor = Color.FromName(strCBcolor);

						string strC_PointSize = (dt_Levels.Rows[intCounter].ItemArray[20] + "").Trim();
						if (strC_PointSize != "") T1.Rows[intRow - 1].Cells[0].Font.Size = FontUnit.Point(int.Parse(strC_PointSize));
					}

					// Moves to the next title and grid pair.
					intRow += 2;
				}

				wc_Container.Controls.Add(T1);
				if (intMaxRowCount > 0) return true;
				return false;
			}
			else return false;
		}


		private string fetchFields(int intID, GridViewRow PrevRow, GridViewRow HeadRow)
		{

			string strQuery = strFieldQuery.Replace("GGG", groupID.ToString()).Replace("III", intID.ToString());
			DataTable dt_Fields = SQLAccess.getDatatable(strQuery, SQLCon);
			// The leading empty column becomes grid column 0, which holds the expand images, and
			// the FROM target is appended by fetchLevels.
			return "SELECT '' ' ', " + createQuery(dt_Fields, PrevRow, HeadRow) + " FROM ";
		}



		/// <summary>
		/// Builds the select list from the field rows and fills the shared fields. strProperties
		/// holds visibility, width and align lists with "/" between entries, joined by "-".
		/// strAddressProperties holds popup URLs and param flags with "█" between entries, joined
		/// by "║". Column 7 picks the field kind: 1 is a data field, and 2, 4 and 5 are marker
		/// columns.
		/// </summary>
		private string createQuery(DataTable dt_Fields, GridViewRow PrevRow, GridViewRow HeadRow)
		{
			string strFin = "";
			int intBtn = 1;
			int intLink = 1;
			int intImgBtn = 1;
			string strVisibility = "";
			string strWidth = "";
			string strAlign = "";
			string strPopupItems = "";
			string strParamItems = "";
			strProperties = "";
			strAddressProperties = "";
			strSortSet = "";
			Hashtable hashSortSQL = new Hashtable();

			strCondition = "";
			for (int intCounter = 0; intCounter < dt_Fields.Rows.Count; intCounter++)
			{
				bool blnVisibility = true;
				if ((dt_Fields.Rows[intCounter].ItemArray[10] + "") != "") blnVisibility = (bool)dt_Fields.Rows[intCounter].ItemArray[10];
				strVisibility += (intCounter == 0 ? "" : "/") + (blnVisibility == true ? "1" : "0");
				//パラメータ対応: 
				//ヘッダテキストをパラメータに使用するかどうか
				string strHeaderAlias = (dt_Fields.Rows[intCounter].ItemArray[3] + "").Trim();
				strHeaderAlias = strHeaderAlias == "" ? "" : "'" + strHeaderAlias + "'";
				//パラメータ対応: ここまで

				string strWid = "";
				int intWid = 0;
				if ((dt_Fields.Rows[intCounter].ItemArray[5] + "").Trim() != "") intWid = (int)dt_Fields.Rows[intCounter].ItemArray[5];
				// For example, width 120 with an empty unit gives "120px".
				if (intWid > 0) strWid = intWid + (((dt_Fields.Rows[intCounter].ItemArray[6] + "") == "") ? "px" : dt_Fields.Rows[intCounter].ItemArray[6] + "");
				strWidth += (intCounter == 0 ? "" : "/") + strWid;
				string strFieldAlign = (dt_Fields.Rows[intCounter].ItemArray[8] + "").Trim().ToUpper();
				// Only the first letter of the uppercased alignment is kept, so "center" becomes
				// "C".
				strAlign += (intCounter == 0 ? "" : "/") + (strFieldAlign == "" ? "" : strFieldAlign.Substring(0, 1));

				strPopupItems += (intCounter == 0 ? "" : "█") + (dt_Fields.Rows[intCounter].ItemArray[11] + "").Trim();

				bool blnParam = false;
				if ((dt_Fields.Rows[intCounter].ItemArray[14] + "") != "") blnParam = (bool)dt_Fields.Rows[intCounter].ItemArray[14];
				strParamItems += (intCounter == 0 ? "" : "█") + (blnParam ? "1" : "0");

				if ((int)dt_Fields.Rows[intCounter].ItemArray[7] == 1)
				{
					string strFieldName = (dt_Fields.Rows[intCounter].ItemArray[4] + "");
					strFin += (intCounter == 0 ? "" : ", ") + strFieldName + " " + strHeaderAlias;
					string strOrder = (dt_Fields.Rows[intCounter].ItemArray[15] + "").Trim();
					if (strOrder == "") strOrder = "0";
					int intOrd = int.Parse(strOrder);
					// Column 15 sets the sort position, and its sign gives the direction. For
					// example, Name at 2 and Date at -1 give "Date DESC, Name ASC". Hashtable.Add
					// throws when two fields share a position, such as 2 and -2.
					if (intOrd > 0) hashSortSQL.Add(intOrd, strFieldName + " ASC");
					if (intOrd < 0) hashSortSQL.Add(intOrd * -1, strFieldName + " DESC");

					string strAndCondition = (dt_Fields.Rows[intCounter].ItemArray[12] + "").Trim();
					string strAndConditionField = (dt_Fields.Rows[intCounter].ItemArray[13] + "").Trim();
					// A fixed value in column 13 wins. Otherwise column 12 names a header of the
					// parent grid, and its value is taken from the parent data row. At the top
					// level getConditionIDX returns -1, so that value is dropped.
					if (strAndConditionField == "")
					{
						int intBelongCol = -1;
						if (strAndCondition != "")
						{
							intBelongCol = getConditionIDX(strAndCondition, PrevRow, HeadRow);
							if (intBelongCol > 0) strAndCondition = HttpUtility.HtmlDecode(PrevRow.Cells[intBelongCol].Text.Trim());
							else strAndCondition = "";
						}
						strAndConditionField = strAndCondition;
					}

					if (strAndConditionField != "")
					{
						// Only top-level values of the form Session["x"] or Request.Params["x"]
						// are looked up in the session or request.
						if (HeadRow == null)
						{
							if (strAndConditionField.Contains("Session[\""))
								strAndConditionField = this.Parent.Page.Session[strAndConditionField.Replace("Session[\"", "").Replace("\"]", "")]  + "";
							else if (strAndConditionField.Contains("Request.Params[\""))
								strAndConditionField = this.Parent.Page.Request.Params[strAndConditionField.Replace("Request.Params[\"", "").Replace("\"]", "")] + "";
						}

						if (strCondition == "") strCondition = " WHERE "; else strCondition += " AND ";
						// Single quotes are doubled inside the literal, so field Dept with value
						// O'Neil gives " WHERE Dept='O''Neil'".
						strCondition += strFieldName + "='" + strAndConditionField.Replace("'", "''") + "'";
					}
				}

				if ((int)dt_Fields.Rows[intCounter].ItemArray[7] == 2)
				{
					// Selects a constant marker under the header alias, or Button1, Button2 and so
					// on. GV1_RowDataBound replaces that cell with a button captioned with the
					// header text.
					strFin += (intCounter == 0 ? "" : ", ") + "N'Btn◄┼' " + (strHeaderAlias.Trim() == "" ? "Button" + intBtn.ToString() : strHeaderAlias.Trim());
					intBtn++;
				}
				if ((int)dt_Fields.Rows[intCounter].ItemArray[7] == 4)
				{
					strFin += (intCounter == 0 ? "" : ", ") + "N'HLink◄┼' " + (strHeaderAlias.Trim() == "" ? "Hyperlink" + intLink.ToString() : strHeaderAlias.Trim());
					intLink++;
				}
				if ((int)dt_Fields.Rows[intCounter].ItemArray[7] == 5)
				{
					strFin += (intCounter == 0 ? "" : ", ") + "N'IButton◄┼' " + (strHeaderAlias.Trim() == "" ? "ImageButton" + intImgBtn.ToString() : strHeaderAlias.Trim());
					intImgBtn++;
				}
			}
			// Positions are sorted numerically, so gaps such as 1, 3 and 7 are allowed.
			foreach (int intOrd in hashSortSQL.Keys.Cast<int>().OrderBy(intKey => intKey))
				strSortSet += (strSortSet == "" ? "" : ", ") + hashSortSQL[intOrd];

			strProperties = strVisibility + "-" + strWidth + "-" + strAlign;
			strAddressProperties = strPopupItems + "║" + strParamItems;
			return strFin;
		}


		/// <summary>
		/// Single-cell rows with no padding, spacing or border, which fetchLevels fills by row
		/// index.
		/// </summary>
		private Table createTable(int intRows)
		{
			Table T = new Table();
			for (int i = 0; i < intRows; i++)
			{
				TableRow TR = new TableRow();
				TR.Cells.Add(new TableCell());
				T.Rows.Add(TR);

			}
			T.CellPadding = 0;
			T.CellSpacing = 0;
			T.BorderWidth = Unit.Pixel(0);
			return T;
		}

		private GridView createGridView(string strQuery, int intID)
		{
			GridViewEx GV1 = new GridViewEx();
			GV1.CellPadding = 0;
			GV1.CellSpacing = 0;
			// The level ID is put into the control ID so GV1_RowDataBound can parse it back as the
			// parent for child levels.
			GV1.ID = "gv_Items_" + intID.ToString();

			// Copied into the grid before DataBind, because binding recurses into fetchLevels,
			// which overwrites strProperties, strAddressProperties and blnShow.
			string[] strPropertyItems = strProperties.Split('-');
			string[] strAddressProperty = strAddressProperties.Split('║');

			GV1.VisibleItems = strPropertyItems[0].Split('/');
			GV1.WidthItems = strPropertyItems[1].Split('/');
			GV1.AlignItems = strPropertyItems[2].Split('/');
			GV1.PopupURL_Items = strAddressProperty[0].Split('█');
			GV1.ParamItems = strAddressProperty[1].Split('█');
			GV1.showChild = blnShow;

			//This event used to hide specific columns as per requirement. 
			GV1.RowDataBound += new GridViewRowEventHandler(GV1_RowDataBound);

            // The _Alt table holds data rows at even indexes and blank child rows at odd ones, so
            // RowCount is twice the number of results.
            DataTable dt = SQLAccess.getDatatable_Alt(strQuery, SQLCon);
			GV1.RowCount = dt.Rows.Count;
			GV1.DataSource = dt;
			GV1.DataBind();

			return GV1;
		}

		private void GV1_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			GridViewEx ParentGV = (GridViewEx)sender;
			int intCellCount = e.Row.Cells.Count;
			int intRowCount = ParentGV.RowCount;
			int intRowIndex = e.Row.RowIndex;
			// Handles the header row (index -1) and data rows (even indexes) by styling the
			// columns and replacing marker cells with controls.
			if (intRowIndex % 2 == 0 || intRowIndex == -1)
			{
				e.Row.Cells[0].Width = Unit.Pixel(16);
				e.Row.Cells[0].HorizontalAlign = HorizontalAlign.Center;
				e.Row.Cells[0].CssClass = "sideBar";
				string strQueryParams = "";
				// Builds a query string of header=value pairs from data-row cells whose column is
				// flagged as a parameter. GridView writes "&nbsp;" into empty cells, which is sent
				// as an empty value.
				for (int intCounter = 1; intCounter < intCellCount; intCounter++)
					if (ParentGV.ParamItems[intCounter - 1] == "1")
						if (intRowIndex > -1)
						{
							string paramName = ParentGV.HeaderRow.Cells[intCounter].Text.Trim();
							if (paramName != "")
							{
								string paramValue = e.Row.Cells[intCounter].Text.Trim();
								if (paramValue == "&nbsp;") paramValue = "";
								if (strQueryParams != "") strQueryParams += "&";
								strQueryParams += HttpUtility.UrlEncode(HttpUtility.HtmlDecode(paramName)) + "=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(paramValue));
							}
						}
				for (int intCounter = 1; intCounter < intCellCount; intCounter++)
				{

					string strStyle = "white-space:nowrap;";
					if (ParentGV.VisibleItems[intCounter - 1] == "0") strStyle += "display: none; ";
					if (ParentGV.WidthItems[intCounter - 1] != "") strStyle += "width: " + ParentGV.WidthItems[intCounter - 1] + "; ";
					string strAlign = "";
					// Only L, C and R set an align attribute; other letters and empty values add
					// nothing.
					switch (ParentGV.AlignItems[intCounter - 1])
					{
						case ("L"):
							strAlign = "Left";
							break;
						case ("C"):
							strAlign = "Center";
							break;
						case ("R"):
							strAlign = "Right";
							break;
					}
					if (strAlign != "") e.Row.Cells[intCounter].Attributes.Add("align", strAlign);

					e.Row.Cells[intCounter].Attributes.Add("style", strStyle);
					string strContent = e.Row.Cells[intCounter].Text.Trim();
					if (strContent.Contains("◄┼"))
					{
						string currGVPopUrl = ParentGV.PopupURL_Items[intCounter - 1];
						// Adds ? or & so the parameters can be appended to any popup URL.
						if (currGVPopUrl.Contains("?")) currGVPopUrl += "&"; else currGVPopUrl += "?";

						HtmlControl htmlCtrl = new HtmlGenericControl();
						if (strContent == "Btn◄┼")
						{
							htmlCtrl = new HtmlInputButton();
							htmlCtrl.Attributes.Add("onclick", "clickme('" + jsStringEncode(currGVPopUrl + strQueryParams) + "');");
							((HtmlInputButton)htmlCtrl).Value = ParentGV.HeaderRow.Cells[intCounter].Text;

						}
						if (strContent == "HLink◄┼")
						{
							htmlCtrl = new HtmlAnchor();
							((HtmlAnchor)htmlCtrl).InnerText = ParentGV.HeaderRow.Cells[intCounter].Text;
							((HtmlAnchor)htmlCtrl).HRef = currGVPopUrl + strQueryParams;
						}
						if (strContent == "IButton◄┼")
						{
							htmlCtrl = new HtmlInputImage();
							((HtmlInputImage)htmlCtrl).Src = this.Parent.Page.ResolveUrl("~") + ParentGV.HeaderRow.Cells[intCounter].Text;
							htmlCtrl.Attributes.Add("onclick", "clickme('" + jsStringEncode(currGVPopUrl + strQueryParams) + "');");
						}

						//This part is used to make the top cell with the actual Button object
						if (intRowIndex == intRowCount - 2)
						{
							ParentGV.HeaderRow.Cells[intCounter].Text = "";
						}

						e.Row.Cells[intCounter].Controls.Add(htmlCtrl);
					}
				}


			}

			if (e.Row.RowType == DataControlRowType.DataRow)
			{
				// Odd rows are the blank rows from getDatatable_Alt. Each becomes one full-width
				// cell that holds the nested levels whose parent is this grid's level ID.
				if (intRowIndex % 2 == 1)
				{
					for (int intCounter = 0; intCounter < intCellCount; intCounter++)
					{
						if (intCounter == 0) e.Row.Cells[intCounter].ColumnSpan = intCellCount;
						else e.Row.Cells[intCounter].Visible = false;
					}

					int intParentID = int.Parse(ParentGV.ID.Replace("gv_Items_", ""));
					e.Row.Attributes.Add("id", "treeGV_" + intParentID.ToString() + "_" + intRowIndex.ToString() + "_" + (intChildRowCount++).ToString());
					// The data row just above, whose cells give the condition values for the
					// nested queries.
					GridViewRow PrevRow = (GridViewRow)e.Row.Parent.Controls[e.Row.Parent.Controls.IndexOf(e.Row) - 1];
					bool blnResult = fetchLevels(intParentID, e.Row.Cells[0], PrevRow, ParentGV.HeaderRow);
					if (!blnResult)
					{
						// Hidden when no child level has rows, so the data row gets no expand
						// image.
						e.Row.Visible = false;
					}
					else
					{
						if (!ParentGV.showChild) e.Row.Attributes.Add("style", "display: none; ");
						e.Row.Cells[0].Attributes.Add("style", "padding-left: 18px; ");
						string plusOrMinus = ParentGV.showChild ? "minus" : "plus";
						Image IMG1 = new Image();
						IMG1.ImageUrl = strServerPath + "images/" + plusOrMinus + "Ex.gif";
						IMG1.ImageAlign = ImageAlign.Middle;
						IMG1.CssClass = "expand";
						// The image toggles the child row by the id set above, starting as plus
						// when hidden and minus when shown.
						IMG1.Attributes.Add("onclick", "click_expand(this, '" + e.Row.Attributes["id"] + "', '" + strServerPath + "');");
						PrevRow.Cells[0].Controls.Add(IMG1);
					}
				}
			}
		}

		/// <summary>
		/// Escapes text for use inside a single-quoted JavaScript string in an attribute, so O'Neil
		/// becomes O\'Neil and &lt; becomes \x3c.
		/// </summary>
		private static string jsStringEncode(string value)
		{
			return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"")
				.Replace("\r", "\\r").Replace("\n", "\\n").Replace("<", "\\x3c").Replace(">", "\\x3e");
		}

		/// <summary>
		/// Returns the first column from 1 up whose trimmed header text equals FieldName. It
		/// returns -1 when none matches or when there is no parent header, which is the case at the
		/// top level.
		/// </summary>
		private int getConditionIDX(string FieldName, GridViewRow PrevRow, GridViewRow HeadRow)
		{
			if (HeadRow == null) return -1;
			for (int intCounter = 1; intCounter < HeadRow.Cells.Count; intCounter++)
				if (HeadRow.Cells[intCounter].Text.Trim() == FieldName)
				{
					return intCounter;
				}
			return -1;
		}


		protected override void RenderContents(HtmlTextWriter output)
		{
			// WebControl writes the outer tag, and only P1 is written inside it.
			P1.RenderControl(output);
		}




	}
}
