<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<script runat="server">
	// The site's lists as SharePoint shows them: fields by display name, then the items.
	void RenderLists()
	{
		SPWeb web = SPControl.GetContextWeb(Context);
		if (Request.Form["delete"] != null)
		{
			web.Lists.Delete(new Guid(Request.Form["delete"]));
		}
		foreach (SPList list in web.Lists)
		{
			Response.Write("<h2>" + Server.HtmlEncode(list.Title) + "</h2><button name='delete' value='" + list.ID + "'>Delete list</button><table border='1' class='list' id='" + list.ID + "'><tr>");
			foreach (SPField field in list.Fields)
			{
				Response.Write("<th>" + Server.HtmlEncode(field.Title) + "</th>");
			}
			Response.Write("</tr>");
			foreach (SPListItem item in list.Items)
			{
				Response.Write("<tr>");
				foreach (SPField field in list.Fields)
				{
					Response.Write("<td>" + Server.HtmlEncode(Convert.ToString(item[field.InternalName])) + "</td>");
				}
				Response.Write("</tr>");
			}
			Response.Write("</table>");
		}
	}
</script>
<html><head><title>Site lists</title></head>
<body><form method="post" action="Lists.aspx"><a href="Default.aspx">Back to the page</a>
<% RenderLists(); %>
</form></body></html>
