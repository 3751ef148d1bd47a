<pre>Partial Class AjaxPage : Inherits System.Web.UI.Page : End Class</pre>
