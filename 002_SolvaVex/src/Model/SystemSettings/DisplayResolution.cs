using System;

namespace SolvaVex.Model.SystemSettings
{
    /// <summary>
    /// A display size in landscape terms.
    /// </summary>
    public class DisplayResolution
    {
        public Int32 width;
        public Int32 height;

        public DisplayResolution(Int32 width, Int32 height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// As the resolution lists show it, e.g. "1920 x 1080".
        /// </summary>
        public string ResolutionString
        {
            get { return width + " x " + height; }
        }
    }
}
