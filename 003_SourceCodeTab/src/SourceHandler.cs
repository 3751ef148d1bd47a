using System;
using System.Web;
using System.IO;

namespace SourceCodeTab
{
    /// <summary>
    /// Source handler helps to fetch the corresponding source files.
    /// </summary>
    public class SourceHandler : IHttpHandler
    {

        // Sample's product physical path. (Example: C:\...Syncfusion\Winforms\3.4.0.38\Samples\2.0\ListView\Appearance)
        public string productDir;

        // Sample's file path. (Example: C:\...Products\ListView\Appearance)
        public string csDir;

        // Aspx file name.
        public string aspxFileName;

        // Set ture, if the sample is built with ajax support (that is enabled by adding an 'Ajax' entry in sample.ini)
        public bool ajax;

        public SourceHandler()
        { }

        /// <summary>
        /// This method helps to fetch + check ajax and aspx file's file name.
        /// </summary>
        private void GetDetails(HttpContext context)
        {
            string path = context.Request.PhysicalPath;
            // The request's physical path is split at the platform's directory separator. With no
            // separator present, Substring throws.
            int iPos = path.LastIndexOf(Path.DirectorySeparatorChar);
            this.csDir = path.Substring(0, iPos);
            // productDir is the parent of the requested file's directory. sample.ini and the .htm
            // sources are looked up there.
            this.productDir = csDir.Substring(0, csDir.LastIndexOf(Path.DirectorySeparatorChar));

            DirectoryInfo newDir = new DirectoryInfo(productDir);
            // If sample.ini is missing, fInfo[0] throws. ProcessRequest catches this and writes
            // the message to the response.
            FileInfo[] fInfo = newDir.GetFiles("sample.ini");
            StreamReader newReader = File.OpenText(fInfo[0].FullName);
            string line = "";
            while (line != null)
            {
                line = newReader.ReadLine();
                if (line != null)
                {
                    string[] arr = line.Split('=');
                    switch (arr[0].ToLower())
                    {
                        case "ajax":
                            // Any line whose key is "ajax" sets the flag, whatever its value.
                            ajax = true;
                            break;
                        case "name":
                            // aspxFileName keeps any text after a later '=' cut off.
                            aspxFileName = arr[1];
                            break;
                    }
                }
            }
            newReader.Close();
        }

        /// <summary>
        /// Handles an HTTP request from the <see cref="HttpContext"/> object
        /// and sends the contents of a file to the <see cref="Response"/> object
        /// to be sent to the client.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            string strHtmlFile = "";
            try
            {
                GetDetails(context);
                string strFilePath;
                DirectoryInfo newDir = new DirectoryInfo(productDir);
                strHtmlFile = "<br>";
                switch (context.Request.QueryString["Ext"])
                {
                    case "description":
                        // The reply starts with '$|'-separated flags (ajax, missing CSS, missing
                        // XML) that the client splits off before the HTML, for example
                        // "ajax$|CssNonExist$|$|".
                        strHtmlFile = ajax ? "ajax$|" : "$|";
                        FileInfo[] fStyle = newDir.GetFiles("*.css.htm");
                        FileInfo[] fXml = newDir.GetFiles("*.xml.htm");
                        strHtmlFile += fStyle.Length == 0 ? "CssNonExist$|" : "$|";
                        strHtmlFile += fXml.Length == 0 ? "XmlNonExist$|" : "$|";

                        strFilePath = productDir + "/sample.htm";
                        break;

                    case "css":
                        FileInfo[] fCssHtm = newDir.GetFiles("*.css.htm");
                        // If no *.css.htm exists, [0] throws, and the exception message is
                        // returned as the response.
                        strFilePath = productDir + "/" + fCssHtm[0].Name;
                        break;
                    case "xml":
                        FileInfo[] fXmlHtm = newDir.GetFiles("*.xml.htm");
                        strFilePath = productDir + "/" + fXmlHtm[0].Name;
                        break;
                    default:
                        // Ext comes straight from the query string, so the check on the next line
                        // is what keeps the resulting path under productDir.
                        strFilePath = productDir + "/" + aspxFileName + context.Request.QueryString["Ext"];
                        break;
                }
                if (!IsInsideDirectory(strFilePath, productDir))
                    throw new FileNotFoundException("The requested source file could not be found.");
                FileInfo fileInfo = new FileInfo(strFilePath);
                StreamReader fileReader = fileInfo.OpenText();
                string strLineContent = "";
                do
                {
                    strLineContent = fileReader.ReadLine();
                    if (strLineContent == null)
                        break;
                    // Lines are joined with no newline, so the content reads as one line. This is
                    // fine for HTML but removes line breaks in preformatted text.
                    strHtmlFile += strLineContent;
                }
                while (strLineContent != null);
                fileReader.Close();

                if (context.Request.QueryString["Ext"] == "description")
                {
                    strHtmlFile = AddBottomDescriptionLines(strHtmlFile, productDir);

                }

            }
            catch (Exception exc)
            {
                // Errors are returned as text appended to whatever was built so far, with HTTP
                // status 200.
                strHtmlFile += exc.Message;
            }
            context.Response.Write(strHtmlFile);
        }

        /// <summary>
        /// Checks whether the given file path lies within the given directory.
        /// </summary>
        private static bool IsInsideDirectory(string filePath, string baseDir)
        {
            string fullBase = Path.GetFullPath(baseDir);
            // A trailing separator is added so that a sibling such as "...\\SampleX" does not
            // match the base "...\\Sample" by prefix.
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                fullBase += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(filePath);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// This methods checks for installer or build given in the SourceTab class.
        /// </summary>
        /// <returns>add the description</returns>
        public string AddBottomDescriptionLines(string htmlstr, string csPath)
        {
            string strVersion = "";

            // if the 2.0 is not available , then version is termed as 1.1.
            if (csPath.IndexOf("2.0") < 0)
                strVersion = "1.1";
            else
                strVersion = "2.0";

            if (SourceTab.mode == "install")
            {
                htmlstr = htmlstr + "<br><br><br><br><br><br><font style='color:#EE7A03'>[Note:]</font>";
                if (strVersion == "2.0")
                {
                    string strVersionNo;

                    // This assumes "web" and a separator appear in the path. If not, iStart is -1 and
                    // the search starts at 0, so some other segment is taken as the version.
                    int iStart = csPath.ToLower().IndexOf("web" + Path.DirectorySeparatorChar);
                    int iPos = csPath.IndexOf(Path.DirectorySeparatorChar, iStart) + 1;
                    int iPos1 = csPath.IndexOf(Path.DirectorySeparatorChar, iPos);
                    strVersionNo = csPath.Substring(iPos, iPos1 - iPos);
                    htmlstr = htmlstr + "<li style='color:#EE7A03'>In our 2.0 samples, the reference to the specific version of our dlls is made in the web.config file located at (…Web/" + strVersionNo + "/2.0 folder), instead of within the aspx file’s Register tag. This is to easily enable switching the versions that the samples should use, if you have multiple versions installed in the system.";
                }
                htmlstr = htmlstr + "<br><br><li style='color:#EE7A03'>The SourceCodeTab control, you see a reference to, in the aspx file is the control that inserts the html code necessary for showing the C#, VB, ASPX and other source code within the sample page during runtime.<br>";
                htmlstr = htmlstr + "<br><li style='color:#EE7A03'>The SourceCodeTab also inserts a global style sheet file called style.css which will affect all the html elements in the page. This might result in the page with SourceCodeTab looking different from a page without it. If you want to prevent this global style sheet from getting added automatically, add this entry 'UseGlobalStyleSheet=false' in 4.2.X.X/Infrastructure/Samplebrowserasp/samplebrowser.ini file<br>"; htmlstr = htmlstr + "</font>";
            }
            return htmlstr;
        }

        /// <summary>
        /// Gets a value indicating whether another request can use the <see cref="IHttpHandler"/> instance.
        /// </summary>
        public bool IsReusable
        {
            get { return false;}
        }
    }
}
