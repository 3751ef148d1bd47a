namespace GalraVia
{
    /// <summary>
    /// Wraps a native icon that the engine owns; valid while the engine lives and keeps the icon.
    /// </summary>
    public unsafe class MapcoreIconGC
    {
        public MapcoreIcon* m_pIcon;

        public MapcoreIconGC(MapcoreIcon* pIcon)
        {
            this.m_pIcon = pIcon;
        }
    }
}
