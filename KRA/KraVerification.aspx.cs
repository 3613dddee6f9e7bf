/*
 * Lists KRA records in a DevExpress grid and, on grid callbacks, verifies one record by saving its
 * XML data through stored procedures and moving its files from the KRADoc folder into KRALog.
 * Every query goes through GetRecords, which builds its nine parameters from the page's private
 * fields. Callers must fill those fields first: SetProperties does it for list views, and
 * AddVerifyData does it for saves. A callback string split on '~' picks the action. The two
 * form-verify actions run KraRecord_DocCheck_DataSave_DocMove_FilesBackup, which calls
 * AddVerifyData, then DocSaveDB_Backup_Process, and that calls Doc_Shift_Process to copy and move
 * the attached documents.
 */
using System;
using System.Data;
using System.Configuration;
using System.IO;
public partial class KRA_KraVerification : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    #region CLASS
    /// <summary>
    /// Used only on the first request, to read the database date that seeds both date editors.
    /// </summary>
    DBEngine oDBEngine;
    BusinessLogicLayer.GenericMethod oGenericMethod;
    BusinessLogicLayer.GenericXML oGenericXML;
    BusinessLogicLayer.GenericStoreProcedure oGenericStoreProcedure;
    AspxHelper oAspxHelper;
    /// <summary>
    /// Shared result holder: GetRecords overwrites it on every call, and Page_Load and the ShowData
    /// callback then bind it to the grid.
    /// </summary>
    DataSet dsData = null;
    #endregion
    #region FIELD DECLARATION
    /// <summary>
    /// XML text sent as the KraXML parameter. GetKraSavedXmlFilesData fills it with the merged
    /// saved files for list queries, and AddVerifyData fills it with one record file for saves.
    /// </summary>
    String StrXmlData = String.Empty;
    /// <summary>
    /// GetRecords reads the query fields through these P_ getters, so a field's value at the moment
    /// GetRecords runs is what goes to the stored procedure.
    /// </summary>
    public String P_StrXmlData
    {
        get
        {
            return StrXmlData;
        }
        set
        {
            StrXmlData = value;
        }
    }
    /// <summary>
    /// Formatted as yyyy-MM-dd by SetProperties, or set to 1900-01-01 by AddVerifyData, and sent as
    /// FromDate.
    /// </summary>
    String DateFrom = String.Empty;
    public String P_DateFrom
    {
        get
        {
            return DateFrom;
        }
        set
        {
            DateFrom = value;
        }
    }
    String DateTo = String.Empty;
    public String P_DateTo
    {
        get
        {
            return DateTo;
        }
        set
        {
            DateTo = value;
        }
    }
    /// <summary>
    /// Set to "Record" for list queries and main saves, and to "PartnerRecord" for partner saves.
    /// </summary>
    String CallFor = String.Empty;
    public String P_CallFor
    {
        get
        {
            return CallFor;
        }
        set
        {
            CallFor = value;
        }
    }
    /// <summary>
    /// Takes one of SingleVerifyList, DoubleVerifyList, AddVerify_Main, AddVerify_Partner or empty.
    /// SetProperties resets it to empty, so callers assign it after SetProperties.
    /// </summary>
    String CallBy = String.Empty;
    public String P_CallBy
    {
        get
        {
            return CallBy;
        }
        set
        {
            CallBy = value;
        }
    }
    /// <summary>
    /// Built in the verify callbacks as parameter tokens 1 and 2 joined by an underscore;
    /// GetRecords does not send it.
    /// </summary>
    String ApplCmpID = String.Empty;
    public String P_ApplCmpID
    {
        get
        {
            return ApplCmpID;
        }
        set
        {
            ApplCmpID = value;
        }
    }
    /// <summary>
    /// Comes from the session key userCompanyHierarchy for list queries; AddVerifyData sets it to
    /// empty.
    /// </summary>
    String Company = String.Empty;
    public String P_Company
    {
        get
        {
            return Company;
        }
        set
        {
            Company = value;
        }
    }
    /// <summary>
    /// "0" for list queries and main saves; for a partner save it holds the RowID that the main
    /// save returned.
    /// </summary>
    String ParentPartnerID = String.Empty;
    public String P_ParentPartnerID
    {
        get
        {
            return ParentPartnerID;
        }
        set
        {
            ParentPartnerID = value;
        }
    }
    /// <summary>
    /// Client type token from the callback, trimmed, and compared against "I" and "N" when deciding
    /// whether a record may be saved.
    /// </summary>
    String VerifyClientType = String.Empty;
    #endregion

    /// <summary>
    /// Virtual path resolved with Server.MapPath. Because the page lives in the KRA folder, it
    /// points at the same KRADoc folder that GetKraSavedXmlFilesData builds from MapPath(".").
    /// </summary>
    String xmlPath = "../KRA/KRADoc";


    #region
    /// <summary>
    /// Fills every field GetRecords reads for a list query. The session key userCompanyHierarchy
    /// must be set, or ToString throws. The directory scan in GetKraSavedXmlFilesData runs on every
    /// call.
    /// </summary>
    protected void SetProperties()
    {
        CallFor = "Record";
        CallBy = String.Empty;
        // The editor value is reformatted to year-month-day with a four-digit year, so the stored
        // procedure gets a date string that does not depend on culture.
        DateFrom = Convert.ToDateTime(DtFrom.Value).ToString("yyyy-MM-dd");
        DateTo = Convert.ToDateTime(DtTo.Value).ToString("yyyy-MM-dd");
        Company = Session["userCompanyHierarchy"].ToString();
        ApplCmpID = String.Empty;
        StrXmlData = GetKraSavedXmlFilesData();
        ParentPartnerID = "0";
    }
    #endregion
    #region PAGE EVENTS
    /// <summary>
    /// Runs only on the first request. It calls PageInitializer with MenuChk and then PageAccess,
    /// both with a null parameter array, before any control is loaded.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            string[] parameter = null;
            oGenericMethod = new BusinessLogicLayer.GenericMethod();
            oGenericMethod.PageInitializer(BusinessLogicLayer.GenericMethod.WhichCall.MenuChk, parameter);
            oGenericMethod.PageInitializer(BusinessLogicLayer.GenericMethod.WhichCall.PageAccess, parameter);
        }
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing userid only registers the client SignOff script; the method does not return,
        // so the grid below is still bound.
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SignOff", "<script>SignOff();</script>");
        }
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "heightL", "<script>height();</script>"); // adjust height
        if (!IsPostBack)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "PageLoad", "<script>Page_Load();</script>");
            // Both editors start at the database server's current date, so the first ShowData
            // request covers a single day unless the user changes it.
            oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
            DateTime curDate = oDBEngine.GetDate();
            DtFrom.Value = curDate;
            DtTo.Value = curDate;
        }
        #region BIND GRID
        // Runs on every request, callbacks included. SetProperties is not called here, so
        // GetRecords sends the fields at their initial empty values. An empty or missing result
        // binds the grid through the overload that takes no data.
        oAspxHelper = new AspxHelper();
        dsData = GetRecords();
        if (dsData != null)
        {
            if (dsData.Tables.Count > 0)
            {
                if (dsData.Tables[0].Rows.Count > 0)
                {
                    oAspxHelper.BindGrid(GvVerified, dsData);
                }
                else
                {
                    oAspxHelper.BindGrid(GvVerified);
                }
            }
            else
            {
                oAspxHelper.BindGrid(GvVerified);
            }
        }
        else
        {
            oAspxHelper.BindGrid(GvVerified);
        }
        #endregion
    }

    #endregion
    #region CALL BACK EVENTS
    protected void GvVerified_CustomCallback(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCustomCallbackEventArgs e)
    {
        // The client flags are cleared first, so the client sees only the flags set by the branch
        // that runs now. cpFormNo is not in this list.
        GvVerified.JSProperties["cpSingleVerifyDetail"] = null;
        GvVerified.JSProperties["cpDoubleVerifyDetail"] = null;
        GvVerified.JSProperties["cpMatchStatus"] = null;
        GvVerified.JSProperties["cpApplCmpID"] = null;
        GvVerified.JSProperties["cpClientType"] = null;
        GvVerified.JSProperties["cpAfterVerify"] = null;
        string WhichCall = e.Parameters.Split('~')[0];
        oAspxHelper = new AspxHelper();

        #region SHOW DATA
        if (WhichCall == "ShowData")
        {
            // Any value other than SingleVerification falls through to the double-verification
            // list.
            string VerifyType = e.Parameters.Split('~')[1];
            if (VerifyType == "SingleVerification")
            {
                // SetProperties must run before CallBy is assigned, because it resets CallBy to
                // empty.
                SetProperties();
                CallBy = "SingleVerifyList";
                dsData = GetRecords();
                // The MatchStatus column is hidden for the single list and shown for the double
                // list.
                GvVerified.Columns["MatchStatus"].Visible = false;
                oAspxHelper.BindGrid(GvVerified, dsData);
            }
            else
            {
                SetProperties();
                CallBy = "DoubleVerifyList";
                dsData = GetRecords();
                GvVerified.Columns["MatchStatus"].Visible = true;
                oAspxHelper.BindGrid(GvVerified, dsData);
            }
        }
        #endregion

        #region SINGLE VERIFY DETAIL
        if (WhichCall == "SingleVerifyDetail")
        {
            GvVerified.JSProperties["cpApplCmpID"] = e.Parameters.Split('~')[1] + "_" + e.Parameters.Split('~')[2];
            GvVerified.JSProperties["cpClientType"] = e.Parameters.Split('~')[3];
            GvVerified.JSProperties["cpSingleVerifyDetail"] = "Y";
        }
        #endregion

        #region DOUBLE VERIFY DETAIL
        // Needs six tokens. Token 4 becomes cpMatchStatus and token 5 becomes cpFormNo, alongside
        // the same ID and client type as the single branch.
        if (WhichCall == "DoubleVerifyDetail")
        {
            GvVerified.JSProperties["cpApplCmpID"] = e.Parameters.Split('~')[1] + "_" + e.Parameters.Split('~')[2];
            GvVerified.JSProperties["cpClientType"] = e.Parameters.Split('~')[3];
            GvVerified.JSProperties["cpMatchStatus"] = e.Parameters.Split('~')[4];
            GvVerified.JSProperties["cpFormNo"] = e.Parameters.Split('~')[5];
            GvVerified.JSProperties["cpDoubleVerifyDetail"] = "Y";
        }
        #endregion

        #region SINGLE FORM VERIFY
        if (WhichCall == "SingleFormVerify")
        {
            string SelfFileName = null; string EntryProfileType = null;
            ApplCmpID = e.Parameters.Split('~')[1] + "_" + e.Parameters.Split('~')[2];
            VerifyClientType = e.Parameters.Split('~')[3].Trim();
            // Finds the first Verifying file, in ordinal name order, whose name contains the
            // joined ID. If none is found the name is empty: EntryProfileType becomes P, and the
            // save method finds no such file and does nothing.
            SelfFileName = GetXmlFileName("Main", ApplCmpID, "SingleVerifyType");
            // The profile letter is later used to build the KRADocRecords_ file name in
            // DocSaveDB_Backup_Process.
            if (SelfFileName.Contains("_F_")) EntryProfileType = "F";
            else EntryProfileType = "P";
            KraRecord_DocCheck_DataSave_DocMove_FilesBackup(SelfFileName, ApplCmpID, VerifyClientType, EntryProfileType);

            // Set whether or not anything was saved; it only tells the client that the verify call
            // finished.
            GvVerified.JSProperties["cpAfterVerify"] = "T";
        }
        #endregion

        #region DOUBLE FORM VERIFY

        if (WhichCall == "DoubleFormVerify")
        {
            string SelfFileName = null; string EntryProfileType = null;
            ApplCmpID = e.Parameters.Split('~')[1] + "_" + e.Parameters.Split('~')[2];
            VerifyClientType = e.Parameters.Split('~')[3].Trim();
            // DoubleVerifyType restricts the match to names containing _C_. A found file therefore
            // always yields profile C, and an empty name yields an empty profile.
            SelfFileName = GetXmlFileName("Main", ApplCmpID, "DoubleVerifyType");
            if (SelfFileName.Contains("_C_")) EntryProfileType = "C";
            else EntryProfileType = "";
            KraRecord_DocCheck_DataSave_DocMove_FilesBackup(SelfFileName, ApplCmpID, VerifyClientType, EntryProfileType);

            GvVerified.JSProperties["cpAfterVerify"] = "T";

        }
        #endregion
    }

    #endregion
    #region

    /// <summary>
    /// Maps "I" (after trimming) to Individual; every other value, including empty, maps to
    /// Non-Individual.
    /// </summary>
    protected string GetClientCat(string clientCat)
    {
        string ClientCat = String.Empty;
        if (clientCat.Trim() == "I")
        {
            ClientCat = "Individual";
        }
        else
        {
            ClientCat = "Non-Individual";
        }
        return ClientCat;
    }
    /// <summary>
    /// Returns HTML markup for display. Only category "N" is checked: it shows Complete when the
    /// flag is "1", or an orange tooltip link asking for partner document verification. Every other
    /// category shows a grey Not Applicable span.
    /// </summary>
    protected string GetPartnerDocVerify(string clientCat, string verifyPartnerDoc)
    {
        string PartnerDocVerify = String.Empty;
        if (clientCat.Trim() == "N")
        {
            if (verifyPartnerDoc == "1")
            {
                PartnerDocVerify = "Complete";
            }
            else
            {
                PartnerDocVerify = "<a href=\"javascript:void(0);\" class='tip' style=\"color:#BF6A15\">" + "InComplete" + "<span>Please Click Edit Link To Verify Attached Partner Document(s).</span></a>";
            }
        }
        else
        {
            PartnerDocVerify = "<span style=\"color: #ccc\">Not Applicable</span>";
        }
        return PartnerDocVerify;
    }
    /// <summary>
    /// Builds a display status from the match state and document flags. An individual ("I") needs
    /// only DocVerified "1", while any other category also needs DocVerifiedContactPerson "1". Only
    /// Matched or Single can reach "Verify". Every other combination returns an orange tooltip link
    /// whose text names what is missing.
    /// </summary>
    protected string GetVerifyStatus(string MatchStat, string ClientCat, string DocVerified, string DocVerifiedContactPerson)
    {
        string VerifyStatus = String.Empty;

        #region INDIVIDUAL CLIENT

        if (ClientCat.Trim() == "I")
        {
            if (MatchStat.Trim() == "Matched" || MatchStat.Trim() == "Single")
            {
                if (DocVerified.Trim() == "1")
                {
                    VerifyStatus = "Verify";
                }
                else
                {
                    if (MatchStat.Trim() == "Single")
                    {
                        VerifyStatus = "<a href=\"javascript:void(0);\" class='tip' style=\"color:#BF6A15\">" + "Not Verify" + "<span>Check If Documents Is Verified.</span></a>";
                    }
                    else if (MatchStat.Trim() == "Matched")
                    {
                        VerifyStatus = "<a href=\"javascript:void(0);\" class='tip' style=\"color:#BF6A15\">" + "Not Verify" + "<span>Check If Documents Is Verified.</span></a>";
                    }
                }
            }
            else
            {
                // Any match state other than Matched or Single, including unexpected values, lands
                // here; only UnMatched with documents verified gets the shorter message.
                if (MatchStat.Trim() == "UnMatched" && DocVerified.Trim() == "1")
                {
                    VerifyStatus = "<a href=\"javascript:void(0);\" class='tip' style=\"color:#BF6A15\">" + "Not Verify" + "<span>Entered Data Not Matched.</span></a>";
                }
                else
                {
                    VerifyStatus = "<a href=\"javascript:void(0);\" class='tip' style=\"color:#BF6A15\">" + "Not Verify" + "<span>Entered Data Not Matched And Check If Documents Is Verified.</span></a>";
                }
            }
        }
        #endregion
        #region NON-INDIVIDUAL CLIENT
        else
        {
            // Example: MatchStat Single, DocVerified "1", DocVerifiedContactPerson "0" fails the
            // both-flags test and picks the partner-documents message.
            if (MatchStat.Trim() == "Matched" || MatchStat.Trim() == "Single")
            {
                if (DocVerified.Trim() == "1" && DocVerifiedContactPerson.Trim() == "1")
                {
                    VerifyStatus = "Verify";
                }
                else
                {
                    // The six else-if branches cover every remaining combination of Single or
                    // Matched with the two flags, so this block always assigns a message.
                    if (MatchStat.Trim() == "Single" && DocVerified.Trim() == "1" && DocVerifiedContactPerson.Trim() != "1")
                    {
                        VerifyStatus = "<a href=\"javascript:void(0);\" class='tip' style=\"color:#BF6A15\">" + "Not Verify" + "<span>Check If Partner Documents Is Verified.</span></a>";
                    }
                    else if (MatchStat.Trim() == "Single" && DocVerified.Trim() != "1" && DocVerifiedContactPerson.Trim() == "1")
                    {
                        VerifyStatus = "<a href=\"javascript:void(0);\" class='tip' style=\"color:#BF6A15\">" + "Not Verify" + "<span>Check If Documents Is Verified.</span></a>";
                    }
                    else if (MatchStat.Trim() == "Single" && DocVerified.Trim() != "1" && DocVerifiedContactPerson.Trim() != "1")
                    {
                        VerifyStatus = "<a href=\"javascript:void(0);\" class='tip' style=\"color:#BF6A15\">" + "Not Verify" + "<span>Check If Documents And Partner Documents Is Verified.</span></a>";
                    }
                    else if (MatchStat.Trim() == "Matched" && DocVerified.Trim() == "1" && DocVerifiedContactPerson.Trim() != "1")
                    {
                        VerifyStatus = "<a href=\"javascript:void(0);\" class='tip' style=\"color:#BF6A15\">" + "Not Verify" + "<span>Check If Partner Documents Is Verified.</span></a>";
                    }
                    else if (MatchStat.Trim() == "Matched" && DocVerified.Trim() != "1" && DocVerifiedContactPerson.Trim() == "1")
                    {
                        VerifyStatus = "<a href=\"javascript:void(0);\" class='tip' style=\"color:#BF6A15\">" + "Not Verify" + "<span>Check If Documents Is Verified.</span></a>";
                    }
                    else if (MatchStat.Trim() == "Matched" && DocVerified.Trim() != "1" && DocVerifiedContactPerson.Trim() != "1")
                    {
                        VerifyStatus = "<a href=\"javascript:void(0);\" class='tip' style=\"color:#BF6A15\">" + "Not Verify" + "<span>Check If Documents And Partner Documents Is Verified.</span></a>";
                    }
                }
            }
            else
            {
                // As in the individual branch, an unknown match state falls to the final else,
                // whose message names both document checks.
                if (MatchStat.Trim() == "UnMatched" && DocVerified.Trim() == "1" && DocVerifiedContactPerson.Trim() != "1")
                {
                    VerifyStatus = "<a href=\"javascript:void(0);\" class='tip' style=\"color:#BF6A15\">" + "Not Verify" + "<span>Entered Data Not Matched And Check If Partner Documents Is Verified.</span></a>";
                }
                else if (MatchStat.Trim() == "UnMatched" && DocVerified.Trim() != "1" && DocVerifiedContactPerson.Trim() == "1")
                {
                    VerifyStatus = "<a href=\"javascript:void(0);\" class='tip' style=\"color:#BF6A15\">" + "Not Verify" + "<span>Entered Data Not Matched And Check If Documents Is Verified.</span></a>";
                }
                else if (MatchStat.Trim() == "UnMatched" && DocVerified.Trim() == "1" && DocVerifiedContactPerson.Trim() == "1")
                {
                    VerifyStatus = "<a href=\"javascript:void(0);\" class='tip' style=\"color:#BF6A15\">" + "Not Verify" + "<span>Entered Data Not Matched.</span></a>";
                }
                else
                {
                    VerifyStatus = "<a href=\"javascript:void(0);\" class='tip' style=\"color:#BF6A15\">" + "Not Verify" + "<span>Entered Data Not Matched And Check If Documents and Partner Documents Is Verified.</span></a>";
                }


            }
        }
        #endregion
        return VerifyStatus;
    }
    #endregion
    #region PRIVATE METHODS
    /// <summary>
    /// Each parameter is one pipe-delimited string in the order name, database type, size, value,
    /// direction; size -1 is used for Company, KraXML and KraXMLMakerPartner. FormNo and
    /// KraXMLMakerPartner are always sent empty. The result is both stored in dsData and returned.
    /// </summary>
    protected DataSet GetRecords()
    {
        String[] parameter = new string[9];
        parameter[0] = "CallFor" + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamDBType.varchar + "|" + 30 + "|" + P_CallFor + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamType.Input;
        parameter[1] = "CallBy" + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamDBType.varchar + "|" + 100 + "|" + P_CallBy + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamType.Input;
        parameter[2] = "FromDate" + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamDBType.DateTime + "|" + 30 + "|" + P_DateFrom + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamType.Input;
        parameter[3] = "ToDate" + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamDBType.DateTime + "|" + 30 + "|" + P_DateTo + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamType.Input;
        parameter[4] = "FormNo" + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamDBType.varchar + "|" + 16 + "|" + String.Empty + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamType.Input;
        parameter[5] = "Company" + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamDBType.varchar + "|" + (-1) + "|" + P_Company + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamType.Input;
        parameter[6] = "KraXML" + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamDBType.varchar + "|" + (-1) + "|" + P_StrXmlData + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamType.Input;
        parameter[7] = "KraXMLMakerPartner" + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamDBType.varchar + "|" + (-1) + "|" + String.Empty + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamType.Input;
        parameter[8] = "ParentPartnerID" + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamDBType.varchar + "|" + 16 + "|" + P_ParentPartnerID + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamType.Input;

        oGenericStoreProcedure = new BusinessLogicLayer.GenericStoreProcedure();
        dsData = oGenericStoreProcedure.Procedure_DataSet(parameter, "KraVerification");
        return dsData;
    }
    /// <summary>
    /// Joins the full paths of KRADoc files whose names contain _Saved or _Verifying but not
    /// PartnerRecords. GenericXML.AppendXMLFiles merges them and returns a file path, which is
    /// loaded into a DataSet to produce one XML string. If the folder is missing or nothing
    /// matches, StrXmlData keeps its current value, which is empty on a fresh request.
    /// </summary>
    protected string GetKraSavedXmlFilesData()
    {
        string SelfFilesPath = null;
        string tempPath = Server.MapPath(".") + "\\KRADoc";
        DirectoryInfo dirInfo = new DirectoryInfo(tempPath);
        string LatestSelfTempFilePath = null;
        if (dirInfo.Exists)
        {
            FileInfo[] fileArr = dirInfo.GetFiles();
            foreach (FileInfo file in fileArr)
            {
                if(!file.Name.Contains("PartnerRecords"))
                {
                if (file.Name.Contains("_Saved") || file.Name.Contains("_Verifying"))
                {
                    if (SelfFilesPath == null)
                    {
                        SelfFilesPath = file.FullName;
                    }
                    else
                    {
                        // Paths are collected as one '~'-joined string and split back into an
                        // array before merging.
                        SelfFilesPath = SelfFilesPath + "~" + file.FullName;
                    }
                }
                }
            }
            if (SelfFilesPath != null)
            {
                string[] filesArr = SelfFilesPath.Split('~');
                oGenericXML = new BusinessLogicLayer.GenericXML();
                LatestSelfTempFilePath = oGenericXML.AppendXMLFiles(tempPath, filesArr);
            }
            if (LatestSelfTempFilePath != null)
            {
                DataSet dsKra = new DataSet();
                dsKra.ReadXml(LatestSelfTempFilePath);
                StrXmlData = dsKra.GetXml();
            }
        }
        return StrXmlData;
    }

    /// <summary>
    /// Returns a bare file name, not a path, or empty when the folder is missing or nothing
    /// matches. Sorting by ordinal name makes the first match stable between calls. Main mode wants
    /// non-partner files containing Verifying and the identifier, plus _C_ for DoubleVerifyType;
    /// any other mode wants a PartnerRecords file containing the identifier.
    /// </summary>
    protected string GetXmlFileName(string WhichCallBy, string fileIdentifier, string verifyType)
    {
        string SelfFileName = String.Empty;
        DirectoryInfo kraXmlDocInfo = new DirectoryInfo(Server.MapPath(xmlPath));
        if (kraXmlDocInfo.Exists)
        {
            FileInfo[] fileArr = kraXmlDocInfo.GetFiles();
            Array.Sort(fileArr, (x, y) => String.CompareOrdinal(x.Name, y.Name));
            foreach (FileInfo file in fileArr)
            {

                if (WhichCallBy == "Main")
                {
                    if (file.Name.Contains("PartnerRecords") || !file.Name.Contains("Verifying") || !file.Name.Contains(fileIdentifier))
                    {
                        continue;
                    }
                    else
                    {
                        if (verifyType == "DoubleVerifyType")
                        {
                            if (!file.Name.Contains("_C_")) { continue; }
                        }

                        SelfFileName = file.Name;
                        break;
                    }
                }
                else
                {
                    if (file.Name.Contains("PartnerRecords") && file.Name.Contains(fileIdentifier))
                    {
                        SelfFileName = file.Name;
                        break;
                    }
                }
            }
        }

        return SelfFileName;
    }
    /// <summary>
    /// Loads one KRADoc XML file as the KraXML text and overwrites every field GetRecords reads, so
    /// no list values set earlier in the request carry over. AddVerify_Main saves a main record;
    /// anything else saves a partner record under the given parent ID.
    /// </summary>
    protected DataSet AddVerifyData(string WhichCallBy, string fileName, string Partner_MainID)
    {
        DataSet KraDataSet = new DataSet();
        KraDataSet.ReadXml(Server.MapPath(xmlPath + "/" + fileName));
        StrXmlData = KraDataSet.GetXml();
        if (WhichCallBy == "AddVerify_Main")
        {
            CallFor = "Record";
        }
        else
        {
            CallFor = "PartnerRecord";
        }

        CallBy = WhichCallBy;
        DateFrom = "1900-01-01";
        DateTo = "1900-01-01";
        Company = String.Empty;
        ParentPartnerID = Partner_MainID;
        return GetRecords();
    }
    /// <summary>
    /// Runs only if the named file exists. It reads the first cell of three columns from
    /// NewDataSet/KRA: the form number and two completion flags. Client "I" needs the first flag to
    /// be "1", and "N" needs both; any other type never saves. A main save that returns RowID "0",
    /// or no rows, skips every later save and file move.
    /// </summary>
    protected void KraRecord_DocCheck_DataSave_DocMove_FilesBackup(string SelfFileName, string aplictn_CompID, string clientType, string EntryProfileType)
    {
        if (File.Exists(Server.MapPath(xmlPath + "/" + SelfFileName)))
        {
            oGenericXML = new BusinessLogicLayer.GenericXML();
            String[,] KRAProfileDetail = oGenericXML.XmlMethods(BusinessLogicLayer.GenericXML.XWhichMethod.GetXmlData, xmlPath + "/", SelfFileName, "NewDataSet/KRA", null, -1, 4);

            String FormNumber = KRAProfileDetail[0, 0];

            String[,] DocumentLedgarCompleted = oGenericXML.XmlMethods(BusinessLogicLayer.GenericXML.XWhichMethod.GetXmlData, xmlPath + "/", SelfFileName, "NewDataSet/KRA", null, -1, 77);

            String[,] DocumentPartnerLedgarCompleted = oGenericXML.XmlMethods(BusinessLogicLayer.GenericXML.XWhichMethod.GetXmlData, xmlPath + "/", SelfFileName, "NewDataSet/KRA", null, -1, 78);



            bool FileSaveToPayG = false;
            if (clientType.Trim() == "I")
            {
                if (DocumentLedgarCompleted[0, 0] == "1")
                {
                    FileSaveToPayG = true;
                }
            }
            else if (clientType.Trim() == "N")
            {
                if (DocumentLedgarCompleted[0, 0] == "1" && DocumentPartnerLedgarCompleted[0, 0] == "1")
                {
                    FileSaveToPayG = true;
                }
            }

            if (FileSaveToPayG)
            {
                #region SAVE KRA DATA

                // The RowID of the first row of the main save's result becomes the parent ID for
                // the partner save.
                DataSet kraConfirmationDataSet = AddVerifyData("AddVerify_Main", SelfFileName, "0");
                string Partner_MainID = "0";
                if (kraConfirmationDataSet.Tables.Count > 0)
                {
                    if (kraConfirmationDataSet.Tables[0].Rows.Count > 0)
                    {
                        Partner_MainID = kraConfirmationDataSet.Tables[0].Rows[0]["RowID"].ToString();
                    }
                }

                if (Partner_MainID != "0")
                {
                    if (clientType.Trim() == "N")
                    {
                        #region SAVE Non-IND KRA-PARTNER DATA

                        // If no partner file exists, no document save runs for this "N" client,
                        // but the main file below is still moved.
                        string PartnerVerifyingXMLFileName = GetXmlFileName("Partner", aplictn_CompID, "PartnerVerifyType");
                        if (File.Exists(Server.MapPath(xmlPath + "/" + PartnerVerifyingXMLFileName)))
                        {
                            DataSet kraPartnerConfirmationDataSet = AddVerifyData("AddVerify_Partner", PartnerVerifyingXMLFileName, Partner_MainID);
                            string resultPartner = null;
                            if (kraPartnerConfirmationDataSet != null)
                            {
                                if (kraPartnerConfirmationDataSet.Tables.Count > 0)
                                {
                                    if (kraPartnerConfirmationDataSet.Tables[0].Rows.Count > 0)
                                    {
                                        resultPartner = kraPartnerConfirmationDataSet.Tables[0].Rows[0]["Result"].ToString();
                                    }
                                }
                            }

                            // Documents are saved only when the partner save reports
                            // Partner_Record_Verified; the partner file is moved to the log either
                            // way.
                            if (resultPartner == "Partner_Record_Verified")
                            {
                                DocSaveDB_Backup_Process(aplictn_CompID, EntryProfileType, FormNumber);
                            }
                            kraPartnerConfirmationDataSet.Dispose();

                            #region KRA-PARTNER_VERIFYING_FILE_MOVE
                            // File.Move throws if the source is missing or the target already
                            // exists. For a _C_ name, the matching _M_ file (every _C_ replaced by
                            // _M_) must also be in KRADoc.
                            File.Move(Server.MapPath(xmlPath + "/" + PartnerVerifyingXMLFileName), Server.MapPath("../KRA/KRALog/KRADoc/" + PartnerVerifyingXMLFileName));
                            if (PartnerVerifyingXMLFileName.Contains("_C_"))
                            {
                                PartnerVerifyingXMLFileName = PartnerVerifyingXMLFileName.Replace("_C_", "_M_");
                                File.Move(Server.MapPath(xmlPath + "/" + PartnerVerifyingXMLFileName), Server.MapPath("../KRA/KRALog/KRADoc/" + PartnerVerifyingXMLFileName));
                            }
                            #endregion
                        }
                        #endregion
                    }
                    else
                    {
                        #region SAVE IND KRA DATA

                        DocSaveDB_Backup_Process(aplictn_CompID, EntryProfileType, FormNumber);

                        #endregion
                    }
                    #region KRA_VERIFY_CLIENT_FILE_MOVE

                    // The main Verifying file, and its _M_ counterpart for _C_ names, move to
                    // KRALog/KRADoc once the main save returns a nonzero RowID.
                    File.Move(Server.MapPath(xmlPath + "/" + SelfFileName), Server.MapPath("../KRA/KRALog/KRADoc/" + SelfFileName));
                    if (SelfFileName.Contains("_C_"))
                    {
                        SelfFileName = SelfFileName.Replace("_C_", "_M_");
                        File.Move(Server.MapPath(xmlPath + "/" + SelfFileName), Server.MapPath("../KRA/KRALog/KRADoc/" + SelfFileName));
                    }
                    #endregion
                }
                kraConfirmationDataSet.Dispose();

                #endregion
            }

        }
    }
    /// <summary>
    /// Builds an extension-less name such as KRADocRecords_123_7_F from the ID and profile, and
    /// does nothing if that file is absent. Kra_Insert_AttachDoc receives the form number, the
    /// session UserID (which must parse as an integer) and the file's XML. Documents are shifted
    /// only when the first cell of the result is Document_Verified.
    /// </summary>
    protected void DocSaveDB_Backup_Process(string aplictn_CompID, string EntryProfileType, string FormNumber)
    {
        string DocVerifiedXMLFileName = "KRADocRecords_" + aplictn_CompID + "_" + EntryProfileType;

        if (File.Exists(Server.MapPath(xmlPath + "/" + DocVerifiedXMLFileName)))
        {
            DataSet KraDocDataSet = new DataSet();
            KraDocDataSet.ReadXml(Server.MapPath(xmlPath + "/" + DocVerifiedXMLFileName));
            string Storage = KraDocDataSet.GetXml();
            DataSet dsFileSave = null;
            if (Storage != null)
            {
                #region IF VERIFIED FILE SAVE INTO KRA PAYUG ATTACH TABLE

                String[] paramAttach = new string[3];
                paramAttach[0] = "ContactID" + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamDBType.varchar + "|" + 20 + "|" + FormNumber + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamType.Input;
                paramAttach[1] = "VerifyUser" + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamDBType.integer + "|" + 10 + "|" + Convert.ToInt32(Session["UserID"].ToString()) + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamType.Input;
                paramAttach[2] = "KraDocXML" + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamDBType.varchar + "|" + (-1) + "|" + Storage + "|" + BusinessLogicLayer.GenericStoreProcedure.ParamType.Input;
                oGenericStoreProcedure = new BusinessLogicLayer.GenericStoreProcedure();
                dsFileSave = oGenericStoreProcedure.Procedure_DataSet(paramAttach, "Kra_Insert_AttachDoc");

                #endregion
            }
            if (dsFileSave.Tables[0].Rows.Count > 0)
            {
                if (dsFileSave.Tables[0].Rows[0][0].ToString() == "Document_Verified")
                {
                    Doc_Shift_Process(DocVerifiedXMLFileName);
                    // True when the profile is C. The matching KRADocRecords_ file ending in _M is
                    // then shifted as well.
                    if (DocVerifiedXMLFileName.Contains(aplictn_CompID + "_C"))
                    {
                        DocVerifiedXMLFileName = "KRADocRecords_" + aplictn_CompID + "_M";
                        Doc_Shift_Process(DocVerifiedXMLFileName);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Reads the value at one column of each NewDataSet/KRADocRecord element and splits it on '~'.
    /// Token 0 names a subfolder and token 1 is the file path under KRADoc. Listed files that are
    /// absent are skipped. The records XML itself is then moved to KRALog/KRADoc, so it must still
    /// be in KRADoc.
    /// </summary>
    protected void Doc_Shift_Process(string DocXml)
    {
        oGenericXML = new BusinessLogicLayer.GenericXML();
        String[,] OriginalFilesDetail = oGenericXML.XmlMethods(BusinessLogicLayer.GenericXML.XWhichMethod.GetXmlData, xmlPath + "/", DocXml, "NewDataSet/KRADocRecord", null, -1, 4);
        for (int i = 0; i < OriginalFilesDetail.GetLength(0); i++)
        {
            string NameOfFile = OriginalFilesDetail[i, 0].Split('~')[1];
            if (File.Exists(Server.MapPath(xmlPath + "/" + NameOfFile)))
            {
                //STORED IN DOCUMENT FOLDER
                DirectoryInfo docFolderPath = new DirectoryInfo(Server.MapPath("../Documents/" + OriginalFilesDetail[i, 0].Split('~')[0]));
                if (docFolderPath.Exists)
                {
                    // The copy to Documents must come before the move below, because the move
                    // removes the KRADoc source. The copy overwrites only when the folder already
                    // existed.
                    File.Copy(Server.MapPath(xmlPath + "/" + NameOfFile), Server.MapPath("../Documents/" + NameOfFile), true);
                }
                else
                {
                    docFolderPath.Create();
                    File.Copy(Server.MapPath(xmlPath + "/" + NameOfFile), Server.MapPath("../Documents/" + NameOfFile));
                }


                //MOVE KRA DOCS FOLDER
                DirectoryInfo kraLogDocFolderPath = new DirectoryInfo(Server.MapPath("../KRA/KRALog/Documents/" + OriginalFilesDetail[i, 0].Split('~')[0]));
                if (kraLogDocFolderPath.Exists)
                {
                    // File.Delete does not throw when the file is missing, so this clears any
                    // earlier copy and keeps the move from failing on an existing target.
                    File.Delete(Server.MapPath("../KRA/KRALog/Documents/" + NameOfFile));
                    File.Move(Server.MapPath(xmlPath + "/" + NameOfFile), Server.MapPath("../KRA/KRALog/Documents/" + NameOfFile));
                }
                else
                {
                    // A newly created log folder has no earlier copy, so the move goes ahead
                    // without a delete.
                    kraLogDocFolderPath.Create();
                    File.Move(Server.MapPath(xmlPath + "/" + NameOfFile), Server.MapPath("../KRA/KRALog/Documents/" + NameOfFile));
                }
            }
        }

        File.Move(Server.MapPath(xmlPath + "/" + DocXml), Server.MapPath("../KRA/KRALog/KRADoc/" + DocXml));
    }
    #endregion
}
