/*
 * Builds a form whose panel hosts a globe, creates and populates the globe only once the form
 * loads, and disposes it when the form closes. Both handlers share the captured globe variable. A
 * mouse-move handler converts the cursor position to longitude and latitude, looks up any object
 * under it, and prints both.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NavGlobe2;

namespace Globe
{
    /// A form whose panel shows a globe with a shape, a city and a points layer, a line, a circle
    /// and a text; moving the mouse writes the position and the object under it to the console.
    static class Program
    {
        [STAThread]
        static unsafe void Main()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            var form = new Form { Text = "NavGlobe2", ClientSize = new Size(640, 480) };
            var panel = new Panel { Dock = DockStyle.Fill };
            form.Controls.Add(panel);
            NavGlobeGC globe = null;
            form.Load += (s, e) =>
            {
                globe = new NavGlobeGC(panel, ProjectionType.Spherical, null);
                globe.Graticule = GraticuleType.Front;
                // Coordinates are integers in millionths of a degree, as the division by 1e6 below
                // shows, so 10000000 means 10 degrees.
                globe.LocateToLL(10000000, 30000000, false);
                globe.AddShapeLayer(Path.Combine(dir, "land.shp"), false);
                globe.AddCityLayer(Path.Combine(dir, "cities.shp"), false);
                globe.AddPointsLayer(Path.Combine(dir, "harbours.csv"), false);
                globe.RenderLine(-130000, 51510000, 31240000, 30040000, 32);
                globe.RenderCircle(31240000, 30040000, 1000, 48);
                globe.RenderTextXY(10, 10, new Font(FontFamily.GenericSansSerif, 10), Brushes.White, new[] { "NavGlobe2", "London to Cairo" });
                globe.Show();
                globe.OnMouseMove = (sender, m) =>
                {
                    int lng, lat;
                    // XYToLL writes through pointers into these stack locals and returns false off
                    // the globe, when they go unprinted.
                    bool on = globe.XYToLL(m.X, m.Y, &lng, &lat);
                    GeoObject obj = globe.ObjectAtXY(m.X, m.Y);
                    // For example, 31240000 prints as "31.240"; no object prints an empty name.
                    Console.WriteLine("{0},{1}: {2} {3}", m.X, m.Y, on ? (lng / 1e6).ToString("F3") + " " + (lat / 1e6).ToString("F3") : "off the globe",
                        obj == null ? "" : new string(obj.obj->name));
                };
            };
            form.FormClosed += (s, e) => globe.Dispose();
            Application.Run(form);
        }
    }
}
