using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NavGlobe2
{

    /// <summary>
    /// The graticule type
    /// </summary>
    public enum GraticuleType
    {
        Back = 2,
        Front = 1,
        None = 0,
    }

    /// <summary>
    /// The layer types available
    /// </summary>
    public enum LayerType
    {
        LayerTypePoints = 2,
        LayerTypeCity = 1,
        LayerTypeShape = 0,

    }

    public class OutlinePresenter : Presenter
    {
        public unsafe Gdiplus.Pen* pen;
    }

    /// <summary>
    /// The available projection types
    /// </summary>
    public enum ProjectionType
    {
        Spherical = 1, Cartesian = 0
    }

    /// <summary>
    /// A .NET managed wrapper class around the NavGlobe library.
    /// This wrapper does export related canvas objects.
    /// </summary>
    public partial class NavGlobeGC : IDisposable
    {
        /// <summary>
        /// Public and not readonly, so changing these changes the limits used by AddXRotation, the
        /// XRotation setter and the MaxXRotation and MinXRotation properties for every instance.
        /// </summary>
        public static double MAX_X_ROT = 75;
        public static double MIN_X_ROT = -75;

        protected unsafe NavGlobe.Globe* globe;
        protected unsafe NavGlobe.Logger* logger;
        protected Control theCanvas;

        protected EventHandler onPaint = null,
                               onRender = null,
                               onPaintGraticule = null,
                               onPaintBackground = null,
                               onMouseEnter = null,
                               onMouseLeave = null,
                               onMouseHover = null,
                               onGotFocus = null,
                               onLostFocus = null;

        protected MouseEventHandler onMouseMove = null,
                          onMouseDown = null,
                          onMouseUp = null,
                          onMouseWheel = null;

        protected KeyEventHandler onKeyDown = null,
                        onKeyUp = null;


        protected bool bLoggerCreatedByMe;
        protected bool bUpdateBusy = false;
        protected ulong gdiplusToken;

        /// Constructor
        /// Arguments to pass are:
        /// Control object, projection type and logger
        public unsafe NavGlobeGC(Control theCanvas, ProjectionType type, NavGlobe.Logger* logger)

        {
            // The logger is supplied by the caller, so this wrapper does not own it and must not
            // dispose it.
            bLoggerCreatedByMe = false;

            this.theCanvas = theCanvas;
            // Reading Handle forces the window handle to be created, so the native globe always
            // receives a live window to draw into.
            Create(theCanvas.Handle, (NavGlobe.ProjectionType)type, logger);

        }

        /// Keeps the logger, starts GDI+, creates the native globe on the window handle and
        /// hands the control's input events to the handlers below.
        private unsafe void Create(IntPtr handle, NavGlobe.ProjectionType type, NavGlobe.Logger* logger)
        {
            this.logger = logger;
            Gdiplus.GdiplusStartup(out gdiplusToken);
            globe = NavGlobe.global_Create(handle, type, logger);

            theCanvas.MouseDown += theCanvas_MouseDown;
            theCanvas.MouseMove += theCanvas_MouseMove;
            theCanvas.MouseUp += theCanvas_MouseUp;
            theCanvas.MouseWheel += theCanvas_MouseWheel;
            theCanvas.MouseEnter += theCanvas_MouseEnter;
            theCanvas.MouseLeave += theCanvas_MouseLeave;
            theCanvas.MouseHover += theCanvas_MouseHover;
            theCanvas.GotFocus += theCanvas_GotFocus;
            theCanvas.LostFocus += theCanvas_LostFocus;
            theCanvas.KeyDown += theCanvas_KeyDown;
            theCanvas.KeyUp += theCanvas_KeyUp;
        }

        private void Destroy()
        {
            this.ReleaseNative();
        }

        /// Dispose, call last to free unused memory
        private unsafe void ReleaseNative()
        {
            // Releases the native globe, then the logger only when this wrapper created it; a
            // logger passed in by the caller stays owned by the caller and is never disposed here.
            if (globe != null)
                NavGlobe.global_Dispose(globe, 1);

            if (bLoggerCreatedByMe && logger != null)
                NavGlobe.dispose_Logger(logger, 1);

            // Clearing the pointer makes a second call skip the native dispose of the globe, but
            // the logger pointer is not cleared.
            globe = null;
            // GDI+ is shut down with this wrapper's own token as the last step, after the globe
            // that draws with it has been disposed; the token is cleared so it is shut down once.
            if (gdiplusToken != 0)
                Gdiplus.GdiplusShutdown(gdiplusToken);
            gdiplusToken = 0;
        }

        /// Show the globe in its canvas
        public unsafe void Show()
        {
            NavGlobe.global_Show(globe);
        }

        /// Set the texture path, and load relevant texture
        public unsafe void SetTexturePath(string texturePath)
        {
            // The string is copied into unmanaged memory that is never freed here.
            IntPtr pathCopy = Marshal.StringToHGlobalUni(texturePath);

            NavGlobe.global_SetTexturePath(globe, (char*)pathCopy);
        }

        /// Get the current texture path
        public unsafe String GetTexturePath()
        {
            // Reads the native field directly, so the globe must exist; after Dispose the pointer
            // is null and this dereference fails.
            return new String((char*)globe->texturePath);
        }

        /// If true the globe has been started
        public unsafe bool Started
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // The globe counts as started only when it exists and its ilService field is
                // non-zero; after Dispose this is always false.
                return globe != null && globe->ilService != 0;
            }
        }

        /// Refresh the globe
        public unsafe void Refresh()
        {
            NavGlobe.global_Refresh(globe);
        }

        /// Repaint. Lower level call where 
        /// the globe object re-draws the globe directly.
        public unsafe void Repaint()
        {
            NavGlobe.global_Repaint(globe);
        }

        /// set viewport rect
        public unsafe void SetViewRect(int x, int y, int w, int h)
        {

            NavGlobe.global_SetViewRect(globe, x, y, w, h);
        }

        /// Call this to dynamically size the globe to a specified area. <br>
        /// Note that the globe size is independent of the scaling.
        public unsafe void Resize(int w, int h)
        {
            NavGlobe.global_Resize(globe, w, h);
        }

        /// Add a value to the scale factor. This has the effect of moving in or out
        /// of the globe.
        public unsafe void AddScaleFactor(double value)
        {
            NavGlobe.global_AddScaleFactor(globe, value);
        }

        /// Add a value to the x rotation, as long as the resulting
        /// x rotation lies within the allowed range.
        /// You can also use the .XRotation property
        public unsafe void AddXRotation(double value)
        {
            // The check uses the result, with the same exclusive bounds as the XRotation setter, so
            // no step moves past MAX_X_ROT or MIN_X_ROT and a step back inside is always taken.
            double x = XRotation + value;
            if (x > MIN_X_ROT && x < MAX_X_ROT)
                NavGlobe.global_AddXRotation(globe, value);
        }

        /// Add a value to the y rotation.
        public unsafe void AddYRotation(double value)
        {
            NavGlobe.global_AddYRotation(globe, value);
        }

        /// Convert XY coords to Lng/Lat. Note that these coords are relative to the globe.
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool XYToLL(int x, int y, int* longi, int* lati)
        {
            return NavGlobe.global_XYToLL(globe, x, y, longi, lati);
        }

        /// Convert lat/lon/altitude coordinates to xy
        /// coordinates defined by the client rect.
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool LLAToXY(int longi, int lati, int alti, int* iX, int* iY)
        {
            return NavGlobe.global_LLAToXY(globe, longi, lati, alti, iX, iY);
        }

        /// Convert lat/lon coordinates to xy
        /// coordinates defined by the client rect.
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool LLToXY(int longi, int lati, int* iX, int* iY)
        {
            return NavGlobe.global_LLToXY(globe, longi, lati, iX, iY);
        }

        /// <summary>
        /// Returns null when nothing lies under the given position; otherwise wraps the native
        /// object in a new GeoObject on every call.
        /// </summary>
        public unsafe GeoObject ObjectAtXY(int x, int y)
        {
            var obj = NavGlobe.global_ObjectAtXY(globe, x, y);
            if (obj != null)
                return new GeoObject(obj);
            else return null;
        }

        /// Zoom into a geometric bounding box given by its client XY window coordinates.
        public unsafe void ZoomTo(int x1, int y1, int x2, int y2)
        {
            NavGlobe.global_ZoomTo(globe, x1, y1, x2, y2);
        }

        //---------------------------------------------------------

        /// Zooms into a geometric bounding box given by its lng lat values.
        public unsafe void ZoomTo_D(double x1, double y1, double x2, double y2)
        {
            NavGlobe.global_ZoomTo_D(globe, x1, y1, x2, y2);
        }

        //------------------------------------------------------------

        /// Turn the globe to center on a particular point, given
        /// a longitude and latitude.
        public unsafe void LocateToLL(int iLong, int iLat)
        {
            NavGlobe.global_LocateToLL(globe, iLong, iLat);
        }

        public unsafe void LocateToLL(int iLong, int iLat, [MarshalAs(UnmanagedType.U1)] bool bRepaint)
        {
            NavGlobe.global_LocateToLL(globe, iLong, iLat, bRepaint);
        }
        //---------------------------------------------------------

        /// Add a shapelayer given a .shp file path string.
        public unsafe int AddShapeLayer(string shpFile)
        {
            // The path is copied as ANSI for the native call and the copy is freed once the layer
            // is loaded. Paths with characters outside the ANSI code page may
            // not survive the conversion.
            IntPtr ip = Marshal.StringToHGlobalAnsi(shpFile);
            // This overload always repaints after loading; use the bRepaint overload to batch
            // several loads.
            int layer = NavGlobe.global_AddShapeLayer(globe, (sbyte*)ip, true);
            Marshal.FreeHGlobal(ip);
            return layer;
        }

        /// Add a shapelayer given a .shp file path string.
        public unsafe int AddShapeLayer(string shpFile,
         [MarshalAs(UnmanagedType.U1)] bool bRepaint)
        {
            IntPtr ip = Marshal.StringToHGlobalAnsi(shpFile);
            int layer = NavGlobe.global_AddShapeLayer(globe, (sbyte*)ip, bRepaint);
            Marshal.FreeHGlobal(ip);
            return layer;
        }

        //---------------------------------------------------------

        /// Add a city layer given a .shp file path string.
        public unsafe int AddCityLayer(string shpFile)
        {
            IntPtr ip = Marshal.StringToHGlobalAnsi(shpFile);
            // Same as AddShapeLayer: ANSI copy freed after loading, repaint always on.
            int layer = NavGlobe.global_AddCityLayer(globe, (sbyte*)ip, true);
            Marshal.FreeHGlobal(ip);
            return layer;
        }

        /// Add a city layer given a .shp file path string.
        public unsafe int AddCityLayer(string shpFile,
         [MarshalAs(UnmanagedType.U1)] bool bRepaint)
        {
            IntPtr ip = Marshal.StringToHGlobalAnsi(shpFile);
            int layer = NavGlobe.global_AddCityLayer(globe, (sbyte*)ip, bRepaint);
            Marshal.FreeHGlobal(ip);
            return layer;
        }
        //---------------------------------------------------------

        /// Add a points layer given a .csv file path string.
        public unsafe int AddPointsLayer(string csvFile)
        {
            IntPtr ip = Marshal.StringToHGlobalAnsi(csvFile);
            // Same as AddShapeLayer: ANSI copy freed after loading, repaint always on.
            int layer = NavGlobe.global_AddPointsLayer(globe, (sbyte*)ip, true);
            Marshal.FreeHGlobal(ip);
            return layer;
        }

        /// Add a points layer given a .csv file path string.
        public unsafe int AddPointsLayer(string csvFile,
         [MarshalAs(UnmanagedType.U1)] bool bRepaint)
        {
            IntPtr ip = Marshal.StringToHGlobalAnsi(csvFile);
            int layer = NavGlobe.global_AddPointsLayer(globe, (sbyte*)ip, bRepaint);
            Marshal.FreeHGlobal(ip);
            return layer;
        }
        //---------------------------------------------------------

        /// Add an extendable Image layer.
        public unsafe int AddImageLayer()
        {
            return NavGlobe.global_AddImageLayer(globe);
        }


        /// Remove last layer, or nothing if no layers exist.
        public unsafe void RemoveLayer()
        {
            NavGlobe.global_RemoveLayer(globe);
        }

        /// Remove specified layer, or nothing if layer number incorrect.
        public unsafe void RemoveLayer(int layerNumber)
        {
            NavGlobe.global_RemoveLayer(globe, layerNumber);
        }

        /// Remove all layers
        public unsafe void RemoveAllLayers()
        {
            NavGlobe.global_RemoveAllLayers(globe);
        }

        /// get a layer pointer given a layer number
        public unsafe Layer GetLayer(int layerNum)
        {
            // Reads lyManager straight from the native globe, so this fails after Dispose. An
            // out-of-range layer number gives null from the native side and is returned as null.
            NavGlobe.Layer* layer = NavGlobe.globe_GetLayer(globe->lyManager, layerNum);
            if (layer == null) return null;

            // The native layer's real type picks the managed wrapper, so the pointer cast below
            // always matches the object.
            switch (NavGlobe.dynamicLayerCast(layer))
            {
                case NavGlobe.LayerType.LayerTypeShape:
                    return new ShapeLayer((NavGlobe.ShapeLayer*)layer);
                case NavGlobe.LayerType.LayerTypeCity:
                    return new CityLayer((NavGlobe.CityLayer*)layer);
                case NavGlobe.LayerType.LayerTypePoints:
                    return new PointsLayer((NavGlobe.PointsLayer*)layer);
                case NavGlobe.LayerType.LayerTypeImage:
                    return new ImageLayer((NavGlobe.ImageLayer*)layer);
            }

            // Any layer type without a case above comes back as null, the same as a missing layer.
            return null;
        }


        /// Render a line between two points on the globe given ll coordinates
        public unsafe void RenderLine(int longi1, int lati1, int longi2, int lati2, int iSteps)
        {
            NavGlobe.global_RenderLine(globe, longi1, lati1, longi2, lati2, iSteps);
        }

        /// Render a line between two points on the globe given xy coordinates
        public unsafe void RenderLineDirect(int longi1, int lati1, int longi2, int lati2, int iSteps)
        {
            NavGlobe.global_RenderLineDirect(globe, longi1, lati1, longi2, lati2, iSteps);
        }

        /// Render a circle with a given radius, centered around a longitude and latitude
        public unsafe void RenderCircle(int longi, int lati, int iRadius, int iSteps)
        {
            NavGlobe.global_RenderCircle(globe, longi, lati, iRadius, iSteps);
        }

        /// Render a circle with a given radius, centered around a longitude and latitude
        public unsafe void RenderCircle(Point ptLL, int iRadius, int iSteps)
        {
            NavGlobe.global_RenderCircle(globe, ptLL.X, ptLL.Y, iRadius, iSteps);
        }

        /// Render a circle with a given radius, centered around a longitude and latitude
        public unsafe void RenderCircleDirect(int longi, int lati, int iRadius, int iSteps)
        {
            NavGlobe.global_RenderCircleDirect(globe, longi, lati, iRadius, iSteps);
        }

        /// Render a circle with a given radius, centered around a longitude and latitude
        public unsafe void RenderCircleDirect(Point ptLL, int iRadius, int iSteps)
        {
            NavGlobe.global_RenderCircleDirect(globe, ptLL.X, ptLL.Y, iRadius, iSteps);
        }

        /// Render a block of text lines at an XY (bXY) or longitude/latitude position, once
        /// (bDirect) or kept and drawn on every paint; bkBrush, where given, fills behind it.
        private unsafe void RenderText(int x, int y, Font font, Brush brush, Brush bkBrush, string[] text, bool bXY, bool bDirect)
        {
            NavGlobe.global_RenderText(globe, x, y, font, brush, bkBrush, text, bXY, bDirect);
        }

        private void RenderText(int x, int y, Font font, Brush brush, string[] text, bool bXY, bool bDirect)
        {
            RenderText(x, y, font, brush, null, text, bXY, bDirect);
        }

        private void RenderText(int x, int y, Font font, Brush brush, Brush bkBrush, string text, bool bXY, bool bDirect)
        {
            RenderText(x, y, font, brush, bkBrush, new string[] { text }, bXY, bDirect);
        }

        private void RenderText(int x, int y, Font font, Brush brush, string text, bool bXY, bool bDirect)
        {
            RenderText(x, y, font, brush, null, new string[] { text }, bXY, bDirect);
        }

        /// Render text on the specified x and y position string[] version. <br>
        public void RenderTextXY(int x, int y, Font font, Brush brush, string[] text)
        {
            // The two trailing flags choose the mode: the first is true for screen XY positions
            // and false for longitude/latitude; the second is true only for the Direct variants.
            // All RenderText* overloads differ only in these flags.
            RenderText(x, y, font, brush, text, true, false);
        }

        /// Render text on the specified x and y position string[] version, 
        /// including ability to set a specified background brush. <br>
        public void RenderTextXY(int x, int y, Font font, Brush brush, Brush bkBrush, string[] text)
        {
            RenderText(x, y, font, brush, bkBrush, text, true, false);
        }

        /// Render text on the specified x and y position string version. <br>
        public void RenderTextXY(int x, int y, Font font, Brush brush, string text)
        {
            RenderText(x, y, font, brush, text, true, false);
        }

        /// Render text on the specified x and y position string version, 
        /// including ability to set a specified background brush. <br>
        public void RenderTextXY(int x, int y, Font font, Brush brush, Brush bkBrush, string text)
        {
            RenderText(x, y, font, brush, bkBrush, text, true, false);
        }

        /// Render text on the specified x and y position string[] version. <br>
        public void RenderTextXY(Point ptXY, Font font, Brush brush, string[] text)
        {
            RenderText(ptXY.X, ptXY.Y, font, brush, text, true, false);
        }

        /// Render text on the specified x and y position string[] version, 
        /// including ability to set a specified background brush. <br>
        public void RenderTextXY(Point ptXY, Font font, Brush brush, Brush bkBrush, string[] text)
        {
            RenderText(ptXY.X, ptXY.Y, font, brush, bkBrush, text, true, false);
        }

        /// Render text on the specified x and y position string version. <br>
        public void RenderTextXY(Point ptXY, Font font, Brush brush, string text)
        {
            RenderText(ptXY.X, ptXY.Y, font, brush, text, true, false);
        }

        /// Render text on the specified x and y position string version , 
        /// including ability to set a specified background brush. <br>
        public void RenderTextXY(Point ptXY, Font font, Brush brush, Brush bkBrush, string text)
        {
            RenderText(ptXY.X, ptXY.Y, font, brush, bkBrush, text, true, false);
        }

        /// Render text on the specified x and y position string[] version. <br>
        public void RenderTextLL(int x, int y, Font font, Brush brush, string[] text)
        {
            RenderText(x, y, font, brush, text, false, false);
        }

        /// Render text on the specified x and y position string[] version, 
        /// including ability to set a specified background brush. <br>
        public void RenderTextLL(int x, int y, Font font, Brush brush, Brush bkBrush, string[] text)
        {
            RenderText(x, y, font, brush, bkBrush, text, false, false);
        }

        /// Render text on the specified x and y position string version. <br>
        public void RenderTextLL(int x, int y, Font font, Brush brush, string text)
        {
            RenderText(x, y, font, brush, text, false, false);
        }

        /// Render text on the specified x and y position string version , 
        /// including ability to set a specified background brush. <br>
        public void RenderTextLL(int x, int y, Font font, Brush brush, Brush bkBrush, string text)
        {
            RenderText(x, y, font, brush, bkBrush, text, false, false);
        }

        /// Render text on the specified x and y position string[] version. <br>
        public void RenderTextLL(Point ptLL, Font font, Brush brush, string[] text)
        {
            RenderText(ptLL.X, ptLL.Y, font, brush, text, false, false);
        }

        /// Render text on the specified x and y position string[] version, 
        /// including ability to set a specified background brush. <br>
        public void RenderTextLL(Point ptLL, Font font, Brush brush, Brush bkBrush, string[] text)
        {
            RenderText(ptLL.X, ptLL.Y, font, brush, bkBrush, text, false, false);
        }

        /// Render text on the specified x and y position string version. <br>
        public void RenderTextLL(Point ptLL, Font font, Brush brush, string text)
        {
            RenderText(ptLL.X, ptLL.Y, font, brush, text, false, false);
        }

        /// Render text on the specified x and y position string version , 
        /// including ability to set a specified background brush. <br>
        public void RenderTextLL(Point ptLL, Font font, Brush brush, Brush bkBrush, string text)
        {
            RenderText(ptLL.X, ptLL.Y, font, brush, bkBrush, text, false, false);
        }

        /// Render text on the specified x and y position string[] version. <br>
        public void RenderTextDirectXY(int x, int y, Font font, Brush brush, string[] text)
        {
            RenderText(x, y, font, brush, text, true, true);
        }

        /// Render text on the specified x and y position string[] version, 
        /// including ability to set a specified background brush. <br>
        public void RenderTextDirectXY(int x, int y, Font font, Brush brush, Brush bkBrush, string[] text)
        {
            RenderText(x, y, font, brush, bkBrush, text, true, true);
        }

        /// Render text on the specified x and y position string version. <br>
        public void RenderTextDirectXY(int x, int y, Font font, Brush brush, string text)
        {
            RenderText(x, y, font, brush, text, true, true);
        }

        /// Render text on the specified x and y position string version , 
        /// including ability to set a specified background brush. <br>
        public void RenderTextDirectXY(int x, int y, Font font, Brush brush, Brush bkBrush, string text)
        {
            RenderText(x, y, font, brush, bkBrush, text, true, true);
        }

        /// Render text on the specified x and y position string[] version. <br>
        public void RenderTextDirectXY(Point ptXY, Font font, Brush brush, string[] text)
        {
            RenderText(ptXY.X, ptXY.Y, font, brush, text, true, true);
        }

        /// Render text on the specified x and y position string[] version, 
        /// including ability to set a specified background brush. <br>
        public void RenderTextDirectXY(Point ptXY, Font font, Brush brush, Brush bkBrush, string[] text)
        {
            RenderText(ptXY.X, ptXY.Y, font, brush, bkBrush, text, true, true);
        }

        /// Render text on the specified x and y position string version. <br>
        public void RenderTextDirectXY(Point ptXY, Font font, Brush brush, string text)
        {
            RenderText(ptXY.X, ptXY.Y, font, brush, text, true, true);
        }

        /// Render text on the specified x and y position string version , 
        /// including ability to set a specified background brush. <br>
        public void RenderTextDirectXY(Point ptXY, Font font, Brush brush, Brush bkBrush, string text)
        {
            RenderText(ptXY.X, ptXY.Y, font, brush, bkBrush, text, true, true);
        }

        /// Render text on the specified x and y position string[] version. <br>
        public void RenderTextDirectLL(int x, int y, Font font, Brush brush, string[] text)
        {
            RenderText(x, y, font, brush, text, false, true);
        }

        /// Render text on the specified x and y position string[] version, 
        /// including ability to set a specified background brush. <br>
        public void RenderTextDirectLL(int x, int y, Font font, Brush brush, Brush bkBrush, string[] text)
        {
            RenderText(x, y, font, brush, bkBrush, text, false, true);
        }

        /// Render text on the specified x and y position string version. <br>
        public void RenderTextDirectLL(int x, int y, Font font, Brush brush, string text)
        {
            RenderText(x, y, font, brush, text, false, true);
        }

        /// Render text on the specified x and y position string version , 
        /// including ability to set a specified background brush. <br>
        public void RenderTextDirectLL(int x, int y, Font font, Brush brush, Brush bkBrush, string text)
        {
            RenderText(x, y, font, brush, bkBrush, text, false, true);
        }

        /// Render text on the specified x and y position string[] version. <br>
        public void RenderTextDirectLL(Point ptLL, Font font, Brush brush, string[] text)
        {
            RenderText(ptLL.X, ptLL.Y, font, brush, text, false, true);
        }

        /// Render text on the specified x and y position string[] version, 
        /// including ability to set a specified background brush. <br>
        public void RenderTextDirectLL(Point ptLL, Font font, Brush brush, Brush bkBrush, string[] text)
        {
            RenderText(ptLL.X, ptLL.Y, font, brush, bkBrush, text, false, true);
        }

        /// Render text on the specified x and y position string version. <br>
        public void RenderTextDirectLL(Point ptLL, Font font, Brush brush, string text)
        {
            RenderText(ptLL.X, ptLL.Y, font, brush, text, false, true);
        }

        /// Render text on the specified x and y position string version , 
        /// including ability to set a specified background brush. <br>
        public void RenderTextDirectLL(Point ptLL, Font font, Brush brush, Brush bkBrush, String text)
        {
            RenderText(ptLL.X, ptLL.Y, font, brush, bkBrush, text, false, true);
        }

        //---------------------------------------------------------


        /// Haversine distance calculation, between two points on the globe represented by their longitude and latitude.
        /// Returns km.
        public unsafe double kmDistLL(int longi1, int lati1, int longi2, int lati2)
        {
            return NavGlobe.globe_kmDistLL(globe, longi1, lati1, longi2, lati2);
        }

        /// Haversine distance calculation, between two points on the globe represented X and Y pixel positions
        /// Returns km.
        public unsafe double kmDistXY(int x1, int y1, int x2, int y2)
        {
            return NavGlobe.globe_kmDistXY(globe, x1, y1, x2, y2);
        }

        /// Returns the center horizontal km distance for the current slice
        public unsafe double kmDistH()
        {
            return NavGlobe.globe_kmDistH(globe);
        }

        /// Returns the center vertical km distance for the current slice
        public unsafe double kmDistV()
        {
            return NavGlobe.globe_kmDistV(globe);
        }

        /// Haversine distance calculation, between two points on the globe represented by their longitude and latitude.
        /// Returns miles.
        public unsafe double mileDistLL(int longi1, int lati1, int longi2, int lati2)
        {
            return NavGlobe.globe_mileDistLL(globe, longi1, lati1, longi2, lati2);
        }

        /// Haversine distance calculation, between two points on the globe represented X and Y pixel positions
        /// Returns miles.
        public unsafe double mileDistXY(int x1, int y1, int x2, int y2)
        {
            return NavGlobe.globe_mileDistXY(globe, x1, y1, x2, y2);
        }


        /// Property to determine if logging is on or off.
        public unsafe bool LoggingEnabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Without a logger, logging reads as off and setting it is ignored without error.
                if (logger != null)
                    return NavGlobe.logOn(logger);
                else return false;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if (logger != null)
                    NavGlobe.logging(logger, value);
            }
        }

        /// Texture path property
        public unsafe string TexturePath
        {
            get
            {
                return new string((char*)globe->texturePath);
            }
            set
            {
                // Same conversion as SetTexturePath: unmanaged copy of the string.
                IntPtr pathCopy = Marshal.StringToHGlobalUni(value);
                NavGlobe.global_SetTexturePath(globe, (char*)pathCopy);
            }
        }

        public unsafe NavGlobe.Globe* NavtiveGlobe
        {
            get
            {
                return globe;
            }
        }

        /// Canvas property
        public unsafe NavGlobeCanvasGC TheCanvas
        {

            get
            {
                // Each read builds a new NavGlobeCanvasGC around the native canvas, so two reads
                // never give the same object; null when the globe has no canvas.
                if (NavGlobe.global_GetCanvas(globe) != null)
                    return new NavGlobeCanvasGC(NavGlobe.global_GetCanvas(globe));

                else
                    return null;

            }
        }

        /// A read only property to return that maximum scale factor being applied
        public double MaxScaleFactor
        {
            // Fixed values, not read from the engine; the ScaleFactor setter does not clamp to
            // them.
            get { return 0.0001; }
        }

        //--------------------------------------------------------

        /// A read only property to return that minimum scale factor being applied
        public double MinScaleFactor
        {
            get { return 0.0000002; }
        }

        //--------------------------------------------------------		

        /// Scale factor property
        public unsafe double ScaleFactor
        {
            get
            {
                return NavGlobe.global_GetScaleFactor(globe);
            }
            set
            {
                NavGlobe.global_SetScaleFactor(globe, value);
            }
        }

        /// x Rotation property
        public unsafe double XRotation
        {
            get
            {
                return NavGlobe.global_GetXRotation(globe);
            }
            set
            {

                // Both bounds are exclusive: setting exactly 75 or -75 is ignored without error,
                // as is anything outside them.
                if (value > MIN_X_ROT && value < MAX_X_ROT)
                    NavGlobe.global_SetXRotation(globe, value);
            }
        }

        /// Maximum x Rotation property
        public double MaxXRotation
        {
            get
            {
                return MAX_X_ROT;
            }
        }

        /// Minimum x Rotation property
        public double MinXRotation
        {
            get
            {
                return MIN_X_ROT;
            }
        }

        /// y Rotation property
        public unsafe double YRotation
        {
            get
            {
                return NavGlobe.global_GetYRotation(globe);
            }
            set
            {
                NavGlobe.global_SetYRotation(globe, value);
            }
        }

        /// center lat property
        public unsafe double CenterLat
        {
            get
            {
                return NavGlobe.global_GetCenterLat(globe);
            }
            set
            {
                NavGlobe.global_SetCenterLat(globe, value);
            }
        }

        /// center long property
        public unsafe double CenterLong
        {
            get
            {
                return NavGlobe.global_GetCenterLong(globe);
            }
            set
            {
                NavGlobe.global_SetCenterLong(globe, value);
            }
        }

        /// 3D property
        public unsafe bool Model3D
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Only Spherical counts as 3D; any other projection reads as false.
                return globe->projtype == NavGlobe.ProjectionType.Spherical;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                NavGlobe.global_SetModel3D(globe, value ? NavGlobe.ProjectionType.Spherical : NavGlobe.ProjectionType.Cartesian);
            }
        }

        /// paint sem property
        public unsafe bool PaintSuspended
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return NavGlobe.global_PaintSuspended(globe);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // Suspend and resume go to the native globe; whether nested calls are counted is
                // up to the engine.
                if (value)
                    NavGlobe.global_SuspendPaint(globe);
                else
                    NavGlobe.global_ResumePaint(globe);
            }
        }

        /// graticule property
        public unsafe GraticuleType Graticule
        {
            get
            {
                // The native int is cast unchecked, so a value other than 0, 1 or 2 comes back as
                // an unnamed GraticuleType.
                return (GraticuleType)(globe->graticule);
            }
            set
            {
                // Writes the native field without a repaint; the change shows on the next Refresh
                // or Repaint.
                globe->graticule = (int)value;
            }
        }

        /// texture property
        public unsafe bool TextureEnabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return globe->textureEnabled;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // Written to the native field with no repaint, like Graticule.
                globe->textureEnabled = value;
            }
        }

        //-----------------------------------------
        /// Event wrapper
        public MouseEventHandler OnMouseMove
        {
            get { return onMouseMove; }
            // Assigning adds a handler instead of replacing the current ones, so `OnMouseMove = h`
            // twice means h runs twice. Handlers cannot be removed through this property. The same
            // holds for every event wrapper below.
            set { onMouseMove += value; }
        }

        /// Event wrapper
        public MouseEventHandler OnMouseDown
        {
            get { return onMouseDown; }
            set { onMouseDown += value; }
        }

        /// Event wrapper
        public MouseEventHandler OnMouseUp
        {
            get { return onMouseUp; }
            set { onMouseUp += value; }
        }


        /// Event wrapper
        public MouseEventHandler OnMouseWheel
        {
            get { return onMouseWheel; }
            set { onMouseWheel += value; }
        }


        /// Event wrapper
        public EventHandler OnMouseEnter
        {
            get { return onMouseEnter; }
            set { onMouseEnter += value; }
        }

        /// Event wrapper
        public EventHandler OnMouseLeave
        {
            get { return onMouseLeave; }
            set { onMouseLeave += value; }
        }


        /// Event wrapper
        public EventHandler OnMouseHover
        {
            get { return onMouseHover; }
            set { onMouseHover += value; }
        }


        /// Event wrapper
        public EventHandler OnGotFocus
        {
            get { return onGotFocus; }
            set { onGotFocus += value; }
        }


        /// Event wrapper
        public EventHandler OnLostFocus
        {
            get { return onLostFocus; }
            set { onLostFocus += value; }
        }


        /// Event wrapper
        public KeyEventHandler OnKeyDown
        {
            get { return onKeyDown; }
            set { onKeyDown += value; }
        }


        /// Event wrapper
        public KeyEventHandler OnKeyUp
        {
            get { return onKeyUp; }
            set { onKeyUp += value; }
        }


        /// Font size for cities
        public unsafe int CityFontSize 
        { 
            set
            {
                // Write-only; goes to the layer manager, so it must be set after the globe is
                // created and before Dispose.
                NavGlobe.city_layer_set_font_size(globe->lyManager, value);
            }
        }

        /// City visible percentage
        public unsafe double CityVisiblePercentage 
        { 
            set
            {
                NavGlobe.city_layer_set_visible_percentage(globe->lyManager, value);
            }
        }

        //-------------------------------------------
        // Event handlers

        protected void theCanvas_MouseDown(object sender, MouseEventArgs e)
        {
            if (onMouseDown != null) onMouseDown(sender, e);
        }

        protected void theCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (onMouseMove != null) onMouseMove(sender, e);
        }

        protected void theCanvas_MouseUp(object sender, MouseEventArgs e)
        {
            if (onMouseUp != null) onMouseUp(sender, e);
        }

        protected void theCanvas_MouseWheel(object sender, MouseEventArgs e)
        {
            if (onMouseWheel != null) onMouseWheel(sender, e);
        }

        protected void theCanvas_MouseEnter(object sender, EventArgs e)
        {
            // Entering the control takes keyboard focus, so key events reach the handlers without
            // a click.
            theCanvas.Focus();

            // The sender is this wrapper, not the control, and the args are null; handlers for
            // enter, leave, hover and focus must not read e.
            if (onMouseEnter != null) onMouseEnter(this, null);
        }

        protected void theCanvas_MouseLeave(object sender, EventArgs e)
        {
            if (onMouseLeave != null) onMouseLeave(this, null);
        }

        protected void theCanvas_MouseHover(object sender, EventArgs e)
        {
            if (onMouseHover != null) onMouseHover(this, null);
        }

        protected void theCanvas_GotFocus(object sender, EventArgs e)
        {
            if (onGotFocus != null) onGotFocus(this, null);
        }

        protected void theCanvas_LostFocus(object sender, EventArgs e)
        {
            if (onLostFocus != null) onLostFocus(this, null);
        }

        protected void theCanvas_KeyDown(object sender, KeyEventArgs e)
        {
            if (onKeyDown != null) onKeyDown(sender, e);
        }

        protected void theCanvas_KeyUp(object sender, KeyEventArgs e)
        {
            if (onKeyUp != null) onKeyUp(sender, e);
        }

        // Call handlers

        protected void DoOnMouseEnter()
        {
            if (onMouseEnter != null) onMouseEnter(this, null);
        }

        protected void DoOnMouseLeave()
        {
            if (onMouseLeave != null) onMouseLeave(this, null);
        }

        protected void DoOnMouseHover()
        {
            if (onMouseHover != null) onMouseHover(this, null);
        }

        protected void DoOnGotFocus()
        {
            if (onGotFocus != null) onGotFocus(this, null);
        }

        protected void DoOnLostFocus()
        {
            if (onLostFocus != null) onLostFocus(this, null);
        }

        protected void DoOnMouseMove(object sender, MouseEventArgs e)
        {
            if (onMouseMove != null) onMouseMove(sender, e);
        }

        protected void DoOnMouseDown(object sender, MouseEventArgs e)
        {
            if (onMouseDown != null) onMouseDown(sender, e);
        }

        protected void DoOnMouseUp(object sender, MouseEventArgs e)
        {
            if (onMouseUp != null) onMouseUp(sender, e);
        }

        protected void DoOnMouseWheel(object sender, MouseEventArgs e)
        {
            if (onMouseWheel != null) onMouseWheel(sender, e);
        }

        protected void DoOnKeyDown(object sender, KeyEventArgs e)
        {
            if (onKeyDown != null) onKeyDown(sender, e);
        }

        protected void DoOnKeyUp(object sender, KeyEventArgs e)
        {
            if (onKeyUp != null) onKeyUp(sender, e);
        }

        /// Dispose idiom
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches free the native resources. This class has no finalizer, so the false
            // branch only runs if a subclass calls it.
            if (disposing)
                this.ReleaseNative();
            else
            {
                this.ReleaseNative();
            }
        }

        /// IDisposable interface
        public void Dispose()
        {
            this.Dispose(true);
            // SuppressFinalize only matters if a subclass adds a finalizer.
            GC.SuppressFinalize(this);
        }
    }


}
