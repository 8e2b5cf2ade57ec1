/*
 * Produces a grayscale copy of an image file next to the original and returns its path, reusing an
 * existing copy instead of regenerating it. MakeGrayImageFile builds the name and picks the
 * converter. WDP files go through WPF's Gray8 format conversion and are written as JPEG. Other
 * files are drawn through a GDI+ color matrix and saved as PNG or JPEG to match the chosen name.
 * For PNG input the original alpha channel is copied back so transparency is kept.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;

namespace Ralvirix.Pslib.Data
{
    /// <summary>画像の白黒化クラス</summary>
    public class ImageData
    {
        /// <summary>カラーイメージのファイルから白黒ファイル名を生成する</summary>
        /// <param name="colorFile">カラーイメージのファイル名</param>
        /// <returns>白黒イメージのファイル名</returns>
        public static string MakeGrayImageFile(string colorFile)
        {

            string grayFile = string.Format(@"{0}\{1}@Gray",
              Path.GetDirectoryName(colorFile), Path.GetFileNameWithoutExtension(colorFile));

            string sExtension = Path.GetExtension(colorFile);
            // Upper-cased so .png and .Png compare equal both here and in MakeGrayImage.
            sExtension = sExtension.ToUpper();
            grayFile += (sExtension == ".PNG") ? ".PNG" : ".JPG";

            // An existing gray file is returned as is, so a changed source image is not
            // reconverted while its gray copy exists.
            if (false == File.Exists(grayFile))
            {
                if("WDP" == sExtension.Replace(".",""))
                {
                    MakeGrayHDPhoto(colorFile, grayFile);
                }
                else
                {
                    MakeGrayImage(colorFile, grayFile,sExtension);
                }
            }
            return grayFile;
        }

        #region WDP形式のモノクロ化
        private static void MakeGrayHDPhoto(string colorFile, string grayFile)
        {
            BitmapImage colorVar = new BitmapImage(new Uri(colorFile));
            BitmapImage varBmp = colorVar.Clone();
            colorVar = null;

            // グレーに変換
            FormatConvertedBitmap grayBmp = new FormatConvertedBitmap();
            grayBmp.BeginInit();
            grayBmp.Source = varBmp; 
            // Gray8 keeps a single 8-bit luminance channel and has no alpha.
            grayBmp.DestinationFormat = System.Windows.Media.PixelFormats.Gray8;
            grayBmp.EndInit();

            // ファイルに出力
            BitmapEncoder enc = null;
            using (FileStream fileStream = new FileStream(grayFile, FileMode.Create))
            {
                // JPEG is used for every WDP input, matching the .JPG name chosen for it.
                enc = new JpegBitmapEncoder(); 
                enc.Frames.Add(BitmapFrame.Create(grayBmp));
                enc.Save(fileStream);
                fileStream.Close();
            }
        }
        #endregion WDP形式のモノクロ化

        #region 通常形式(Bitmap,WMF,EMF)のモノクロ化
        private static void MakeGrayImage(string colorFile, string grayFile, string sExtension)
        {
            Image loadedImage = Image.FromFile(colorFile, true);
            // Image.FromFile can return a non-Bitmap image such as a metafile. Wrapping it in a
            // new Bitmap rasterizes it so that pixel access and sizing below work.
            Bitmap orgImage = loadedImage as Bitmap ?? new Bitmap(loadedImage);

            float[][] pts = null;
            // Each of the three output color channels receives the same weighted sum of red, green
            // and blue, which makes the result gray. The weights add up to about 1, so white stays
            // white. The fourth row passes alpha through, and the last row is the translation row,
            // left at zero.
            pts = new float[][]
            {
                new float[]{.298912f, .298912f, .298912f, 0, 0},    // Red
				new float[]{.586611f, .586611f, .586611f, 0, 0},	// Green
				new float[]{.114478f, .114478f, .114478f, 0, 0},	// Blue
				new float[]{0, 0, 0, 1, 0},
				new float[]{0, 0, 0, 0, 1}
            };

            int newWidth = orgImage.Width;
            int newheight = orgImage.Height;

            ColorMatrix colorMatrix = new ColorMatrix(pts);
            ImageAttributes imageAttributes = new ImageAttributes();
            imageAttributes.SetColorMatrix(colorMatrix);

            // 新しい画像用のイメージを作成
            Bitmap normalWork = new Bitmap(newWidth, newheight);

            // グラフィックオブジェクト作成
            Graphics graphics2 = Graphics.FromImage(normalWork);
            graphics2.DrawImage(orgImage,
                        new Rectangle(0, 0, newWidth, newheight),  //用意した変数を使用
                        0, 0,
                        newWidth,
                        newheight,
                        GraphicsUnit.Pixel,
                        imageAttributes);

            // リソース開放
            graphics2.Dispose();

            var imageFormat = ImageFormat.Jpeg;
            if (sExtension == ".PNG")
            {
                // 透過させる。
                for (int i = 0; i < orgImage.Height; i++)
                {
                    // The matrix drawing leaves alpha handling to this loop, which visits every
                    // pixel with GetPixel and SetPixel, so its cost grows with the pixel count.
                    for (int j = 0; j < orgImage.Width; j++)
                    {
                        var OrgPix = orgImage.GetPixel(j, i);
                        var NewPix = normalWork.GetPixel(j, i);
                        // FromArgb(alpha, color) keeps the gray RGB from normalWork and takes the
                        // alpha from the original pixel.
                        var pix = System.Drawing.Color.FromArgb(OrgPix.A, NewPix);
                        normalWork.SetPixel(j, i, pix);      // 元画像のアルファ値を設定
                    }
                }

                imageFormat = ImageFormat.Png;
            }

            // store dpi
            normalWork.SetResolution(orgImage.HorizontalResolution, orgImage.VerticalResolution);

            // The resolution was copied from the source just before this, so the gray file keeps
            // the original DPI.
            normalWork.Save(grayFile, imageFormat);

            normalWork.Dispose();
            orgImage.Dispose();
            loadedImage.Dispose();
        }
        #endregion 通常形式(Bitmap,WMF,EMF)のモノクロ化
    }
}
