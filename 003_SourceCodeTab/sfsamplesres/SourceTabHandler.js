// Client script of the SourceTab control: loads a sample's description and sources from the
// SourceHandler path beside the page into the div 'codediv'.
var cellsOfFlags = ["VbCell", "CssCell", "XmlCell"];

function SetHtmlFile(clientId)
{
    ChangeHtmlFile('description');
}

function ChangeHtmlFile(key)
{
    var request = new XMLHttpRequest();
    request.open("GET", "SourceHandler.axd?Ext=" + encodeURIComponent(key), false);
    request.send(null);
    var text = request.responseText;
    if (key == 'description')
    {
        // The reply starts with three '$|'-ended flags: ajax, CssNonExist, XmlNonExist.
        var parts = text.split("$|");
        for (var i = 0; i < cellsOfFlags.length; i++)
        {
            var cell = document.getElementById(cellsOfFlags[i]);
            if (cell)
                cell.style.display = parts[i] ? "none" : "";
        }
        text = parts.slice(cellsOfFlags.length).join("$|");
    }
    document.getElementById('codediv').innerHTML = text;
}

function resizeEventHandler(target, eventName, handler)
{
    target.addEventListener(eventName, handler, false);
}

function ChangeSize()
{
    var div = document.getElementById('codediv');
    var height = window.innerHeight - div.getBoundingClientRect().top - 20;
    if (height > 50)
        div.style.height = height + "px";
}
