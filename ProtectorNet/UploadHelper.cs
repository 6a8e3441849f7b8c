/*
 * Turns base64 data-URL uploads into raw sound bytes, upright SkiaSharp bitmaps or PNG bytes, and
 * deletes uploaded files from disk. Image uploads flow GetImage → DecodeImage → ApplyOrientation,
 * and GetImageAsPng adds EncodePng on top. Size checks run on the decoded bytes before any image
 * decoding. Bitmaps handed back are new objects that the caller must dispose.
 */
using ProtectorNet.Config.Abstract;
using SkiaSharp;

namespace ProtectorNet
{
    public static class UploadHelper
    {
        /// <summary>
        /// Get base64 encoded sound data.
        /// </summary>
        /// <param name="data">The input data.</param>
        /// <param name="maxSize">The maximum size.</param>
        /// <returns>base64 encoded sound data.</returns>
        public static byte[] GetSound(string data, int maxSize)
        {
            // The payload starts right after the "base64," marker, matched case-insensitively, so
            // the marker's seven characters are skipped and any media-type prefix before it is
            // ignored.
            var index = data.IndexOf("base64,", StringComparison.CurrentCultureIgnoreCase);
            var soundBytes = Convert.FromBase64String(data.Substring(index + 7));
            // The limit counts decimal megabytes of decoded bytes, not base64 characters: maxSize
            // 2 allows 2,000,000 bytes, and 2,000,001 throws.
            if (soundBytes.Length > 1000000 * maxSize)
            {
                throw new InvalidOperationException($"Sound Exceeds {maxSize}MB");
            }

            return soundBytes;
        }

        /// <summary>
        /// Gets a bitmap (SKBitmap) from a data string. The maximum size is specified.
        /// </summary>
        /// <param name="data">The input data.</param>
        /// <param name="maxSize">The maximum size.</param>
        /// <returns>The <see cref="SKBitmap"/>.</returns>
        public static SKBitmap GetImage(string data, int maxSize)
        {
            var index = data.IndexOf("base64,", StringComparison.CurrentCultureIgnoreCase);
            var imageBytes = Convert.FromBase64String(data.Substring(index + 7));
            if (imageBytes.Length > 1000000 * maxSize)
            {
                throw new InvalidOperationException($"Image Exceeds {maxSize}MB");
            }

            return DecodeImage(imageBytes);
        }

        /// <summary>
        /// Gets png from data string.
        /// </summary>
        /// <param name="data">The input data.</param>
        /// <param name="maxSize">The maximum size.</param>
        /// <returns>The encoded png data.</returns>
        public static byte[] GetImageAsPng(string data, int maxSize)
        {
            // The decoded bitmap is disposed once encoding finishes; only the PNG bytes leave this
            // method.
            using var bitmap = GetImage(data, maxSize);
            return EncodePng(bitmap);
        }

        /// <summary>
        /// Decodes raw bytes to a <see cref="SKBitmap"/>.
        /// </summary>
        /// <param name="imageBytes">The input image bytes.</param>
        /// <returns>The <see cref="SKBitmap"/>.</returns>
        /// <exception cref="InvalidOperationException">Thrown when image data is invalid and can't be decoded.</exception>
        public static SKBitmap DecodeImage(byte[] imageBytes)
        {
            // The codec must stay alive through the orientation step because its encoded origin is
            // read after decoding. A null codec means SkiaSharp does not recognise the bytes as an
            // image format.
            using var data = SKData.CreateCopy(imageBytes);
            using var codec = SKCodec.Create(data) ?? throw new InvalidOperationException("Invalid image data");
            var bitmap = SKBitmap.Decode(codec) ?? throw new InvalidOperationException("Invalid image data");

            // SKBitmap.Decode ignores EXIF orientation, so thumbnails end up rotated or mirrored when the
            // input image is saved in a different orientation than its camera/rotater wrote it in
            return ApplyOrientation(bitmap, codec.EncodedOrigin);
        }

        /// <summary>
        /// Encodes bitmap to png and loads raw bytes.
        /// </summary>
        /// <param name="image">The input image.</param>
        /// <returns>Image data encoded in Png format.</returns>
        /// <exception cref="InvalidOperationException">Thrown when encoding fails.</exception>
        public static byte[] EncodePng(SKBitmap image)
        {
            using var data = image.Encode(SKEncodedImageFormat.Png, 100) ?? throw new InvalidOperationException("Failed to encode image");
            // Copies the encoded bytes into a managed array before the native data object is
            // disposed at the end of the method.
            return data.ToArray();
        }

        /// <summary>
        /// Resizes a given <see cref="SKBitmap"/>.
        /// </summary>
        /// <param name="image">The input image.</param>
        /// <param name="width">The desired output width.</param>
        /// <param name="height">The desired output height.</param>
        /// <returns>The resized <see cref="SKBitmap"/>.</returns>
        /// <exception cref="InvalidOperationException">Thrown when bitmap can't be resized.</exception>
        public static SKBitmap ResizeImage(SKBitmap image, int width, int height)
        {
            // Scales to exactly the given width and height, keeping color and alpha type but not
            // aspect ratio. The input bitmap is left unchanged and stays owned by the caller.
            var resized = image.Resize(new SKImageInfo(width, height, image.ColorType, image.AlphaType), SKFilterQuality.High);
            return resized ?? throw new InvalidOperationException("Failed to resize image");
        }

        /// <summary>
        /// Deletes "{id}.png" from the upload folder for this tenant and upload type; for example,
        /// id 17 gives "17.png". Any error from the delete is swallowed, so the call never reports
        /// failure.
        /// </summary>
        public static void DeleteUpload(Guid tenantId, IPathLocator pathLocator, int id, UploadType uploadType)
        {
            var tenantIdstr = "";
            if (tenantId != Guid.Empty)
            {
                tenantIdstr = tenantId.ToString();
            }
            var filePathBase = pathLocator.GetUploadPath(tenantId, uploadType);
            var filePath = Path.Combine(filePathBase, id.ToString() + ".png");

            try
            {
                File.Delete(filePath);
            }
            catch 
            {
            }

        }
        /// <summary>
        /// Same as the overload above, but the file name is used as given, extension included.
        /// </summary>
        public static void DeleteUpload(Guid tenantId, IPathLocator pathLocator, string file, UploadType uploadType)
        {
            var tenantIdstr = "";
            if (tenantId != Guid.Empty)
            {
                tenantIdstr = tenantId.ToString();
            }
            var filePathBase = pathLocator.GetUploadPath(tenantId, uploadType);
            var filePath = Path.Combine(filePathBase, file);

            try
            {
                File.Delete(filePath);
            }
            catch 
            {
            }

        }

        /// <summary>
        /// Redraws the decoded pixels so the result is upright with a top-left origin. For the four
        /// origins that involve a quarter turn, the output size is transposed, so a stored 400x300
        /// bitmap becomes 300x400. The input is disposed and a new bitmap is returned, except for
        /// TopLeft, where the same object comes back untouched.
        /// </summary>
        private static SKBitmap ApplyOrientation(SKBitmap bitmap, SKEncodedOrigin origin)
        {
            if (origin == SKEncodedOrigin.TopLeft)
            {
                return bitmap;
            }

            var swapDimensions = origin is SKEncodedOrigin.LeftTop or SKEncodedOrigin.RightTop or SKEncodedOrigin.RightBottom or SKEncodedOrigin.LeftBottom;
            var oriented = new SKBitmap(
                swapDimensions ? bitmap.Height : bitmap.Width,
                swapDimensions ? bitmap.Width : bitmap.Height,
                bitmap.ColorType,
                bitmap.AlphaType);

            using var canvas = new SKCanvas(oriented);
            switch (origin)
            {
                case SKEncodedOrigin.TopRight:
                    // Mirrors across the vertical center line x = width/2.
                    canvas.Scale(-1, 1, bitmap.Width / 2f, 0);
                    break;
                case SKEncodedOrigin.BottomRight:
                    // Half turn about the center, so width and height stay the same.
                    canvas.RotateDegrees(180, bitmap.Width / 2f, bitmap.Height / 2f);
                    break;
                case SKEncodedOrigin.BottomLeft:
                    canvas.Scale(1, -1, 0, bitmap.Height / 2f);
                    break;
                case SKEncodedOrigin.LeftTop:
                    // Canvas transforms apply to points in reverse order: the flip and then the
                    // rotation map source pixel (x, y) to (y, x), which is a transpose.
                    canvas.RotateDegrees(90);
                    canvas.Scale(1, -1);
                    break;
                case SKEncodedOrigin.RightTop:
                    // Rotating by 90 sends (x, y) to (-y, x), and the shift brings it into view as
                    // (W - y, x), where W is the output width. With a 400x300 source, pixel (0, 0)
                    // lands at (300, 0).
                    canvas.Translate(oriented.Width, 0);
                    canvas.RotateDegrees(90);
                    break;
                case SKEncodedOrigin.RightBottom:
                    // The combined effect maps (x, y) to (W - y, H - x), an anti-transpose, using
                    // the output width W and height H.
                    canvas.Translate(oriented.Width, oriented.Height);
                    canvas.RotateDegrees(90);
                    canvas.Scale(-1, 1);
                    break;
                case SKEncodedOrigin.LeftBottom:
                    canvas.Translate(0, oriented.Height);
                    // Maps (x, y) to (y, H - x): a counter-clockwise quarter turn that stays
                    // inside the output height H.
                    canvas.RotateDegrees(270);
                    break;
            }

            canvas.DrawBitmap(bitmap, 0, 0);
            bitmap.Dispose();
            return oriented;
        }
    }
}
