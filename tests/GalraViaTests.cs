/*
 * Drives a MapcoreLibGC map through xUnit facts and reads the results back from its drawing
 * surface and its coordinate conversions. xUnit builds a new instance for each fact, so each fact
 * gets its own map, sized 200 by 100 pixels, centred on (0,0) with a map size of 2000, and a fresh
 * temporary folder for the map, colour-scheme and journey files it writes. At that setup one pixel
 * covers 10 map units, x grows to the east and y grows downward, so (500,250) lands at pixel
 * (150,25). Dispose releases the map and deletes the folder with everything in it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using GalraVia;
using Xunit;

namespace Tests
{
    public unsafe class GalraViaTests : IDisposable
    {
        readonly MapcoreLibGC map = new MapcoreLibGC();
        /// <summary>
        /// Created when the instance is built, so the folder exists before any helper writes into
        /// it.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public GalraViaTests()
        {
            map.OnSize(200, 100);
            map.GotoMap(0, 0, 2000);
        }

        public void Dispose()
        {
            map.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Overwrites any file of the same name, which lets a fact rewrite a map file before
        /// calling Reload.
        /// </summary>
        string File(string name, string text)
        {
            string path = Path.Combine(dir, name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// HDC holds a GCHandle to the Bitmap the map draws into; resolving it on each read returns
        /// the current surface for pixel checks.
        /// </summary>
        Bitmap Surface => (Bitmap)GCHandle.FromIntPtr(map.HDC).Target;

        [Fact]
        public void CreateSizePaintAndDisposeTwice()
        {
            var other = new MapcoreLibGC();
            other.OnSize(40, 30);
            other.OnPaint();
            other.Repaint();
            other.RefreshDisplay();
            // Read directly, because Surface only resolves the shared map's handle.
            var surface = (Bitmap)GCHandle.FromIntPtr(other.HDC).Target;
            Assert.Equal(new Size(40, 30), surface.Size);
            Assert.Equal(Color.White.ToArgb(), surface.GetPixel(5, 5).ToArgb());
            other.Dispose();
            // A second Dispose is expected not to throw.
            other.Dispose();
        }

        [Fact]
        public void MapFilesReloadAndColorSchemes()
        {
            // A horizontal line from (−500,0) to (500,0), which at 10 units per pixel runs across
            // pixels x 50 to 150 on row 50.
            string area = File("area.map", "-500,0\n500,0\n");
            map.AddMapFile(dir, "area.map");
            // A path to a file that doesn't exist yet is accepted without an exception; the file
            // is written before Reload.
            map.AddMapFile(Path.Combine(dir, "missing.map"));
            Assert.True(map.LoadColorScheme(File("night.txt", "background=000080\nmap=00FF00\n"), true));
            // A missing scheme file makes the load report false.
            Assert.False(map.LoadColorScheme(Path.Combine(dir, "day.txt"), false));
            map.OnPaint();
            Assert.Equal(Color.FromArgb(0, 0, 0x80).ToArgb(), Surface.GetPixel(10, 10).ToArgb());
            Assert.Equal(Color.Lime.ToArgb(), Surface.GetPixel(100, 50).ToArgb());

            // Rewritten as a vertical line through the centre, covering rows 0 to 100 at x 100, so
            // row 20 shows lime only if Reload reads the new contents.
            File("area.map", "0,-500\n0,500\n");
            File("missing.map", "-500,0\n500,0\n");
            map.Reload();
            map.OnPaint();
            Assert.Equal(Color.Lime.ToArgb(), Surface.GetPixel(100, 20).ToArgb());
            Assert.Equal(Color.FromArgb(0, 0, 0x80).ToArgb(), Surface.GetPixel(20, 50).ToArgb());
        }

        [Fact]
        public void ViewMovesZoomsAndStaysWithinSizeLimits()
        {
            // Zoom multiplies the map size: 2000 × 2 gives 4000.
            map.Zoom(2);
            Assert.Equal(4000, map.MapSize);
            // Out-of-range sizes are clamped to MapSizeMin and MapSizeMax instead of being
            // rejected.
            map.MapSize = 1;
            Assert.Equal(map.MapSizeMin, map.MapSize);
            map.MapSize = int.MaxValue;
            Assert.Equal(map.MapSizeMax, map.MapSize);

            // The expected size of 400 equals the box width, 500 − 100.
            map.ZoomTo(100, 100, 500, 300);
            Assert.Equal(400, map.MapSize);
            map.Pan(100, -100);
            map.PanXY(50, 25);
            int lng, lat;
            map.XYToLL(100, 50, &lng, &lat);
            Assert.Equal((500, 50), (lng, lat));

            map.GotoMap(7, 8);
            map.XYToLL(100, 50, &lng, &lat);
            Assert.Equal((7, 8, 400), (lng, lat, map.MapSize));
            // The pixel is converted at the current size of 400, 2 units per pixel: (200,0) is 100
            // pixels right of and 50 above the centre (100,50), which moves the centre by
            // (+200,+100) to (207,108); only then does the size become 1000.
            map.GotoMapXY(200, 0, 1000);
            map.XYToLL(100, 50, &lng, &lat);
            Assert.Equal((207, 108, 1000), (lng, lat, map.MapSize));
            // With the size left at 1000, 5 units per pixel, pixel (0,50) is 100 pixels left of
            // centre, so the longitude drops by 500 to −293 and the latitude stays 108.
            map.GotoMapXY(0, 50);
            map.XYToLL(100, 50, &lng, &lat);
            Assert.Equal((-293, 108), (lng, lat));
        }

        [Fact]
        public void PositionsConvertBothWays()
        {
            int x, y, lng, lat;
            // (500,250) is 50 pixels right of and 25 above the centre at 10 units per pixel,
            // giving (150,25); converting back returns the same values.
            map.LLToXY(500, 250, &x, &y);
            Assert.Equal((150, 25), (x, y));
            map.XYToLL(x, y, &lng, &lat);
            Assert.Equal((500, 250), (lng, lat));
        }

        [Fact]
        public void IconsAreAddedFoundAndRemoved()
        {
            Assert.True(map.AddIcon("a", 500, 250, "Icon a", "a.png", 255));
            // A second icon with an id already in use is refused.
            Assert.False(map.AddIcon("a", 0, 0, "Again", "a.png", 255));
            Assert.True(map.AddIcon("b", -500, -250, "Icon b", "b.png", 255));
            // Placed by pixel rather than by longitude and latitude; it is counted by IconCount
            // and cleared by RemoveAllIconsXY.
            Assert.True(map.AddIconXY("c", 20, 80, "Icon c", "c.png", 100));
            Assert.Equal(3, map.IconCount());
            Assert.True(map.ShowIconDesc("a", true));
            Assert.False(map.ShowIconDesc("z", true));

            // Icon a sits at pixel (150,25), and c is found one pixel away from where it was
            // placed.
            Assert.Equal("a", map.IdOfIconClicked(150, 25));
            Assert.Equal("c", map.IdOfIconClicked(21, 79));
            Assert.Null(map.IdOfIconClicked(100, 50));
            // Icon b at (−500,−250) sits at pixel (50,75).
            Assert.Equal(-500, map.IconClicked(50, 75).m_pIcon->lng);
            Assert.Null(map.IconClicked(100, 50));
            Assert.Equal(250, map.IconOfId("a").m_pIcon->lat);
            Assert.Null(map.IconOfId("z"));

            // The expected size of 1000 matches the longitude span of a and b, −500 to 500.
            map.ZoomToIcons();
            Assert.Equal(1000, map.MapSize);
            Assert.True(map.RemoveIcon("b"));
            Assert.False(map.RemoveIcon("b"));
            // After b is removed, a is the only icon left among those placed by longitude and
            // latitude, and c the only one placed by pixel.
            Assert.Equal(1, map.RemoveAllIcons());
            Assert.Equal(1, map.RemoveAllIconsXY());
            Assert.Equal(0, map.IconCount());
        }

        [Fact]
        public void JourneysAreRegisteredZoomedAndDecoded()
        {
            string log = File("journey.log", "1000,2000\n3000,2500\n");
            Assert.False(map.RegisterCapturedJourney(Path.Combine(dir, "none.log")));
            Assert.True(map.RegisterCapturedJourney(log));
            // The expected centre (2000,2250) is the middle of the journey's bounding box, and the
            // size 2000 is its longitude span, 3000 − 1000.
            map.ZoomToPolylines();
            int lng, lat;
            map.XYToLL(100, 50, &lng, &lat);
            Assert.Equal((2000, 2250, 2000), (lng, lat, map.MapSize));
            map.OnPaint();
            Assert.Equal(Color.Blue.ToArgb(), Surface.GetPixel(100, 50).ToArgb());
            map.UnregisterCapturedJourney();
            map.OnPaint();
            Assert.Equal(Color.White.ToArgb(), Surface.GetPixel(100, 50).ToArgb());

            // Each value is divided by 1000, the two values of a point are joined by the first
            // separator and points by the second, so 2500 becomes 2.5.
            Assert.Equal("1 2|3 2.5", map.DecodeJCLog(log, " ", "|", 1000));
            Assert.Null(map.DecodeJCLog(Path.Combine(dir, "none.log"), " ", "|", 1000));
        }
    }
}
