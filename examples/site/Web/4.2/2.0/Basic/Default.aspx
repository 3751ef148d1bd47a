<pre>&lt;st:SourceTab id="Tab" runat="server" /&gt;</pre>
