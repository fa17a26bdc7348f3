using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace CustomControls
{
    /// <summary>
    /// 画像式プッシュボタン
    /// </summary>
    public class ImageButton : Button
    {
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
        /// 初期化
        /// </summary>
        private void Init()
        {
            // Drawing is double buffered to stop flicker when the background image is swapped on
            // press and release.
            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.FlatStyle = FlatStyle.Flat;
            this.FlatAppearance.BorderSize = 0;
            this.BackgroundImageLayout = ImageLayout.Stretch;

            // A fully transparent back colour needs SupportsTransparentBackColor, which must
            // therefore be set first.
            this.BackColor = Color.FromArgb(0, 0, 0, 0);
            this.Visible = true;
        }

        /// <summary>
        /// 空のコンストラクタ
        /// </summary>
        public ImageButton()
        {
            Init();
        }

        /// <summary>
        /// ボタンパラメータからのコンストラクタ
        /// </summary>
        public ImageButton(ButtonParam buttonParam)
        {
            Init();

            this.Name = buttonParam.Name;
            this.Enabled = buttonParam.Enabled;
            // UpImage and DownImage must not be null, because the setters read value.Transparent.
            this.MouseUpBitmap = buttonParam.UpImage;
            this.MouseDownBitmap = buttonParam.DownImage;
            this.Left = buttonParam.Left;
            this.Top = buttonParam.Top;
            this.Width = buttonParam.Width;
            this.Height = buttonParam.Height;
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
                // The cut bitmap is a new object built from the parameters; any earlier bitmap is
                // simply replaced.
                mouseUpBitmap = Util.BitmapCutter(value);
                if (value.Transparent)
                {
                    // With no transparent colour given, the pixel at (0, 0) becomes the key
                    // colour.
                    mouseUpBitmap.MakeTransparent(value.TransparentColor == Color.Empty ? mouseUpBitmap.GetPixel(0, 0) : value.TransparentColor);
                }
                // Only the released image is shown at once; the pressed image is applied in
                // OnMouseDown.
                this.BackgroundImage = mouseUpBitmap;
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
        /// OnMouseDown
        /// </summary>
        /// <param name="mevent"></param>
        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            base.OnMouseDown(mevent);
            if (mevent.Button == MouseButtons.Left)
            {
                this.BackgroundImage = mouseDownBitmap;
            }
        }

        /// <summary>
        /// OnMouseUp
        /// </summary>
        /// <param name="mevent"></param>
        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);
            // Any mouse button restores the released image, although only the left button sets the
            // pressed one.
            this.BackgroundImage = mouseUpBitmap;
        }

        /// <summary>
        /// OnPaint
        /// </summary>
        /// <param name="pevent"></param>
        protected override void OnPaint(PaintEventArgs pevent)
        {
            ImageAttributes imageAttributes = new ImageAttributes();
            if (!Enabled)
            {
                // A gamma of 0.25 renders the image differently whenever the control is disabled.
                imageAttributes.SetGamma(0.25f);
            }

            Graphics g = pevent.Graphics;
            g.Clear(this.BackColor);
            // This copies the part of the parent's background that lies under the control, so it
            // appears see-through; a parent without a BackgroundImage leaves the back colour.
            if (this.Parent.BackgroundImage != null)
            {
                g.DrawImage(this.Parent.BackgroundImage, 
                    new Rectangle(0, 0, this.Width, this.Height), 
                    new Rectangle(this.Left, this.Top, this.Width, this.Height), GraphicsUnit.Pixel);
            }

            // The whole bitmap is stretched into the client area, so the image size and the
            // control size may differ. A button whose images are not set yet draws none.
            if (this.BackgroundImage != null)
            {
                g.DrawImage(this.BackgroundImage, 
                    new Rectangle(0, 0, this.Width, this.Height), 
                    0, 0, this.BackgroundImage.Width, this.BackgroundImage.Height, GraphicsUnit.Pixel, imageAttributes);
            }
            imageAttributes.Dispose();
        }
    }
}
