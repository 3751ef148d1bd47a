/*
 * Wraps a native map engine object and its logger in a managed, disposable class. The constructor
 * creates the logger first and hands it to the map object. Nearly every other member forwards to a
 * Module1 function, passing the stored map pointer first. Managed strings are copied into
 * unmanaged ANSI or UTF-16 buffers that are freed once the call returns. Results come back as
 * ints, bools, managed strings copied out of native memory, or MapcoreIconGC wrappers, and Dispose
 * releases the map object before the logger.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace GalraVia
{
    public partial class MapcoreLibGC : IDisposable
    {
        /// <summary>
        /// Set by the constructor and cleared by ReleaseNativeObjects; the forwarding members pass
        /// it unchecked as their first argument.
        /// </summary>
        private unsafe MapcoreLib* m_pMapcoreLib;
        /// <summary>
        /// Kept only so it can be released after the map object that was given it.
        /// </summary>
        private unsafe Logger* m_pLogger;

        public unsafe MapcoreLibGC()
        {
            this.m_pLogger = Module1.cxv();
            // Must follow the logger's creation, because the map object receives the logger
            // pointer.
            this.m_pMapcoreLib = Module1.cxw(this.m_pLogger);
        }

        /// <summary>
        /// Only forwards to ReleaseNativeObjects; Dispose(false) reaches the release through here.
        /// </summary>
        private void ess()
        {
            this.ReleaseNativeObjects();
        }

        private unsafe void ReleaseNativeObjects()
        {
            // Once the map pointer is null the method returns at once, so a second Dispose does
            // nothing.
            if (m_pMapcoreLib == null)
            {
                return;
            }
            if (this.m_pMapcoreLib != null)
            {
                // The map object goes first, before the logger it was handed at construction.
                Module1.cxy(this.m_pMapcoreLib, 1u);
            }
            this.m_pMapcoreLib = null;
            if (this.m_pLogger != null)
            {
                Module1.cxz(this.m_pLogger, 1u);
            }
            this.m_pLogger = null;
        }

        /// <summary>
        /// The setter passes the value through without comparing it to MapSizeMin or MapSizeMax.
        /// </summary>
        public unsafe int MapSize
        {
            get
            {
                return Module1.djq(this.m_pMapcoreLib);
            }
            set
            {
                Module1.djr(this.m_pMapcoreLib, value);
            }
        }
        public unsafe int MapSizeMin
        {
            get
            {
                return Module1.djs(this.m_pMapcoreLib);
            }
        }
        public unsafe int MapSizeMax
        {
            get
            {
                return Module1.djt(this.m_pMapcoreLib);
            }
        }

        public unsafe IntPtr HDC
        {
            get
            {
                // The native pointer result is widened to IntPtr for managed callers.
                return (IntPtr) Module1.djp(this.m_pMapcoreLib);
            }
        }
        public unsafe void OnPaint()
        {
            Module1.dju(this.m_pMapcoreLib);
        }

        public unsafe void OnSize(int width, int height)
        {
            Module1.djv(this.m_pMapcoreLib, width, height);
        }

        public unsafe void Repaint()
        {
            Module1.djw(this.m_pMapcoreLib);
        }

        public unsafe void RefreshDisplay()
        {
            Module1.djy(this.m_pMapcoreLib);
        }

        public unsafe void AddMapFile(string path, string filename)
        {
            // Both strings become UTF-16 buffers that exist only for the native call and are freed
            // right after it.
            IntPtr mem1 = Marshal.StringToHGlobalUni(path);
            IntPtr mem2 = Marshal.StringToHGlobalUni(filename);
            Module1.djx(this.m_pMapcoreLib, (Char*) mem1, (Char*) mem2);
            Marshal.FreeHGlobal(mem1);
            Marshal.FreeHGlobal(mem2);
        }
        public void AddMapFile(string fullPath)
        {
            // Splits one path into the two-argument form, e.g. C:\maps\city.map gives C:\maps and
            // city.map.
            this.AddMapFile(Path.GetDirectoryName(fullPath), Path.GetFileName(fullPath));
        }

        public unsafe void Reload()
        {
            Module1.djz(this.m_pMapcoreLib);
        }

        public unsafe bool LoadColorScheme(string filePath, bool night)
        {
            IntPtr mem = Marshal.StringToHGlobalUni(filePath);
            // The buffer is freed before the native result is returned.
            bool ret = Module1.dku(this.m_pMapcoreLib, (Char*) mem, night);
            Marshal.FreeHGlobal(mem);
            return ret;
        }
        public unsafe void Zoom(double factor)
        {
            Module1.dka(this.m_pMapcoreLib, factor);
        }

        public unsafe void ZoomTo(int lng1, int lat1, int lng2, int lat2)
        {
            Module1.dkb(this.m_pMapcoreLib, lng1, lat1, lng2, lat2);
        }

        public unsafe void Pan(int deltaLng, int deltaLat)
        {
            Module1.dkc(this.m_pMapcoreLib, deltaLng, deltaLat);
        }

        public unsafe void PanXY(int x, int y)
        {
            Module1.dkd(this.m_pMapcoreLib, x, y);
        }

        public unsafe void GotoMap(int lng, int lat, int mapSize)
        {
            Module1.dke(this.m_pMapcoreLib, lng, lat, mapSize);
        }
        public unsafe void GotoMap(int lng, int lat)
        {
            Module1.dke(this.m_pMapcoreLib, lng, lat);
        }
        public unsafe void GotoMapXY(int x, int y, int mapSize)
        {
            Module1.dkf(this.m_pMapcoreLib, x, y, mapSize);
        }
        public unsafe void GotoMapXY(int x, int y)
        {
            Module1.dkf(this.m_pMapcoreLib, x, y);
        }
        /// <summary>
        /// Results are written through the caller's pointers, so the caller passes addresses of its
        /// own int variables from an unsafe context.
        /// </summary>
        public unsafe void XYToLL(int x, int y, int* lng, int* lat)
        {
            Module1.dkg(this.m_pMapcoreLib, x, y, lng, lat);
        }
        public unsafe void LLToXY(int lng, int lat, int* x, int* y)
        {
            Module1.dkh(this.m_pMapcoreLib, lng, lat, x, y);
        }

        public unsafe bool AddIcon(string id, int lng, int lat, string desc, string image, int alpha)
        {
            // id and image go as ANSI bytes and desc as UTF-16, matching the SByte* and Char*
            // parameter types of the native call.
            IntPtr mem1 = Marshal.StringToHGlobalAnsi(id);
            IntPtr mem2 = Marshal.StringToHGlobalUni(desc);
            IntPtr mem3 = Marshal.StringToHGlobalAnsi(image);
            bool ret = Module1.dkj(this.m_pMapcoreLib, (SByte*) mem1, lng, lat, (Char*) mem2, (SByte*) mem3, alpha);
            Marshal.FreeHGlobal(mem1);
            Marshal.FreeHGlobal(mem2);
            Marshal.FreeHGlobal(mem3);
            return ret;
        }
        public unsafe bool AddIconXY(string id, int x, int y, string desc, string image, int alpha)
        {
            // Same marshalling as AddIcon, with screen x and y in place of longitude and latitude.
            IntPtr mem1 = Marshal.StringToHGlobalAnsi(id);
            IntPtr mem2 = Marshal.StringToHGlobalUni(desc);
            IntPtr mem3 = Marshal.StringToHGlobalAnsi(image);
            bool ret = Module1.dkk(this.m_pMapcoreLib, (SByte*) mem1, x, y, (Char*) mem2, (SByte*) mem3, alpha);
            Marshal.FreeHGlobal(mem1);
            Marshal.FreeHGlobal(mem2);
            Marshal.FreeHGlobal(mem3);
            return ret;
        }
        public unsafe bool ShowIconDesc(string id, bool bShowIt)
        {
            IntPtr mem = Marshal.StringToHGlobalAnsi(id);
            bool ret = Module1.dkl(this.m_pMapcoreLib, (SByte*) mem, bShowIt);
            Marshal.FreeHGlobal(mem);
            return ret;
        }
        public unsafe bool RemoveIcon(string id)
        {
            IntPtr mem = Marshal.StringToHGlobalAnsi(id);
            bool ret = Module1.dkm(this.m_pMapcoreLib, (SByte*) mem);
            Marshal.FreeHGlobal(mem);
            return ret;
        }

        public unsafe void ZoomToIcons()
        {
            Module1.dkt(this.m_pMapcoreLib);
        }

        public unsafe int RemoveAllIcons()
        {
            return Module1.dkr(this.m_pMapcoreLib);
        }

        public unsafe int RemoveAllIconsXY()
        {
            return Module1.dks(this.m_pMapcoreLib);
        }

        public unsafe string IdOfIconClicked(int x, int y)
        {
            // y is negated before the lookup, so a click at (120, 45) is queried as (120, -45).
            SByte* pId = Module1.dkn(this.m_pMapcoreLib, x, -y);
            // A null pointer and an empty id both come back as null, giving callers a single
            // no-hit value.
            if (pId == null || Module1.strlen(pId) == 0u)
            {
                return null;
            }
            // Copies the ANSI bytes up to the terminator into a managed string.
            return new string(pId);
        }
        public unsafe MapcoreIconGC IconClicked(int x, int y)
        {
            // Same y negation as IdOfIconClicked.
            MapcoreIcon* pIcon = Module1.dko(this.m_pMapcoreLib, x, -y);
            if (pIcon != null)
            {
                // A null native result yields null rather than an empty wrapper.
                return new MapcoreIconGC(pIcon);
            }
            return null;
        }

        public unsafe MapcoreIconGC IconOfId(string id)
        {
            IntPtr mem = Marshal.StringToHGlobalAnsi(id);
            MapcoreIcon* pIcon = Module1.dkp(this.m_pMapcoreLib, (SByte*) mem);
            // Only the id buffer is freed here; the returned icon pointer is separate from it.
            Marshal.FreeHGlobal(mem);
            if (pIcon != null)
            {
                return new MapcoreIconGC(pIcon);
            }
            return null;
        }

        public unsafe int IconCount()
        {
            return Module1.dkq(this.m_pMapcoreLib);
        }

        public unsafe bool RegisterCapturedJourney(string filename)
        {
            // The filename goes to native code as an ANSI buffer, freed once the call returns.
            IntPtr mem = Marshal.StringToHGlobalAnsi(filename);
            bool ret = Module1.dkv(this.m_pMapcoreLib, (SByte*) mem);
            Marshal.FreeHGlobal(mem);
            return ret;
        }
        public unsafe void UnregisterCapturedJourney()
        {
            Module1.dkx(this.m_pMapcoreLib);
        }
        public unsafe void ZoomToPolylines()
        {
            Module1.dky(this.m_pMapcoreLib);
        }

        public unsafe string DecodeJCLog(string filename, string sep1, string sep2, double divisor)
        {
            IntPtr memfilename = Marshal.StringToHGlobalAnsi(filename);
            IntPtr memsep1 = Marshal.StringToHGlobalAnsi(sep1);
            IntPtr memsep2 = Marshal.StringToHGlobalAnsi(sep2);
            // The divisor goes through unchanged, and all three input buffers are freed whether or
            // not a result comes back.
            DecodedLogBuffer* ret = Module1.dkz(this.m_pMapcoreLib, (SByte*) memfilename, (SByte*) memsep1, (SByte*) memsep2, divisor);
            Marshal.FreeHGlobal(memfilename);
            Marshal.FreeHGlobal(memsep1);
            Marshal.FreeHGlobal(memsep2);
            // A null result means there is nothing to copy or release.
            if (ret == null)
            {
                return null;
            }
            // The text is copied into a managed string before the native buffer is released, so
            // the returned string outlives it.
            string names = new string(Module1.diq(ret));
            Module1.cya(ret, 1u);
            return names;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches reach ReleaseNativeObjects: directly when disposing, and through ess
            // otherwise.
            if (disposing)
            {
                this.ReleaseNativeObjects();
            }
            else
            {
                this.ess();
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            // Suppresses finalization, since the native objects were already released by the call
            // above.
            GC.SuppressFinalize(this);
        }
    }
}
