/*
 * Provides an image selector that responds to clicks and drags. Each index from Minimum to Maximum
 * has an item with a rectangle, a normal image and a selected image. Mouse down, drag while
 * captured and click each map the pointer to the first item whose rectangle contains it and set
 * SelectedIndex. SelectedIndex clamps the value to the range and, on change, repaints and raises
 * ChangeValue. Painting copies the matching part of the parent's background image under each item
 * and draws its normal image, then draws the selected image on top.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel.Design.Serialization;
using System.Runtime.Remoting.Messaging;

namespace CustomControls
{
	/// <summary>
	/// スライダーの提供クラス
	/// </summary>
	public class ImageSlider : Control
	{
        /// <summary>
        /// 値変更イベントの内容
        /// </summary>
        public class ChangeValueArgs : EventArgs
        {
            /// <summary>
            /// Holds the index after clamping. ChangeValue is declared as EventHandler, so handlers
            /// must cast the EventArgs to this type to read it.
            /// </summary>
            public int NewValue;
        }
        private delegate void voidFuncDelegate();
        #region Member Variable
        /// <summary>
        /// Indexed directly by slider value, so the array needs an entry for every index from
        /// minimum to maximum. Null entries are skipped when drawing.
        /// </summary>
        protected ImageSliderItem[] imageItems;
        protected int minimum;
        protected int maximum;
        protected int selectedIndex;
        #endregion

        /// <summary>
        /// 画像情報の設定/取得
        /// </summary>
		public ImageSliderItem[] ImageItems
		{
			get {return imageItems;}
			set {imageItems = value;}
		}

        /// <summary>
        /// 最小値設定/取得
        /// </summary>
        public int Minimum
        {
            get { return minimum; }
            set
            {
                // Raising the minimum pulls the selection up, but unlike the SelectedIndex setter
                // it neither raises ChangeValue nor repaints.
                minimum = value;
                if (selectedIndex < minimum)
                {
                    selectedIndex = minimum;
                }
            }
        }
        /// <summary>
        /// 最大値設定/取得
        /// </summary>
        public int Maximum
        {
            get { return maximum; }
            set
            {
                maximum = value;
                if (selectedIndex > maximum)
                {
                    selectedIndex = maximum;
                }
            }
        }
        /// <summary>
        /// 選択位置設定/取得
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                // Out-of-range values are clamped rather than rejected. With a range of 0–4,
                // setting 7 selects 4, and a result equal to the current selection raises no
                // event.
                if (value < minimum)
                    value = minimum;
                if (value > maximum)
                    value = maximum;
                if (selectedIndex == value)
                    return;
                selectedIndex = value;
                OnChangeValue(EventArgs.Empty);
            }
        }

        /// <summary>
        /// コンストラクター
        /// </summary>
        public ImageSlider(ImageSliderParam param)
		{
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            // 各種設定
            Name = param.Name;
            Enabled = param.Enabled;
            Left = param.Left;
            Top = param.Top;
            Width = param.Width;
            Height = param.Height;
            // The fields are assigned before SelectedIndex, so the initial value is clamped to the
            // configured range. selectedIndex starts at 0, so an InitValue of 0 raises no
            // ChangeValue.
            maximum = param.Maximum;
            minimum = param.Minimum;
            SelectedIndex = param.InitValue;
            ImageItems = param.ImageItems;

            this.DoubleBuffered = true;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.Visible = true;
		}

        #region Event Handle
        /// <summary>
        /// マウスクリック操作応答
        /// </summary>
        /// <param name="e">イベント</param>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            // A click that hits no item keeps the current selection.
            int index = this.GetIndexFromMousePosition(e.X, e.Y);
            if (index != -1)
            {
                this.SelectedIndex = index;
            }
        }
        /// <summary>
        /// マウス位置からスライダーのインデックスに変換する処理
        /// </summary>
        /// <param name="x">x座標</param>
        /// <param name="y">y座標</param>
        /// <returns>その位置のインデックス.どこにも該当しない場合は-1</returns>
        private int GetIndexFromMousePosition(int x, int y)
        {
            // The scan runs in index order and returns the first item whose rectangle contains the
            // point, so overlapping items resolve to the lower index.
            int ret = -1;
            for (int idx = minimum; idx <= maximum; idx++)
            {
                if (imageItems[idx] == null)
                {
                    if (new Rectangle(this.Location, this.Size).Contains(x, y))
                        ret = 0;
                    continue;
                }
                ImageSliderItem item = imageItems[idx];
                if (item.Size.Contains(x, y))
                {
                    ret = idx;
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// マウスダウンイベント 当たり判定有り
        /// </summary>
        /// <param name="e">イベント内容</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Capture keeps move events arriving while the button is held, so OnMouseMove can go
            // on updating the selection until mouse up.
            this.Capture = true;

            int index = this.GetIndexFromMousePosition(e.X, e.Y);
            if (index != -1)
            {
                this.SelectedIndex = index;
            }
        }
        /// <summary>
        /// マウスアップイベント 当たり判定なし
        /// </summary>
        /// <param name="e">イベント内容</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            this.Capture = false;
        }
        /// <summary>
        /// マウス移動イベント
        /// </summary>
        /// <param name="e">イベント内容</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // The selection follows the pointer only while captured, so dragging across items
            // selects each one in turn.
            if (this.Capture)
            {
                int index = this.GetIndexFromMousePosition(e.X, e.Y);
                if (index != -1)
                {
                    this.SelectedIndex = index;
                }
            }
        }
        /// <summary>
        /// 選択位置に変更があった場合に発生するイベント
        /// </summary>
        public event EventHandler ChangeValue;
        protected virtual void OnChangeValue(EventArgs e)
        {
            // The repaint runs through a blocking Invoke before the handlers, so they see the
            // control already showing the new selection. Before the handle exists only the event
            // is raised.
            if (this.IsHandleCreated)
            {
                Invoke((voidFuncDelegate)delegate
                {
                    this.Invalidate();
                    this.Update();
                });
            }
            if (this.ChangeValue != null)
            {
                ChangeValueArgs ecv = new ChangeValueArgs();
                ecv.NewValue = this.SelectedIndex;
                ChangeValue(this, ecv);
            }
        }
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // Both colors are set to fully transparent black on each background paint, so the base
            // painting shows the parent through the control.
            BackColor = Color.FromArgb(0, 0, 0, 0);
            ForeColor = Color.FromArgb(0, 0, 0, 0);
            base.OnPaintBackground(pevent);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            if (imageItems == null)
                return;

            for (int n = minimum; n <= maximum; n++)
            {
                if (imageItems[n] != null)
                {
                    // The area under the item is copied from the parent's background image, offset
                    // by this control's Left and Top, so partly transparent item images blend with
                    // it. Parent and its BackgroundImage must be set.
                    e.Graphics.DrawImage(this.Parent.BackgroundImage, imageItems[n].Size, new Rectangle(this.Left + imageItems[n].Size.X, this.Top + imageItems[n].Size.Y, imageItems[n].Size.Width, imageItems[n].Size.Height), GraphicsUnit.Pixel);
                    e.Graphics.DrawImage(imageItems[n].Image, imageItems[n].Size);
                 }
             }
             // The selected image is drawn last so it sits on top of the normal image; an index
             // outside the array or on an empty slot draws nothing.
             if (selectedIndex < 0 || selectedIndex >= imageItems.Length || imageItems[selectedIndex] == null)
                 return;
             e.Graphics.DrawImage(imageItems[selectedIndex].SelectedImage, imageItems[selectedIndex].Size);
        }
        #endregion
    }
}
