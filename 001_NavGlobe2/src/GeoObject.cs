namespace NavGlobe2
{
    /// <summary>
    /// The native object (a city or a point) that ObjectAtXY found.
    /// </summary>
    public unsafe class GeoObject
    {
        public NavGlobe.GeoObject* obj;

        public GeoObject(NavGlobe.GeoObject* obj)
        {
            this.obj = obj;
        }
    }
}
