<%@ Page Language="C#" %>
<%@ Register TagPrefix="st" Namespace="SourceCodeTab" Assembly="SourceCodeTab" %>
<html>
<head><title>Sample</title></head>
<body>
<form id="form1" runat="server">
<h3>A sample page</h3>
<st:SourceTab id="Tab" runat="server" />
</form>
</body>
</html>
