namespace NavGlobe2
{
    /// <summary>
    /// A native layer of the globe; GetLayer gives the wrapper of the layer's own type.
    /// </summary>
    public unsafe class Layer
    {
        public NavGlobe.Layer* layer;

        public Layer(NavGlobe.Layer* layer)
        {
            this.layer = layer;
        }
    }

    public unsafe class ShapeLayer : Layer
    {
        public ShapeLayer(NavGlobe.ShapeLayer* layer) : base((NavGlobe.Layer*)layer) { }
    }

    public unsafe class CityLayer : Layer
    {
        public CityLayer(NavGlobe.CityLayer* layer) : base((NavGlobe.Layer*)layer) { }
    }

    public unsafe class PointsLayer : Layer
    {
        public PointsLayer(NavGlobe.PointsLayer* layer) : base((NavGlobe.Layer*)layer) { }
    }

    public unsafe class ImageLayer : Layer
    {
        public ImageLayer(NavGlobe.ImageLayer* layer) : base((NavGlobe.Layer*)layer) { }
    }
}
