// Stand-in for DevExpress's web controls (ASPxButton, ASPxDateEdit, ASPxGridView), which can't be had here.
// Written from what KRA/KraVerification.aspx, its code-behind and AspxHelper use, and no more.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using DevExpress.Web.ASPxEditors;

namespace DevExpress.Web.ASPxEditors
{
    public class ClientSideEvents
    {
        public string Click { get; set; }
        public string EndCallback { get; set; }
    }

    // A button that only runs its client Click handler; it does not post the page.
    [ParseChildren(true), PersistChildren(false)]
    public class ASPxButton : System.Web.UI.WebControls.WebControl
    {
        public ASPxButton() : base(HtmlTextWriterTag.Input) { ClientSideEvents = new ClientSideEvents(); }
        public string Text { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ClientSideEvents ClientSideEvents { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
            if (ClientSideEvents.Click != null)
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "(" + ClientSideEvents.Click + ")(this, {});");
            base.AddAttributesToRender(writer);
        }
    }

    // A text box showing Value as yyyy-MM-dd; what the user typed is read back on every postback and callback.
    public class ASPxDateEdit : System.Web.UI.WebControls.WebControl, IPostBackDataHandler
    {
        public ASPxDateEdit() : base(HtmlTextWriterTag.Input) { }
        public object Value { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (Value != null)
                writer.AddAttribute(HtmlTextWriterAttribute.Value, Convert.ToDateTime(Value).ToString("yyyy-MM-dd"));
            base.AddAttributesToRender(writer);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            DateTime date;
            Value = DateTime.TryParse(postCollection[postDataKey], CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? (object)date : null;
            return false;
        }

        public void RaisePostDataChangedEvent() { }
    }
}

namespace DevExpress.Web.ASPxGridView
{
    public class ASPxGridViewCustomCallbackEventArgs : EventArgs
    {
        public ASPxGridViewCustomCallbackEventArgs(string parameters) { Parameters = parameters; }
        public string Parameters { get; private set; }
    }

    public delegate void ASPxGridViewCustomCallbackEventHandler(object sender, ASPxGridViewCustomCallbackEventArgs e);

    // Holds one cell of one row; the cell's template binds against DataItem.
    public class GridViewDataItemTemplateContainer : Control, IDataItemContainer, INamingContainer
    {
        public GridViewDataItemTemplateContainer(object dataItem, int index) { DataItem = dataItem; DataItemIndex = index; }
        public object DataItem { get; private set; }
        public int DataItemIndex { get; private set; }
        public int DisplayIndex { get { return DataItemIndex; } }
    }

    public class GridViewDataTextColumn
    {
        public GridViewDataTextColumn() { Visible = true; }
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public bool Visible { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewDataItemTemplateContainer))]
        public ITemplate DataItemTemplate { get; set; }
    }

    public class GridViewColumnCollection : List<GridViewDataTextColumn>
    {
        public GridViewDataTextColumn this[string fieldName] { get { return Find(c => c.FieldName == fieldName); } }
    }

    // A table of the bound rows. Its client object (ClientInstanceName) has PerformCallback(arg): an ASP.NET client
    // callback that posts the form's current values, raises CustomCallback, and answers with the new rows and
    // JSProperties; the client puts the rows in, copies JSProperties onto itself, then runs EndCallback.
    [ParseChildren(true), PersistChildren(false)]
    public class ASPxGridView : Control, INamingContainer, ICallbackEventHandler
    {
        const string ClientCode = @"function ASPxClientGridView(id, send, endCallback) {
    var grid = this;
    grid.PerformCallback = function (arg) {
        __theFormPostData = ''; __theFormPostCollection = []; WebForm_InitCallback();
        send(arg, function (answer) {
            answer = JSON.parse(answer);
            document.getElementById(id).innerHTML = answer.html;
            for (var key in answer.props) grid[key] = answer.props[key];
            if (endCallback) setTimeout(function () { endCallback(grid, {}); }, 0);
        });
    };
}";

        public ASPxGridView()
        {
            Columns = new GridViewColumnCollection();
            ClientSideEvents = new ClientSideEvents();
            JSProperties = new Dictionary<string, object>();
        }

        public string ClientInstanceName { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewColumnCollection Columns { get; private set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ClientSideEvents ClientSideEvents { get; set; }
        public object DataSource { get; set; }
        /// <summary>
        /// Keys are not checked in this stub, while DevExpress requires each JSProperties key to
        /// start with "cp" and throws on any other.
        /// </summary>
        public Dictionary<string, object> JSProperties { get; private set; }
        public event ASPxGridViewCustomCallbackEventHandler CustomCallback;

        // One container a cell, row after row.
        public override void DataBind()
        {
            Controls.Clear();
            IEnumerable rows = DataSource is IListSource ? ((IListSource)DataSource).GetList() : DataSource as IEnumerable;
            int index = 0;
            foreach (object row in rows ?? new object[0])
            {
                foreach (GridViewDataTextColumn column in Columns)
                {
                    var cell = new GridViewDataItemTemplateContainer(row, index);
                    Controls.Add(cell);
                    if (column.DataItemTemplate != null)
                        column.DataItemTemplate.InstantiateIn(cell);
                    else
                        cell.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(DataBinder.Eval(row, column.FieldName))));
                    cell.DataBind();
                }
                index++;
            }
        }

        void RenderTable(HtmlTextWriter writer)
        {
            writer.Write("<table class=\"dxgv\"><tr>");
            foreach (GridViewDataTextColumn column in Columns)
                if (column.Visible) writer.Write("<th>" + HttpUtility.HtmlEncode(column.Caption ?? column.FieldName) + "</th>");
            writer.Write("</tr>");
            if (Controls.Count == 0)
                writer.Write("<tr><td colspan=\"" + Columns.FindAll(c => c.Visible).Count + "\">No data to display</td></tr>");
            // Every bound row goes into one table here with no pager, whereas the DevExpress grid
            // shows rows a page at a time, ten by default.
            for (int i = 0; i < Controls.Count; i += Columns.Count)
            {
                writer.Write("<tr>");
                for (int j = 0; j < Columns.Count; j++)
                {
                    if (!Columns[j].Visible) continue;
                    writer.Write("<td>");
                    Controls[i + j].RenderControl(writer);
                    writer.Write("</td>");
                }
                writer.Write("</tr>");
            }
            writer.Write("</table>");
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.RegisterClientScriptBlock(typeof(ASPxGridView), "ASPxClientGridView", ClientCode, true);
            Page.ClientScript.RegisterStartupScript(GetType(), ClientID, String.Format("window['{0}'] = new ASPxClientGridView('{1}', function (arg, done) {{ {2}; }}, {3});",
                ClientInstanceName ?? ClientID, ClientID, Page.ClientScript.GetCallbackEventReference(this, "arg", "done", "null"), ClientSideEvents.EndCallback ?? "null"), true);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"" + ClientID + "\">");
            RenderTable(writer);
            writer.Write("</div>");
        }

        public void RaiseCallbackEvent(string eventArgument)
        {
            if (CustomCallback != null) CustomCallback(this, new ASPxGridViewCustomCallbackEventArgs(eventArgument));
        }

        public string GetCallbackResult()
        {
            var html = new StringWriter();
            RenderTable(new HtmlTextWriter(html));
            return new JavaScriptSerializer().Serialize(new Dictionary<string, object> { { "html", html.ToString() }, { "props", JSProperties } });
        }
    }
}
