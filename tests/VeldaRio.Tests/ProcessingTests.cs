/*
 * Tests for the J_Image_Processing functions, run on small images built in unmanaged memory. Image
 * allocates width * height * bytes-per-pixel bytes with AllocHGlobal and fills each byte from a
 * function of its index. The caller must free ImageBuffer, which the tests do in finally blocks.
 * Rois fills the first of ten ROI slots with a 4x4 rectangle and the given red and green gains,
 * with blue fixed at 100. The tests cover red and green compensation inside that ROI and the Init,
 * Processing, Free sequence that undistortion needs.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;
using static VeldaRio.Elvimex_FactoryWrapper;

namespace VeldaRio.Tests
{
    public class ProcessingTests
    {
        static ImageInfo Image(EPixelFormatType format, uint w, uint h, Func<int, byte> pixel)
        {
            // For an 8x4 BGR8 image this is 8 * 4 * 3 = 96 bytes; the uint product is cast to int
            // for AllocHGlobal.
            uint size = w * h * GetPixelTypeMemorySize(format);
            var info = new ImageInfo { PixelFormat = format, SizeX = w, SizeY = h, ImageSize = size, ImageBuffer = Marshal.AllocHGlobal((int)size) };
            for (int i = 0; i < size; i++) Marshal.WriteByte(info.ImageBuffer, i, pixel(i));
            return info;
        }

        static ColorCompensationROIStruct[] Rois(uint gainR, uint gainG)
        {
            // Ten slots are passed even when NumOfROI is 1, and the unused ones stay zeroed.
            var rois = new ColorCompensationROIStruct[10];
            // Right = 4 leaves x = 4 outside the ROI, as the check in the first test shows.
            rois[0] = new ColorCompensationROIStruct { RectOfROI = new RECT { Left = 0, Top = 0, Right = 4, Bottom = 4 }, RGain = gainR, GGain = gainG, BGain = 100 };
            return rois;
        }

        [Fact]
        public void RedAndGreenCompensationChangeOnlyTheRoi()
        {
            // BGR8, 8x4: blue 50, green 100, red 200 everywhere
            var img = Image(EPixelFormatType.GVSP_PIX_BGR8_PACKED, 8, 4, i => (byte)(i % 3 == 0 ? 50 : i % 3 == 1 ? 100 : 200));
            try
            {
                // The gains act as percentages: with red at 75 and green at 100, red 200 becomes
                // 200 * 75 / 100 = 150 inside the ROI.
                Assert.Equal(EFactoryError.Success, J_Image_Processing(ref img, new RedCompensationStruct { NumOfROI = 1, ColorCompensationROI = Rois(75, 100) }, false));
                byte[] b = Sim.Bytes(img);
                Assert.Equal(150, b[2]);           // red scaled to 75 % inside the ROI
                Assert.Equal(100, b[1]);
                // Offset 4 * 3 + 2 is the red byte of pixel x = 4 in the first row, just past the
                // ROI.
                Assert.Equal(200, b[(4 * 3) + 2]); // x = 4 lies outside
                // green is not the strongest channel, so green compensation leaves the pixels alone
                Assert.Equal(EFactoryError.Success, J_Image_Processing(ref img, new GreenCompensationStruct { NumOfROI = 1, ColorCompensationROI = Rois(100, 50) }, false));
                Assert.Equal(b, Sim.Bytes(img));
                var mono = Image(EPixelFormatType.GVSP_PIX_MONO8, 8, 4, i => 1);
                // Red compensation rejects a mono image with an error code rather than changing
                // it.
                Assert.NotEqual(EFactoryError.Success, J_Image_Processing(ref mono, new RedCompensationStruct { NumOfROI = 1, ColorCompensationROI = Rois(50, 100) }, false));
                Marshal.FreeHGlobal(mono.ImageBuffer);
            }
            finally { Marshal.FreeHGlobal(img.ImageBuffer); }
        }

        [Fact]
        public void UndistortUsesTheMapThatInitMade()
        {
            // Each row runs 0, 8, ..., 248 across x, so any horizontal shift of a pixel changes
            // its value.
            var img = Image(EPixelFormatType.GVSP_PIX_MONO8, 32, 32, i => (byte)(i % 32 * 8));
            var outImg = Image(EPixelFormatType.GVSP_PIX_MONO8, 32, 32, i => 0);
            try
            {
                var none = new UndistortStruct { OpticalCenterX = 16, OpticalCenterY = 16, FocalLengthX = 32, FocalLengthY = 32 };
                // Processing before ProcessingInit fails because no map exists yet.
                Assert.NotEqual(EFactoryError.Success, J_Image_Processing(ref img, ref outImg, none, false));

                // The copy has every distortion coefficient at zero, which gives an identity map,
                // so the output matches the input byte for byte.
                var identity = none;
                Assert.Equal(EFactoryError.Success, J_Image_ProcessingInit(ref img, ref identity));
                Assert.Equal(EFactoryError.Success, J_Image_Processing(ref img, ref outImg, identity, false));
                Assert.Equal(Sim.Bytes(img), Sim.Bytes(outImg));
                // Each Init is paired with a Free before the next struct is initialised.
                Assert.Equal(EFactoryError.Success, J_Image_ProcessingFree(ref img, ref identity));

                var barrel = new UndistortStruct { OpticalCenterX = 16, OpticalCenterY = 16, FocalLengthX = 32, FocalLengthY = 32, CoeffK1 = 0.5, InterpolationType = EInterpolationType.InterpolationBiLinear };
                Assert.Equal(EFactoryError.Success, J_Image_ProcessingInit(ref img, ref barrel));
                Assert.Equal(EFactoryError.Success, J_Image_Processing(ref img, ref outImg, barrel, true));
                byte[] src = Sim.Bytes(img), dst = Sim.Bytes(outImg);
                // Pixel (16,16) is the optical centre and does not move under k1, while pixel
                // (2,2) near the corner is displaced and so takes another value.
                Assert.Equal(src[16 * 32 + 16], dst[16 * 32 + 16]); // the centre stays
                Assert.NotEqual(src[2 * 32 + 2], dst[2 * 32 + 2]);  // a corner moves
                Assert.Equal(EFactoryError.Success, J_Image_ProcessingFree(ref img, ref barrel));
            }
            finally { Marshal.FreeHGlobal(img.ImageBuffer); Marshal.FreeHGlobal(outImg.ImageBuffer); }
        }
    }
}
