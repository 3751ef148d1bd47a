<pre>Partial Class BasicPage : Inherits System.Web.UI.Page : End Class</pre>
