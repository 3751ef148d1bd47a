// Stand-in for the native map engine that MapcoreLibGC wraps: its structs and the functions of
// Module1, written from their callers. Painting is plain (System.Drawing into an off-screen
// bitmap); the view, the conversions, icons, journeys and log decoding are computed for real.
// Native state lives in unmanaged structs, the rest in managed tables keyed by their pointers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace GalraVia
{
    public struct Logger
    {
        public int level;
    }

    /// <summary>The view: a centre, the width of the view in map units, and the size in pixels.</summary>
    public struct MapcoreLib
    {
        public int centerLng, centerLat, mapSize, width, height;
    }

    public unsafe struct MapcoreIcon
    {
        public sbyte* id;
        public int lng, lat, x, y, alpha;
        public bool xy, showDesc;
    }

    public unsafe struct DecodedLogBuffer
    {
        public sbyte* text;
    }

    public static unsafe class Module1
    {
        const int SizeMin = 100, SizeMax = 100000000, HitRadius = 5;

        class Engine
        {
            public Bitmap surface;
            public GCHandle surfaceHandle;
            public Dictionary<string, List<Point>> maps = new Dictionary<string, List<Point>>();
            public Dictionary<string, Color> scheme = new Dictionary<string, Color>();
            public List<IntPtr> icons = new List<IntPtr>();
            public Dictionary<IntPtr, string> descs = new Dictionary<IntPtr, string>();
            public List<Point> journey;
        }

        static readonly Dictionary<IntPtr, Engine> engines = new Dictionary<IntPtr, Engine>();

        static Engine Of(MapcoreLib* m) => engines[(IntPtr)m];

        static T* Alloc<T>() where T : unmanaged
        {
            var p = (T*)Marshal.AllocHGlobal(sizeof(T));
            *p = default(T);
            return p;
        }

        public static Logger* cxv() => Alloc<Logger>();

        public static MapcoreLib* cxw(Logger* logger)
        {
            var m = Alloc<MapcoreLib>();
            m->mapSize = 100000;
            engines[(IntPtr)m] = new Engine();
            return m;
        }

        public static void cxy(MapcoreLib* m, uint flags)
        {
            dkr(m);
            dks(m);
            var e = Of(m);
            ReleaseSurface(e);
            engines.Remove((IntPtr)m);
            Marshal.FreeHGlobal((IntPtr)m);
        }

        static void ReleaseSurface(Engine e)
        {
            if (e.surface != null)
            {
                e.surfaceHandle.Free();
                e.surface.Dispose();
            }
        }

        public static void cxz(Logger* logger, uint flags) => Marshal.FreeHGlobal((IntPtr)logger);

        public static void cya(DecodedLogBuffer* buffer, uint flags)
        {
            Marshal.FreeHGlobal((IntPtr)buffer->text);
            Marshal.FreeHGlobal((IntPtr)buffer);
        }

        public static sbyte* diq(DecodedLogBuffer* buffer) => buffer->text;

        public static uint strlen(sbyte* s)
        {
            uint n = 0;
            while (s[n] != 0) n++;
            return n;
        }

        // ---- view ----

        public static IntPtr djp(MapcoreLib* m) => Of(m).surface == null ? IntPtr.Zero : GCHandle.ToIntPtr(Of(m).surfaceHandle);
        public static int djq(MapcoreLib* m) => m->mapSize;
        public static void djr(MapcoreLib* m, int size) => m->mapSize = Math.Max(SizeMin, Math.Min(SizeMax, size));
        public static int djs(MapcoreLib* m) => SizeMin;
        public static int djt(MapcoreLib* m) => SizeMax;

        public static void djv(MapcoreLib* m, int width, int height)
        {
            var e = Of(m);
            ReleaseSurface(e);
            m->width = width;
            m->height = height;
            e.surface = new Bitmap(width, height);
            e.surfaceHandle = GCHandle.Alloc(e.surface);
        }

        public static void dka(MapcoreLib* m, double factor) => djr(m, (int)Math.Round(m->mapSize * factor));

        public static void dkb(MapcoreLib* m, int lng1, int lat1, int lng2, int lat2)
        {
            m->centerLng = (int)(((long)lng1 + lng2) / 2);
            m->centerLat = (int)(((long)lat1 + lat2) / 2);
            double height = Math.Abs((double)lat2 - lat1) * m->width / Math.Max(1, m->height);
            djr(m, (int)Math.Ceiling(Math.Max(Math.Abs((double)lng2 - lng1), height)));
        }

        public static void dkc(MapcoreLib* m, int deltaLng, int deltaLat)
        {
            m->centerLng += deltaLng;
            m->centerLat += deltaLat;
        }

        public static void dkd(MapcoreLib* m, int x, int y)
        {
            m->centerLng += (int)Math.Round(x * UnitsPerPixel(m));
            m->centerLat -= (int)Math.Round(y * UnitsPerPixel(m));
        }

        public static void dke(MapcoreLib* m, int lng, int lat, int mapSize = 0)
        {
            m->centerLng = lng;
            m->centerLat = lat;
            if (mapSize > 0)
                djr(m, mapSize);
        }

        public static void dkf(MapcoreLib* m, int x, int y, int mapSize = 0)
        {
            int lng, lat;
            dkg(m, x, y, &lng, &lat);
            dke(m, lng, lat, mapSize);
        }

        static double UnitsPerPixel(MapcoreLib* m) => (double)m->mapSize / Math.Max(1, m->width);

        public static void dkg(MapcoreLib* m, int x, int y, int* lng, int* lat)
        {
            *lng = m->centerLng + (int)Math.Round((x - m->width / 2.0) * UnitsPerPixel(m));
            *lat = m->centerLat - (int)Math.Round((y - m->height / 2.0) * UnitsPerPixel(m));
        }

        public static void dkh(MapcoreLib* m, int lng, int lat, int* x, int* y)
        {
            *x = (int)Math.Round(m->width / 2.0 + (lng - m->centerLng) / UnitsPerPixel(m));
            *y = (int)Math.Round(m->height / 2.0 - (lat - m->centerLat) / UnitsPerPixel(m));
        }

        // ---- maps, colours and painting ----

        /// Reads a file of "longitude,latitude" integer lines; null when it can't be read.
        static List<Point> ReadPoints(string file)
        {
            try
            {
                return File.ReadAllLines(file).Where(l => l.Trim().Length > 0)
                    .Select(l => l.Split(',')).Select(f => new Point(int.Parse(f[0]), int.Parse(f[1]))).ToList();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void djx(MapcoreLib* m, char* path, char* filename)
        {
            string file = Path.Combine(new string(path), new string(filename));
            var points = ReadPoints(file);
            if (points != null)
                Of(m).maps[file] = points;
        }

        public static void djz(MapcoreLib* m)
        {
            var e = Of(m);
            e.maps = e.maps.Keys.Select(f => new { f, points = ReadPoints(f) }).Where(r => r.points != null)
                .ToDictionary(r => r.f, r => r.points);
        }

        /// Reads a scheme of "name=RRGGBB" lines (background, map, journey, icon, text); the
        /// scheme loaded last, day or night, is the one painted with.
        public static bool dku(MapcoreLib* m, char* filePath, bool night)
        {
            try
            {
                Of(m).scheme = File.ReadAllLines(new string(filePath)).Select(l => l.Split('=')).Where(f => f.Length == 2)
                    .ToDictionary(f => f[0].Trim(), f => Color.FromArgb(255, Color.FromArgb(int.Parse(f[1].Trim(), NumberStyles.HexNumber))));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        static Color ColorOf(Engine e, string name, Color day) => e.scheme.TryGetValue(name, out var c) ? c : day;

        public static void dju(MapcoreLib* m)
        {
            var e = Of(m);
            if (e.surface == null)
                return;
            using (var g = Graphics.FromImage(e.surface))
            using (var font = new Font(FontFamily.GenericSansSerif, 8))
            {
                g.Clear(ColorOf(e, "background", Color.White));
                using (var pen = new Pen(ColorOf(e, "map", Color.Gray)))
                    foreach (var map in e.maps.Values)
                        DrawPolyline(m, g, pen, map);
                if (e.journey != null)
                    using (var pen = new Pen(ColorOf(e, "journey", Color.Blue), 2))
                        DrawPolyline(m, g, pen, e.journey);
                foreach (IntPtr p in e.icons)
                {
                    var icon = (MapcoreIcon*)p;
                    var at = PixelOf(m, icon);
                    using (var brush = new SolidBrush(Color.FromArgb(icon->alpha, ColorOf(e, "icon", Color.Red))))
                        g.FillRectangle(brush, at.X - HitRadius, at.Y - HitRadius, 2 * HitRadius, 2 * HitRadius);
                    if (icon->showDesc)
                        using (var brush = new SolidBrush(ColorOf(e, "text", Color.Black)))
                            g.DrawString(e.descs[(IntPtr)icon], font, brush, at.X + HitRadius, at.Y - HitRadius);
                }
            }
        }

        static void DrawPolyline(MapcoreLib* m, Graphics g, Pen pen, List<Point> points)
        {
            var pixels = points.Select(p => { int x, y; dkh(m, p.X, p.Y, &x, &y); return new Point(x, y); }).ToArray();
            if (pixels.Length > 1)
                g.DrawLines(pen, pixels);
        }

        public static void djw(MapcoreLib* m) => dju(m);
        public static void djy(MapcoreLib* m) => dju(m);

        // ---- icons ----

        static Point PixelOf(MapcoreLib* m, MapcoreIcon* icon)
        {
            if (icon->xy)
                return new Point(icon->x, icon->y);
            int x, y;
            dkh(m, icon->lng, icon->lat, &x, &y);
            return new Point(x, y);
        }

        static bool AddIcon(MapcoreLib* m, sbyte* id, MapcoreIcon place, char* desc)
        {
            if (dkp(m, id) != null)
                return false;
            var icon = Alloc<MapcoreIcon>();
            *icon = place;
            icon->id = (sbyte*)Marshal.StringToHGlobalAnsi(new string(id));
            Of(m).icons.Add((IntPtr)icon);
            Of(m).descs[(IntPtr)icon] = new string(desc);
            return true;
        }

        public static bool dkj(MapcoreLib* m, sbyte* id, int lng, int lat, char* desc, sbyte* image, int alpha)
            => AddIcon(m, id, new MapcoreIcon { lng = lng, lat = lat, alpha = alpha }, desc);

        public static bool dkk(MapcoreLib* m, sbyte* id, int x, int y, char* desc, sbyte* image, int alpha)
            => AddIcon(m, id, new MapcoreIcon { x = x, y = y, alpha = alpha, xy = true }, desc);

        public static bool dkl(MapcoreLib* m, sbyte* id, bool show)
        {
            var icon = dkp(m, id);
            if (icon != null)
                icon->showDesc = show;
            return icon != null;
        }

        static int RemoveIcons(MapcoreLib* m, Func<IntPtr, bool> which)
        {
            var e = Of(m);
            var removed = e.icons.Where(which).ToList();
            foreach (var icon in removed)
            {
                e.icons.Remove(icon);
                e.descs.Remove(icon);
                Marshal.FreeHGlobal((IntPtr)((MapcoreIcon*)icon)->id);
                Marshal.FreeHGlobal(icon);
            }
            return removed.Count;
        }

        public static bool dkm(MapcoreLib* m, sbyte* id)
        {
            var icon = (IntPtr)dkp(m, id);
            return RemoveIcons(m, p => p == icon) == 1;
        }

        public static int dkr(MapcoreLib* m) => RemoveIcons(m, p => !((MapcoreIcon*)p)->xy);
        public static int dks(MapcoreLib* m) => RemoveIcons(m, p => ((MapcoreIcon*)p)->xy);
        public static int dkq(MapcoreLib* m) => Of(m).icons.Count;

        public static MapcoreIcon* dkp(MapcoreLib* m, sbyte* id)
        {
            string name = new string(id);
            return (MapcoreIcon*)Of(m).icons.FirstOrDefault(p => new string(((MapcoreIcon*)p)->id) == name);
        }

        /// The hit test takes y negated, as MapcoreLibGC passes it.
        public static MapcoreIcon* dko(MapcoreLib* m, int x, int negatedY)
        {
            return (MapcoreIcon*)Of(m).icons.LastOrDefault(p =>
            {
                var at = PixelOf(m, (MapcoreIcon*)p);
                return Math.Abs(at.X - x) <= HitRadius && Math.Abs(at.Y + negatedY) <= HitRadius;
            });
        }

        public static sbyte* dkn(MapcoreLib* m, int x, int negatedY)
        {
            var icon = dko(m, x, negatedY);
            return icon == null ? null : icon->id;
        }

        public static void dkt(MapcoreLib* m)
        {
            var placed = Of(m).icons.Where(p => !((MapcoreIcon*)p)->xy);
            FitPoints(m, placed.Select(p => new Point(((MapcoreIcon*)p)->lng, ((MapcoreIcon*)p)->lat)).ToList());
        }

        static void FitPoints(MapcoreLib* m, List<Point> points)
        {
            if (points != null && points.Count > 0)
                dkb(m, points.Min(p => p.X), points.Min(p => p.Y), points.Max(p => p.X), points.Max(p => p.Y));
        }

        // ---- journeys ----

        public static bool dkv(MapcoreLib* m, sbyte* filename)
        {
            var points = ReadPoints(new string(filename));
            if (points != null)
                Of(m).journey = points;
            return points != null;
        }

        public static void dkx(MapcoreLib* m) => Of(m).journey = null;
        public static void dky(MapcoreLib* m) => FitPoints(m, Of(m).journey);

        public static DecodedLogBuffer* dkz(MapcoreLib* m, sbyte* filename, sbyte* sep1, sbyte* sep2, double divisor)
        {
            var points = ReadPoints(new string(filename));
            if (points == null)
                return null;
            string s1 = new string(sep1), s2 = new string(sep2);
            var text = string.Join(s2, points.Select(p => (p.X / divisor).ToString(CultureInfo.InvariantCulture) + s1 + (p.Y / divisor).ToString(CultureInfo.InvariantCulture)));
            var buffer = Alloc<DecodedLogBuffer>();
            buffer->text = (sbyte*)Marshal.StringToHGlobalAnsi(text);
            return buffer;
        }
    }
}
