<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="KraVerification.aspx.cs" Inherits="KRA_KraVerification" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>KRA Verification</title>
    <style type="text/css">
        body { font-family: Tahoma, Arial, sans-serif; font-size: 12px; }
        .dxgv { border-collapse: collapse; margin-top: 8px; }
        .dxgv th, .dxgv td { border: 1px solid #ccc; padding: 3px 8px; }
        .dxgv th { background: #e6ecf3; }
        .tip span { display: none; }
        .tip:hover span { display: block; position: absolute; background: #ffffe0; border: 1px solid #ccc; padding: 2px 4px; color: #000; }
    </style>
    <script type="text/javascript">
        var ShownList = 'SingleVerification';
        function SignOff() {
            window.top.location.href = '../stubs/SignIn.aspx';
        }
        // Fits the hosting frame, where there is one, to the page.
        function height() {
            if (window.frameElement) window.frameElement.style.height = document.body.scrollHeight + 'px';
        }
        function Page_Load() {
            height();
        }
        function ShowList(list) {
            ShownList = list;
            GvVerified.PerformCallback('ShowData~' + list);
        }
        // action: VerifyDetail (the edit link) or FormVerify (the verify link).
        function RowCallback(action, applicationNo, companyID, clientCat, matchStatus, formNo) {
            var key = applicationNo + '~' + companyID + '~' + clientCat;
            if (matchStatus == 'Single') GvVerified.PerformCallback('Single' + action + '~' + key);
            else if (action == 'VerifyDetail') GvVerified.PerformCallback('DoubleVerifyDetail~' + key + '~' + matchStatus + '~' + formNo);
            else GvVerified.PerformCallback('DoubleFormVerify~' + key);
        }
        function GvVerified_EndCallback(s, e) {
            if (s.cpSingleVerifyDetail == 'Y' || s.cpDoubleVerifyDetail == 'Y') {
                document.getElementById('<%= hdn_ApplCmpID.ClientID %>').value = s.cpApplCmpID;
                document.getElementById('<%= hdn_ClientType.ClientID %>').value = s.cpClientType;
                document.getElementById('<%= hdn_MatchStatus.ClientID %>').value = s.cpMatchStatus || '';
                document.getElementById('<%= hdn_FormNo.ClientID %>').value = s.cpFormNo || '';
            }
            if (s.cpAfterVerify == 'T') ShowList(ShownList);
            height();
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <table>
            <tr>
                <td>From</td>
                <td><dxe:ASPxDateEdit ID="DtFrom" runat="server" /></td>
                <td>To</td>
                <td><dxe:ASPxDateEdit ID="DtTo" runat="server" /></td>
                <td>
                    <dxe:ASPxButton ID="btnShow" runat="server" Text="Single Verification">
                        <ClientSideEvents Click="function (s, e) { ShowList('SingleVerification'); }" />
                    </dxe:ASPxButton>
                </td>
                <td>
                    <dxe:ASPxButton ID="btnSplit" runat="server" Text="Double Verification">
                        <ClientSideEvents Click="function (s, e) { ShowList('DoubleVerification'); }" />
                    </dxe:ASPxButton>
                </td>
            </tr>
        </table>
        <dxwgv:ASPxGridView ID="GvVerified" runat="server" ClientInstanceName="GvVerified" OnCustomCallback="GvVerified_CustomCallback">
            <Columns>
                <dxwgv:GridViewDataTextColumn Caption="Form No" FieldName="FormNo" />
                <dxwgv:GridViewDataTextColumn Caption="Application No" FieldName="ApplicationNo" />
                <dxwgv:GridViewDataTextColumn Caption="Applicant" FieldName="ApplicantName" />
                <dxwgv:GridViewDataTextColumn Caption="Client Category" FieldName="ClientCat">
                    <DataItemTemplate><%# GetClientCat(Eval("ClientCat").ToString()) %></DataItemTemplate>
                </dxwgv:GridViewDataTextColumn>
                <dxwgv:GridViewDataTextColumn Caption="Partner Documents" FieldName="DocVerifiedContactPerson">
                    <DataItemTemplate><%# GetPartnerDocVerify(Eval("ClientCat").ToString(), Eval("DocVerifiedContactPerson").ToString()) %></DataItemTemplate>
                </dxwgv:GridViewDataTextColumn>
                <dxwgv:GridViewDataTextColumn Caption="Match Status" FieldName="MatchStatus" />
                <dxwgv:GridViewDataTextColumn Caption="Verify Status" FieldName="DocVerified">
                    <DataItemTemplate><%# GetVerifyStatus(Eval("MatchStatus").ToString(), Eval("ClientCat").ToString(), Eval("DocVerified").ToString(), Eval("DocVerifiedContactPerson").ToString()) %></DataItemTemplate>
                </dxwgv:GridViewDataTextColumn>
                <dxwgv:GridViewDataTextColumn Caption="Action">
                    <DataItemTemplate>
                        <a href="javascript:void(0);" onclick="RowCallback('VerifyDetail', '<%# Eval("ApplicationNo") %>', '<%# Eval("CompanyID") %>', '<%# Eval("ClientCat") %>', '<%# Eval("MatchStatus") %>', '<%# Eval("FormNo") %>')">Edit</a>
                        <a href="javascript:void(0);" onclick="RowCallback('FormVerify', '<%# Eval("ApplicationNo") %>', '<%# Eval("CompanyID") %>', '<%# Eval("ClientCat") %>', '<%# Eval("MatchStatus") %>', '<%# Eval("FormNo") %>')">Verify</a>
                    </DataItemTemplate>
                </dxwgv:GridViewDataTextColumn>
            </Columns>
            <ClientSideEvents EndCallback="GvVerified_EndCallback" />
        </dxwgv:ASPxGridView>
        <asp:HiddenField ID="hdn_ApplCmpID" runat="server" />
        <asp:HiddenField ID="hdn_MatchStatus" runat="server" />
        <asp:HiddenField ID="hdn_ClientType" runat="server" />
        <asp:HiddenField ID="hdn_FormNo" runat="server" />
        <asp:HiddenField ID="hdn_CheckerOpen" runat="server" />
        <asp:HiddenField ID="hdn_MakerOpen" runat="server" />
    </form>
</body>
</html>
