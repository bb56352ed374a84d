namespace RalreNor.Helpers
{
    /// <summary>
    /// This class converts YUV 420 NV21 formats (used to store images from a camera) to RGB4444 / RGB5551 used by Monogame
    /// </summary>
    public static class YUV2RGB
    {
        /// <summary>
        /// Converts an Y420_NV21 image to RGB4444
        /// </summary>
        /// <param name="yuvIn">Image in Y420_NV21 color space formatted as a pixel array</param>
        /// <param name="rgbOut">Empty buffer width * height of the yuvIn</param>
        /// <param name="width">Image width</param>
        /// <param name="height">Image height</param>
        public static unsafe void convertYUV420_NV21toRGB4444(byte* yuvIn, short* rgbOut, int width, int height)
        {
            // NV21 holds a width*height luma plane followed by interleaved chroma pairs at quarter
            // resolution. yuvIn needs sz*3/2 bytes and rgbOut sz entries, and width and height
            // must be even.
            int sz = width * height;

            int i, j;
            int Y, Cr = 0, Cb = 0;
            int y00, y01, y10, y11;
            int uvp = 0;
            // Each pass fills one 2x2 block sharing one chroma pair. With width 4, i=0 covers
            // pixels 0,1,4,5 and i=2 covers 2,3,6,7. The jump below then moves i to 6 and the step
            // to 8, the next row pair.
            for (j = 0, i = 0; i < sz; i += 2, j += 2)
            {
                y00 = yuvIn[i];
                y01 = yuvIn[i + 1];
                y10 = yuvIn[width + i];
                y11 = yuvIn[width + i + 1];

                // j steps 2 per block, so block k reads chroma bytes sz+2k and sz+2k+1.
                uvp = sz + j;
                Cr = (int)yuvIn[uvp++];
                Cb = (int)yuvIn[uvp];

                Cr = Cr - 128;
                Cb = Cb - 128;

                convertYUVtoRGB4444(y00, Cr, Cb, rgbOut, i);
                convertYUVtoRGB4444(y01, Cr, Cb, rgbOut, i + 1);
                convertYUVtoRGB4444(y10, Cr, Cb, rgbOut, width + i);
                convertYUVtoRGB4444(y11, Cr, Cb, rgbOut, width + i + 1);

                // Skips the odd row already filled through y10 and y11.
                if (i != 0 && (i + 2) % width == 0)
                    i += width;
            }
        }

        private static unsafe void convertYUVtoRGB4444(int y, int u, int v, short* rgbOut, int index)
        {
            int R = (int)(y + v);
            int G = y - (int)(0.344f * u + 0.714f * v);
            int B = (int)(y + u);

            // Clamping to 0..255 keeps each channel inside its masked bits. A negative value would
            // pack wrong bits.
            R = R > 255 ? 255 : (R < 0 ? 0 : R);
            G = G > 255 ? 255 : (G < 0 ? 0 : G);
            B = B > 255 ? 255 : (B < 0 ? 0 : B);

            // Alpha nibble 0xF, then the top four bits of R, G and B, e.g. 255,128,0 packs to
            // 0xFF80.
            rgbOut[index] = (short)(0xf000 | ((R & 0xf0) << 4) | (G & 0xf0) | (B >> 4));
        }

        /// <summary>
        /// Converts an Y420_NV21 image to RGB5551
        /// </summary>
        /// <param name="yuvIn">Image in Y420_NV21 color space formatted as a pixel array</param>
        /// <param name="rgbOut">Empty buffer width * height of the yuvIn</param>
        /// <param name="width">Image width</param>
        /// <param name="height">Image height</param>
        public static unsafe void convertYUV420_NV21toRGB5551(byte* yuvIn, short* rgbOut, int width, int height)
        {
            int sz = width * height;

            int i, j;
            int Y, Cr = 0, Cb = 0;
            int y00, y01, y10, y11;
            int uvp = 0;
            for (j = 0, i = 0; i < sz; i += 2, j += 2)
            {
                y00 = (int)yuvIn[i];
                y01 = (int)yuvIn[i + 1];
                y10 = (int)yuvIn[width + i];
                y11 = (int)yuvIn[width + i + 1];

                uvp = sz + j;
                Cr = (int)yuvIn[uvp++];
                Cb = (int)yuvIn[uvp];

                Cr = Cr - 128;
                Cb = Cb - 128;

                convertYUVtoRGB5551(y00, Cr, Cb, rgbOut, i);
                convertYUVtoRGB5551(y01, Cr, Cb, rgbOut, i + 1);
                convertYUVtoRGB5551(y10, Cr, Cb, rgbOut, width + i);
                convertYUVtoRGB5551(y11, Cr, Cb, rgbOut, width + i + 1);

                if (i != 0 && (i + 2) % width == 0)
                    i += width;
            }
        }
        private static unsafe void convertYUVtoRGB5551(int y, int u, int v, short* rgbOut, int index)
        {
            int R = (int)(y + v);
            int G = y - (int)(0.344f * u + 0.714f * v);
            int B = (int)(y + u);

            R = R > 255 ? 255 : (R < 0 ? 0 : R);
            G = G > 255 ? 255 : (G < 0 ? 0 : G);
            B = B > 255 ? 255 : (B < 0 ? 0 : B);

            // The top five bits of B, G and R run from high to low, and the lowest bit is set as
            // alpha. E.g. 255,255,255 packs to 0xFFFF.
            rgbOut[index] = (short)(((B & 0xf8) << 8) | ((G & 0xf8) << 3) | ((R & 0xf8) >> 2) | 1);
        }
    }
}
