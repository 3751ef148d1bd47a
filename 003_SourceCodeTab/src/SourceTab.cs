/*
 * Renders the tab strip and code panel of a sample page, and registers the client scripts and
 * stylesheet that go with it. OnLoad registers a startup call to SetHtmlFile with this control's
 * ClientID. OnPreRender registers the script file and the resize hook, then reads
 * samplebrowser.ini. That read sets the static mode read by SourceHandler and decides whether
 * style.css is linked. Render builds a two-row table: six clickable icons, then a bordered div
 * that holds the fetched source, followed by the DllVersion text.
 */
namespace SourceCodeTab
{
	using System;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.IO;
	
	/// <summary>
	///		Web control that renders the source code tabs of a sample page.
	/// </summary>
	/// <example>
	/// <code>
	/// 	<asp:SourceTab id="yourID" runat="server" />
	/// </code>
	/// </example>
	[ToolboxData("<{0}:SourceTab runat=server></{0}:SourceTab>")]
	public class SourceTab : System.Web.UI.WebControls.WebControl
	{		
		#region "Properties"
        /// <summary>
        /// Static, so one value is shared by every SourceTab and read by
        /// SourceHandler.AddBottomDescriptionLines. The latest ini read sets it, and only the value
        /// "install" adds the notes there.
        /// </summary>
        public static string mode;
        /// <summary>
        /// Starts false until the ini sets it; the stylesheet link needs both this and Styles to be
        /// true.
        /// </summary>
        public bool useGlobalStyles;
        /// <summary>
        /// If the ini has no such key this stays null, and the link becomes "/style.css", because
        /// concatenating null adds nothing.
        /// </summary>
        public string resourcePrefix;
		
		#region "Height"
		public override Unit Height 
		{
			get
			{
				object ret = ViewState["Height"];
				if(ret == null)
				{
					// With no value in view state the height is 500 pixels. Render writes the
					// height with its own unit.
					return 500;
				}
				// The cast holds because the setter stores only Unit values in view state.
				return (Unit) ret;
			}
			set { ViewState["Height"] = value; }
		}
		#endregion
		
		#region "Styles"
		public bool Styles 
		{
			get
			{
				object ret = ViewState["Styles"];
				// Defaults to true, so with no setting on the page the ini flag alone decides
				// whether style.css is linked.
				if(ret == null)
					return true;
				return (bool) ret;
			}
			set { ViewState["Styles"] = value; }
		}
		#endregion
		#endregion
		
		#region "Init to properties"
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			
			// Registered under the key "OnInit", so a page gets this script only once; it passes
			// ClientID, the id this control renders with.
			Page.RegisterStartupScript("OnInit", LoadStartupScript());
		}
		#endregion
		
		#region "Rendering"
		protected override void Render(HtmlTextWriter output)
		{
			// Each icon's onclick passes one key to ChangeHtmlFile; "description", "css" and "xml"
			// are the same strings SourceHandler switches on for the Ext query value.
			System.Web.UI.WebControls.Table tablSourceMenu = new System.Web.UI.WebControls.Table();
            tablSourceMenu.ID = "SourceTable";
            TableRow newRow = new TableRow();
            TableCell newCell = new TableCell();
            Image imgDescription = new Image();
            imgDescription.ID = "imgDescription";
            imgDescription.Attributes.Add("onclick", "ChangeHtmlFile('description')");
            imgDescription.ImageUrl = @"/sfsamplesres/images/description.gif";
            newCell.Controls.Add(imgDescription);
            newCell.Width = 64;
            newRow.Cells.Add(newCell);

            TableCell newCell1 = new TableCell();
            Image imgAspx = new Image();
            imgAspx.ID = "imgAspx";
            imgAspx.Attributes.Add("onclick", "ChangeHtmlFile('aspx')");
            imgAspx.ImageUrl = @"/sfsamplesres/images/aspx.gif";
            newCell1.Controls.Add(imgAspx);
            newCell1.Width = 64;
            newRow.Cells.Add(newCell1);

            TableCell newCell2 = new TableCell();
            Image imgCSharp = new Image();
            imgCSharp.ID = "imgCSharp";
            imgCSharp.Attributes.Add("onclick", "ChangeHtmlFile('cs')");
            imgCSharp.ImageUrl = @"/sfsamplesres/images/c.gif";
            newCell2.Controls.Add(imgCSharp);
            newCell2.Width = 64;
            newRow.Cells.Add(newCell2);

            TableCell newCell3 = new TableCell();
            Image imgVbnet = new Image();
            imgVbnet.ID = "imgVbnet";
            imgVbnet.Attributes.Add("onclick", "ChangeHtmlFile('vb')");
            imgVbnet.ImageUrl = @"/sfsamplesres//images/vbnet.gif";
            newCell3.Controls.Add(imgVbnet);
            newCell3.Width = 64;
            // Unlike the first three cells, the VB, CSS and XML cells get IDs, so the page can
            // address them by id.
            newCell3.ID = "VbCell";
            newRow.Cells.Add(newCell3);

            TableCell newCell4 = new TableCell();
            Image imgStyles = new Image();
            imgStyles.ID = "imgStyles";
            imgStyles.Attributes.Add("onclick", "ChangeHtmlFile('css')");
            imgStyles.ImageUrl = @"/sfsamplesres/images/styles.gif";
            newCell4.Controls.Add(imgStyles);
            newCell4.Width = 64;
            newCell4.ID = "CssCell";
            newRow.Cells.Add(newCell4);

            TableCell newCell5 = new TableCell();
            Image imgXml = new Image();
            imgXml.ID = "imgXml";
            imgXml.Attributes.Add("onclick", "ChangeHtmlFile('xml')");
            imgXml.ImageUrl = @"/sfsamplesres/images/xml.gif";
            newCell5.Controls.Add(imgXml);
            newCell5.ID = "XmlCell";
            newRow.Cells.Add(newCell5);

            tablSourceMenu.Rows.Add(newRow);

            TableRow newRow2 = new TableRow();
            TableCell newCell6 = new TableCell();
            // A span of 6 matches the six icon cells in the first row, so the code panel spans the
            // full width.
            newCell6.ColumnSpan = 6;
           
            // Height is written through Unit.ToString; for example, the default 500 gives
            // "HEIGHT:500px".
            String str = "<div id='codediv' style='PADDING-LEFT: 25px;BORDER-RIGHT: gray 1px solid; BORDER-TOP: gray 1px solid; OVERFLOW: auto; BORDER-LEFT: gray 1px solid;  BORDER-BOTTOM: gray 1px solid; HEIGHT:" + Height + "'>";            
            newCell6.Text = str;
            newRow2.Cells.Add(newCell6);
            tablSourceMenu.Rows.Add(newRow2);
            output.WriteLine("<br><br><hr>");
            // The table is added during Render, so the call below writes it inside this control's
            // own tag, after the horizontal rule.
            Controls.Add(tablSourceMenu);
            base.Render(output);
            output.WriteLine("<br><p4><i>" + DllVersion.GetVersion()+" EST</i></p4>");
		} 

        /// <summary>
        /// Parses the samplebrowser.ini file and gets the key/value pairs.
        /// </summary>
        private void GetSamplebrowserIniValues()
        {
            // The virtual path "/syncfusion" is mapped to a disk folder; the ini must exist there,
            // or File.OpenText throws and the page fails.
            string filePath = Page.MapPath("/syncfusion") + @"/Infrastructure/samplebrowserasp/samplebrowser.ini";
            StreamReader newReader = File.OpenText(filePath);
            string line = "";
            while (line != null)
            {
                line = newReader.ReadLine();
                if (line != null)
                {
                    // Keys are compared in lower case; a matching key with no '=' throws when
                    // arr[1] is read.
                    string[] arr = line.Split('=');
                    switch (arr[0].ToLower())
                    {
                        case "useglobalstylesheet":
                            // Convert.ToBoolean accepts only "true" or "false", in any case; any
                            // other value throws a FormatException.
                            this.useGlobalStyles = Convert.ToBoolean(arr[1]);
                            break;
                        case "mode":
                            mode = arr[1];
                            break;
                        case "sampleresvirtualdirname":
                            this.resourcePrefix = arr[1];
                            break;
                    }
                }
            }
            newReader.Close();	
        }

        /// <summary>
        /// Add resources and reserize the divs on page load.
        /// </summary>  
        protected override void OnPreRender(EventArgs e)
        {
            // Keyed "clicked", so the script file is included once per page even with several
            // SourceTab controls.
            Page.RegisterClientScriptBlock("clicked", "<script language=\"javascript\" src=\"/sfsamplesres/SourceTabHandler.js\">\n<!--\n// -->\n</script>");
            Page.RegisterStartupScript("OnResize", ResizeScript());
            // This must run before the check below, because useGlobalStyles stays false until the
            // ini is read.
            GetSamplebrowserIniValues();
            if (this.useGlobalStyles && this.Styles)
            {
                Page.RegisterClientScriptBlock("styles", @"<link rel=""stylesheet"" type=""text/css"" href=""" + this.resourcePrefix + @"/style.css"" >");
            }
            base.OnPreRender(e);
        }

        /// <summary>
        /// This method adds a script which resizes the divs.
        /// </summary> 
        /// <returns> the script</returns>
        private string ResizeScript()
        {
            System.Text.StringBuilder script = new System.Text.StringBuilder();
            script.Append("\n<script language=\"javascript\">\n<!--\n");
            // Hooks ChangeSize to the window resize event through resizeEventHandler.
            script.Append("resizeEventHandler(window,'resize',ChangeSize);");
            script.Append("\n// -->\n</script>\n");
            return script.ToString();
        }   

        /// <summary>
        /// This method load startup script.
        /// </summary>
        /// <returns> the script</returns>
        private string LoadStartupScript()
        {
            System.Text.StringBuilder script = new System.Text.StringBuilder();
            script.Append("\n<script language=\"javascript\">\n<!--\n");
            script.Append("SetHtmlFile('" + this.ClientID + "');");            
            script.Append("\n// -->\n</script>\n");
            return script.ToString();
        }

        #endregion
    }
}
