public partial class KRA_KraVerification
{
    protected DevExpress.Web.ASPxEditors.ASPxButton btnSplit;
    protected DevExpress.Web.ASPxEditors.ASPxDateEdit DtFrom;
    protected DevExpress.Web.ASPxEditors.ASPxDateEdit DtTo;
    protected DevExpress.Web.ASPxEditors.ASPxButton btnShow;
    protected DevExpress.Web.ASPxGridView.ASPxGridView GvVerified;
    protected System.Web.UI.WebControls.HiddenField hdn_ApplCmpID;
    protected System.Web.UI.WebControls.HiddenField hdn_MatchStatus;
    protected System.Web.UI.WebControls.HiddenField hdn_ClientType;
    protected System.Web.UI.WebControls.HiddenField hdn_FormNo;
    protected System.Web.UI.WebControls.HiddenField hdn_CheckerOpen;
    protected System.Web.UI.WebControls.HiddenField hdn_MakerOpen;
    protected System.Web.UI.HtmlControls.HtmlForm form1;
}
