<pre>public partial class BasicPage : System.Web.UI.Page { }</pre>
