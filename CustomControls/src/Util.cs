using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Drawing;
using System.Globalization;
using System.Drawing.Imaging;
using System.ComponentModel.Design;
using System.Runtime.Remoting.Messaging;

namespace CustomControls
{
    public class Util
    {
        /// <summary>
        /// 指定した範囲で画像を切り出す
        /// </summary>
        /// <param name="imageParam">画像情報</param>
        /// <returns>画像情報</returns>
        public static Bitmap BitmapCutter(ImageParam imageParam)
        {
            // 画像を読み込み切り取って返す
            Bitmap baseImage = new Bitmap(imageParam.FilePath);
            // With an empty UseArea the loaded bitmap is returned as is, and the draw below paints
            // onto the bitmap itself.
            Bitmap retBitmap = baseImage;
            // 画像サイズが設定されていれば
            if (!imageParam.UseArea.IsEmpty)
            {
                retBitmap = new Bitmap(imageParam.UseArea.Width, imageParam.UseArea.Height);
            }
            Graphics g = Graphics.FromImage(retBitmap);
            // Copies UseArea from the source to (0, 0) of the new bitmap, then releases the source
            // bitmap and its file lock.
            g.DrawImage(baseImage, 0, 0, imageParam.UseArea, GraphicsUnit.Pixel);
            g.Dispose();
            if (retBitmap != baseImage)
            {
                baseImage.Dispose();
            }

            return retBitmap;
        }
        /// <summary>
        /// String→Int32の変換
        /// "0x"が付いている場合は16進数として変換する
        /// </summary>
        /// <param name="value">変換内容</param>
        /// <returns>変換結果</returns>
        public static Int32 ConvertInt32WithHex(string value)
        {
            // A null value throws here; Parse throws FormatException or OverflowException on bad
            // input.
            string work = value.Trim();
            // 16進数チェック
            if (work.StartsWith("0x"))
                return Int32.Parse(work.Substring(2), System.Globalization.NumberStyles.HexNumber);
            return Int32.Parse(work);
        }
    }
}
