<%@ Page Language="C#" %>
<%@ Register TagPrefix="lm" Namespace="BelbeTec" Assembly="BelbeTec" %>
<html>
<head><title>BelbeTec web parts</title></head>
<body>
<form id="form1" runat="server">
<p>Signed in as <%= System.Configuration.ConfigurationManager.AppSettings["SharePoint.CurrentUser"] %> |
<a href="Default.aspx">Shared view</a> | <a href="Default.aspx?PageView=Personal">Personal view</a> | <a href="Lists.aspx">Site lists</a></p>
<lm:UpcomingLiveMeetings ID="UpcomingLiveMeetings" runat="server" PortalUrl="https://localhost:8443/LMPortal/LMWebService.asmx" ConferenceCenter="belbetec" />
<lm:LiveMeetingRecordings ID="LiveMeetingRecordings" runat="server" PortalUrl="https://localhost:8443/LMPortal/LMWebService.asmx" ConferenceCenter="belbetec" />
</form>
</body>
</html>
