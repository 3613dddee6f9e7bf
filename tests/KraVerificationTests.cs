using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using MySqlConnector;
using Xunit;

// The page's jobs in the running site (tests/run starts it), as a signed-in user runs them through the grid's callbacks,
// on KRA files that each test writes into KRA/KRADoc under application numbers and a company of this run's own.
public class KraVerificationTests : IDisposable
{
    /// <summary>
    /// Climbs from the test binaries' folder through its parents to the first one holding
    /// Web.config, taken as the site root.
    /// </summary>
    static readonly string Root = FindRoot();
    static readonly string KraDoc = Path.Combine(Root, "KRA", "KRADoc");
    static readonly string KraLogDoc = Path.Combine(Root, "KRA", "KRALog", "KRADoc");
    /// <summary>
    /// Time of day to the millisecond, so 14:03:07.123 gives "140307123" and the company
    /// "X140307123", keeping this run's application numbers and company apart from other runs.
    /// </summary>
    static readonly string Run = DateTime.Now.ToString("HHmmssfff");
    static readonly string Company = "X" + Run;
    /// <summary>
    /// The first add element anywhere in Web.config whose key is DBConnectionDefault, the same
    /// setting GenericStoreProcedure reads, so Scalar queries the site's own database.
    /// </summary>
    static readonly string Db = XDocument.Load(Path.Combine(Root, "Web.config")).Descendants("add")
        .First(e => (string)e.Attribute("key") == "DBConnectionDefault").Attribute("value").Value;
    /// <summary>
    /// Each path a test creates under KRA/KRADoc, deleted again by Dispose.
    /// </summary>
    readonly List<string> written = new List<string>();

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Web.config"))) dir = dir.Parent;
        return dir.FullName;
    }

    public void Dispose()
    {
        foreach (string file in written) File.Delete(file);
    }

    // A browser's session: signs in through the stand-in, which opens the page, then makes the grid's callbacks.
    class Session
    {
        /// <summary>
        /// The cookie container carries the ASP.NET session cookie from the sign-in to later
        /// callbacks, which is what makes them signed in.
        /// </summary>
        readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
            { BaseAddress = new Uri("http://127.0.0.1:8080/") };
        /// <summary>
        /// The html answered by SignIn, whose hidden fields Callback posts back, so SignIn has to
        /// run before Callback.
        /// </summary>
        string page;

        public string Get(string path) => client.GetStringAsync(path).Result;

        public HttpResponseMessage SignIn(string user, string companies)
        {
            // Starts from the sign-in form's hidden fields and adds the user id and a
            // comma-separated company list.
            var form = Hidden(Get("stubs/SignIn.aspx"));
            form["txtUserID"] = user;
            form["txtCompanies"] = companies;
            form["btnSignIn"] = "Sign in";
            var response = client.PostAsync("stubs/SignIn.aspx", new FormUrlEncodedContent(form)).Result;
            page = response.Content.ReadAsStringAsync().Result;
            return response;
        }

        /// <summary>
        /// Posts the page form as an ASP.NET client callback: __CALLBACKID names the grid,
        /// __CALLBACKPARAM reaches its CustomCallback as Parameters, and DtFrom and DtTo are read
        /// back by the date editors, defaulting to the whole of 2020.
        /// </summary>
        public JsonElement Callback(string parameter, string from = "2020-01-01", string to = "2020-12-31")
        {
            var form = Hidden(page);
            form["DtFrom"] = from;
            form["DtTo"] = to;
            form["__CALLBACKID"] = "GvVerified";
            form["__CALLBACKPARAM"] = parameter;
            string answer = client.PostAsync("KRA/KraVerification.aspx", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
            int bar = answer.IndexOf('|');
            // The answer starts with a length and a bar; that many characters after the bar are
            // skipped and the rest parsed, so "3|abc{...}" parses "{...}" from index 5.
            return JsonDocument.Parse(answer.Substring(bar + 1 + int.Parse(answer.Substring(0, bar)))).RootElement;
        }

        /// <summary>
        /// Takes name and value of each field whose name starts with two underscores and comes
        /// before its value in the tag; a name found twice makes ToDictionary throw.
        /// </summary>
        static Dictionary<string, string> Hidden(string html) => Regex.Matches(html, "name=\"(__\\w+)\"[^>]*value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
    }

    /// <summary>
    /// User 1 with company C1 and this run's company, so the test's own records fall within the
    /// user's companies.
    /// </summary>
    static Session SignedIn()
    {
        var session = new Session();
        session.SignIn("1", "C1, " + Company);
        return session;
    }

    static string Html(JsonElement answer) => answer.GetProperty("html").GetString();

    /// <summary>
    /// The one row segment holding the application number as a whole cell text; Single throws when
    /// no row or more than one row holds it.
    /// </summary>
    static string Row(string html, string app) => html.Split("<tr>").Single(row => row.Contains(">" + app + "<"));

    static object Scalar(string sql, object p = null)
    {
        using var con = new MySqlConnection(Db);
        using var cmd = new MySqlCommand(sql, con);
        cmd.Parameters.AddWithValue("@p", p);
        con.Open();
        return cmd.ExecuteScalar();
    }

    string Write(string name, XElement content)
    {
        string path = Path.Combine(KraDoc, name);
        content.Save(path);
        written.Add(path);
        return path;
    }

    // A record file as the KRA entry screens write it: 79 elements in their fixed order.
    void WriteRecord(string app, string type, string date, string clientCat, string doc, string partnerDoc, string status = "Verifying", string detail = "same", string company = null)
    {
        company ??= Company;
        var names = new[] { "ApplicationNo", "CompanyID", "EntryProfileType", "EntryDate", "FormNo", "ClientCat", "ApplicantName" };
        var values = new[] { app, company, type, date, "F" + app, clientCat, "Applicant " + app };
        Write($"KRA_{app}_{company}_{type}_{status}.xml", new XElement("NewDataSet", new XElement("KRA",
            names.Select((name, i) => new XElement(name, values[i])),
            Enumerable.Range(7, 70).Select(i => new XElement("Detail" + i, i == 40 ? detail : "d" + i)),
            new XElement("DocumentLedgarCompleted", doc), new XElement("DocumentPartnerLedgarCompleted", partnerDoc))));
    }

    /// <summary>
    /// One KRAPartner element per name, all with the same PAN, in a file the verify step moves
    /// along with the record.
    /// </summary>
    void WritePartners(string app, string type, params string[] partners) =>
        Write($"PartnerRecords_{app}_{Company}_{type}_Verifying.xml", new XElement("NewDataSet",
            partners.Select(name => new XElement("KRAPartner", new XElement("PartnerName", name), new XElement("PAN", "ABCDE1234F")))));

    /// <summary>
    /// Puts each scan under KRA/KRADoc/{app} and lists them in a KRADocRecords file that has no
    /// .xml extension, each DocPath given as "{app}~{app}/{file}".
    /// </summary>
    void WriteDocuments(string app, string type, params string[] files)
    {
        Directory.CreateDirectory(Path.Combine(KraDoc, app));
        foreach (string file in files)
        {
            File.WriteAllText(Path.Combine(KraDoc, app, file), "scan");
            written.Add(Path.Combine(KraDoc, app, file));
        }
        Write($"KRADocRecords_{app}_{Company}_{type}", new XElement("NewDataSet", files.Select(file => new XElement("KRADocRecord",
            new XElement("DocumentID", 1), new XElement("ApplicationNo", app), new XElement("DocType", "Proof"),
            new XElement("DocName", file), new XElement("DocPath", $"{app}~{app}/{file}")))));
    }

    /// <summary>
    /// True only when the file is in KRA/KRALog/KRADoc and no longer in KRA/KRADoc.
    /// </summary>
    static bool Moved(string name) => File.Exists(Path.Combine(KraLogDoc, name)) && !File.Exists(Path.Combine(KraDoc, name));

    [Fact]
    public void OpenPage_SignedIn_ShowsTheDatabaseDateAndNoRows()
    {
        // Sign-in opens the page; both date editors start at the database server's date, compared
        // as yyyy-MM-dd, and the empty grid shows its no-data row.
        var response = new Session().SignIn("1", "C1");
        string html = response.Content.ReadAsStringAsync().Result;
        string today = Convert.ToDateTime(Scalar("SELECT NOW()")).ToString("yyyy-MM-dd");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains($"name=\"DtFrom\" value=\"{today}\"", html);
        Assert.Contains($"name=\"DtTo\" value=\"{today}\"", html);
        Assert.Contains("No data to display", html);
        Assert.DoesNotContain("SignOff();</script>", html);
    }

    [Fact]
    public void OpenPage_NotSignedIn_SignsOff()
    {
        // Without a session PageInitializer lets the request through, and the page answers with
        // its SignOff script instead.
        Assert.Contains("<script>SignOff();</script>", new Session().Get("KRA/KraVerification.aspx"));
    }

    [Fact]
    public void OpenPage_UserWithoutTheRight_IsRefused()
    {
        // User 2 has no right on the page, so PageInitializer's count is zero and it ends the
        // response with 403.
        Assert.Equal(HttpStatusCode.Forbidden, new Session().SignIn("2", "C1").StatusCode);
    }

    [Fact]
    public void SingleList_ShowsSingleEntriesWithinTheDatesAndTheUsersCompanies()
    {
        // SF and SP sit on the two ends of the range and are listed, SP with type P and status
        // Saved; SO falls a day after it, SM is a maker entry and SC is under a company the user
        // lacks.
        WriteRecord("SF" + Run, "F", "2020-03-01", "I", "1", "0");
        WriteRecord("SP" + Run, "P", "2020-03-31", "N", "1", "1", "Saved");
        WriteRecord("SO" + Run, "F", "2020-04-01", "I", "1", "0");
        WriteRecord("SM" + Run, "M", "2020-03-10", "I", "1", "0");
        WriteRecord("SC" + Run, "F", "2020-03-10", "I", "1", "0", company: "Y" + Run);
        var session = SignedIn();
        string html = Html(session.Callback("ShowData~SingleVerification", "2020-03-01", "2020-03-31"));
        Assert.Contains(">SF" + Run + "<", html);
        Assert.Contains(">SP" + Run + "<", html);
        Assert.DoesNotContain(">SO" + Run + "<", html);
        Assert.DoesNotContain(">SM" + Run + "<", html);
        Assert.DoesNotContain(">SC" + Run + "<", html);
        Assert.DoesNotContain("Match Status", html);
        // A range with no entries gives the grid's no-data row.
        Assert.Contains("No data to display", Html(session.Callback("ShowData~SingleVerification", "2019-01-01", "2019-12-31")));
    }

    [Fact]
    public void DoubleList_PairsMakerAndChecker_MatchedOrUnMatched()
    {
        // DA's maker and checker files are equal, DB's differ in Detail40, and DC has only a
        // checker entry, so DC is not listed.
        foreach (string type in new[] { "M", "C" })
        {
            WriteRecord("DA" + Run, type, "2020-05-02", "N", "1", "1");
            WriteRecord("DB" + Run, type, "2020-05-02", "N", "1", "1", detail: type);
        }
        WriteRecord("DC" + Run, "C", "2020-05-02", "N", "1", "1");
        string html = Html(SignedIn().Callback("ShowData~DoubleVerification", "2020-05-01", "2020-05-31"));
        Assert.Contains("Match Status", html);
        Assert.Contains("<td>Matched</td>", Row(html, "DA" + Run));
        Assert.Contains("<td>UnMatched</td>", Row(html, "DB" + Run));
        Assert.DoesNotContain(">DC" + Run + "<", html);
    }

    [Fact]
    public void VerifyStatusAndPartnerDocuments_FollowCategoryDocumentFlagsAndMatch()
    {
        var single = new[] {
            ("RI1", "I", "1", "0", "<td>Verify</td>", "Not Applicable"),
            ("RI0", "I", "0", "1", "<span>Check If Documents Is Verified.</span>", "Not Applicable"),
            ("RN10", "N", "1", "0", "<span>Check If Partner Documents Is Verified.</span>", ">InComplete<"),
            ("RN01", "N", "0", "1", "<span>Check If Documents Is Verified.</span>", "<td>Complete</td>"),
            ("RN00", "N", "0", "0", "<span>Check If Documents And Partner Documents Is Verified.</span>", ">InComplete<"),
            ("RN11", "N", "1", "1", "<td>Verify</td>", "<td>Complete</td>") };
        foreach (var (app, clientCat, doc, partnerDoc, _, _) in single) WriteRecord(app + Run, "F", "2020-06-01", clientCat, doc, partnerDoc);
        // RU1 and RU0 differ between maker and checker, and RU0 also has its document flag at 0.
        foreach (string type in new[] { "M", "C" })
        {
            WriteRecord("RU1" + Run, type, "2020-06-01", "I", "1", "1", detail: type);
            WriteRecord("RU0" + Run, type, "2020-06-01", "I", "0", "1", detail: type);
        }
        var session = SignedIn();
        string html = Html(session.Callback("ShowData~SingleVerification", "2020-06-01", "2020-06-01"));
        foreach (var (app, _, _, _, status, partnerDocs) in single)
        {
            Assert.Contains(status, Row(html, app + Run));
            Assert.Contains(partnerDocs, Row(html, app + Run));
        }
        html = Html(session.Callback("ShowData~DoubleVerification", "2020-06-01", "2020-06-01"));
        Assert.Contains("<span>Entered Data Not Matched.</span>", Row(html, "RU1" + Run));
        Assert.Contains("<span>Entered Data Not Matched And Check If Documents Is Verified.</span>", Row(html, "RU0" + Run));
    }

    [Fact]
    public void SingleVerify_Individual_SavesRecordAndDocuments_AndMovesTheFiles()
    {
        string app = "VI" + Run;
        WriteRecord(app, "F", "2020-07-01", "I", "1", "0");
        WriteDocuments(app, "F", "pan.pdf", "address.pdf");
        // An older copy of pan.pdf waits in the log's Documents folder, so the test can see it
        // replaced by the new scan.
        string logDocs = Path.Combine(Root, "KRA", "KRALog", "Documents", app);
        Directory.CreateDirectory(logDocs);
        File.WriteAllText(Path.Combine(logDocs, "pan.pdf"), "earlier scan");
        var session = SignedIn();
        // The parameter carries application, company and ClientCat joined by '~'; here the page
        // answers with cpAfterVerify set to T.
        Assert.Equal("T", session.Callback($"SingleFormVerify~{app}~{Company}~I").GetProperty("props").GetProperty("cpAfterVerify").GetString());
        Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM tbl_KRA_Record WHERE ApplicationNo = @p", app));
        // Attached documents are keyed by form number, which WriteRecord makes "F" plus the
        // application number.
        Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM tbl_KRA_AttachDoc WHERE FormNo = @p", "F" + app));
        // The scans end up under the site's Documents folder and the log's Documents folder,
        // neither of which Dispose clears.
        Assert.True(File.Exists(Path.Combine(Root, "Documents", app, "pan.pdf")));
        Assert.True(File.Exists(Path.Combine(logDocs, "address.pdf")) && File.ReadAllText(Path.Combine(logDocs, "pan.pdf")) == "scan");
        Assert.False(File.Exists(Path.Combine(KraDoc, app, "pan.pdf")));
        Assert.True(Moved($"KRA_{app}_{Company}_F_Verifying.xml") && Moved($"KRADocRecords_{app}_{Company}_F"));
        // A verified entry leaves the list; the default 2020 range covers its date 2020-07-01.
        Assert.DoesNotContain(">" + app + "<", Html(session.Callback("ShowData~SingleVerification")));
    }

    [Fact]
    public void SingleVerify_NonIndividual_SavesBothPartnersUnderTheRecord()
    {
        string app = "VN" + Run;
        WriteRecord(app, "P", "2020-07-01", "N", "1", "1");
        WritePartners(app, "P", "Partner One", "Partner Two");
        WriteDocuments(app, "P", "deed.pdf");
        SignedIn().Callback($"SingleFormVerify~{app}~{Company}~N");
        // Partners are tied to the saved record through its RowID.
        object rowId = Scalar("SELECT RowID FROM tbl_KRA_Record WHERE ApplicationNo = @p", app);
        Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM tbl_KRA_Partner WHERE ParentID = @p", rowId));
        Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM tbl_KRA_AttachDoc WHERE FormNo = @p", "F" + app));
        Assert.True(Moved($"KRA_{app}_{Company}_P_Verifying.xml") && Moved($"PartnerRecords_{app}_{Company}_P_Verifying.xml")
            && Moved($"KRADocRecords_{app}_{Company}_P"));
    }

    [Fact]
    public void DoubleVerify_NonIndividual_SavesTheCheckersEntry_AndMovesBothEntries()
    {
        string app = "VD" + Run;
        foreach (string type in new[] { "M", "C" })
        {
            WriteRecord(app, type, "2020-07-01", "N", "1", "1");
            WritePartners(app, type, "Partner " + type);
            WriteDocuments(app, type, type + ".pdf");
        }
        // Maker and checker files of one application exist, each with its own partner and scan.
        SignedIn().Callback($"DoubleFormVerify~{app}~{Company}~N");
        // The saved record is the checker's: MySQL's ExtractValue reads EntryProfileType C out of
        // RecordXML, the partner is Partner C and the document path is the part of C's DocPath
        // after '~'.
        Assert.Equal("C", Scalar("SELECT ExtractValue(RecordXML, '//EntryProfileType') FROM tbl_KRA_Record WHERE ApplicationNo = @p", app));
        Assert.Equal("Partner C", Scalar("SELECT p.PartnerName FROM tbl_KRA_Partner p JOIN tbl_KRA_Record r ON p.ParentID = r.RowID WHERE r.ApplicationNo = @p", app));
        Assert.Equal(app + "/C.pdf", Scalar("SELECT DocPath FROM tbl_KRA_AttachDoc WHERE FormNo = @p", "F" + app));
        foreach (string type in new[] { "M", "C" })
            Assert.True(Moved($"KRA_{app}_{Company}_{type}_Verifying.xml") && Moved($"PartnerRecords_{app}_{Company}_{type}_Verifying.xml")
                && Moved($"KRADocRecords_{app}_{Company}_{type}"));
    }

    [Fact]
    public void Verify_DocumentsNotVerified_SavesAndMovesNothing()
    {
        string app = "VU" + Run;
        // An individual with both flags at 0 is not ready, so verifying saves nothing, leaves the
        // files in place and keeps the entry listed.
        WriteRecord(app, "F", "2020-08-01", "I", "0", "0");
        WriteDocuments(app, "F", "pan.pdf");
        var session = SignedIn();
        session.Callback($"SingleFormVerify~{app}~{Company}~I");
        Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM tbl_KRA_Record WHERE ApplicationNo = @p", app));
        Assert.True(File.Exists(Path.Combine(KraDoc, app, "pan.pdf")) && File.Exists(Path.Combine(KraDoc, $"KRA_{app}_{Company}_F_Verifying.xml")));
        Assert.Contains(">" + app + "<", Html(session.Callback("ShowData~SingleVerification")));
    }

    [Fact]
    public void Detail_HandsTheRowsValuesToTheClient()
    {
        // No files are needed here: the values in the parameter come back as JSProperties, with
        // application and company joined by '_' in cpApplCmpID.
        var props = SignedIn().Callback($"DoubleVerifyDetail~A1~{Company}~N~UnMatched~FA1").GetProperty("props");
        Assert.Equal("Y", props.GetProperty("cpDoubleVerifyDetail").GetString());
        Assert.Equal("A1_" + Company, props.GetProperty("cpApplCmpID").GetString());
        Assert.Equal("N", props.GetProperty("cpClientType").GetString());
        Assert.Equal("UnMatched", props.GetProperty("cpMatchStatus").GetString());
        Assert.Equal("FA1", props.GetProperty("cpFormNo").GetString());
    }
}
