<%-- Stand-in for the larger program's sign-in: puts a user id and the user's company hierarchy in the session, then opens the page. --%>
<%@ Page Language="C#" %>
<script runat="server">
    protected void SignIn_Click(object sender, EventArgs e)
    {
        Session["userid"] = txtUserID.Text.Trim();
        Session["userCompanyHierarchy"] = txtCompanies.Text.Trim();
        Response.Redirect("~/KRA/KraVerification.aspx");
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Sign in</title></head>
<body>
    <form id="form1" runat="server">
        <p>User ID <asp:TextBox ID="txtUserID" runat="server" /></p>
        <p>Company hierarchy (comma-separated company IDs) <asp:TextBox ID="txtCompanies" runat="server" /></p>
        <asp:Button ID="btnSignIn" runat="server" Text="Sign in" OnClick="SignIn_Click" />
    </form>
</body>
</html>
