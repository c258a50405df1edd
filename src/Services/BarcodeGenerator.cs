/*
 * Turns a format name and text into a 32-bit ARGB Bitmap using ZXing's pixel-data writer. Generate
 * maps the name to a ZXing format. It renders QR codes as a square with a one-module margin and
 * UTF-8 text, and sends every non-QR format through Write1D with no margin and PureBarcode set. If
 * that throws for a format other than Code128, the same content is retried as Code128. ToBitmap
 * then copies the writer's raw pixel buffer row by row into a locked bitmap, and the caller owns
 * and disposes the result.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using ZXing.Rendering;

namespace dalteno.Services
{
    /// <summary>
    /// 1B/2B kodlarini ZXing ile Bitmap'e cevirir. Linear kodlar (Code128 vb.)
    /// Margin=0 ile render edilir; desteklenmeyen icerikte Code128'e dusulur.
    /// </summary>
    public static class BarcodeGenerator
    {
        public static Bitmap Generate(string format, string content, int widthPx, int heightPx)
        {
            // Null content becomes empty and sizes below 1 are raised to 1, so the writer never
            // receives a null string or a non-positive dimension.
            if (content == null) content = string.Empty;
            if (widthPx < 1) widthPx = 1;
            if (heightPx < 1) heightPx = 1;

            var fmt = MapFormat(format);

            if (fmt == BarcodeFormat.QR_CODE)
            {
                // The larger requested size is used for both sides, e.g. 200x80 asks for a 200x200
                // symbol; ToBitmap takes the final size from the returned pixel data rather than
                // from the request.
                var writer = new BarcodeWriterPixelData
                {
                    Format = BarcodeFormat.QR_CODE,
                    Options = new QrCodeEncodingOptions
                    {
                        Width = Math.Max(widthPx, heightPx),
                        Height = Math.Max(widthPx, heightPx),
                        Margin = 1,
                        CharacterSet = "UTF-8"
                    }
                };
                return ToBitmap(writer.Write(content));
            }

            try
            {
                return ToBitmap(Write1D(fmt, content, widthPx, heightPx));
            }
            catch
            {
                // Only a non-Code128 failure is retried, e.g. EAN-13 content containing letters
                // falls back to Code128; a Code128 failure, or a failure in the retry itself,
                // propagates to the caller.
                if (fmt != BarcodeFormat.CODE_128)
                    return ToBitmap(Write1D(BarcodeFormat.CODE_128, content, widthPx, heightPx));
                throw;
            }
        }

        private static PixelData Write1D(BarcodeFormat fmt, string content, int widthPx, int heightPx)
        {
            var writer = new BarcodeWriterPixelData
            {
                Format = fmt,
                Options = new EncodingOptions
                {
                    Width = widthPx,
                    Height = heightPx,
                    Margin = 0,
                    PureBarcode = true
                }
            };
            return writer.Write(content);
        }

        public static bool IsQr(string format)
        {
            return MapFormat(format) == BarcodeFormat.QR_CODE;
        }

        private static BarcodeFormat MapFormat(string format)
        {
            // Null defaults to Code128, and the name is trimmed and upper-cased, so ' ean-13 ' and
            // 'EAN13' both map to EAN_13; any unrecognised name also becomes Code128 instead of
            // failing.
            switch ((format ?? "Code128").Trim().ToUpperInvariant())
            {
                case "QR":
                case "QRCODE":
                case "QR_CODE":
                    return BarcodeFormat.QR_CODE;
                case "EAN-13":
                case "EAN13":
                    return BarcodeFormat.EAN_13;
                case "EAN-8":
                case "EAN8":
                    return BarcodeFormat.EAN_8;
                case "CODE39":
                case "CODE-39":
                    return BarcodeFormat.CODE_39;
                case "CODE93":
                    return BarcodeFormat.CODE_93;
                case "ITF":
                    return BarcodeFormat.ITF;
                case "UPC-A":
                case "UPCA":
                    return BarcodeFormat.UPC_A;
                case "UPC-E":
                case "UPCE":
                    return BarcodeFormat.UPC_E;
                case "CODABAR":
                    return BarcodeFormat.CODABAR;
                case "DATAMATRIX":
                case "DATA_MATRIX":
                    return BarcodeFormat.DATA_MATRIX;
                case "PDF417":
                    return BarcodeFormat.PDF_417;
                default:
                    return BarcodeFormat.CODE_128;
            }
        }

        private static Bitmap ToBitmap(PixelData pixelData)
        {
            int width = pixelData.Width;
            int height = pixelData.Height;
            var bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            var rect = new Rectangle(0, 0, width, height);
            var bits = bmp.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                // The source buffer is read as width*4 bytes per row with no padding, while the
                // bitmap's Stride may be larger, so each row is copied separately to its own Scan0
                // + y*Stride address.
                int bytesPerRow = width * 4;
                for (int y = 0; y < height; y++)
                {
                    IntPtr dest = bits.Scan0 + y * bits.Stride;
                    Marshal.Copy(pixelData.Pixels, y * bytesPerRow, dest, bytesPerRow);
                }
            }
            finally
            {
                // UnlockBits sits in finally so the bitmap is not left locked when a row copy
                // throws.
                bmp.UnlockBits(bits);
            }
            return bmp;
        }
    }
}
