using System.Data;
using DevExpress.Web.ASPxGridView;

public class AspxHelper
{
    // Shows the first table's rows in the grid.
    public void BindGrid(ASPxGridView grid, DataSet dsData)
    {
        grid.DataSource = dsData.Tables[0];
        grid.DataBind();
    }

    // Shows no rows.
    public void BindGrid(ASPxGridView grid)
    {
        grid.DataSource = null;
        grid.DataBind();
    }
}
