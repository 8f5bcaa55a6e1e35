-- Sample data for the example page: group 1, departments with their employees and their skills, and offices.
CREATE TABLE departments (dept_ID int NOT NULL PRIMARY KEY, name nvarchar(100), region nvarchar(50), city nvarchar(100));
INSERT INTO departments VALUES (1, N'Sales', N'North', N'Sapporo'), (2, N'Research', N'North', N'Sendai'), (3, N'Archive', N'North', N'Aomori'), (4, N'Support', N'South', N'Fukuoka');
CREATE TABLE employees (emp_ID int NOT NULL PRIMARY KEY, dept_ID int, emp_name nvarchar(100), salary int);
INSERT INTO employees VALUES (1, 1, N'Ann O''Neil', 5200), (2, 1, N'Bob', 6100), (3, 2, N'Carol', 4800), (4, 4, N'Dan', 3900);
CREATE TABLE offices (name nvarchar(100), city nvarchar(100));
INSERT INTO offices VALUES (N'Head office', N'Tokyo'), (N'Branch', N'Osaka');
CREATE TABLE skills (emp_name nvarchar(100), skill nvarchar(100));
INSERT INTO skills VALUES (N'Ann O''Neil', N'Negotiation'), (N'Bob', N'Forecasting'), (N'Carol', N'Statistics');

INSERT INTO tree_levels VALUES
	(1, 1, 0, N'Departments', 0, NULL, NULL, N'Navy', N'White', N'White', N'SteelBlue', 9, NULL, N'departments', NULL, N'grid', N'gridHead', N'caption', N'DarkRed', N'Beige', 12, NULL, NULL, NULL, 1),
	(2, 1, 1, N'Employees', 1, NULL, NULL, N'Black', N'Ivory', NULL, NULL, 8, NULL, N'employees', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, 0),
	(3, 1, 0, N'Offices', 1, NULL, NULL, NULL, NULL, NULL, NULL, NULL, N'SELECT '''' '' '', name ''Office'', city ''City'' FROM offices ORDER BY name', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
	(4, 1, 2, N'Skills', 0, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, N'skills', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, 0);

INSERT INTO tree_Fields VALUES
	(1, 1, 1, N'DeptID', N'dept_ID', 40, NULL, 1, N'Right', 1, 0, NULL, NULL, NULL, 1, NULL),
	(2, 1, 1, N'Department', N'name', 150, N'px', 1, N'Left', 2, 1, NULL, NULL, NULL, 0, 2),
	(3, 1, 1, N'Region', N'region', NULL, NULL, 1, NULL, 3, 0, NULL, NULL, N'Request.Params["region"]', 0, NULL),
	(4, 1, 1, N'City', N'city', 10, N'em', 1, N'Center', 4, 1, NULL, NULL, NULL, 0, NULL),
	(5, 1, 1, N'Details', NULL, NULL, NULL, 2, NULL, 5, 1, N'details.aspx', NULL, NULL, 0, NULL),
	(6, 1, 1, N'Open', NULL, NULL, NULL, 4, NULL, 6, 1, N'details.aspx?mode=view', NULL, NULL, 0, NULL),
	(7, 1, 2, N'Employee', N'emp_name', NULL, NULL, 1, NULL, 1, 1, NULL, NULL, NULL, 1, NULL),
	(8, 1, 2, N'Salary', N'salary', 80, NULL, 1, N'Right', 2, 1, NULL, NULL, NULL, 0, -1),
	(9, 1, 2, N'DeptID', N'dept_ID', NULL, NULL, 1, NULL, 3, 0, NULL, N'DeptID', NULL, 0, NULL),
	(10, 1, 2, N'images/arrowright.gif', NULL, NULL, NULL, 5, NULL, 4, 1, N'employee.aspx', NULL, NULL, 0, NULL),
	(11, 1, 3, N'Office', N'name', 120, NULL, 1, N'Left', 1, 1, NULL, NULL, NULL, 0, NULL),
	(12, 1, 3, N'City', N'city', 8, N'em', 1, N'Center', 2, 1, NULL, NULL, NULL, 0, NULL),
	(13, 1, 4, N'Skill', N'skill', NULL, NULL, 1, NULL, 1, 1, NULL, NULL, NULL, 0, NULL),
	(14, 1, 4, N'Employee', N'emp_name', NULL, NULL, 1, NULL, 2, 0, NULL, N'Employee', NULL, 0, NULL);
