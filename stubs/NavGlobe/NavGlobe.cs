// Stand-in for the native NavGlobe globe engine that NavGlobeGC wraps: its structs, enums and
// functions, written from their callers. Drawing is plain System.Drawing on the control behind the
// window handle (outline, graticule, layers, overlays; no textures). What the engine computes is
// done for real: the view, projections, distances, layers read from .shp/.csv files and hit tests.
// Native state lives in unmanaged structs, the rest in managed tables keyed by their pointers.
// Longitudes and latitudes in integers are millionths of a degree; doubles are degrees.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;

namespace NavGlobe2
{
    public static unsafe class NavGlobe
    {
        public enum ProjectionType { Cartesian = 0, Spherical = 1 }

        public enum LayerType { LayerTypeShape, LayerTypeCity, LayerTypePoints, LayerTypeImage }

        public struct Logger
        {
            public bool on;
        }

        public struct Canvas
        {
            public IntPtr hwnd;
            public int x, y, width, height;
        }

        public struct LayerManager
        {
            public Globe* globe;
            public int cityFontSize;
            public double cityVisiblePercentage;
        }

        public struct Layer
        {
            public LayerType type;
        }

        public struct ShapeLayer { public Layer layer; }
        public struct CityLayer { public Layer layer; }
        public struct PointsLayer { public Layer layer; }
        public struct ImageLayer { public Layer layer; }

        /// A city or a point of a layer.
        public struct GeoObject
        {
            public int longi, lati;
            public char* name;
        }

        public struct Globe
        {
            public char* texturePath;
            public int ilService;
            public LayerManager* lyManager;
            public ProjectionType projtype;
            public int graticule;
            public bool textureEnabled;
            public Canvas* canvas;
            /// The view: its centre in degrees (also the X and Y rotation) and its scale in
            /// pixels per millionth of a degree.
            public double centerLat, centerLong, scale;
            public bool paintSuspended;
        }

        const double EarthKm = 6371, KmPerMile = 1.609344, HitPixels = 5;

        class State
        {
            public Control control;
            public PaintEventHandler paint;
            public List<IntPtr> layers = new List<IntPtr>();
            public List<Action<Graphics>> overlays = new List<Action<Graphics>>();
        }

        class LayerData
        {
            public List<PointF[]> lines = new List<PointF[]>();
            public List<IntPtr> objects = new List<IntPtr>();
        }

        static readonly Dictionary<IntPtr, State> states = new Dictionary<IntPtr, State>();
        static readonly Dictionary<IntPtr, LayerData> layerData = new Dictionary<IntPtr, LayerData>();

        static State Of(Globe* g) => states[(IntPtr)g];

        static T* Alloc<T>() where T : unmanaged
        {
            var p = (T*)Marshal.AllocHGlobal(sizeof(T));
            *p = default(T);
            return p;
        }

        // ---- the globe ----

        public static Globe* global_Create(IntPtr handle, ProjectionType type, Logger* logger)
        {
            var g = Alloc<Globe>();
            var state = new State { control = Control.FromHandle(handle) };
            states[(IntPtr)g] = state;
            g->projtype = type;
            g->lyManager = Alloc<LayerManager>();
            g->lyManager->globe = g;
            g->lyManager->cityFontSize = 8;
            g->lyManager->cityVisiblePercentage = 100;
            g->canvas = Alloc<Canvas>();
            g->canvas->hwnd = handle;
            var size = state.control.ClientSize;
            global_SetViewRect(g, 0, 0, size.Width, size.Height);
            // The whole globe fills nine tenths of the smaller side.
            g->scale = 0.45 * Math.Max(1, Math.Min(size.Width, size.Height)) * Math.PI / 180 / 1e6;
            state.paint = (s, e) => Draw(g, e.Graphics);
            state.control.Paint += state.paint;
            return g;
        }

        public static void global_Dispose(Globe* g, int flags)
        {
            var state = Of(g);
            state.control.Paint -= state.paint;
            global_RemoveAllLayers(g);
            states.Remove((IntPtr)g);
            Marshal.FreeHGlobal((IntPtr)g->lyManager);
            Marshal.FreeHGlobal((IntPtr)g->canvas);
            Marshal.FreeHGlobal((IntPtr)g);
        }

        public static void dispose_Logger(Logger* logger, int flags) => Marshal.FreeHGlobal((IntPtr)logger);
        public static bool logOn(Logger* logger) => logger->on;
        public static void logging(Logger* logger, bool on) => logger->on = on;

        public static void global_Show(Globe* g)
        {
            g->ilService = 1;
            global_Repaint(g);
        }

        public static void global_Refresh(Globe* g) => Of(g).control.Invalidate();

        public static void global_Repaint(Globe* g) => DrawNow(g, gr => Draw(g, gr));

        static void DrawNow(Globe* g, Action<Graphics> draw)
        {
            if (g->paintSuspended)
                return;
            using (var gr = Of(g).control.CreateGraphics())
                draw(gr);
        }

        public static bool global_PaintSuspended(Globe* g) => g->paintSuspended;
        public static void global_SuspendPaint(Globe* g) => g->paintSuspended = true;

        public static void global_ResumePaint(Globe* g)
        {
            g->paintSuspended = false;
            global_Repaint(g);
        }

        public static Canvas* global_GetCanvas(Globe* g) => g->canvas;

        public static void global_SetViewRect(Globe* g, int x, int y, int w, int h)
        {
            g->canvas->x = x;
            g->canvas->y = y;
            global_Resize(g, w, h);
        }

        public static void global_Resize(Globe* g, int w, int h)
        {
            g->canvas->width = w;
            g->canvas->height = h;
        }

        public static void global_SetTexturePath(Globe* g, char* path) => g->texturePath = path;
        public static void global_SetModel3D(Globe* g, ProjectionType type) => g->projtype = type;

        // ---- the view ----

        public static double global_GetScaleFactor(Globe* g) => g->scale;
        public static void global_SetScaleFactor(Globe* g, double value) => g->scale = value;
        public static void global_AddScaleFactor(Globe* g, double value) => g->scale += value;
        public static double global_GetXRotation(Globe* g) => g->centerLat;
        public static void global_SetXRotation(Globe* g, double value) => g->centerLat = value;
        public static void global_AddXRotation(Globe* g, double value) => g->centerLat += value;
        public static double global_GetYRotation(Globe* g) => g->centerLong;
        public static void global_SetYRotation(Globe* g, double value) => g->centerLong = Wrap(value);
        public static void global_AddYRotation(Globe* g, double value) => g->centerLong = Wrap(g->centerLong + value);
        public static double global_GetCenterLat(Globe* g) => g->centerLat;
        public static void global_SetCenterLat(Globe* g, double value) => g->centerLat = value;
        public static double global_GetCenterLong(Globe* g) => g->centerLong;
        public static void global_SetCenterLong(Globe* g, double value) => g->centerLong = Wrap(value);

        static double Wrap(double lng) => lng - 360 * Math.Floor((lng + 180) / 360);

        public static void global_LocateToLL(Globe* g, int lng, int lat, bool bRepaint = true)
        {
            g->centerLong = Wrap(lng / 1e6);
            g->centerLat = lat / 1e6;
            if (bRepaint)
                global_Repaint(g);
        }

        public static void global_ZoomTo(Globe* g, int x1, int y1, int x2, int y2)
        {
            if (ToLL(g, (x1 + x2) / 2.0, (y1 + y2) / 2.0, out double lng, out double lat))
            {
                g->centerLong = lng;
                g->centerLat = lat;
            }
            g->scale *= Math.Min(g->canvas->width / (double)Math.Max(1, Math.Abs(x2 - x1)), g->canvas->height / (double)Math.Max(1, Math.Abs(y2 - y1)));
        }

        public static void global_ZoomTo_D(Globe* g, double x1, double y1, double x2, double y2)
        {
            g->centerLong = Wrap((x1 + x2) / 2);
            g->centerLat = (y1 + y2) / 2;
            g->scale = Math.Min(g->canvas->width / Math.Max(1e-6, Math.Abs(x2 - x1)), g->canvas->height / Math.Max(1e-6, Math.Abs(y2 - y1))) / 1e6;
        }

        // ---- projections ----

        static double Rad(double degrees) => degrees * Math.PI / 180;
        static double Deg(double radians) => radians * 180 / Math.PI;
        static double PixelsPerDegree(Globe* g) => g->scale * 1e6;

        /// Degrees to client pixels, the point lifted by altitude metres; false when it is off
        /// the globe or hidden on its far side.
        static bool ToXY(Globe* g, double lng, double lat, double altitude, out double x, out double y)
        {
            double cx = g->canvas->x + g->canvas->width / 2.0, cy = g->canvas->y + g->canvas->height / 2.0;
            if (g->projtype == ProjectionType.Cartesian)
            {
                x = cx + Wrap(lng - g->centerLong) * PixelsPerDegree(g);
                y = cy - (lat - g->centerLat) * PixelsPerDegree(g);
                return Math.Abs(lat) <= 90;
            }
            double lift = 1 + altitude / (EarthKm * 1000), radius = Deg(PixelsPerDegree(g));
            double p = Rad(lat), p0 = Rad(g->centerLat), dl = Rad(lng - g->centerLong);
            double ex = Math.Cos(p) * Math.Sin(dl), ey = Math.Cos(p0) * Math.Sin(p) - Math.Sin(p0) * Math.Cos(p) * Math.Cos(dl);
            double cosc = Math.Sin(p0) * Math.Sin(p) + Math.Cos(p0) * Math.Cos(p) * Math.Cos(dl);
            x = cx + radius * lift * ex;
            y = cy - radius * lift * ey;
            return Math.Abs(lat) <= 90 && (cosc >= 0 || lift * Math.Sqrt(ex * ex + ey * ey) > 1);
        }

        /// Client pixels to degrees; false off the globe.
        static bool ToLL(Globe* g, double x, double y, out double lng, out double lat)
        {
            double dx = x - g->canvas->x - g->canvas->width / 2.0, dy = g->canvas->y + g->canvas->height / 2.0 - y;
            if (g->projtype == ProjectionType.Cartesian)
            {
                lng = g->centerLong + dx / PixelsPerDegree(g);
                lat = g->centerLat + dy / PixelsPerDegree(g);
                bool on = Math.Abs(lat) <= 90 && Math.Abs(lng - g->centerLong) <= 180;
                lng = Wrap(lng);
                return on;
            }
            double radius = Deg(PixelsPerDegree(g)), ex = dx / radius, ey = dy / radius, rho = Math.Sqrt(ex * ex + ey * ey);
            lng = lat = 0;
            if (rho > 1)
                return false;
            double cosc = Math.Sqrt(1 - rho * rho), p0 = Rad(g->centerLat);
            lat = Deg(Math.Asin(cosc * Math.Sin(p0) + ey * Math.Cos(p0)));
            lng = Wrap(g->centerLong + Deg(Math.Atan2(ex, cosc * Math.Cos(p0) - ey * Math.Sin(p0))));
            return true;
        }

        public static bool global_XYToLL(Globe* g, int x, int y, int* lng, int* lat)
        {
            bool on = ToLL(g, x, y, out double dlng, out double dlat);
            *lng = (int)Math.Round(dlng * 1e6);
            *lat = (int)Math.Round(dlat * 1e6);
            return on;
        }

        public static bool global_LLAToXY(Globe* g, int lng, int lat, int altitude, int* x, int* y)
        {
            bool on = ToXY(g, lng / 1e6, lat / 1e6, altitude, out double dx, out double dy);
            *x = (int)Math.Round(dx);
            *y = (int)Math.Round(dy);
            return on;
        }

        public static bool global_LLToXY(Globe* g, int lng, int lat, int* x, int* y) => global_LLAToXY(g, lng, lat, 0, x, y);

        // ---- distances ----

        static double Haversine(double lng1, double lat1, double lng2, double lat2)
        {
            double a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lng2 - lng1) / 2), 2);
            return 2 * EarthKm * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        public static double globe_kmDistLL(Globe* g, int lng1, int lat1, int lng2, int lat2) => Haversine(lng1 / 1e6, lat1 / 1e6, lng2 / 1e6, lat2 / 1e6);

        /// 0 when either point is off the globe.
        public static double globe_kmDistXY(Globe* g, int x1, int y1, int x2, int y2)
        {
            if (ToLL(g, x1, y1, out double lng1, out double lat1) && ToLL(g, x2, y2, out double lng2, out double lat2))
                return Haversine(lng1, lat1, lng2, lat2);
            return 0;
        }

        public static double globe_mileDistLL(Globe* g, int lng1, int lat1, int lng2, int lat2) => globe_kmDistLL(g, lng1, lat1, lng2, lat2) / KmPerMile;
        public static double globe_mileDistXY(Globe* g, int x1, int y1, int x2, int y2) => globe_kmDistXY(g, x1, y1, x2, y2) / KmPerMile;

        /// The distance across the view's centre, horizontally or vertically, between the two
        /// farthest points of the view that lie on the globe.
        static double DistAcrossCentre(Globe* g, int dx, int dy)
        {
            int cx = g->canvas->x + g->canvas->width / 2, cy = g->canvas->y + g->canvas->height / 2;
            int half = dx * g->canvas->width / 2 + dy * g->canvas->height / 2;
            while (half > 0 && !(ToLL(g, cx - dx * half, cy - dy * half, out _, out _) && ToLL(g, cx + dx * half, cy + dy * half, out _, out _)))
                half--;
            return globe_kmDistXY(g, cx - dx * half, cy - dy * half, cx + dx * half, cy + dy * half);
        }

        public static double globe_kmDistH(Globe* g) => DistAcrossCentre(g, 1, 0);
        public static double globe_kmDistV(Globe* g) => DistAcrossCentre(g, 0, 1);

        // ---- layers ----

        static int AddLayer(Globe* g, LayerType type, Action<LayerData> read, bool bRepaint)
        {
            var data = new LayerData();
            var layer = Alloc<Layer>();
            layer->type = type;
            layerData[(IntPtr)layer] = data;
            try
            {
                read?.Invoke(data);
            }
            catch (Exception)
            {
                FreeLayer(layer);
                return -1;
            }
            Of(g).layers.Add((IntPtr)layer);
            if (bRepaint)
                global_Repaint(g);
            return Of(g).layers.Count - 1;
        }

        static void AddObject(LayerData data, double lng, double lat, string name)
        {
            var obj = Alloc<GeoObject>();
            obj->longi = (int)Math.Round(lng * 1e6);
            obj->lati = (int)Math.Round(lat * 1e6);
            obj->name = (char*)Marshal.StringToHGlobalUni(name ?? "");
            data.objects.Add((IntPtr)obj);
        }

        static void FreeLayer(Layer* layer)
        {
            foreach (var obj in layerData[(IntPtr)layer].objects)
            {
                Marshal.FreeHGlobal((IntPtr)((GeoObject*)obj)->name);
                Marshal.FreeHGlobal(obj);
            }
            layerData.Remove((IntPtr)layer);
            Marshal.FreeHGlobal((IntPtr)layer);
        }

        public static int global_AddShapeLayer(Globe* g, sbyte* shpFile, bool bRepaint)
        {
            string path = new string(shpFile);
            return AddLayer(g, LayerType.LayerTypeShape, data =>
            {
                foreach (var feature in Shapefile.ReadAllFeatures(path))
                    for (int i = 0; i < feature.Geometry.NumGeometries; i++)
                    {
                        var part = feature.Geometry.GetGeometryN(i);
                        var rings = part is Polygon polygon ? new Geometry[] { polygon.Shell }.Concat(polygon.Holes) : new[] { part };
                        foreach (var ring in rings)
                            data.lines.Add(ring.Coordinates.Select(c => new PointF((float)c.X, (float)c.Y)).ToArray());
                    }
            }, bRepaint);
        }

        public static int global_AddCityLayer(Globe* g, sbyte* shpFile, bool bRepaint)
        {
            string path = new string(shpFile);
            return AddLayer(g, LayerType.LayerTypeCity, data =>
            {
                foreach (var feature in Shapefile.ReadAllFeatures(path))
                {
                    string name = feature.Attributes.GetNames().FirstOrDefault(n => n.Equals("name", StringComparison.OrdinalIgnoreCase));
                    foreach (var c in feature.Geometry.Coordinates)
                        AddObject(data, c.X, c.Y, name == null ? null : Convert.ToString(feature.Attributes[name]));
                }
            }, bRepaint);
        }

        /// A .csv of "longitude,latitude[,name]" lines in degrees.
        public static int global_AddPointsLayer(Globe* g, sbyte* csvFile, bool bRepaint)
        {
            string path = new string(csvFile);
            return AddLayer(g, LayerType.LayerTypePoints, data =>
            {
                foreach (var fields in File.ReadAllLines(path).Where(l => l.Trim().Length > 0).Select(l => l.Split(',')))
                    AddObject(data, double.Parse(fields[0], CultureInfo.InvariantCulture), double.Parse(fields[1], CultureInfo.InvariantCulture),
                        fields.Length > 2 ? fields[2].Trim() : null);
            }, bRepaint);
        }

        public static int global_AddImageLayer(Globe* g) => AddLayer(g, LayerType.LayerTypeImage, null, true);

        public static void global_RemoveLayer(Globe* g) => global_RemoveLayer(g, Of(g).layers.Count - 1);

        public static void global_RemoveLayer(Globe* g, int layerNumber)
        {
            var layers = Of(g).layers;
            if (layerNumber < 0 || layerNumber >= layers.Count)
                return;
            FreeLayer((Layer*)layers[layerNumber]);
            layers.RemoveAt(layerNumber);
        }

        public static void global_RemoveAllLayers(Globe* g)
        {
            while (Of(g).layers.Count > 0)
                global_RemoveLayer(g);
        }

        public static Layer* globe_GetLayer(LayerManager* manager, int layerNumber)
        {
            var layers = Of(manager->globe).layers;
            return layerNumber >= 0 && layerNumber < layers.Count ? (Layer*)layers[layerNumber] : null;
        }

        public static LayerType dynamicLayerCast(Layer* layer) => layer->type;

        public static void city_layer_set_font_size(LayerManager* manager, int size) => manager->cityFontSize = size;
        public static void city_layer_set_visible_percentage(LayerManager* manager, double percentage) => manager->cityVisiblePercentage = percentage;

        /// The objects of a layer that are drawn: a city layer shows its visible percentage.
        static IEnumerable<IntPtr> VisibleObjects(Globe* g, Layer* layer)
        {
            var objects = layerData[(IntPtr)layer].objects;
            if (layer->type != LayerType.LayerTypeCity)
                return objects;
            return objects.Take((int)Math.Ceiling(objects.Count * g->lyManager->cityVisiblePercentage / 100));
        }

        /// The nearest city or point within a few pixels of (x, y), or null.
        public static GeoObject* global_ObjectAtXY(Globe* g, int x, int y)
        {
            GeoObject* found = null;
            double best = HitPixels;
            foreach (IntPtr layer in Of(g).layers)
                foreach (IntPtr p in VisibleObjects(g, (Layer*)layer))
                {
                    var obj = (GeoObject*)p;
                    if (!ToXY(g, obj->longi / 1e6, obj->lati / 1e6, 0, out double ox, out double oy))
                        continue;
                    double distance = Math.Sqrt((ox - x) * (ox - x) + (oy - y) * (oy - y));
                    if (distance <= best)
                    {
                        best = distance;
                        found = obj;
                    }
                }
            return found;
        }

        // ---- overlays ----

        static void Overlay(Globe* g, Action<Graphics> draw, bool bDirect)
        {
            if (!bDirect)
                Of(g).overlays.Add(draw);
            DrawNow(g, draw);
        }

        static Action<Graphics> LineOverlay(Globe* g, IEnumerable<PointF> points) => gr =>
        {
            using (var pen = new Pen(Color.Red, 2))
                DrawPolyline(g, gr, pen, points);
        };

        /// iSteps segments of the great circle between the two points.
        static IEnumerable<PointF> GreatCircle(int lng1, int lat1, int lng2, int lat2, int iSteps)
        {
            Func<int, int, double[]> vector = (lng, lat) => new[] { Math.Cos(Rad(lat / 1e6)) * Math.Cos(Rad(lng / 1e6)), Math.Cos(Rad(lat / 1e6)) * Math.Sin(Rad(lng / 1e6)), Math.Sin(Rad(lat / 1e6)) };
            double[] a = vector(lng1, lat1), b = vector(lng2, lat2);
            double angle = Math.Acos(Math.Max(-1, Math.Min(1, a[0] * b[0] + a[1] * b[1] + a[2] * b[2])));
            for (int i = 0; i <= iSteps; i++)
            {
                double t = (double)i / iSteps, wa = angle == 0 ? 1 - t : Math.Sin((1 - t) * angle) / Math.Sin(angle), wb = angle == 0 ? t : Math.Sin(t * angle) / Math.Sin(angle);
                double x = wa * a[0] + wb * b[0], y = wa * a[1] + wb * b[1], z = wa * a[2] + wb * b[2];
                yield return new PointF((float)Deg(Math.Atan2(y, x)), (float)Deg(Math.Atan2(z, Math.Sqrt(x * x + y * y))));
            }
        }

        /// A circle of iRadius km around the point, in iSteps segments.
        static IEnumerable<PointF> Circle(int lng, int lat, int iRadius, int iSteps)
        {
            double d = iRadius / EarthKm, p1 = Rad(lat / 1e6);
            for (int i = 0; i <= iSteps; i++)
            {
                double bearing = 2 * Math.PI * i / iSteps;
                double p2 = Math.Asin(Math.Sin(p1) * Math.Cos(d) + Math.Cos(p1) * Math.Sin(d) * Math.Cos(bearing));
                double l2 = lng / 1e6 + Deg(Math.Atan2(Math.Sin(bearing) * Math.Sin(d) * Math.Cos(p1), Math.Cos(d) - Math.Sin(p1) * Math.Sin(p2)));
                yield return new PointF((float)Wrap(l2), (float)Deg(p2));
            }
        }

        public static void global_RenderLine(Globe* g, int lng1, int lat1, int lng2, int lat2, int iSteps) => Overlay(g, LineOverlay(g, GreatCircle(lng1, lat1, lng2, lat2, iSteps).ToList()), false);
        public static void global_RenderLineDirect(Globe* g, int lng1, int lat1, int lng2, int lat2, int iSteps) => Overlay(g, LineOverlay(g, GreatCircle(lng1, lat1, lng2, lat2, iSteps).ToList()), true);
        public static void global_RenderCircle(Globe* g, int lng, int lat, int iRadius, int iSteps) => Overlay(g, LineOverlay(g, Circle(lng, lat, iRadius, iSteps).ToList()), false);
        public static void global_RenderCircleDirect(Globe* g, int lng, int lat, int iRadius, int iSteps) => Overlay(g, LineOverlay(g, Circle(lng, lat, iRadius, iSteps).ToList()), true);

        /// A block of lines at an XY position, or at a position in millionths of a degree when
        /// bXY is false (not drawn while that position is hidden).
        public static void global_RenderText(Globe* g, int x, int y, Font font, Brush brush, Brush bkBrush, string[] text, bool bXY, bool bDirect)
        {
            Overlay(g, gr =>
            {
                double px = x, py = y;
                if (!bXY && !ToXY(g, x / 1e6, y / 1e6, 0, out px, out py))
                    return;
                string block = string.Join("\n", text);
                var size = gr.MeasureString(block, font);
                if (bkBrush != null)
                    gr.FillRectangle(bkBrush, (float)px, (float)py, size.Width, size.Height);
                gr.DrawString(block, font, brush, (float)px, (float)py);
            }, bDirect);
        }

        // ---- drawing ----

        /// Draws a line through points in degrees, broken where it leaves the visible globe.
        static void DrawPolyline(Globe* g, Graphics gr, Pen pen, IEnumerable<PointF> points)
        {
            var run = new List<PointF>();
            foreach (var p in points.Append(new PointF(float.NaN, float.NaN)))
            {
                if (ToXY(g, p.X, p.Y, 0, out double x, out double y) && (run.Count == 0 || Math.Abs(x - run[run.Count - 1].X) < g->canvas->width / 2.0))
                {
                    run.Add(new PointF((float)x, (float)y));
                    continue;
                }
                if (run.Count > 1)
                    gr.DrawLines(pen, run.ToArray());
                run.Clear();
                if (!float.IsNaN(p.X) && ToXY(g, p.X, p.Y, 0, out x, out y))
                    run.Add(new PointF((float)x, (float)y));
            }
        }

        static void Draw(Globe* g, Graphics gr)
        {
            if (g->paintSuspended)
                return;
            var c = g->canvas;
            gr.SetClip(new Rectangle(c->x, c->y, c->width, c->height));
            gr.Clear(Color.Black);
            double radius = Deg(PixelsPerDegree(g)), cx = c->x + c->width / 2.0, cy = c->y + c->height / 2.0;
            var outline = g->projtype == ProjectionType.Spherical
                ? new RectangleF((float)(cx - radius), (float)(cy - radius), (float)(2 * radius), (float)(2 * radius))
                : new RectangleF((float)(cx - 180 * PixelsPerDegree(g)), (float)(cy - (90 - g->centerLat) * PixelsPerDegree(g)), (float)(360 * PixelsPerDegree(g)), (float)(180 * PixelsPerDegree(g)));
            using (var pen = new Pen(Color.SteelBlue, 2))
            {
                if (g->projtype == ProjectionType.Spherical)
                {
                    gr.FillEllipse(Brushes.MidnightBlue, outline);
                    gr.DrawEllipse(pen, outline);
                }
                else
                {
                    gr.FillRectangle(Brushes.MidnightBlue, outline);
                    gr.DrawRectangle(pen, outline.X, outline.Y, outline.Width, outline.Height);
                }
            }
            if (g->graticule != 0)
                using (var pen = new Pen(Color.SlateGray))
                    for (int d = -180; d < 180; d += 30)
                    {
                        DrawPolyline(g, gr, pen, Enumerable.Range(-18, 37).Select(i => new PointF(d, i * 5)));
                        if (d > -90 && d < 90)
                            DrawPolyline(g, gr, pen, Enumerable.Range(-36, 73).Select(i => new PointF(i * 5, d)));
                    }
            using (var font = new Font(FontFamily.GenericSansSerif, g->lyManager->cityFontSize))
                foreach (IntPtr lp in Of(g).layers)
                {
                    var layer = (Layer*)lp;
                    using (var pen = new Pen(Color.LimeGreen))
                        foreach (var line in layerData[(IntPtr)layer].lines)
                            DrawPolyline(g, gr, pen, line);
                    foreach (IntPtr p in VisibleObjects(g, layer))
                    {
                        var obj = (GeoObject*)p;
                        if (ToXY(g, obj->longi / 1e6, obj->lati / 1e6, 0, out double x, out double y))
                        {
                            gr.FillEllipse(layer->type == LayerType.LayerTypeCity ? Brushes.Yellow : Brushes.Orange, (float)x - 3, (float)y - 3, 6, 6);
                            if (layer->type == LayerType.LayerTypeCity)
                                gr.DrawString(new string(obj->name), font, Brushes.White, (float)x + 4, (float)y - 4);
                        }
                    }
                }
            foreach (var overlay in Of(g).overlays)
                overlay(gr);
            gr.ResetClip();
        }
    }
}
