/*
 * Implements a value selector drawn as a row of images, together with its item and parameter
 * types. Each ImageVolumeItem pairs a rectangle in the control's client coordinates with a bitmap
 * and a value. ImageVolume indexes its item array directly by the current volume, so slot i
 * belongs to value i, and the array must reach at least Maximum. Press, drag while captured and
 * click all map the pointer to the first matching item and set Volume. Volume clamps to the range
 * and, on a change, repaints and raises ChangeValue. Painting draws every item from Minimum up to
 * the current volume, so the row fills like a level meter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Xml.Serialization;
using System.Collections;

namespace CustomControls
{
    /// <summary>
    /// 画像ボリュームアイテム
    /// </summary>
    [Serializable]
    public class ImageVolumeItem
    {
        /// <summary>
        /// サイズ
        /// </summary>
        public Rectangle Size;

        /// <summary>
        /// 画像
        /// </summary>
        [XmlIgnore]
        public Bitmap Image = null;

        /// <summary>
        /// パラメータ
        /// </summary>
        protected ImageParam imageParam = null;
        /// <summary>
        /// 画像情報
        /// </summary>
        public ImageParam ImageParam
        {
            get
            {
                return imageParam;
            }
            set
            {
                imageParam = value;
                // The bitmap is rebuilt on every assignment, so Image always follows the parameter
                // set last. Transparency is applied only when a colour is given; unlike the
                // buttons, there is no fallback to the top-left pixel.
                Image = Util.BitmapCutter(imageParam);
                if (value.Transparent && imageParam.TransparentColor != Color.Empty)
                {
                    this.Image.MakeTransparent(imageParam.TransparentColor);
                }
            }
        }

        /// <summary>
        /// 矩形指定
        /// </summary>
        public bool IsRect;

        /// <summary>
        /// 値
        /// </summary>
        public object Value;
        /// <summary>
        /// 表示テキスト
        /// </summary>
        public string Text;
        /// <summary>
        /// 追加情報
        /// </summary>
        public object[] ValueAry;

        /// <summary>
        /// 空のコンストラクタ
        /// </summary>
        public ImageVolumeItem()
        {
        }

        /// <summary>
        /// 作成
        /// </summary>
        /// <param name="newSize">サイズ</param>
        /// <param name="newImage">画像</param>
        /// <param name="newIsRect">矩形指定</param>
        /// <param name="newText">表示テキスト</param>
        /// <param name="newValue">値</param>
        public ImageVolumeItem(Rectangle newSize, ImageParam newImage, bool newIsRect, string newText, object newValue)
        {
            Size = newSize;
            // This goes through the property, so the bitmap is loaded during construction.
            ImageParam = newImage;
            IsRect = newIsRect;
            Text = newText;
            Value = newValue;
        }

        /// <summary>
        /// DeclToolsからのパラメータで作成
        /// </summary>
        /// <param name="paramHash">パラメータ</param>
        public ImageVolumeItem(Hashtable paramHash)
        {
            // A missing x, y, w or h becomes 0. The rectangle serves both as the drawing target
            // and as the hit area, in the control's own coordinates.
            int left = Convert.ToInt32(paramHash["x"]);
            int top = Convert.ToInt32(paramHash["y"]);
            int width = Convert.ToInt32(paramHash["w"]);
            int height = Convert.ToInt32(paramHash["h"]);
            Size = new Rectangle(left, top, width, height);

            // image must hold an ImageParam that is already built; assigning it runs the property
            // setter and loads the bitmap.
            ImageParam = (ImageParam)paramHash["image"];
            IsRect = Convert.ToBoolean(paramHash["isrect"]);
            Text = Convert.ToString(paramHash["text"]);
            string sValue = Convert.ToString(paramHash["value"]).Trim();
            // The main value is parsed by Util.ConvertInt32WithHex and stored boxed, while value1
            // to value9 are kept as trimmed strings.
            Value = Util.ConvertInt32WithHex(sValue);
            List<object> valueAry = new List<object>();
            // Only keys that are present are collected, in numeric order, with gaps closed up:
            // value1 and value3 alone give a two-element array. With none of them, ValueAry stays
            // null.
            for (int i = 1; i <= 9; i++)
            {
                string key = "value" + i;
                if (paramHash.ContainsKey(key))
                {
                    sValue = Convert.ToString(paramHash[key]).Trim();
                    valueAry.Add(sValue);
                }
            }
            if (valueAry.Count > 0)
            {
                ValueAry = valueAry.ToArray();
            }
        }
    }

    /// <summary>
    /// 画像ボリュームパラメータ
    /// </summary>
    [Serializable]
    public class ImageVolumeParam : ControlParam
    {
        /// <summary>
        /// イメージアイテム
        /// </summary>
        public ImageVolumeItem[] ImageItems;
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
        public ImageVolumeParam()
        {
        }

        /// <summary>
        /// 作成
        /// </summary>
        public ImageVolumeParam(string newName, int newLeft, int newTop, int newWidth, int newHeight)
            :
            base(newName, newLeft, newTop, newWidth, newHeight)
        {
        }

        /// <summary>
        /// DeclToolsからのパラメータで作成
        /// </summary>
        /// <param name="paramHash">パラメータ</param>
        public ImageVolumeParam(Hashtable paramHash)
            :
            base(paramHash)
        {
            // The base constructor has already read the name, position, size and enablement.
            // ImageItems is not read from the hashtable and must be assigned separately.
            Maximum = Util.ConvertInt32WithHex(Convert.ToString(paramHash["max"]).Trim());
            Minimum = Util.ConvertInt32WithHex(Convert.ToString(paramHash["min"]).Trim());
            InitValue = Util.ConvertInt32WithHex(Convert.ToString(paramHash["value"]).Trim());
        }
    }

    /// <summary>
    /// 画像ボリューム
    /// </summary>
    public class ImageVolume : Control
    {
        /// <summary>
        /// 内部最小値
        /// </summary>
        protected int minimum;
        /// <summary>
        /// 内部最大値
        /// </summary>
        protected int maximum;
        /// <summary>
        /// 内部Volume値
        /// </summary>
        protected int volume;
        /// <summary>
        /// 内部ImageItems
        /// </summary>
        protected ImageVolumeItem[] imageItems;

        /// <summary>
        /// プロパティ
        /// </summary>
        public int Minimum
        {
            get
            {
                return minimum;
            }
            set
            {
                // Raising Minimum pulls the volume up silently, with no ChangeValue and no
                // repaint.
                minimum = value;
                if (volume < minimum)
                {
                    volume = minimum;
                }
            }
        }
        /// <summary>
        /// プロパティ
        /// </summary>
        public int Maximum
        {
            get
            {
                return maximum;
            }
            set
            {
                // Lowering Maximum clamps silently as well; for example, volume 7 with Maximum set
                // to 5 leaves volume 5 and raises no event.
                maximum = value;
                if (volume > maximum)
                {
                    volume = maximum;
                }
            }
        }
        /// <summary>
        /// プロパティ
        /// </summary>
        public int Volume
        {
            get
            {
                return volume;
            }
            set
            {
                // Out-of-range values are clamped, not rejected: with minimum 0 and maximum 10,
                // setting 15 stores 10. Only a real change reaches OnChangeValue, so repeated hits
                // on one item raise the event once.
                if (value < minimum)
                {
                    value = minimum;
                }
                if (value > maximum)
                {
                    value = maximum;
                }
                if (volume == value)
                {
                    return;
                }
                volume = value;
                OnChangeValue(EventArgs.Empty);
            }
        }

        /// <summary>
        /// プロパティ
        /// </summary>
        public ImageVolumeItem[] ImageItems
        {
            get
            {
                return imageItems;
            }
            set
            {
                imageItems = value;
            }
        }

        /// <summary>
        /// 選択している値を返す
        /// </summary>
        public object SelectedValue
        {
            get
            {
                // The array is indexed by the volume itself, not by volume minus Minimum; with
                // Minimum 2, slot 2 holds the item for value 2.
                if (imageItems == null || imageItems[volume] == null)
                {
                    return null;
                }
                return imageItems[volume].Value;
            }
        }
        /// <summary>
        /// 選択している表示テキストを返す
        /// </summary>
        public string SelectedText
        {
            get
            {
                if (imageItems == null || imageItems[volume] == null)
                {
                    return null;
                }
                return imageItems[volume].Text;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ImageVolume(ImageVolumeParam param)
        {
            this.Name = param.Name;
            this.Enabled = param.Enabled;
            this.Left = param.Left;
            this.Top = param.Top;
            this.Width = param.Width;
            this.Height = param.Height;
            // The bounds go into the fields directly, so they are in place before Volume clamps
            // InitValue. Volume is set before ImageItems and before the handle exists, so
            // OnChangeValue skips the repaint, and no handler can be attached yet.
            this.maximum = param.Maximum;
            this.minimum = param.Minimum;
            this.Volume = param.InitValue;
            this.ImageItems = param.ImageItems;

            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.Visible = true;
        }

        /// <summary>
        /// OnMouseClick
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            // A click that hits no item returns -1 and leaves the volume unchanged.
            int currentVolume = GetVolumeFromMousePosition(e.X, e.Y);
            if (currentVolume != -1)
            {
                Volume = currentVolume;
            }
        }

        private int GetVolumeFromMousePosition(int x, int y)
        {
            int currentVolume = -1;
            // Items are scanned from minimum upward and the first hit wins, so overlapping
            // rectangles resolve to the lower value. For example, items for 1 to 3 at x 0-9, 10-19
            // and 20-29 map a click at x 15 to 2. An empty slot does not end the scan: if the
            // rectangle built from the control's Location and Size contains the point, 0 is
            // recorded, and a later hit replaces it.
            for (int i = minimum; i <= maximum; i++)
            {
                if (imageItems[i] == null)
                {
                    Rectangle rect1 = new Rectangle(Location, Size);
                    if (rect1.Contains(x, y))
                    {
                        currentVolume = 0;
                    }
                    continue;
                }
                ImageVolumeItem item = imageItems[i];
                if (item.Size.Contains(x, y))
                {
                    currentVolume = i;
                    break;
                }
            }
            return currentVolume;
        }

        /// <summary>
        /// OnMouseDown
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Capture keeps move events arriving while the button is held, even outside the
            // control, so OnMouseMove can follow a drag.
            this.Capture = true;

            int currentVolume = GetVolumeFromMousePosition(e.X, e.Y);
            if (currentVolume != -1)
            {
                Volume = currentVolume;
            }
        }

        /// <summary>
        /// OnMouseUp
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Releasing capture ends the drag; OnMouseClick can still follow and set the value at
            // the release point.
            this.Capture = false;
        }

        /// <summary>
        /// OnMouseMove
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (Capture)
            {
                int currentVolume = GetVolumeFromMousePosition(e.X, e.Y);
                if (currentVolume != -1)
                {
                    Volume = currentVolume;
                }
            }
        }

        /// <summary>
        /// 値変更
        /// </summary>
        public event EventHandler ChangeValue;

        /// <summary>
        /// 値変更呼び出し
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnChangeValue(EventArgs e)
        {
            // Invoke needs a window handle, hence the check. It runs the repaint on the control's
            // thread and waits for it, and Update paints the invalidated area before returning, so
            // the new level shows before the handlers run.
            if (this.IsHandleCreated)
            {
                this.Invoke(new voidFuncDelegate(delegate()
                {
                    this.Invalidate();
                    this.Update();
                }));
            }
            if (ChangeValue != null)
            {
                // Handlers receive ChangeValueArgs through their EventArgs parameter and must cast
                // it to read NewValue.
                ChangeValueArgs cva = new ChangeValueArgs();
                cva.NewValue = this.Volume;
                ChangeValue(this, cva);
            }
        }

        /// <summary>
        /// OnPaintBackground
        /// </summary>
        /// <param name="pevent"></param>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // Transparent back and fore colours let the base pass paint what lies behind the
            // control, which works because SupportsTransparentBackColor is set in the constructor.
            this.BackColor = Color.FromArgb(0, 0, 0, 0);
            this.ForeColor = Color.FromArgb(0, 0, 0, 0);

            base.OnPaintBackground(pevent);

            if (imageItems == null)
            {
                return;
            }
            // Items are drawn from minimum through volume, each one on top of the last: volume 2
            // with minimum 0 draws the items for 0, 1 and 2 in that order. Null slots are skipped.
            for (int i = minimum; i <= volume; i++)
            {
                if (imageItems[i] == null)
                {
                    continue;
                }
                pevent.Graphics.DrawImage(imageItems[i].Image, imageItems[i].Size);
            }
        }

        /// <summary>
        /// 値変更
        /// </summary>
        public class ChangeValueArgs : EventArgs
        {
            /// <summary>
            /// 新しい値
            /// </summary>
            public int NewValue;
        }

        /// <summary>
        /// This parameterless delegate type lets the anonymous repaint method be passed to Invoke.
        /// </summary>
        private delegate void voidFuncDelegate();
    }
}
