namespace NavGlobe2
{
    /// <summary>
    /// The native canvas of a globe: its window and view rectangle.
    /// </summary>
    public unsafe class NavGlobeCanvasGC
    {
        public NavGlobe.Canvas* canvas;

        public NavGlobeCanvasGC(NavGlobe.Canvas* canvas)
        {
            this.canvas = canvas;
        }
    }
}
