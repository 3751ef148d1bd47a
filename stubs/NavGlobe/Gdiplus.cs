// Stand-in for the GDI+ start and shutdown and the GDI+ pen that NavGlobe2 names. The drawing
// itself goes through System.Drawing, which starts GDI+ on its own, so these only keep a token.
namespace NavGlobe2
{
    public static class Gdiplus
    {
        static ulong started;

        public struct Pen
        {
            public int argb;
            public float width;
        }

        public static int GdiplusStartup(out ulong token)
        {
            token = ++started;
            return 0;
        }

        public static void GdiplusShutdown(ulong token)
        {
        }
    }
}
