/*
 * Defines the slider variant of the image-row item and its parameter set, built the same way as
 * the volume types. ImageSliderItem adds a second bitmap, SelectedImage, loaded from
 * SelectedImageParam alongside the normal image that the base item loads from ImageParam.
 * ImageSliderParam carries an array of these items with the same minimum, maximum and
 * starting-value fields, parsed from the same hashtable keys.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Collections;

namespace CustomControls
{
    /// <summary>
    /// 画像ボリュームアイテム
    /// </summary>
    [Serializable]
    public class ImageSliderItem : ImageVolumeItem
    {
        /// <summary>
        /// スライダー移動中画像
        /// </summary>
        [XmlIgnore]
        public Bitmap SelectedImage = null;
        /// <summary>
        /// 選択状態画像
        /// </summary>
        public ImageParam selectedImageParam = null;
        /// <summary>
        /// プロパティ
        /// </summary>
        public ImageParam SelectedImageParam
        {
            get
            {
                return selectedImageParam;
            }
            set
            {
                // As in the base item, the bitmap is rebuilt on every assignment, and transparency
                // is applied only when both the flag and a colour are set.
                selectedImageParam = value;
                SelectedImage = Util.BitmapCutter(selectedImageParam);
                if (value.Transparent && selectedImageParam.TransparentColor != Color.Empty)
                {
                    this.SelectedImage.MakeTransparent(selectedImageParam.TransparentColor);
                }
            }
        }

        /// <summary>
        /// 空のコンストラクタ
        /// </summary>
        public ImageSliderItem()
        {
        }

        /// <summary>
        /// 作成
        /// </summary>
        /// <param name="newSize">サイズ</param>
        /// <param name="newNormalImage">通常画像</param>
        /// <param name="newSelectedImage">選択状態画像</param>
        /// <param name="newIsRect">矩形指定</param>
        /// <param name="newValue">値</param>
        public ImageSliderItem(Rectangle newSize, Bitmap newNormalImage, Bitmap newSelectedImage, bool newIsRect, object newValue)
        {
            // This constructor takes ready-made bitmaps and sets the fields directly, so
            // ImageParam and SelectedImageParam stay null and Text is left unset.
            Size = newSize;
            this.Image = newNormalImage;
            this.SelectedImage = newSelectedImage;
            IsRect = newIsRect;
            Value = newValue;
        }

        /// <summary>
        /// DeclToolsからのパラメータで作成
        /// </summary>
        /// <param name="paramHash">パラメータ</param>
        public ImageSliderItem(Hashtable paramHash):base(paramHash)
        {
            // The base constructor reads the rectangle, image, text and values first.
            // selectedimage must hold an ImageParam, and assigning it through the property loads
            // the second bitmap.
            SelectedImageParam = (ImageParam)paramHash["selectedimage"];
        }
    }

    /// <summary>
    /// 画像ボリュームパラメータ
    /// </summary>
    [Serializable]
    public class ImageSliderParam : ControlParam
    {
        /// <summary>
        /// イメージアイテム
        /// </summary>
        public ImageSliderItem[] ImageItems;
        /// <summary>
        /// 最大値
        /// </summary>
        public int Maximum;
        /// <summary>
        /// 最小値
        /// </summary>
        public int Minimum;
        /// <summary>
        /// 初期値
        /// </summary>
        public int InitValue;

        /// <summary>
        /// 空のコンストラクタ
        /// </summary>
        public ImageSliderParam()
        {
        }

        /// <summary>
        /// 作成
        /// </summary>
        public ImageSliderParam(string newName, int newLeft, int newTop, int newWidth, int newHeight)
            :
            base(newName, newLeft, newTop, newWidth, newHeight)
        {
        }

        /// <summary>
        /// DeclToolsからのパラメータで作成
        /// </summary>
        /// <param name="paramHash">パラメータ</param>
        public ImageSliderParam(Hashtable paramHash)
            :
            base(paramHash)
        {
            // Parsing matches ImageVolumeParam; ImageItems is not read from the hashtable and is
            // filled separately.
            Maximum = Util.ConvertInt32WithHex(Convert.ToString(paramHash["max"]).Trim());
            Minimum = Util.ConvertInt32WithHex(Convert.ToString(paramHash["min"]).Trim());
            InitValue = Util.ConvertInt32WithHex(Convert.ToString(paramHash["value"]).Trim());
        }
    }
}
