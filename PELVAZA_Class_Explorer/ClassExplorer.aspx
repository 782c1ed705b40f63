<%@ Page language="c#" AutoEventWireup="false" Inherits="PELVAZA_Class_Explorer.ClassExplorer" %>
<html>
	<head>
		<title>PELVAZA Class Explorer: Class List</title>
	</head>
	<body>
		<form id="Form1" method="post" runat="server">
			<h1>Class List</h1>
			<p>
				Jump to class or subclass (such as 101/2):
				<asp:TextBox id="txtJumpToClass" runat="server"></asp:TextBox>
				<asp:Button id="btnJumpToClass" runat="server" Text="Jump"></asp:Button>
			</p>
			<p>
				Keyword search:
				<asp:TextBox id="txtKeywordSearch" runat="server"></asp:TextBox>
				<asp:CheckBox id="checkSearchClassNames" runat="server" Text="Search class names" Checked="True"></asp:CheckBox>
				<asp:CheckBox id="checkSearchDescriptions" runat="server" Text="Search descriptions" Checked="True"></asp:CheckBox>
				<asp:Button id="btnKeywordSearch" runat="server" Text="Search"></asp:Button>
			</p>
			<asp:Label id="lblError" runat="server"></asp:Label>
			<asp:Table id="tableClasses" runat="server"></asp:Table>
		</form>
	</body>
</html>
