<%@ Page Language="C#" Inherits="PayReceive" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>支付结果</title></head>
<body>
<form id="form1" runat="server">
<table id="mess" runat="server" visible="false">
<tr><td>订单号</td><td><%= v_oid %></td></tr>
<tr><td>金额</td><td><%= v_amount %></td></tr>
<tr><td>状态</td><td><%= status_msg %></td></tr>
</table>
<asp:Label ID="tip" runat="server" />
<asp:Label ID="remindHtml" runat="server" />
</form>
</body>
</html>
