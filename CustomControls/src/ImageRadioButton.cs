/*
 * Implements image-drawn radio buttons and a group object that clears the other members when one
 * is checked. A button's Checked setter stores the new state, calls its Group's UpdateChecked,
 * then shows the matching image and raises CheckedChanged. UpdateChecked clears the other members
 * through CheckedNoEffect, which updates their image and raises their event without going through
 * the group again. A button with no group, or alone in one, toggles on every left click; in a
 * larger group a click can only turn a button on. Each button holds four bitmaps (up and down,
 * unchecked and checked) and paints the parent's background behind the current one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace CustomControls
{
    /// <summary>
    /// 画像式ラジオグループクラス
    /// </summary>
    public class ImageRadioButtonGroup
    {
        /// <summary>
        /// コントロール配列
        /// </summary>
        protected System.Collections.ArrayList Controls;

        /// <summary>
        /// チェックコントロールのインデックス
        /// </summary>
        protected int checkedIndex = -1;
        /// <summary>
        /// チェックを行っているコントロールのインデックス
        /// </summary>
        public int CheckedIndex
        {
            get
            {
                return checkedIndex;
            }
            set
            {
                // oldIndex keeps the previous selection so it can be unchecked after checkedIndex
                // moves. Unchecking runs that button's Checked setter, whose UpdateChecked call
                // returns early for an unchecked target in a larger group. Checking the new button
                // then makes UpdateChecked clear the rest and store the index again. Any exception
                // from the lookups, such as an out-of-range value, is caught and ignored, and
                // checkedIndex keeps whatever was assigned after the steps that already ran.
                int oldIndex = checkedIndex;
                try
                {
                    checkedIndex = value;
                    if (oldIndex >= 0)
                    {
                        ((ImageRadioButton)Controls[oldIndex]).Checked = false;
                    }
                    ((ImageRadioButton)Controls[checkedIndex]).Checked = true;
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// チェックを行っているコントロール
        /// </summary>
        public ImageRadioButton CheckedButton
        {
            get
            {
                // -1 means no button is selected; it is also the starting value.
                if (checkedIndex == -1)
                {
                    return null;
                }
                return (ImageRadioButton)Controls[checkedIndex];
            }
            set
            {
                int oldIndex = checkedIndex;
                try
                {
                    // IndexOf returns -1 for a button that is not in the group. Indexing with -1
                    // then throws inside the try and is ignored, so the old button has been
                    // unchecked and checkedIndex ends at -1.
                    checkedIndex = Controls.IndexOf(value);
                    if (oldIndex >= 0)
                    {
                        ((ImageRadioButton)Controls[oldIndex]).Checked = false;
                    }
                    ((ImageRadioButton)Controls[checkedIndex]).Checked = true;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ImageRadioButtonGroup()
        {
            // The list starts empty; buttons join only through Add or the indexer.
            Controls = new System.Collections.ArrayList();
        }

        /// <summary>
        /// ラジオボタン追加
        /// </summary>
        /// <param name="target">ラジオボタン</param>
        public void Add(ImageRadioButton target)
        {
            // A button already in the list is ignored, so it is never held twice.
            if (Controls.Contains(target))
            {
                return;
            }
            Controls.Add(target);
            // Setting the back-link is what lets the button's Checked setter reach UpdateChecked.
            target.Group = this;
        }

        /// <summary>
        /// コントロール数
        /// </summary>
        public int Count
        {
            get
            {
                return Controls.Count;
            }
        }

        /// <summary>
        /// インデクサ
        /// </summary>
        public ImageRadioButton this[int index]
        {
            get
            {
                return (ImageRadioButton)Controls[index];
            }
            set
            {
                // The setter only swaps the list entry; unlike Add, it does not assign the new
                // button's Group.
                Controls[index] = value;
            }
        }

        /// <summary>
        /// indexを取得
        /// </summary>
        public int IndexOf(ImageRadioButton target)
        {
            return Controls.IndexOf(target);
        }

        /// <summary>
        /// チェック反転
        /// </summary>
        public int UpdateChecked(ImageRadioButton target)
        {
            //１つしかないってのは特殊なケース扱い
            if (Controls.Count == 1)
            {
                //連動していないから条件注意
                if (target.Checked)
                {
                    // With a single member the group only mirrors that button: index 0 when it is
                    // checked, -1 when it is not.
                    checkedIndex = 0;
                    return checkedIndex;
                }
                else
                {
                    checkedIndex = -1;
                    return -1;
                }
            }

            //trueしかないってのは特殊なケース扱い
            if (!target.Checked)
            {
                // In a larger group an unchecked target changes nothing here and checkedIndex
                // keeps its old value; only checking a button moves the selection.
                return -1;
            }

            //他のコントロールをfalseにしてIndex確定
            for (int i = 0; i < Controls.Count; i++)
            {
                if (this[i] == target)
                {
                    continue;
                }
                // CheckedNoEffect gives the cleared buttons their unchecked image and
                // CheckedChanged event without another round through UpdateChecked.
                this[i].CheckedNoEffect = false;
            }

            // Example: with three buttons and the third one being checked, the first two are
            // cleared, and 2 is stored and returned.
            checkedIndex = Controls.IndexOf(target);

            return checkedIndex;
        }

    }//ImageRadioButtonGroup

    /// <summary>
    /// 画像式ラジオボタン
    /// </summary>
    public class ImageRadioButton : Button
    {
        /// <summary>
        /// オン/オフを値に持つラジオボタンの値
        /// </summary>
        public enum StatusValue
        {
            OFF = 0,
            ON = 1,
        }

        /// <summary>
        /// 連動グループ
        /// </summary>
        public ImageRadioButtonGroup Group;

        /// <summary>
        /// This field backs both Checked and CheckedNoEffect; the parameter constructor also writes
        /// it directly.
        /// </summary>
        protected bool checkValue = false;
        /// <summary>
        /// Check値
        /// </summary>
        internal bool CheckedNoEffect
        {
            set
            {
                // A write of the same value returns early, so clearing an already unchecked button
                // raises no event.
                if (checkValue == value)
                {
                    return;
                }
                checkValue = value;
                OnCheckedChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// プロパティ
        /// </summary>
        public bool Checked
        {
            get
            {
                return checkValue;
            }
            set
            {
                // Equal values return before the group or the event is touched.
                if (checkValue == value)
                {
                    return;
                }
                checkValue = value;
                if (Group != null)
                {
                    // When this button becomes checked, the other members are cleared and the
                    // group index is updated before this button's own CheckedChanged handlers run.
                    Group.UpdateChecked(this);
                }
                OnCheckedChanged(EventArgs.Empty);
            }
        }

        protected int value;
        /// <summary>
        /// 値プロパティ
        /// </summary>
        public int Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        /// <summary>
        /// マウスクリックにより内部Checkedの自動値変更
        /// </summary>
        protected bool ToggleForMouseClick()
        {
            //特殊なケース (グループなしは単独のボタンと同じ)
            if (Group == null || Group.Count == 1)
            {
                // With no group, or alone in one, every click flips the state, like a check box.
                if (Checked)
                {
                    Checked = false;
                }
                else
                {
                    Checked = true;
                }
                return Checked;
            }

            //Checkedは変えられない
            if (!Checked)
            {
                // In a group of two or more, a click on an unchecked button checks it and a click
                // on a checked one leaves it checked; only checking another member clears it.
                Checked = true;
            }
            return Checked;
        }

        /// <summary>
        /// ラジオボタンの値が変化したらこのイベントが発生する。
        /// </summary>
        public EventHandler CheckedChanged;

        /// <summary>
        /// Buttonイメージ
        /// </summary>
        protected Bitmap mouseUpBitmap = null;
        /// <summary>
        /// Buttonイメージパラメータ
        /// </summary>
        protected ImageParam mouseUpBitmapParam = null;
        /// <summary>
        /// Buttonチェック時イメージ
        /// </summary>
        protected Bitmap mouseDownBitmap = null;
        /// <summary>
        /// Buttonチェック時イメージパラメータ
        /// </summary>
        protected ImageParam mouseDownBitmapParam = null;
        /// <summary>
        /// Buttonイメージ
        /// </summary>
        protected Bitmap mouseUpCheckBitmap = null;
        /// <summary>
        /// Buttonイメージパラメータ
        /// </summary>
        protected ImageParam mouseUpCheckBitmapParam = null;
        /// <summary>
        /// Buttonチェック時イメージ
        /// </summary>
        protected Bitmap mouseDownCheckBitmap = null;
        /// <summary>
        /// Buttonチェック時イメージパラメータ
        /// </summary>
        protected ImageParam mouseDownCheckBitmapParam = null;

        /// <summary>
        /// 空のコンストラクタ
        /// </summary>
        public ImageRadioButton()
        {
            Init();
        }

        /// <summary>
        /// ボタンパラメータからのコンストラクタ
        /// </summary>
        public ImageRadioButton(RadioButtonParam buttonParam)
        {
            Init();

            this.Name = buttonParam.Name;
            this.Enabled = buttonParam.Enabled;
            // Each of the four images must be supplied, because every setter reads
            // value.Transparent. These setters run while checkValue is still false, so
            // MouseUpBitmap sets the background and MouseUpCheckBitmap does not; the background is
            // chosen again below once the state is known.
            this.MouseUpBitmap = buttonParam.UpImage;
            this.MouseDownBitmap = buttonParam.DownImage;
            this.MouseUpCheckBitmap = buttonParam.CheckedUpImage;
            this.MouseDownCheckBitmap = buttonParam.CheckedDownImage;
            // Writing the field directly skips the group update and the CheckedChanged event
            // during construction.
            this.checkValue = buttonParam.Checked;
            if (this.Checked)
            {
                this.BackgroundImage = mouseUpCheckBitmap;
            }
            else
            {
                this.BackgroundImage = mouseUpBitmap;
            }
            this.value = buttonParam.Value;
            this.Left = buttonParam.Left;
            this.Top = buttonParam.Top;
            this.Width = buttonParam.Width;
            this.Height = buttonParam.Height;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void Init()
        {
            // Stretch layout matches OnPaint, which also scales the whole image to the client
            // area; AutoSize off keeps the size taken from the parameters.
            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.FlatStyle = FlatStyle.Flat;
            this.FlatAppearance.BorderSize = 0;
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.AutoSize = false;
        }
        /// <summary>
        /// Mouseから指が離れているときの画像
        /// </summary>
        public ImageParam MouseUpBitmap
        {
            get
            {
                return mouseUpBitmapParam;
            }
            set
            {
                mouseUpBitmapParam = value;
                mouseUpBitmap = Util.BitmapCutter(value);
                if (value.Transparent)
                {
                    // With Transparent set and no colour given, the bitmap's top-left pixel
                    // becomes the transparent colour.
                    mouseUpBitmap.MakeTransparent(value.TransparentColor == Color.Empty ? mouseUpBitmap.GetPixel(0, 0) : value.TransparentColor);
                }
                // The unchecked image is shown at once only while the button is unchecked;
                // MouseUpCheckBitmap mirrors this for the checked state.
                if (!checkValue)
                {
                    this.BackgroundImage = mouseUpBitmap;
                }
            }
        }
        /// <summary>
        /// Mouseから指が押されているときの画像
        /// </summary>
        public ImageParam MouseDownBitmap
        {
            get
            {
                return mouseDownBitmapParam;
            }
            set
            {
                mouseDownBitmapParam = value;
                mouseDownBitmap = Util.BitmapCutter(value);
                if (value.Transparent)
                {
                    mouseDownBitmap.MakeTransparent(value.TransparentColor == Color.Empty ? mouseDownBitmap.GetPixel(0, 0) : value.TransparentColor);
                }
            }
        }
        /// <summary>
        /// Mouseから指が離れているときの画像
        /// </summary>
        public ImageParam MouseUpCheckBitmap
        {
            get
            {
                return mouseUpCheckBitmapParam;
            }
            set
            {
                mouseUpCheckBitmapParam = value;
                mouseUpCheckBitmap = Util.BitmapCutter(value);
                if (value.Transparent)
                {
                    mouseUpCheckBitmap.MakeTransparent(value.TransparentColor == Color.Empty ? mouseUpCheckBitmap.GetPixel(0, 0) : value.TransparentColor);
                }
                if (checkValue)
                {
                    this.BackgroundImage = mouseUpCheckBitmap;
                }
            }
        }
        /// <summary>
        /// Mouseから指が押されているときの画像
        /// </summary>
        public ImageParam MouseDownCheckBitmap
        {
            get
            {
                return mouseDownCheckBitmapParam;
            }
            set
            {
                mouseDownCheckBitmapParam = value;
                mouseDownCheckBitmap = Util.BitmapCutter(value);
                if (value.Transparent)
                {
                    mouseDownCheckBitmap.MakeTransparent(value.TransparentColor == Color.Empty ? mouseDownCheckBitmap.GetPixel(0, 0) : value.TransparentColor);
                }
            }
        }

        /// <summary>
        /// OnMouseDown
        /// </summary>
        /// <param name="mevent"></param>
        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            base.OnMouseDown(mevent);
            if (mevent.Button == MouseButtons.Left)
            {
                // A left press shows the pressed image for the current state; other mouse buttons
                // leave the image as it is.
                if (this.Checked)
                {
                    this.BackgroundImage = mouseDownCheckBitmap;
                }
                else
                {
                    this.BackgroundImage = mouseDownBitmap;
                }
            }
        }

        /// <summary>
        /// OnMouseUp
        /// </summary>
        /// <param name="mevent"></param>
        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);
            if (mevent.Button == MouseButtons.Left)
            {
                // The state changes on release, not on press. When it does change,
                // OnCheckedChanged has already set the up image. When it does not, as for a
                // checked member of a group, this assignment is what replaces the pressed image.
                if (ToggleForMouseClick())
                {
                    this.BackgroundImage = mouseUpCheckBitmap;
                }
                else
                {
                    this.BackgroundImage = mouseUpBitmap;
                }
            }
        }

        /// <summary>
        /// Every state change, whether from Checked or from CheckedNoEffect, arrives here. The up
        /// image for the new state is shown first, then any CheckedChanged handler runs with this
        /// button as sender.
        /// </summary>
        protected virtual void OnCheckedChanged(EventArgs e)
        {
            if (this.Checked)
            {
                this.BackgroundImage = mouseUpCheckBitmap;
            }
            else
            {
                this.BackgroundImage = mouseUpBitmap;
            }

            // CheckedChanged is a public delegate field, not an event, so it is null until
            // assigned and outside code can replace it as well as call it.
            if (CheckedChanged != null)
            {
                CheckedChanged(this, e);
            }
        }

        /// <summary>
        /// OnPaint
        /// </summary>
        /// <param name="pevent"></param>
        protected override void OnPaint(PaintEventArgs pevent)
        {
            // Disabled buttons draw their image with a gamma of 0.25; enabled ones use default
            // attributes.
            ImageAttributes imageAttributes = new ImageAttributes();
            if (!Enabled)
            {
                imageAttributes.SetGamma(0.25f);
            }

            pevent.Graphics.Clear(this.BackColor);

            // The copied area is the rectangle at this control's Left and Top within the parent's
            // image. It lines up only when the parent draws that image at its own pixel size from
            // its origin.
            if (this.Parent.BackgroundImage != null)
            {
                pevent.Graphics.DrawImage(
                    this.Parent.BackgroundImage, new Rectangle(0, 0, this.Width, this.Height), new Rectangle(this.Left, this.Top, this.Width, this.Height), GraphicsUnit.Pixel);
            }

            if (this.BackgroundImage != null)
            {
                // The full bitmap is scaled to the client size, so image and button dimensions
                // need not match; with no image set, this step is skipped.
                pevent.Graphics.DrawImage(
                    this.BackgroundImage, new Rectangle(0, 0, this.Width, this.Height),
                    0, 0, this.BackgroundImage.Width, this.BackgroundImage.Height, GraphicsUnit.Pixel, imageAttributes);
            }
            imageAttributes.Dispose();
        }
    }//ImageRadioButton
}
