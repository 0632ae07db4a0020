/*
 * Writes documents and images to disk. For a document, save writes the HTML text to
 * folder\fileName+extension after checking that the target stays inside the folder. For an image,
 * SaveAsImage stitches equal-sized tiles row by row into one bitmap of the target size, crops the
 * last row and column to the remainder, and returns the encoded result as base64, saving it to a
 * file when asked. IsWithinFolder guards both write paths.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace torneTo.Web.UI.Simulation.Models
{
    public class SaveAs
    {
        private string saveType = "";
        private string fileName = "";
        private string innerHTML = "";
        private string path = "";
        private string documentHeight = "";
        private string documentWidth = "";
        private string fileExtension = "";

        /// <summary>
        /// Set only after the HTML file has been written; it stays empty if the write throws.
        /// </summary>
        public string savedPath = "";
        public string json = "";

        public SaveAs() { }

        public SaveAs(string type, string html, string formName, string url, string height, string width, string extension)
        {
            saveType = type;
            fileName = formName;
            innerHTML = html;
            path = url;
            documentWidth = width;
            documentHeight = height;
            fileExtension = extension;
        }

        //To save file to Local Machine or Remote Network Drive Path
        public void save()
        {
            saveAsHtmlFile();
        }

        private void saveAsHtmlFile()
        {
            var streamWriter = default(StreamWriter);
            var fileContent = innerHTML;
            var folderPath = path;
            var filepath = path;

            // Both paths are resolved to full paths first, so a fileName such as "..\\x" resolves
            // outside the folder and is rejected before any directory is created.
            if (!IsWithinFolder(folderPath, folderPath + "\\" + fileName + fileExtension))
            {
                throw new ArgumentException("The file name must refer to a file inside the target folder.");
            }

            // The folder is created only after the containment check passes, so a rejected name
            // creates nothing; CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            try
            {
                // This StreamWriter constructor creates the file, or overwrites an existing one,
                // and writes UTF-8 text.
                streamWriter = new StreamWriter(folderPath + "\\" + fileName + fileExtension);
                streamWriter.Write(fileContent);
            }

            finally
            {
                streamWriter.Close();
            }
            savedPath = folderPath + "\\" + fileName + fileExtension;
        }

        /// <summary>
        /// images are tiles in row-major order, and every tile is taken to be the size of
        /// images[0]; there must be at least rows × columns of them. Example: target 2500×1800 with
        /// 1000×1000 tiles gives 3 columns and 2 rows, so 6 tiles are needed.
        /// </summary>
        public string SaveAsImage(Image[] images, imageObject imgobj, string url)
        {
            int targetHeight = Convert.ToInt32(imgobj.height);
            int targetWidth = Convert.ToInt32(imgobj.width);
            int scrollBarWidth = Convert.ToInt32(imgobj.scrollBarwidth);
            int scrollBarHeight = Convert.ToInt32(imgobj.scrollBarheight);

            int singleImgWidth = images[0].Width;
            int singleImgHeight = images[0].Height;

            int temp = targetWidth / singleImgWidth;
            // This is ceiling division: 2500 / 1000 = 2 with remainder 500, so one partial column
            // is added, giving 3.
            int columns = temp + ((targetWidth % singleImgWidth == 0) ? 0 : 1);
            temp = targetHeight / singleImgHeight;
            int rows = temp + ((targetHeight % singleImgHeight == 0) ? 0 : 1);

            using (Bitmap bitmap = new Bitmap(targetWidth, targetHeight))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(System.Drawing.Color.White);
                    int y = 0;
                    int x = 0;
                    int count = 0;
                    for (int j = 0; j < rows; j++)
                    {
                        for (int i = 0; i < columns; i++)
                        {
                            Image img = images[count];
                            // On the last of several rows, when the height does not divide evenly,
                            // only the bottom strip of the tile is kept, extended by the scroll
                            // bar height. Example: tile height 1000, remainder 800, scroll bar 17
                            // gives a crop starting at y = 183 that is 817 high.
                            if (j == rows - 1 && rows > 1 && targetHeight % singleImgHeight > 0)
                            {
                                img = cropImage(img, new Rectangle(0, singleImgHeight - targetHeight % singleImgHeight - scrollBarHeight, img.Width, (targetHeight % singleImgHeight) + scrollBarHeight));
                            }

                            // The same cropping applies to the last column when the width leaves a
                            // remainder: the rightmost (remainder + scrollBarWidth) pixels are
                            // kept.
                            if (i == columns - 1 && columns > 1 && targetWidth % singleImgWidth > 0 && j < rows)
                            {
                                img = cropImage(img, new Rectangle(singleImgWidth - targetWidth % singleImgWidth - scrollBarWidth, 0, (targetWidth % singleImgWidth) + scrollBarWidth, img.Height));
                            }

                            // The tile is drawn at its own size, which is smaller when it was
                            // cropped; anything past the bitmap's edge is clipped.
                            g.DrawImage(img, new Rectangle(x, y, img.Width, img.Height));
                            // Each step moves one pixel less than the tile width, so neighbouring
                            // tiles overlap by one pixel: with 1000-wide tiles, x runs 0, 999,
                            // 1998.
                            x += singleImgWidth; x--;
                            count++;
                        }

                        x = 0;
                        // Rows overlap by one pixel in the same way: y runs 0, 999, 1998 for
                        // 1000-high tiles.
                        y += singleImgHeight; y--;
                    }

                    g.Save();
                }
                Image newImage = bitmap;
                try
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // The bitmap is encoded in the requested format into memory; these bytes
                        // become the base64 return value whether or not a file is saved.
                        ImageFormat imgFormat = getImageFormat(imgobj.format);
                        newImage.Save(memoryStream, imgFormat);

                        if (imgobj.isSave)
                        {
                            // The check folder is the directory of url's full path. Example: url
                            // "C:\\imgs\\" with filename "a.png" passes, while filename
                            // "..\\b.png" resolves to "C:\\b.png" and is rejected. An empty url is
                            // checked against the current directory.
                            string imageFolder = string.IsNullOrEmpty(url) ? url : (Path.GetDirectoryName(Path.GetFullPath(url)) ?? url);
                            if (!IsWithinFolder(imageFolder, url + imgobj.filename))
                            {
                                // This throw is inside the try, so the catch below turns a
                                // rejected name into an empty return value.
                                throw new ArgumentException("The file name must refer to a file inside the target folder.");
                            }

                            // Writes a JPEG at quality 50 to the target path.
                            CompressAndSaveImage(newImage, url + imgobj.filename, 50);
                            // Writes the same path again in the requested format, so the file left
                            // on disk has that format.
                            newImage.Save(url + imgobj.filename, imgFormat);
                        }

                        return Convert.ToBase64String(memoryStream.ToArray());
                    }
                }
                catch (Exception)
                {
                    // Any failure in encoding, the path check or saving returns an empty string
                    // instead of base64, so callers must treat "" as failure.
                    return "";
                }
            }
        }

        /// <summary>
        /// Matches are exact and case-sensitive: only "png", "jpg" and "bmp" are recognized, and
        /// anything else, including null, "PNG" or "jpeg", falls back to PNG.
        /// </summary>
        public ImageFormat getImageFormat(string format)
        {
            if (format == "png")
            {
                return ImageFormat.Png;
            }
            else if (format == "jpg")
            {
                return ImageFormat.Jpeg;
            }
            else if (format == "bmp")
            {
                return ImageFormat.Bmp;
            }
            else
            {
                return ImageFormat.Png;
            }
        }

        /// <summary>
        /// A trailing separator is added to the root so that a sibling folder with the same prefix
        /// fails. Example: root "C:\\imgs\\" rejects "C:\\imgs2\\a.png" but accepts
        /// "C:\\imgs\\a.png". The comparison ignores case, and an empty folder means the current
        /// directory.
        /// </summary>
        private static bool IsWithinFolder(string folderPath, string filePath)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? "." : folderPath);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }

            return Path.GetFullPath(filePath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a new bitmap the size of cropRect, holding the pixels of img inside that
        /// rectangle.
        /// </summary>
        private Bitmap cropImage(Image img, Rectangle cropRect)
        {
            Bitmap target = new Bitmap(cropRect.Width, cropRect.Height);

            using (Graphics g = Graphics.FromImage(target))
            {
                g.DrawImage(img, new Rectangle(0, 0, target.Width, target.Height), cropRect, GraphicsUnit.Pixel);
            }

            return target;
        }

        /// <summary>
        /// Looks up the JPEG encoder and saves with the Quality parameter (0–100), whatever
        /// extension fileName has.
        /// </summary>
        private void CompressAndSaveImage(Image img, String fileName, long quality)
        {
            EncoderParameters eps = new EncoderParameters(1);
            eps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            img.Save(fileName, GetCodecInfo("image/jpeg"), eps);
        }

        /// <summary>
        /// Returns the first installed GDI+ encoder whose MIME type matches exactly, or null when
        /// none matches.
        /// </summary>
        private ImageCodecInfo GetCodecInfo(string mimeType)
        {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo encoder in encoders)
            {
                if (encoder.MimeType == mimeType)
                    return encoder;
            }

            return null;
        }
    }
}
