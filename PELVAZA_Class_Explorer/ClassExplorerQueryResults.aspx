<%@ Page language="c#" AutoEventWireup="false" Inherits="PELVAZA_Class_Explorer_NS.ClassExplorerQueryResults" %>
<html>
	<head>
		<title>PELVAZA Class Explorer: Search Results</title>
	</head>
	<body>
		<form id="Form1" method="post" runat="server">
			<h1>Search Results</h1>
			<p>
				Keyword search:
				<asp:TextBox id="txtKeywordSearch" runat="server"></asp:TextBox>
				<asp:CheckBox id="checkSearchClassNames" runat="server" Text="Search class names"></asp:CheckBox>
				<asp:CheckBox id="checkSearchDescriptions" runat="server" Text="Search descriptions"></asp:CheckBox>
				<asp:Button id="btnKeywordSearch" runat="server" Text="Search"></asp:Button>
			</p>
			<asp:Label id="lblError" runat="server"></asp:Label>
			<asp:Table id="tableClasses" runat="server"></asp:Table>
			<asp:Button id="btnBackToClassList" runat="server" Text="Back to Class List"></asp:Button>
		</form>
	</body>
</html>
