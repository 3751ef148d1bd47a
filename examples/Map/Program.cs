/*
 * Runs one map engine through a fixed sequence inside a using block, so the engine is disposed
 * when Main ends. The view is sized first, then the map, view and icons are set and painted, and
 * the pixel found for one position is fed back to convert it again.
 */
using System;
using System.IO;
using GalraVia;

namespace Map
{
    /// Creates the map engine, adds a map and two icons, converts a position, finds the icon under
    /// a pixel, and decodes a journey log; writes the answers to the console.
    static class Program
    {
        static unsafe void Main()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            using (var map = new MapcoreLibGC())
            {
                map.OnSize(400, 300);
                map.AddMapFile(Path.Combine(dir, "area.map"));
                map.GotoMap(5000, 4000, 10000);
                map.AddIcon("home", 2000, 2000, "Home", "home.png", 255);
                map.AddIconXY("mark", 350, 50, "A mark on the screen", "mark.png", 128);
                map.OnPaint();
                Console.WriteLine("map size {0} (from {1} to {2}), surface {3}", map.MapSize, map.MapSizeMin, map.MapSizeMax, map.HDC);

                int x, y, lng, lat;
                // The locals are passed by address, which is why Main is unsafe. XYToLL gets the
                // pixel that LLToXY gave back, so the printed position shows the round trip.
                map.LLToXY(2000, 2000, &x, &y);
                map.XYToLL(x, y, &lng, &lat);
                Console.WriteLine("position 2000,2000 is pixel {0},{1}, which is position {2},{3}", x, y, lng, lat);
                // Only the third lookup turns a null id into "none".
                Console.WriteLine("icon at pixel {0},{1}: {2}; at 350,50: {3}; at 10,10: {4}; icons: {5}",
                    x, y, map.IdOfIconClicked(x, y), map.IdOfIconClicked(350, 50), map.IdOfIconClicked(10, 10) ?? "none", map.IconCount());

                string log = Path.Combine(dir, "journey.log");
                Console.WriteLine("journey registered: {0}", map.RegisterCapturedJourney(log));
                map.ZoomToPolylines();
                Console.WriteLine("zoomed to the journey: map size {0}", map.MapSize);
                Console.WriteLine("journey decoded: {0}", map.DecodeJCLog(log, " ", "; ", 1000.0));
            }
        }
    }
}
