-- The tables that treeGridview reads: a group's levels and each level's fields.
-- The control reads the columns by position, so their order matters.
CREATE TABLE tree_levels (
	ID int NOT NULL PRIMARY KEY,
	grp_ID int NOT NULL,
	parent_ID int NOT NULL,
	caption nvarchar(200),
	expandable_caption bit,
	reserved5 nvarchar(50),
	reserved6 nvarchar(50),
	grid_forecolor nvarchar(50),
	grid_backcolor nvarchar(50),
	header_forecolor nvarchar(50),
	header_backcolor nvarchar(50),
	grid_pointsize int,
	level_query nvarchar(4000),
	from_clause nvarchar(1000),
	reserved14 nvarchar(50),
	grid_cssclass nvarchar(50),
	header_cssclass nvarchar(50),
	caption_cssclass nvarchar(50),
	caption_forecolor nvarchar(50),
	caption_backcolor nvarchar(50),
	caption_pointsize int,
	reserved21 nvarchar(50),
	reserved22 nvarchar(50),
	reserved23 nvarchar(50),
	show_expanded bit
);

-- field_type: 1 data column, 2 button, 4 hyperlink, 5 image button
-- condition_field: header text of a parent-grid column whose value filters this field
-- condition_value: fixed text, Session["name"] or Request.Params["name"]
-- sort_order: n ascending, -n descending
CREATE TABLE tree_Fields (
	field_ID int NOT NULL PRIMARY KEY,
	grp_ID int NOT NULL,
	ID int NOT NULL,
	header_text nvarchar(200),
	field_expression nvarchar(1000),
	width int,
	width_unit nvarchar(10),
	field_type int NOT NULL,
	alignment nvarchar(10),
	order_By int,
	visible bit,
	popup_url nvarchar(1000),
	condition_field nvarchar(200),
	condition_value nvarchar(200),
	is_param bit,
	sort_order int
);
