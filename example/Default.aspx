<%@ Page Language="C#" %>
<%@ Import Namespace="System.Xml" %>
<%@ Import Namespace="U8Portal.Data" %>
<script runat="server">
	// Signs a UFSystem user in, then clones that user's tab and module profiles and lists the tabs.
	void Page_Load(object sender, EventArgs e)
	{
		DataProvider dp = DataProvider.Instance();
		if (IsPostBack)
		{
			if (dp.CheckUserWithPwd(UserID.Text, Password.Text))
			{
				FormsAuthentication.SetAuthCookie(UserID.Text, false);
				Response.Redirect("Default.aspx");
			}
			Message.Text = "Wrong user ID or password.";
		}
		else if (User.Identity.IsAuthenticated)
		{
			SignIn.Visible = false;
			Who.Text = "Tabs of " + HttpUtility.HtmlEncode(User.Identity.Name);
			dp.CloneTabs4Profile(User.Identity.Name);
			dp.CloneModules4Profile(User.Identity.Name);
			foreach (string tabID in dp.GetAllTabID())
			{
				XmlNode tab = dp.GetSingleTab(int.Parse(tabID));
				Tabs.Text += "<li>" + HttpUtility.HtmlEncode(tab.Attributes["TabName"].Value) + "</li>";
			}
		}
	}
</script>
<html>
<head><title>Portal data layer</title></head>
<body>
	<form runat="server">
		<asp:Panel ID="SignIn" runat="server">
			User ID <asp:TextBox ID="UserID" runat="server" />
			Password <asp:TextBox ID="Password" TextMode="Password" runat="server" />
			<asp:Button Text="Sign in" runat="server" />
			<asp:Label ID="Message" runat="server" />
		</asp:Panel>
		<asp:Literal ID="Who" runat="server" />
		<ul><asp:Literal ID="Tabs" runat="server" /></ul>
	</form>
</body>
</html>
