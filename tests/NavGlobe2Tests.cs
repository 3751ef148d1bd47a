/*
 * Exercises a NavGlobeGC globe attached to a WinForms panel, checking it through its properties,
 * its coordinate and distance conversions and the pixels the panel draws. Each fact gets a new
 * instance, so a fresh spherical globe is created and shown on a new panel, with its own temporary
 * folder for shapefiles and point files. Longitudes and latitudes passed to the globe are in
 * millionths of a degree, so 90000000 is 90°, and distances are checked against an earth radius of
 * 6371 km. Pixel renders the whole panel into a bitmap, so each check sees what the globe has
 * drawn at that moment.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NavGlobe2;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using Xunit;

namespace Tests
{
    /// A 200x200 panel whose globe of radius 90 pixels is centred on longitude 0, latitude 0.
    public unsafe class NavGlobe2Tests : IDisposable
    {
        readonly Panel panel = new Panel { Size = new Size(200, 200) };
        readonly NavGlobeGC globe;
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public NavGlobe2Tests()
        {
            // Passing null for the logger leaves the globe without one, which the last fact relies
            // on.
            globe = new NavGlobeGC(panel, NavGlobe2.ProjectionType.Spherical, null);
            globe.Show();
        }

        public void Dispose()
        {
            globe.Dispose();
            panel.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Each call renders the panel afresh into a throwaway bitmap and returns the ARGB value of
        /// one pixel.
        /// </summary>
        int Pixel(int x, int y)
        {
            using (var bitmap = new Bitmap(200, 200))
            {
                panel.DrawToBitmap(bitmap, new Rectangle(0, 0, 200, 200));
                return bitmap.GetPixel(x, y).ToArgb();
            }
        }

        /// <summary>
        /// Writes the features through NetTopologySuite's Esri writer and returns the .shp path for
        /// the layer methods.
        /// </summary>
        string Shapefile(string name, params IFeature[] features)
        {
            string path = Path.Combine(dir, name);
            NetTopologySuite.IO.Esri.Shapefile.WriteAllFeatures(features, path);
            return path;
        }

        /// <summary>
        /// A point feature that carries the city name in its NAME attribute.
        /// </summary>
        static IFeature City(double lng, double lat, string name) => new Feature(new NetTopologySuite.Geometries.Point(lng, lat), new AttributesTable { { "NAME", name } });

        [Fact]
        public void GlobeIsShownPaintedAndDisposed()
        {
            // A second globe on the same panel is expected to report Started only between Show and
            // Dispose.
            var other = new NavGlobeGC(panel, NavGlobe2.ProjectionType.Spherical, null);
            Assert.False(other.Started);
            other.Show();
            Assert.True(other.Started);
            other.Dispose();
            Assert.False(other.Started);

            globe.Resize(100, 100);
            // After the 100 by 100 resize, setting the view rectangle is expected to widen the
            // canvas to 200.
            globe.SetViewRect(0, 0, 200, 200);
            Assert.Equal(200, globe.TheCanvas.canvas->width);
            globe.Refresh();
            globe.Repaint();
            // (100,120) lies inside the 90-pixel disc and shows the globe's colour; (2,2) lies
            // outside it and shows the background.
            Assert.Equal(Color.MidnightBlue.ToArgb(), Pixel(100, 120));
            Assert.Equal(Color.Black.ToArgb(), Pixel(2, 2));
            globe.PaintSuspended = true;
            Assert.True(globe.PaintSuspended);
            globe.PaintSuspended = false;
            Assert.False(globe.PaintSuspended);
        }

        [Fact]
        public void ViewMovesZoomsAndKeepsXRotationInsideItsLimits()
        {
            globe.XRotation = 30;
            globe.YRotation = 40;
            // XRotation and YRotation read back as CenterLat and CenterLong.
            Assert.Equal((30.0, 40.0), (globe.CenterLat, globe.CenterLong));
            // 40 + 150 = 190, which wraps to −170.
            globe.AddYRotation(150);
            Assert.Equal(-170, globe.YRotation, 9);
            globe.CenterLat = -10;
            globe.CenterLong = 5;
            Assert.Equal((-10.0, 5.0), (globe.XRotation, globe.YRotation));
            // The first argument is the longitude and the second the latitude, 10° and 20°.
            globe.LocateToLL(10000000, 20000000);
            Assert.Equal((20.0, 10.0), (globe.CenterLat, globe.CenterLong));

            // Arguments are in degrees, ordered longitude, latitude, longitude, latitude, and the
            // centre becomes the midpoint (10°, 5°).
            globe.ZoomTo_D(0, 0, 20, 10);
            Assert.Equal((5.0, 10.0, 1e-5), (globe.CenterLat, globe.CenterLong, globe.ScaleFactor));
            // A 100-pixel box in the 200-pixel view doubles the scale from 1e-5 to 2e-5.
            globe.ZoomTo(50, 50, 150, 150);
            Assert.Equal(2e-5, globe.ScaleFactor, 12);
            globe.ScaleFactor = 1e-6;
            // AddScaleFactor adds rather than multiplies: 1e-6 + 1e-6 = 2e-6.
            globe.AddScaleFactor(1e-6);
            Assert.Equal(2e-6, globe.ScaleFactor, 12);
            globe.Model3D = false;
            Assert.False(globe.Model3D);
            globe.Model3D = true;
            Assert.True(globe.Model3D);

            globe.XRotation = NavGlobeGC.MAX_X_ROT;
            Assert.Equal(5, globe.XRotation);
            globe.XRotation = 70;
            // Adding 10 at 70 is expected to leave 70.
            globe.AddXRotation(10);
            Assert.Equal(70, globe.XRotation);
            // Setting CenterLat directly to 80 goes above that 70, and a step of −10 then lands on
            // 70.
            globe.CenterLat = 80;
            globe.AddXRotation(-10);
            Assert.Equal(70, globe.XRotation);
        }

        [Fact]
        public void PositionsConvertOnlyOnTheVisibleGlobe()
        {
            int x, y, lng, lat;
            // 90° east is on the right rim: 100 + 90 = 190.
            Assert.True(globe.LLToXY(90000000, 0, &x, &y));
            Assert.Equal((190, 100), (x, y));
            // The top of the disc, 90 pixels above centre, is the north pole.
            Assert.True(globe.XYToLL(100, 10, &lng, &lat));
            Assert.Equal((0, 90000000), (lng, lat));
            // (2,2) is off the disc and 120° east is on the far side, so both conversions fail.
            Assert.False(globe.XYToLL(2, 2, &lng, &lat));
            Assert.False(globe.LLToXY(120000000, 0, &x, &y));
            // The expected x of 199 fits a radius one tenth larger: 99 × sin 95° ≈ 98.6 pixels
            // right of centre. That is past the 90-pixel rim, so the globe does not hide the point
            // even though at ground level it would be on the far side.
            Assert.True(globe.LLAToXY(95000000, 0, 637100, &x, &y));
            Assert.Equal((199, 100), (x, y));
        }

        [Fact]
        public void LayersAreAddedTypedAndRemoved()
        {
            var line = new Feature(new LineString(new[] { new Coordinate(-20, 0), new Coordinate(20, 0) }), new AttributesTable { { "NAME", "equator" } });
            // The second row has no name and uses fractional values, and the file still loads as a
            // layer.
            File.WriteAllText(Path.Combine(dir, "points.csv"), "10,10,Ten\n-10.5,-10.5\n");
            // Layer indexes follow the order of adding, starting at 0.
            Assert.Equal(0, globe.AddShapeLayer(Shapefile("line.shp", line)));
            Assert.Equal(1, globe.AddCityLayer(Shapefile("cities.shp", City(0, 0, "Zero"), City(30, 0, "Thirty")), false));
            Assert.Equal(2, globe.AddPointsLayer(Path.Combine(dir, "points.csv")));
            Assert.Equal(3, globe.AddImageLayer());
            // Failed adds return −1 and take no index, so index 4 stays empty.
            Assert.Equal(-1, globe.AddShapeLayer(Path.Combine(dir, "missing.shp"), false));
            Assert.Equal(-1, globe.AddPointsLayer(Path.Combine(dir, "missing.csv")));
            Assert.Equal(new[] { typeof(ShapeLayer), typeof(CityLayer), typeof(PointsLayer), typeof(ImageLayer) },
                Enumerable.Range(0, 4).Select(n => globe.GetLayer(n).GetType()));
            Assert.Null(globe.GetLayer(4));
            // The equator line from −20° to 20° spans about x 69 to 131, since 90 × sin 20° ≈ 31,
            // so (120,100) lies on it.
            Assert.Equal(Color.LimeGreen.ToArgb(), Pixel(120, 100));

            globe.CityFontSize = 12;
            globe.CityVisiblePercentage = 50;
            // Zero sits at the centre pixel. Thirty projects to (145,100), 90 × sin 30° = 45
            // pixels right of centre, yet nothing is expected there after the settings just made.
            Assert.NotNull(globe.ObjectAtXY(100, 100));
            Assert.Null(globe.ObjectAtXY(145, 100));

            // Removing a layer shifts the later layers down one index.
            globe.RemoveLayer(1);
            Assert.IsType<PointsLayer>(globe.GetLayer(1));
            // With no argument the last layer is removed, here the image layer at index 2.
            globe.RemoveLayer();
            Assert.Null(globe.GetLayer(2));
            globe.RemoveAllLayers();
            Assert.Null(globe.GetLayer(0));
        }

        [Fact]
        public void ObjectUnderAPointIsTheNearestCityOrPoint()
        {
            File.WriteAllText(Path.Combine(dir, "points.csv"), "2,0,Two\n");
            globe.AddCityLayer(Shapefile("cities.shp", City(0, 0, "Zero")));
            globe.AddPointsLayer(Path.Combine(dir, "points.csv"));
            // Zero projects to (100,100) and Two to about (103,100), since 90 × sin 2° ≈ 3.1, so
            // each pixel picks the nearer object.
            Assert.Equal("Zero", new string(globe.ObjectAtXY(101, 100).obj->name));
            Assert.Equal("Two", new string(globe.ObjectAtXY(103, 100).obj->name));
            Assert.Equal(2000000, globe.ObjectAtXY(103, 100).obj->longi);
            // (100,110) is 10 pixels from both objects and is expected to find neither.
            Assert.Null(globe.ObjectAtXY(100, 110));
        }

        [Fact]
        public void OverlaysAreKeptUnlessDirect()
        {
            // The ends are given as longitude, latitude pairs; here the line runs along the
            // equator from −20° to 20°.
            globe.RenderLine(-20000000, 0, 20000000, 0, 8);
            globe.RenderLineDirect(0, -20000000, 0, 20000000, 8);
            // A radius of 1112 km is about 10° of arc (1112 / 6371 rad), which projects to 90 ×
            // sin 10° ≈ 16 pixels, so this circle passes (100,116). The direct circle of twice
            // that radius would pass (100,131).
            globe.RenderCircle(new System.Drawing.Point(0, 0), 1112, 36);
            globe.RenderCircleDirect(0, 0, 2224, 36);
            // Only the kept drawings appear in a later panel render; the line and circle drawn
            // directly do not.
            Assert.Equal(Color.Red.ToArgb(), Pixel(110, 100));
            Assert.NotEqual(Color.Red.ToArgb(), Pixel(100, 110));
            Assert.Equal(Color.Red.ToArgb(), Pixel(100, 116));
            Assert.NotEqual(Color.Red.ToArgb(), Pixel(100, 131));

            var font = new Font(FontFamily.GenericSansSerif, 8);
            globe.RenderTextLL(10000000, 20000000, font, Brushes.White, Brushes.Yellow, "LL");
            globe.RenderTextXY(new System.Drawing.Point(10, 10), font, Brushes.White, Brushes.Lime, new[] { "X", "Y" });
            globe.RenderTextDirectXY(150, 150, font, Brushes.White, Brushes.Cyan, "direct");
            int x, y;
            globe.LLToXY(10000000, 20000000, &x, &y);
            // The text is expected just below and to the right of its anchor point.
            Assert.Equal(Color.Yellow.ToArgb(), Pixel(x + 1, y + 1));
            Assert.Equal(Color.Lime.ToArgb(), Pixel(11, 11));
            // Direct text is not kept either.
            Assert.NotEqual(Color.Cyan.ToArgb(), Pixel(151, 151));

            // Calls every RenderText overload with placeholder arguments chosen by parameter type.
            // Any type not listed gets a string array, so every overload must take only these
            // types or Invoke throws.
            foreach (var method in typeof(NavGlobeGC).GetMethods().Where(m => m.Name.StartsWith("RenderText")))
            {
                var args = method.GetParameters().Select(p =>
                    p.ParameterType == typeof(int) ? 5 : p.ParameterType == typeof(System.Drawing.Point) ? new System.Drawing.Point(5, 5) :
                    p.ParameterType == typeof(Font) ? font : p.ParameterType == typeof(Brush) ? Brushes.White :
                    p.ParameterType == typeof(string) ? "text" : (object)new[] { "a", "b" }).ToArray();
                method.Invoke(globe, args);
            }
            // The overload count is fixed at 32, so adding or removing an overload fails here.
            Assert.Equal(32, typeof(NavGlobeGC).GetMethods().Count(m => m.Name.StartsWith("RenderText")));
        }

        [Fact]
        public void DistancesFollowTheGreatCircle()
        {
            // A quarter of a great circle, π/2 × 6371 ≈ 10007.5 km.
            double quarter = Math.PI / 2 * 6371;
            Assert.Equal(quarter, globe.kmDistLL(0, 0, 90000000, 0), 6);
            // Miles are kilometres divided by 1.609344.
            Assert.Equal(quarter / 1.609344, globe.mileDistLL(0, 0, 0, 90000000), 6);
            // From the centre to the rim, or to the pole pixel, is 90° of arc.
            Assert.Equal(quarter, globe.kmDistXY(100, 100, 190, 100), 6);
            Assert.Equal(quarter / 1.609344, globe.mileDistXY(100, 100, 100, 10), 6);
            // A pixel off the globe gives a distance of 0.
            Assert.Equal(0, globe.kmDistXY(100, 100, 2, 2));
            // The view's width covers the globe from rim to rim, 180° of arc.
            Assert.Equal(2 * quarter, globe.kmDistH(), 6);
            // Scaling by 4 is expected to shrink the vertical span below a quarter circle.
            globe.ScaleFactor *= 4;
            Assert.True(globe.kmDistV() < quarter);
        }

        [Fact]
        public void GraticuleAndTextureSettingsAreKept()
        {
            globe.Graticule = GraticuleType.None;
            // (100,60) lies on the globe, 40 pixels above centre, and its colour changes with the
            // graticule setting.
            Assert.Equal(Color.MidnightBlue.ToArgb(), Pixel(100, 60));
            globe.Graticule = GraticuleType.Back;
            Assert.Equal(GraticuleType.Back, globe.Graticule);
            Assert.Equal(Color.SlateGray.ToArgb(), Pixel(100, 60));

            globe.TextureEnabled = true;
            Assert.True(globe.TextureEnabled);
            globe.SetTexturePath("/textures/earth.png");
            Assert.Equal("/textures/earth.png", globe.GetTexturePath());
            globe.TexturePath = "/textures/night.png";
            Assert.Equal("/textures/night.png", globe.TexturePath);
        }

        [Fact]
        public void ControlInputReachesTheHandlers()
        {
            // The handlers set on the globe record the names, and the panel's events are expected
            // to reach them.
            var called = new List<string>();
            globe.OnMouseDown = (s, e) => called.Add("MouseDown");
            globe.OnMouseMove = (s, e) => called.Add("MouseMove");
            globe.OnMouseUp = (s, e) => called.Add("MouseUp");
            globe.OnMouseWheel = (s, e) => called.Add("MouseWheel");
            globe.OnMouseEnter = (s, e) => called.Add("MouseEnter");
            globe.OnMouseLeave = (s, e) => called.Add("MouseLeave");
            globe.OnMouseHover = (s, e) => called.Add("MouseHover");
            globe.OnGotFocus = (s, e) => called.Add("GotFocus");
            globe.OnLostFocus = (s, e) => called.Add("LostFocus");
            globe.OnKeyDown = (s, e) => called.Add("KeyDown");
            globe.OnKeyUp = (s, e) => called.Add("KeyUp");
            var events = new[] { "MouseDown", "MouseMove", "MouseUp", "MouseWheel", "MouseEnter", "MouseLeave", "MouseHover", "GotFocus", "LostFocus", "KeyDown", "KeyUp" };
            foreach (var name in events)
            {
                // Control's protected OnXxx methods raise the matching event on the panel, and the
                // argument object is built from the method's parameter type.
                var raise = typeof(Control).GetMethod("On" + name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                var type = raise.GetParameters()[0].ParameterType;
                raise.Invoke(panel, new[] { type == typeof(MouseEventArgs) ? new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) : type == typeof(KeyEventArgs) ? new KeyEventArgs(Keys.A) : EventArgs.Empty });
            }
            // Passes when every event name was recorded at least once.
            Assert.Empty(events.Except(called));
        }

        [Fact]
        public void LoggingFollowsTheLoggerHandedIn()
        {
            // The logger lives on the stack and its address is handed to the globe, which the
            // using block disposes before this method returns.
            var logger = new NavGlobe.Logger();
            using (var logged = new NavGlobeGC(panel, NavGlobe2.ProjectionType.Cartesian, &logger))
            {
                // LoggingEnabled writes through to the logger's on field.
                logged.LoggingEnabled = true;
                Assert.True(logger.on && logged.LoggingEnabled);
                logged.LoggingEnabled = false;
                Assert.False(logger.on);
            }
            // Without a logger, enabling logging is expected to read back false.
            globe.LoggingEnabled = true;
            Assert.False(globe.LoggingEnabled);
        }
    }
}
