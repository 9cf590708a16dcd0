using System;
using System.Runtime.InteropServices;

namespace Susi4.APIs
{
    public static class SusiLib
    {
        /// <summary>
        /// Loaded on first call; a missing Susi4 library throws DllNotFoundException.
        /// </summary>
        [DllImport("Susi4")]
        public static extern UInt32 SusiLibInitialize();

        [DllImport("Susi4")]
        public static extern UInt32 SusiLibUninitialize();
    }
}
