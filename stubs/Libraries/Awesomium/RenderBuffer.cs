// Stand-in for AwesomiumSharp.RenderBuffer (Awesomium 1.6), with only the members the program
// calls.
using System;

namespace AwesomiumSharp
{
    /// <summary>
    /// The image of a web view: 32-bit BGRA rows in unmanaged memory owned by the view.
    /// </summary>
    public class RenderBuffer
    {
        private readonly IntPtr _buffer;
        private readonly int _width;
        private readonly int _height;

        internal RenderBuffer(IntPtr buffer, int width, int height)
        {
            _buffer = buffer;
            _width = width;
            _height = height;
        }

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public int GetWidth()
        {
            return _width;
        }

        /// <summary>
        /// Height in pixels.
        /// </summary>
        public int GetHeight()
        {
            return _height;
        }

        /// <summary>
        /// Bytes from one row to the next.
        /// </summary>
        public int GetRowspan()
        {
            return _width * 4;
        }

        /// <summary>
        /// The first byte of the first row.
        /// </summary>
        public IntPtr GetBuffer()
        {
            return _buffer;
        }
    }
}
