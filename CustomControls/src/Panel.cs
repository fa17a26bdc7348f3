using System.Windows.Forms;
using System.Drawing;

namespace CustomControls
{
    /// <summary>
    /// 透過式パネル
    /// </summary>
    public class TransparencyPanel : Control
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TransparencyPanel()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.UserPaint, true);
        }
        /// <summary>
        /// OnPaintBackground
        /// </summary>
        /// <param name="pevent"></param>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }
        /// <summary>
        /// OnPaint
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
        }
    }

    /// <summary>
    /// 透過式グループボックス
    /// </summary>
    public class TransparencyGroupBox : GroupBox
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TransparencyGroupBox()
        {
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        /// <summary>
        /// OnPaintBackground
        /// </summary>
        /// <param name="pevent"></param>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // These colours are reset on every background paint, so any colour a caller sets is
            // overwritten.
            this.BackColor = Color.FromArgb(0, 0, 0, 0);
            this.ForeColor = Color.FromArgb(0, 0, 0, 0);

            base.OnPaintBackground(pevent);
        }
        /// <summary>
        /// OnPaint
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
        }
    }
}
