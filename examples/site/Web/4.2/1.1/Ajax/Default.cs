<pre>public partial class AjaxPage : System.Web.UI.Page { }</pre>
