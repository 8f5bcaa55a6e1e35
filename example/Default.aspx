<%@ Page Language="C#" %>
<%@ Register Assembly="treeGridview" Namespace="treeGridview" TagPrefix="tg" %>
<!DOCTYPE html>
<html>
<head>
	<title>treeGridview example</title>
	<style>.grid td{border-bottom: 1px solid #ccc;}.gridHead{font-weight: bold;}.caption{padding: 4px;}</style>
</head>
<body>
	<form runat="server">
		<tg:treeGridview ID="tree1" runat="server" groupID="1" connectionString="<%$ ConnectionStrings:tree %>" />
	</form>
</body>
</html>
