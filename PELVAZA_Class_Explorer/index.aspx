<%@ Page language="c#" AutoEventWireup="false" Inherits="PELVAZA_Class_Explorer.index" %>
<html>
	<head>
		<title>PELVAZA Class Explorer</title>
	</head>
	<body>
		<form id="Form1" method="post" runat="server">
			<h1>PELVAZA Class Explorer</h1>
			<asp:Button id="btnClassList" runat="server" Text="Class List"></asp:Button>
		</form>
	</body>
</html>
