/*
 * Defines the serializable parameter objects that describe the custom controls: position, size,
 * enablement and the images each visual state draws. Each class can be built from explicit values
 * or from a Hashtable of string keys. ButtonParam and RadioButtonParam chain to the ControlParam
 * hashtable constructor and then read their own image keys. Image entries in such a hashtable are
 * cast, not converted, so an ImageParam must already be built from its own hashtable before it is
 * stored under keys like image or pushimage. Colours are written to XML through paired string
 * properties, because the Color properties themselves are ignored by XmlSerializer.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace CustomControls
{
    [Serializable]
    public class ControlParam
    {
        /// <summary>
        /// コントロール名称
        /// </summary>
        public string Name;
        /// <summary>
        /// 左位置
        /// </summary>
        public int Left;
        /// <summary>
        /// 上位置
        /// </summary>
        public int Top;
        /// <summary>
        /// 横幅
        /// </summary>
        public int Width;
        /// <summary>
        /// 縦幅
        /// </summary>
        public int Height;
        /// <summary>
        /// 有効
        /// </summary>
        public bool Enabled = true;

        /// <summary>
        /// Parameterless constructor, which XmlSerializer needs to create instances; every field
        /// keeps its default, with Enabled still true.
        /// </summary>
        public ControlParam()
        {
        }

        /// <summary>
        /// ControlParam作成
        /// </summary>
        public ControlParam(string newName, int newLeft, int newTop, int newWidth, int newHeight)
        {
            this.Name = newName;
            this.Left = newLeft;
            this.Top = newTop;
            this.Width = newWidth;
            this.Height = newHeight;
        }

        /// <summary>
        /// DeclToolsからのパラメータで作成
        /// </summary>
        /// <param name="paramHash">パラメータ</param>
        public ControlParam(Hashtable paramHash)
        {
            // A missing x, y, w or h becomes 0, since Convert.ToInt32 of null returns 0; a missing
            // id leaves Name null.
            Name = (string)paramHash["id"];
            Left = Convert.ToInt32(paramHash["x"]);
            Top = Convert.ToInt32(paramHash["y"]);
            Width = Convert.ToInt32(paramHash["w"]);
            Height = Convert.ToInt32(paramHash["h"]);

            // enabled is read before disabled, so a hashtable holding both ends up disabled. The
            // presence of disabled alone is enough, whatever its value; for example, enabled=true
            // plus disabled=false still gives Enabled == false.
            if (paramHash.ContainsKey("enabled"))
            {
                Enabled = Convert.ToBoolean(paramHash["enabled"]);
            }
            if (paramHash.ContainsKey("disabled"))
            {
                Enabled = false;
            }
        }
    }

    /// <summary>
    /// 画像貼り付けパラメータ
    /// </summary>
    [Serializable]
    public class ImageParam
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        public string FilePath;
        /// <summary>
        /// 透過フラグ
        /// </summary>
        public bool Transparent;

        /// <summary>
        /// Color.Empty means no colour was chosen. When Transparent is set, the button image
        /// setters then use the bitmap's top-left pixel instead, while the volume and slider items
        /// apply no transparency at all.
        /// </summary>
        protected Color transparentColor = Color.Empty;

        /// <summary>
        /// 透過色
        /// </summary>
        [XmlIgnore]
        public Color TransparentColor
        {
            get
            {
                return transparentColor;
            }
            set
            {
                transparentColor = value;
            }
        }

        /// <summary>
        /// シリアライズ用色テキスト
        /// </summary>
        [XmlElement("TransparentColor")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string TransparentColorText
        {
            get
            {
                // XmlSerializer skips TransparentColor, so this string is what gets written under
                // the TransparentColor element. ToHtml gives a known colour name or #RRGGBB and
                // drops alpha; for example, Color.FromArgb(255, 0, 128) becomes #FF0080.
                return ColorTranslator.ToHtml(TransparentColor);
            }
            set
            {
                // Reading goes back through FromHtml, so a colour comes back opaque even if it was
                // set with an alpha below 255.
                TransparentColor = ColorTranslator.FromHtml(value);
            }
        }

        /// <summary>
        /// There is no initialiser, so BackColor starts as the default Color value, which compares
        /// equal to Color.Empty.
        /// </summary>
        protected Color backColor;
        /// <summary>
        /// 背景色
        /// </summary>
        [XmlIgnore]
        public Color BackColor
        {
            get
            {
                return backColor;
            }
            set
            {
                backColor = value;
            }
        }
        /// <summary>
        /// シリアライズ用色テキスト
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [XmlElement("BackColor")]
        public string BackColorText
        {
            get
            {
                return ColorTranslator.ToHtml(BackColor);
            }
            set
            {
                // This uses the same text round trip as TransparentColorText, under the BackColor
                // element.
                BackColor = ColorTranslator.FromHtml(value);
            }
        }

        /// <summary>
        /// 矩形指定
        /// </summary>
        public bool IsRect = true;
        /// <summary>
        /// 使用領域
        /// </summary>
        public Rectangle UseArea = Rectangle.Empty;

        /// <summary>
        /// 空のコンストラクタ
        /// </summary>
        public ImageParam()
        {
        }

        /// <summary>
        /// 作成
        /// </summary>
        public ImageParam(string newFilePath)
        {
            // Only the path is set: Transparent stays false, both colours stay empty, IsRect stays
            // true and UseArea stays Rectangle.Empty.
            this.FilePath = newFilePath;
        }

        /// <summary>
        /// 作成
        /// </summary>
        public ImageParam(string newFilePath, Color newTransparentColor)
        {
            this.FilePath = newFilePath;
            this.TransparentColor = newTransparentColor;
        }

        /// <summary>
        /// 作成
        /// </summary>
        public ImageParam(string newFilePath, Color newTransparentColor, Color newBackColor)
        {
            this.FilePath = newFilePath;
            this.TransparentColor = newTransparentColor;
            this.BackColor = newBackColor;
        }

        /// <summary>
        /// 作成
        /// </summary>
        public ImageParam(string newFilePath, Color newTransparentColor, Color newBackColor, Rectangle newUseArea)
        {
            // Passing a transparent colour does not turn on Transparent; the image setters use the
            // colour only once that flag is also set.
            this.FilePath = newFilePath;
            this.TransparentColor = newTransparentColor;
            this.BackColor = newBackColor;
            this.UseArea = newUseArea;
        }

        /// <summary>
        /// DeclToolsからのパラメータで作成
        /// </summary>
        /// <param name="paramHash">パラメータ</param>
        public ImageParam(Hashtable paramHash)
        {
            // The area values start at 0, so absent keys count as zero in the test below.
            int useAreaLeft = 0;
            int useAreaTop = 0;
            int useAreaWidth = 0;
            int useAreaHeight = 0;

            // Every key is optional. An absent key leaves the field initialiser in place: IsRect
            // true, Transparent false, both colours empty.
            if (paramHash.ContainsKey("srcfile"))
            {
                this.FilePath = (string)paramHash["srcfile"];
            }
            if (paramHash.ContainsKey("transparent"))
            {
                this.Transparent = Convert.ToBoolean(paramHash["transparent"]);
            }
            if (paramHash.ContainsKey("transparentcolor"))
            {
                // The text is parsed with ColorTranslator.FromHtml, which accepts colour names as
                // well as #RRGGBB.
                this.TransparentColor = ColorTranslator.FromHtml((string)paramHash["transparentcolor"]);
            }
            if (paramHash.ContainsKey("backcolor"))
            {
                this.BackColor = ColorTranslator.FromHtml((String)paramHash["backcolor"]);
            }
            if (paramHash.ContainsKey("isrect"))
            {
                this.IsRect = Convert.ToBoolean(paramHash["isrect"]);
            }

            if (paramHash.ContainsKey("x"))
            {
                useAreaLeft = Convert.ToInt32(paramHash["x"]);
            }
            if (paramHash.ContainsKey("y"))
            {
                useAreaTop = Convert.ToInt32(paramHash["y"]);
            }
            if (paramHash.ContainsKey("w"))
            {
                useAreaWidth = Convert.ToInt32(paramHash["w"]);
            }
            if (paramHash.ContainsKey("h"))
            {
                useAreaHeight = Convert.ToInt32(paramHash["h"]);
            }
            // UseArea is replaced only when at least one of the four values is nonzero. Absent or
            // all-zero keys therefore keep Rectangle.Empty, while w=20 alone gives Rectangle(0, 0,
            // 20, 0).
            if (useAreaLeft != 0 || useAreaTop != 0 || useAreaWidth != 0 || useAreaHeight != 0)
            {
                this.UseArea = new Rectangle(useAreaLeft, useAreaTop, useAreaWidth, useAreaHeight);
            }
        }
    }

    /// <summary>
    /// ボタンコントロールパラメータ
    /// </summary>
    [Serializable]
    public class ButtonParam : ControlParam
    {
        /// <summary>
        /// 上状態の画像
        /// </summary>
        public ImageParam UpImage;
        /// <summary>
        /// 下状態の画像
        /// </summary>
        public ImageParam DownImage;

        /// <summary>
        /// Parameterless constructor for XmlSerializer; UpImage and DownImage stay null.
        /// </summary>
        public ButtonParam()
        {
        }
        /// <summary>
        /// ボタンコントロールパラメータ作成
        /// </summary>
        public ButtonParam(string newName, int newLeft, int newTop, int newWidth, int newHeight,
            ImageParam newUpImage, ImageParam newDownImage)
            :
            base(newName, newLeft, newTop, newWidth, newHeight)
        {
            this.UpImage = newUpImage;
            this.DownImage = newDownImage;
        }

        /// <summary>
        /// DeclToolsからのパラメータで作成
        /// </summary>
        /// <param name="paramHash">パラメータ</param>
        public ButtonParam(Hashtable paramHash)
            :
            base(paramHash)
        {
            // By this point the base constructor has already read the name, position, size and
            // enablement from the same hashtable. image and pushimage must hold ImageParam
            // instances; a missing key yields null.
            UpImage = (ImageParam)paramHash["image"];
            DownImage = (ImageParam)paramHash["pushimage"];
        }
    }

    /// <summary>
    /// ラジオボタンコントロールパラメータ
    /// </summary>
    [Serializable]
    public class RadioButtonParam : ButtonParam
    {
        /// <summary>
        /// チェック有りの上状態での画像
        /// </summary>
        public ImageParam CheckedUpImage;
        /// <summary>
        /// チェック有りの下状態での画像
        /// </summary>
        public ImageParam CheckedDownImage;
        
        /// <summary>
        /// チェック状態
        /// </summary>
        public bool Checked;
        /// <summary>
        /// 値
        /// </summary>
        public int Value;

        /// <summary>
        /// Parameterless constructor for XmlSerializer; all images stay null, Checked false and
        /// Value 0.
        /// </summary>
        public RadioButtonParam()
        {
        }

        /// <summary>
        /// RadioButtonParam作成
        /// </summary>
        public RadioButtonParam(string newName, int newLeft, int newTop, int newWidth, int newHeight,
            ImageParam newUpImage, ImageParam newDownImage, 
            ImageParam newCheckedUpImage, ImageParam newCheckedDownImage,
            int newValue, bool newChecked)
            :
            base(newName, newLeft, newTop, newWidth, newHeight, newUpImage, newDownImage)
        {
            this.CheckedUpImage = newCheckedUpImage;
            this.CheckedDownImage = newCheckedDownImage;
            this.Value = newValue;
            this.Checked = newChecked;
        }

        /// <summary>
        /// DeclToolsからのパラメータで作成
        /// </summary>
        /// <param name="paramHash">パラメータ</param>
        public RadioButtonParam(Hashtable paramHash)
            :
            base(paramHash)
        {
            // onimage and onpushimage follow the same casting rule as the button images.
            this.CheckedUpImage = (ImageParam)paramHash["onimage"];
            this.CheckedDownImage = (ImageParam)paramHash["onpushimage"];
            // Convert maps a missing key (null) to 0 for value and to false for checked, so a
            // parameter without them starts unchecked with value 0.
            this.Value = Convert.ToInt32(paramHash["value"]);
            this.Checked = Convert.ToBoolean(paramHash["checked"]);
        }
    }
}
