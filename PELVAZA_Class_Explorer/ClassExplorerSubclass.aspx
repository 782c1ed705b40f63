<%@ Page language="c#" AutoEventWireup="false" Inherits="PELVAZA_Class_Explorer.ClassExplorerSubclass" %>
<html>
	<head>
		<title>PELVAZA Class Explorer: Subclass</title>
	</head>
	<body>
		<form id="Form1" method="post" runat="server">
			<h1><asp:Label id="lblID" runat="server"></asp:Label>: <asp:Label id="lblTitle" runat="server"></asp:Label></h1>
			<asp:Label id="lblError" runat="server"></asp:Label>
			<p>Parent: <asp:Label id="lblParentClass" runat="server"></asp:Label></p>
			<p>Description:<br>
				<asp:TextBox id="txtDescription" runat="server" TextMode="MultiLine" ReadOnly="True" Rows="6" Columns="80"></asp:TextBox>
			</p>
			<p>Subclasses:</p>
			<asp:Table id="tableClasses" runat="server"></asp:Table>
			<asp:Button id="btnBackToClassList" runat="server" Text="Back to Class List"></asp:Button>
		</form>
	</body>
</html>
