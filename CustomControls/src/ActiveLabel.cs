/*
 * Provides a Windows Forms label that replaces its displayed string with a queued one through an
 * animated transition, and can also scroll text that is wider than the control. FontParam and
 * ActiveLabelParam hold serializable settings, with colors stored as HTML color strings for XML,
 * and the ActiveLabel constructor copies them into control properties. A caller sets NextText and
 * calls PushOut. PushOut either swaps the strings at once or starts a worker thread that moves or
 * recolors both strings under lockObject and requests repaints through UpdateControl. On the UI
 * thread the worker then moves NextText into Text and raises PushOutComplete. OnPaint draws both
 * strings from the shared positions and colors, and Status keeps PushOut, Scroll and painting in
 * step.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel.Design.Serialization;
using System.Runtime.Remoting.Messaging;

namespace CustomControls
{
    /// <summary>
    /// パラメータ用のフォント情報
    ///  シリアル化用
    /// </summary>
    [Serializable]
    public class FontParam
    {
        // フォント名
        public string FontName;
        // フォントサイズ
        public float EmSize;
        // フォントのスタイル
        public FontStyle Styles;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FontParam()
        {
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="newFontName">フォント名</param>
        /// <param name="newEmSize">フォントサイズ</param>
        /// <param name="newStyles">スタイル</param>
        public FontParam(string newFontName, float newEmSize, FontStyle newStyles)
        {
            FontName = newFontName;
            EmSize = newEmSize;
            Styles = newStyles;
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="paramHash">パラメータHASH</param>
        public FontParam(Hashtable paramHash)
        {
            // A missing key converts from null, so the name becomes an empty string and the size
            // 0.
            FontName = Convert.ToString(paramHash["name"]);
            EmSize = Convert.ToSingle(paramHash["size"]);
            // Styles starts at zero (Regular), so each true flag is OR-ed in. A missing or false
            // "bold" or "italic" entry leaves that style off, and no other style is read from the
            // table.
            if (Convert.ToBoolean(paramHash["bold"]))
                Styles |= FontStyle.Bold;
            if (Convert.ToBoolean(paramHash["italic"]))
                Styles |= FontStyle.Italic;
        }
    }

    /// <summary>
    /// ラベル作成用のパラメータ
    /// </summary>
    [Serializable]
    public class ActiveLabelParam : ControlParam
    {
        /// <summary>
        /// フォント情報
        /// </summary>
        public FontParam Font;
        /// <summary>
        /// 文字色
        /// </summary>
        protected Color foreColor;
        /// <summary>
        /// XmlIgnore keeps the Color struct out of XML, and ForeColorText below carries the same
        /// value as an HTML color string instead.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Color ForeColor
        {
            get { return foreColor; }
            set { foreColor = value; }
        }
        [System.Xml.Serialization.XmlElement("ForeColor")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string ForeColorText
        {
            get
            {
                // ToHtml gives a known color's name or a #RRGGBB string, so alpha is not kept.
                // FromHtml turns that string back into a Color when the XML is read.
                return System.Drawing.ColorTranslator.ToHtml(ForeColor);
            }
            set
            {
                ForeColor = System.Drawing.ColorTranslator.FromHtml(value);
            }
        }
        /// <summary>
        /// 無効時の色
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElement("DisableColor")]
        protected Color disableColor;
        [System.Xml.Serialization.XmlIgnore]
        public Color DisableColor
        {
            get { return disableColor; }
            set { disableColor = value; }
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElement("DisableColor")]
        public string DisableColorText
        {
            get
            {
                return System.Drawing.ColorTranslator.ToHtml(DisableColor);
            }
            set
            {
                DisableColor = System.Drawing.ColorTranslator.FromHtml(value);
            }
        }
        /// <summary>
        /// 背景色
        /// </summary>
        protected Color backColor;
        [System.Xml.Serialization.XmlIgnore]
        public Color BackColor
        {
            get { return backColor; }
            set { backColor = value; }
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElement("BackColor")]
        public string BackColorText
        {
            get
            {
                return System.Drawing.ColorTranslator.ToHtml(BackColor);
            }
            set
            {
                BackColor = System.Drawing.ColorTranslator.FromHtml(value);
            }
        }
        /// <summary>
        /// ラベルの表示文字
        /// </summary>
        public string Text;
        /// <summary>
        /// 文字の消え方を表す列挙体
        /// Normal : すぐに消える
        /// Vertical : 垂直方向でスクロールしながら消えていく
        /// Horizontal : 水平方向でスクロールしながら消えていく
        /// Fade : フェードアウトしながら消えていく表情
        /// </summary>
        public ActiveLabel.AppearStyles AppearStyle;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ActiveLabelParam()
        {
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="newName">コントロール名</param>
        /// <param name="newLeft">左位置</param>
        /// <param name="newTop">上位置</param>
        /// <param name="newWidth">幅</param>
        /// <param name="newHeight">高さ</param>
        /// <param name="newFont">フォント</param>
        /// <param name="newForeColor">文字色</param>
        /// <param name="newBackColor">背景色</param>
        /// <param name="newText">文字列</param>
        public ActiveLabelParam(string newName, int newLeft, int newTop, int newWidth, int newHeight,
            FontParam newFont, Color newForeColor, Color newBackColor, string newText)
            : base(newName, newLeft, newTop, newWidth, newHeight)
        {
            // DisableColor receives the same newBackColor value as BackColor, so the two start out
            // equal.
            Font = newFont; ForeColor = newForeColor; DisableColor = newBackColor; BackColor = newBackColor; Text = newText;
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="paramHash">パラメータHash</param>
        public ActiveLabelParam(Hashtable paramHash)
            : base(paramHash)
        {
            // The "font" entry must already be a FontParam object, and any other type makes the
            // cast throw InvalidCastException. A missing entry gives a null Font.
            Font = (FontParam)paramHash["font"];
            // Colors arrive as HTML strings and go through the *Text setters so that
            // ColorTranslator.FromHtml parses them. A missing key converts to an empty string,
            // which FromHtml turns into Color.Empty.
            this.ForeColorText = Convert.ToString(paramHash["textcolor"]);
            this.DisableColorText = Convert.ToString(paramHash["disablecolor"]);
            this.BackColorText = Convert.ToString(paramHash["backcolor"]);
            this.Text = Convert.ToString(paramHash["text"]);
        }
    }

    /// <summary>
    /// ラベルクラス
    /// </summary>
    public class ActiveLabel : Control
    {
        /// <summary>
        /// 文字の消え方を表す列挙体
        /// Normal : すぐに消える
        /// Vertical : 垂直方向でスクロールしながら消えていく
        /// Horizontal : 水平方向でスクロールしながら消えていく
        /// Fade : フェードアウトしながら消えていく表情
        /// </summary>
        public enum AppearStyles
        {
            Normal = 0,
            Vertical = 1,
            Horizontal = 2,
            Fade = 3
        };
        /// <summary>
        /// ラベルが現在表示している状態を表す列挙体
        /// Normal : ただ文字を表示しているだけ
        /// Appear : 次に設定された文字を表示するために、消える動作をしている
        /// Scroll : スクロール動作をしている
        /// </summary>
        public enum StatusValue
        {
            Normal = 0,
            Appear = 1,
            Scroll = 2,
        }

        /// <summary>
        /// Invoke and BeginInvoke need a concrete delegate type, so the anonymous methods are cast
        /// to this parameterless one.
        /// </summary>
        private delegate void voidFuncDelegate();
        
        /// <summary>
        /// Normal means idle. PushOut sets Appear while a transition thread runs and Scroll sets
        /// Scroll. Each thread's completion code returns Status to Normal.
        /// </summary>
        public StatusValue Status;
        /// <summary>
        /// Kept as it was passed to the constructor, which copies its values into the control's own
        /// properties.
        /// </summary>
        public ActiveLabelParam Param;
        /// <summary>
        /// ラベルの文字の消え方
        /// </summary>
        public AppearStyles AppearStyle;
        /// <summary>
        /// ラベルに表示している文字列
        /// </summary>
        protected string text;
        /// <summary>
        /// ラベルの表示文字設定/取得
        /// </summary>
        public string Text
        {
            get { return text; }
            set
            {
                // A null value is ignored and the previous text stays. When NextText is null, the
                // swaps in PushOut and in the thread completions therefore leave the old string
                // showing.
                if (value == null)
                    return;
                // Embedded NUL characters are removed before the string is measured or drawn.
                text = value.Replace("\0", "");
                // Reading Handle creates the window handle if it does not exist yet.
                Graphics g = Graphics.FromHwnd(this.Handle);
                // The string is measured in pixel units so that DrawSize can be compared with
                // Width in IsWidthProtrude. The previous unit is put back before the Graphics is
                // disposed.
                GraphicsUnit old = g.PageUnit;
                g.PageUnit = GraphicsUnit.Pixel;
                DrawSize = g.MeasureString(this.Text,this.Font);
                g.PageUnit = old;
                g.Dispose();
            }
        }
        /// <summary>
        /// 実際に描画した場合に必要なサイズを取得する変数
        /// </summary>
        public SizeF DrawSize;
        /// <summary>
        /// 次に表示する文字列
        /// </summary>
        public string NextText;
        /// <summary>
        /// 文字色
        /// </summary>
        protected Color foreColor;
        /// <summary>
        /// 文字色の設定/取得
        /// </summary>
        public Color ForeColor
        {
            get { return foreColor; }
            set 
            { 
                // Both drawing colors follow the fore color, so an idle label paints its current
                // and next text in it.
                foreColor = value;
                this.textColor = value;
                this.nextTextColor = value;
            }
        }
        /// <summary>
        /// 無効化時の色
        /// </summary>
        protected Color disableColor;
        /// <summary>
        /// 無効化時の色の設定/取得
        /// </summary>
        public Color DisableColor
        {
            get { return disableColor; }
            set { disableColor = value; }
        }
        /// <summary>
        /// ラベルの動作を制御するスレッド
        /// </summary>
        private Thread actionThread = null;
        /// <summary>
        /// スレッドがラベルを消し終わった時に発生するイベント
        /// </summary>
        public event EventHandler PushOutComplete;
        /// <summary>
        /// 文字列スクロールスレッド停止フラグ
        /// </summary>
        private bool scrollStopFlag = false;
        /// <summary>
        /// ラベルの描画位置
        /// </summary>
        private Point textDraw = new Point();
        /// <summary>
        /// 文字描画色
        /// </summary>
        private Color textColor = new Color();
        /// <summary>
        /// 次の文字描画位置
        /// </summary>
        private Point nextTextDraw = new Point();
        /// <summary>
        /// 次の文字描画色
        /// </summary>
        private Color nextTextColor = new Color();
        /// <summary>
        /// スレッドを停止させる際に必要なパラメータ
        /// </summary>
        private bool actionThreadStop = true;
        /// <summary>
        /// マルチスレッドで動く時にロックを行うためのオブジェクト
        /// </summary>
        private object lockObject = new object();

        /// <summary>
        /// コンストラクター
        /// </summary>
        public ActiveLabel(ActiveLabelParam param)
        {
            // Double buffering absorbs the many Invalidate/Update repaints that the animation
            // threads request.
            this.DoubleBuffered = true;
            this.Visible = true;

            this.Param = param;
            // Position, size and enabled state come from members that ActiveLabelParam inherits
            // from ControlParam.
            Name = param.Name;
			Enabled = param.Enabled;
			Left = param.Left;
            Top = param.Top;
            Width = param.Width;
            Height = param.Height;
            this.ForeColor = param.ForeColor;
            this.BackColor = param.BackColor;
            // param.Font must be non-null. The font is rebuilt from the serialized name, size and
            // styles, and it has to exist before Text is set, because the Text setter measures
            // with this.Font.
            this.Font = new Font(param.Font.FontName, param.Font.EmSize, param.Font.Styles);
            this.AppearStyle = param.AppearStyle;
            // The Text setter reads Handle, so the window handle is created inside the
            // constructor. A null param.Text leaves text null.
            this.Text = param.Text;
            // DrawSize is measured again here in the handle's default page unit, which replaces
            // the value the Text setter just stored.
            using (Graphics g = Graphics.FromHwnd(this.Handle))
            {
                this.DrawSize = g.MeasureString(this.Text, this.Font);
            }

            // Both strings start at the top-left corner, and the animation threads offset these
            // points from there.
            this.textDraw = new Point(0, 0);
            this.nextTextDraw = new Point(0, 0);
            this.textColor = this.ForeColor;
            this.nextTextColor = this.ForeColor;
        }

        /// <summary>
        /// 文字列を外部に排出する処理 スレッドを起動してアニメーションを行いながら外部に押し出す
        /// </summary>
        public void PushOut()
        {
            // While a transition thread reference is set the call is ignored, so only one animated
            // swap runs at a time. Each thread clears the reference when it ends.
            if (actionThread != null)
                return;
            // A running scroll is told to stop and Status is reset before the transition begins.
            // Because Status is no longer Scroll, the scroll thread's finally block does not reset
            // it afterwards.
            if( Status == StatusValue.Scroll )
            {
                scrollStopFlag = true;
                Status = StatusValue.Normal;
            }
            switch (this.AppearStyle)
            {
                case AppearStyles.Normal:
                    // With no animation, the next text replaces the current one at once and
                    // PushOutComplete is raised right after the swap.
                    Text = NextText;
                    NextText = null;
                    // The next-text position and both colors return to their idle values.
                    nextTextDraw.X = 0;
                    nextTextDraw.Y = 0;
                    this.textColor = ForeColor;
                    this.nextTextColor = ForeColor;
                    if (this.PushOutComplete != null)
                        this.PushOutComplete(this, EventArgs.Empty);
                    break;
                case AppearStyles.Vertical:
                    // The next text starts one control height below, and both strings rise 2
                    // pixels per step until it reaches the top. A 30-pixel-high label takes 15
                    // steps, each followed by a 10 ms sleep.
                    Status = StatusValue.Appear;
                    nextTextDraw.X = 0;
                    nextTextDraw.Y = this.Height;
                    this.textColor = ForeColor;
                    this.nextTextColor = ForeColor;

                    // The flag must be cleared before Start, because the thread loop runs only
                    // while it is false. ActionCancel sets it again to end the loop early.
                    actionThreadStop = false;
                    actionThread = new Thread(new ThreadStart(VerticalAppearThread));
                    actionThread.Start();
                    break;
                case AppearStyles.Horizontal:
                    // The next text starts one width to the right, and both strings move left 10
                    // pixels per step. With Width 95 the next text goes 95, 85, … 5, -5, so it is
                    // clamped to 0 on the tenth step.
                    Status = StatusValue.Appear;
                    nextTextDraw.X = Width;
                    nextTextDraw.Y = 0;
                    this.textColor = ForeColor;
                    this.nextTextColor = ForeColor;

                    actionThreadStop = false;
                    actionThread = new Thread(new ThreadStart(HorizontalAppearThread));
                    actionThread.Start();
                    break;
                case AppearStyles.Fade:
                    // The next text starts in the back color, so it cannot be seen. The worker
                    // shifts the current color toward the background and the next color toward the
                    // fore color.
                    Status = StatusValue.Appear;
                    nextTextDraw.X = 0;
                    nextTextDraw.Y = 0;
                    this.textColor = ForeColor;
                    this.nextTextColor = BackColor;

                    actionThreadStop = false;
                    actionThread = new Thread(new ThreadStart(FadeAppearThread));
                    actionThread.Start();
                    break;
            }
            // Invoke needs a window handle, so the first repaint is requested only once one
            // exists. Called on the UI thread, Invoke runs the repaint synchronously.
            if (this.IsHandleCreated)
            {
                Invoke((voidFuncDelegate)delegate
                {
                    this.Invalidate();
                    this.Update();
                });
            }
        }
        /// <summary>
        /// 現在作動しているアニメーションを停止させる
        /// </summary>
        public void ActionCancel()
        {
            // スクロール動作の場合
            scrollStopFlag = true;
            // 垂直・水平・フェードアウトの場合
            actionThreadStop = true;
        }
        /// <summary>
        /// スレッドで適時文字列を上に隠していくように動かす
        /// </summary>
        private void VerticalAppearThread()
        {
            // Runs on the worker started by PushOut. It moves both positions together under
            // lockObject, so OnPaint never sees one moved without the other, and it requests the
            // repaint outside the lock.
            try
            {
                while (!actionThreadStop)
                {
                    lock (this.lockObject)
                    {
                        // The current text moves up with the next one, so the gap between them
                        // stays one control height.
                        this.textDraw.Y -= 2;
                        this.nextTextDraw.Y -= 2;
                        // Reaching the top leaves the loop by break rather than by the stop flag,
                        // and the finally block below runs in either case.
                        if (this.nextTextDraw.Y <= 0)
                        {
                            this.nextTextDraw.Y = 0;
                            break;
                        }
                    }
                    this.UpdateControl();
                    // The 10 ms pause sets the animation speed, and a cancel is noticed at the
                    // next loop test.
                    Thread.Sleep(10);
                }
            }
            catch (Exception)
            { }
            finally
            {
                // Any exception in the loop is swallowed, so this completion runs whether the loop
                // finished, was cancelled or failed.
                actionThreadStop = true;
                try
                {
                    // The swap is posted with BeginInvoke, so this worker does not wait. Without a
                    // window handle BeginInvoke throws InvalidOperationException and the swap is
                    // skipped.
                    this.BeginInvoke((voidFuncDelegate)delegate
                    {
                        Status = StatusValue.Normal;
                        Text = NextText;
                        NextText = null;
                        // The position is reset together with the text, so the new current string
                        // is drawn at the origin, where the incoming text stopped.
                        this.textDraw.X = 0;
                        this.textDraw.Y = 0;
                        this.UpdateControl();
                        if (this.PushOutComplete != null)
                            this.PushOutComplete(this, EventArgs.Empty);
                    });
                }
                catch (System.InvalidOperationException exp)
                {
                }
                // The reference is cleared once the completion has been posted. That can happen
                // before the posted swap runs, so PushOut may be accepted again from that point.
                actionThread = null;
            }
        }
        /// <summary>
        /// スレッドで適時文字列を左に隠していくように動かす
        /// </summary>
        private void HorizontalAppearThread()
        {
            // Follows the same pattern as the vertical worker, but moves along X by 10 pixels per
            // step.
            try
            {
                while (!actionThreadStop)
                {
                    lock (this.lockObject)
                    {
                        this.textDraw.X -= 10;
                        this.nextTextDraw.X -= 10;
                        if (this.nextTextDraw.X <= 0)
                        {
                            this.nextTextDraw.X = 0;
                            break;
                        }
                    }
                    this.UpdateControl();
                    Thread.Sleep(10);
                }
            }
            catch (Exception)
            { }
            finally
            {
                actionThreadStop = true;
                try
                {
                    // Unlike the vertical worker, this one uses Invoke, so it waits until the UI
                    // thread has swapped the text and raised PushOutComplete.
                    this.Invoke((voidFuncDelegate)delegate
                    {
                        Status = StatusValue.Normal;
                        Text = NextText;
                        NextText = null;
                        this.textDraw.X = 0;
                        this.textDraw.Y = 0;
                        this.UpdateControl();
                        if (this.PushOutComplete != null)
                            this.PushOutComplete(this, EventArgs.Empty);
                    });
                }
                catch (System.InvalidOperationException exp)
                {
                }
                actionThread = null;
            }
        }
        /// <summary>
        /// スレッドで適時文字色を背景色に近づけていき、フェードアウト状態を表現する
        /// </summary>
        private void FadeAppearThread()
        {
            // The starting colors are saved so that the completion can restore them after the
            // swap, and the new text is then painted in the original fore color.
            Color oldTextColor = this.textColor;
            Color oldNextTextColor = this.nextTextColor;
            try
            {
                int toTextA, toTextR, toTextG, toTextB, toNextTextA, toNextTextR, toNextTextG, toNextTextB;
                float tmpTextA, tmpTextR, tmpTextG, tmpTextB;
                int destTextA = this.textColor.A;
				int destTextR = this.textColor.R;
                int destTextG = this.textColor.G;
                int destTextB = this.textColor.B;
                toTextA = this.BackColor.A;
                toTextR = this.BackColor.R;
                toTextG = this.BackColor.G;
                toTextB = this.BackColor.B;

                // Each per-step delta is an integer difference divided by 10, and the remainder is
                // dropped. For white text (R 255) on a black background the step is -25, so R ends
                // at 5 after ten steps.
                tmpTextA = (toTextA - destTextA) / 10;
                // When the text and background alpha are equal, for example both 255, the
                // difference is 0. Alpha is then made to fall by 25 per step, from 255 to 5 over
                // ten steps.
                if (tmpTextA == 0) tmpTextA = -25;          // 25ずつ減らしていく
                tmpTextR = (toTextR - destTextR) / 10;
                tmpTextG = (toTextG - destTextG) / 10;
                tmpTextB = (toTextB - destTextB) / 10;

                // From here on the toText variables hold the next text's running color. It starts
                // at alpha 0 with the background's RGB and moves toward the current fore color.
                toNextTextA = this.textColor.A;
                toNextTextR = this.textColor.R;
                toNextTextG = this.textColor.G;
                toNextTextB = this.textColor.B;
                toTextA = 0;
                toTextR = this.BackColor.R;
                toTextG = this.BackColor.G;
                toTextB = this.BackColor.B;
                float tmpNextTextA, tmpNextTextR, tmpNextTextG, tmpNextTextB;
                tmpNextTextA = (toNextTextA - toTextA) / 10;
                // A fore-color alpha below 10 gives a zero step, which is replaced by +25. An
                // alpha of 255 steps by 25 and reaches 250.
                if (tmpNextTextA == 0) tmpNextTextA = 25;
                tmpNextTextR = (toNextTextR - toTextR) / 10;
                tmpNextTextG = (toNextTextG - toTextG) / 10;
                tmpNextTextB = (toNextTextB - toTextB) / 10;

                // The loop makes exactly ten steps and checks for a cancel before each. If any
                // channel leaves 0–255, Color.FromArgb throws ArgumentException, which the catch
                // below absorbs, and the fade ends early.
                for (int n = 0; n < 10; n++)
                {
                    if (actionThreadStop)
                        break;
                    lock (this.lockObject)
                    {
                        destTextA = (int)(destTextA + tmpTextA);
                        destTextR = (int)(destTextR + tmpTextR);
                        destTextG = (int)(destTextG + tmpTextG);
                        destTextB = (int)(destTextB + tmpTextB);
                        this.textColor = Color.FromArgb(destTextA, destTextR, destTextG, destTextB);

                        toTextA = (int)(toTextA + tmpNextTextA);
                        toTextR = (int)(toTextR + tmpNextTextR);
                        toTextG = (int)(toTextG + tmpNextTextG);
                        toTextB = (int)(toTextB + tmpNextTextB);
                        this.nextTextColor = Color.FromArgb(toTextA, toTextR, toTextG, toTextB);
                    }
                    this.UpdateControl();
                    Thread.Sleep(10);
                }
            }
            catch (Exception){}
            finally
            {
                actionThreadStop = true;
                try
                {
                    // As in the horizontal worker, the completion runs synchronously on the UI
                    // thread.
                    this.Invoke((voidFuncDelegate)delegate
                    {
                        Status = StatusValue.Normal;
                        Text = NextText;
                        NextText = null;
                        this.textColor = oldTextColor;
                        this.nextTextColor = oldNextTextColor;
                        this.UpdateControl();
                        if (this.PushOutComplete != null)
                            this.PushOutComplete(this, EventArgs.Empty);
                    });
                }
                catch (System.InvalidOperationException exp)
                {
                }
                actionThread = null;
            }
        }

        /// <summary>
        /// 現在表示している文字列の文が、横幅を超えているかどうか
        /// </summary>
        public bool IsWidthProtrude
        {
            // True only when the measured width is strictly greater. For example, DrawSize.Width
            // 180.5 against Width 120 gives true, while equal widths give false.
            get { if ( Width < DrawSize.Width ) return true; return false; }
        }
        /// <summary>
        /// 文字列をスクロールしながら描画する
        /// </summary>
        public void Scroll()
        {
            // 通常状態の時のみ動作する
            if (Status != StatusValue.Normal)
                return;
            // 文字がなしかの確認
            if (Text == null || Text.Length == 0)
                return;
            // 状態を変えておく
            Status = StatusValue.Scroll;

            // 文字列のスクロールはこの中で行う
            scrollStopFlag = false;

            // Reading Handle and Text here assumes a call on the UI thread.
            int stringPixelWidth;
            using (Graphics g = Graphics.FromHwnd(this.Handle))
            {
                stringPixelWidth = (int)g.MeasureString(Text, this.Font).Width;
            }
			// The step is the average character width divided by 10, and never less than 1 pixel.
			// A 200-pixel string of 20 characters moves 1 pixel per step, and 400 pixels over 10
			// characters moves 4. The empty-text check above keeps Length from being zero.
			int deltaX          = stringPixelWidth / (this.Text.Length * 10);
			if( deltaX <= 0 ) deltaX = 1;
            // The extra distance is about three average character widths, so the text is fully
            // gone before the pass ends. For example, 200 / 20 * 3 gives 30 pixels.
            int bufferWidth     = stringPixelWidth / this.Text.Length * 3;
            // スクロール動作スレッドを作成する
            (new Thread(new ThreadStart(delegate
            {
                // The worker captures the three computed widths. Each step it moves textDraw.X
                // under lockObject and repaints with a blocking Invoke.
                try
                {
                    while (!scrollStopFlag)
                    {
                        lock (this.lockObject)
                        {
                            textDraw.X -= deltaX;
                            // A pass ends once the text's right edge plus the buffer has crossed
                            // the left edge. With 200 + 30 pixels at 1 pixel per step, that takes
                            // 230 steps.
                            if (textDraw.X + stringPixelWidth + bufferWidth <= 0)
                            {
                                textDraw.X = 0;
                                break;
                            }
                        }
                        if (this.IsHandleCreated)
                        {
                            Invoke((voidFuncDelegate)delegate
                            {
                                this.Invalidate();
                                this.Update();
                            });
                        }
                        // The flag is checked again after the repaint, so ScrollStop or PushOut
                        // ends the loop without waiting for another sleep.
                        if (scrollStopFlag)
                            break;
                        Thread.Sleep(10);
                    }
                }
                catch (Exception){}
                finally
                {
                    // The text returns to the origin whether the pass finished, was stopped or
                    // threw.
                    textDraw.X = 0;
                    textDraw.Y = 0;
                    UpdateControl();
                    // Status is reset only while it is still Scroll, so an Appear set by PushOut
                    // is not overwritten.
                    if (Status == StatusValue.Scroll)
                        Status = StatusValue.Normal;
                }
            }))).Start();
        }
        /// <summary>
        /// 再描画要求を出す
        /// </summary>
        private void UpdateControl()
        {
            // This can be called from worker threads: BeginInvoke posts the repaint and returns at
            // once. The handle check runs again on the UI thread when the posted repaint executes.
            if (this.IsDisposed)
                return;
            this.BeginInvoke((voidFuncDelegate)delegate
            {
                if (this.IsHandleCreated)
                {
                    this.Invalidate();
                    this.Update();
                }
            });
        }
        /// <summary>
        /// ラベルのスクロール動作を止める
        /// </summary>
        public void ScrollStop()
        {
            // Only the flag is set here. The scroll thread resets the position and Status itself
            // when it next checks the flag.
            if (Status == StatusValue.Scroll)
                scrollStopFlag = true;
        }
        /// <summary>
        /// 再描画イベント
        /// </summary>
        /// <param name="e">イベント内容</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The colors are copied first, so a disabled idle label can draw with substitute
            // colors without changing the fields the animation uses.
            Color tmpTextColor = this.textColor;
            Color tmpNextTextColor = this.nextTextColor;

            // 作動中でない場合で、コントロールが有効じゃない場合
            if (Status == StatusValue.Normal && !this.Enabled)
            {
                // Disabled idle text uses half of each fore-color RGB channel at full alpha, so
                // (200, 100, 50) becomes (100, 50, 25).
                tmpTextColor = Color.FromArgb(this.ForeColor.R / 2, this.ForeColor.G / 2, this.ForeColor.B / 2);
                tmpNextTextColor = Color.FromArgb(this.ForeColor.R / 2, this.ForeColor.G / 2, this.ForeColor.B / 2);
            }
            // Painting under lockObject stops a worker thread from changing positions or colors
            // partway through a paint.
            lock (this.lockObject)
            {
                if (this.Text != null && this.Text.Length > 0)
                {
                    // Each string is centred vertically by half the height difference between text
                    // and control. A 20-high string in a 30-high label is drawn 5 pixels lower.
                    SizeF drawSize = e.Graphics.MeasureString(Text, Font);
                    using (SolidBrush brush = new SolidBrush(tmpTextColor))
                    {
                        e.Graphics.DrawString(this.Text, this.Font, brush,
                            this.textDraw.X, this.textDraw.Y + Math.Abs(drawSize.Height - Size.Height) / 2);
                    }
                }
                // During a transition NextText is the incoming string, drawn at nextTextDraw in
                // nextTextColor.
                if (this.NextText != null && this.NextText.Length > 0)
                {
                    SizeF drawSize = e.Graphics.MeasureString(NextText, Font);
                    using (SolidBrush brush = new SolidBrush(tmpNextTextColor))
                    {
                        e.Graphics.DrawString(this.NextText, this.Font, brush,
                            this.nextTextDraw.X, this.nextTextDraw.Y + Math.Abs(drawSize.Height - Size.Height) / 2);
                    }
                }
            }
        }
    }
}
