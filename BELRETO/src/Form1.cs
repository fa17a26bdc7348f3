/*
 * Runs a borderless, skinned player window that drives a USB-attached audio device. The
 * constructor reads the settings, opens the device through an OdenCommunicationBase and hands it
 * to an OdenControler, loads any saved resume data, builds the skin's controls from the theme XML,
 * wires the handlers and starts a worker thread. Most user actions become OdenCommand entries
 * added to the controller's CommandQue, and direct device calls are bracketed by
 * OdenControler.Lock and Unlock. The worker marshals UpdateScreen onto the UI thread about every
 * 100 ms to redraw labels from the shared OdenStatusInfo and to take resume snapshots from time to
 * time. Closing the form writes the resume data to a file and ends the worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using USBComn;
using System.Collections;
using CustomControls;
using Commons;
using Timer = System.Windows.Forms.Timer;

namespace BELRETO
{
    public class Form1 : Form
    {
        /// <summary>
        /// Chosen once in InitUsbComn from a device memory byte. MODE3 disables the folder and
        /// ten-step buttons and skips the SEL_ID3 setup; MODE2 allows both.
        /// </summary>
        private enum OdenMode
        {
            MODE2 = 0,
            MODE3 = 1,
        }

        //Observation Thread Delegate
        private delegate void VoidFuncDelegate();

        /// <summary>
        /// Owns the five label timers and the popup menu, so Dispose releases them. The constructor
        /// creates it when InitializeComponent leaves it null.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// True while resume is switched on. InitResumeModeGroup sets it from whether a resume file
        /// was loaded. While it is false, SaveResumeToMemory does nothing, Play starts from the
        /// beginning and FormClosing writes no file.
        /// </summary>
        Boolean resumeMode = true;

        /// <summary>
        /// Bit of the first status byte tested in InitUsbComn. cmdSelId3(true) is sent only when
        /// this bit is clear and the device is not in MODE3.
        /// </summary>
        const byte STS1_SEL_ID3 = 0x20;

        /// <summary>
        /// Created with the form rather than in InitUsbComn, so ResumeLoad can run even when
        /// opening the device throws.
        /// </summary>
        OdenControler odenCtrl = new OdenControler();

        /// <summary>
        /// Resume data file. The constructor reads it and Form1_FormClosing writes it.
        /// </summary>
        const string RES_FILE = "res.bin";

        /// <summary>
        /// Stays null when InitUsbComn throws. Several handlers, InitVersion and UpdateScreen check
        /// for null before touching the device. The shutdown thread in ExitApplication closes it
        /// and sets it back to null.
        /// </summary>
        OdenCommunicationBase odenCom;
        /// <summary>
        /// The controller's Status object, taken after odenCtrl.Init. UpdateScreen, ModeIconDraw
        /// and the play and FF/FB handlers read it. It stays null when the device could not be
        /// opened, and InitScreen and InitVolume check for that.
        /// </summary>
        OdenStatusInfo odenStatusInfo;
        OdenMode odenMode;
        /// <summary>
        /// resumeInfo is what Play sends with setResumeInfo and what FormClosing saves.
        /// lastResumeInfo is the newest snapshot. SaveResumeToMemory shifts the newest into
        /// resumeInfo before it reads a new one, so after a save resumeInfo holds the previous
        /// snapshot, not the one just read.
        /// </summary>
        byte[] resumeInfo;
        byte[] lastResumeInfo;
        /// <summary>
        /// Parsed control parameters built by ThemeLoad. Every Init method that creates skinned
        /// controls reads from it, so ThemeLoad must run before them.
        /// </summary>
        ThemeData themeData;

        /// <summary>
        /// Set by Form1_FormClosing on the UI thread and polled by MainThreadProc. It is volatile
        /// so the worker sees the write without a lock.
        /// </summary>
        volatile bool mainThreadExitFlag = false;

        Thread mainThread;

        //popupmenu
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem mnuGoToWeb;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem mnuAppExit;

        /// <summary>
        /// Each group keeps one checked ImageRadioButton. The handlers read CheckedButton.Value
        /// from these groups to build device commands.
        /// </summary>
        ImageRadioButtonGroup grpEqualizer = new ImageRadioButtonGroup();
        ImageRadioButtonGroup grpBassBoost = new ImageRadioButtonGroup();
        ImageRadioButtonGroup grpResumeMode = new ImageRadioButtonGroup();
        ImageRadioButtonGroup grpPlayMode = new ImageRadioButtonGroup();

        /// <summary>
        /// Maps an ActiveLabel name to its Timer. InitActiveLabel fills it only for the five
        /// scrolling labels, so PlayInfoTextPushOutProc and actLabel_PushOutComplete must only be
        /// used with those labels. A missing name returns null and the Timer cast then throws on
        /// use.
        /// </summary>
        Hashtable timerTable = new Hashtable();
        /// <summary>
        /// Status icon bitmaps keyed by the childimage ids of the pictMode theme node. ModeIconDraw
        /// reads MODE_PLAY, MODE_PAUSE, MODE_STOP, MODE_FF, MODE_FB and MODE_DEVICE_CHANGE, and a
        /// key missing from the theme throws KeyNotFoundException.
        /// </summary>
        Dictionary<string, Image> ModeIconTable = new Dictionary<string, Image>();

        //Configインスタンスから取ってくる設定値
        static Hashtable ImageHash;
        /// <summary>
        /// Filled by ThemeLoad together with ImageHash. InitModeIcon and Form1_Load read ImageHash
        /// afterwards, so ThemeLoad must run before both.
        /// </summary>
        static Hashtable FontHash;
        /// <summary>
        /// Delay in milliseconds before a held FF, FB or volume button counts as a long press. A
        /// setting of 0 falls back to 1000.
        /// </summary>
        static int LongPushDetectMs;

        /// <summary>
        /// Client point where a left-button drag began. Form1_MouseMove moves the window by the
        /// offset from this point.
        /// </summary>
        Point dragPoint;
        Point dragVector;

        /// <summary>
        /// Single-shot long-press detector shared by FF, FB and both volume button pairs. Only one
        /// can exist at a time, so a second press while it runs neither restarts it nor changes its
        /// handler.
        /// </summary>
        Timer longTimePushingWatcherTimer;
        /// <summary>
        /// Repeating timer that keeps stepping a volume while its button is held. The tick procs
        /// start it after the long-press delay, and mouse-up stops it.
        /// </summary>
        Timer volumeLongTimePushingTimer;

        /// <summary>
        /// Reentrancy guard for UpdateScreen. It is static, so every Form1 instance shares it.
        /// </summary>
        static bool updating = false;

        /// <summary>
        /// The order of these steps matters. Config.Init must come before the title and ThemeLoad.
        /// InitUsbComn sets odenStatusInfo, which InitVolume and InitScreen read. InitStatusPanel
        /// must create the labels before InitActiveLabel, InitVersion and InitVolume look them up
        /// by name. SetEventHandler runs after InitScreen, so the initial radio selections do not
        /// queue commands.
        /// </summary>
        public Form1()
        {
            //フォーム初期化エリア////////////////////////////////////////
            InitializeComponent();
            // InitializeComponent here never assigns components, so the container for the timers
            // and the popup menu is created here.
            if (components == null) {
                components = new System.ComponentModel.Container();
            }

            //コンフィグ初期化
            Config.Init("setting.xml");

            //フォームタイトルをセッティングから取ってくる
            this.Text = Config.Theme.GetValue("/themeSetting/title");

            // A failed open is shown in a message box and leaves odenCom null. The window still
            // opens; UpdateScreen then returns at once and InitScreen keeps the default
            // selections.
            try {
                InitUsbComn();
            } catch (Exception e) {
                MessageBox.Show(e.ToString(), Text);
                odenCom = null;
            }

            // A loaded file goes into both fields, so after the first SaveResumeToMemory
            // resumeInfo still holds the loaded data.
            byte[] readData = odenCtrl.ResumeLoad(RES_FILE);
            if (readData != null) {
                this.resumeInfo = readData;
                this.lastResumeInfo = readData;
            }

            //ポップアップメニューの初期化
            InitPopupMenu();

            //他コントロールにキャプチャを持たれないようにしておく
            this.Capture = false;

            //テーマ用意
            ThemeLoad();

            //操作コントロール初期化
            InitStatusPanel();
            InitActiveLabel();
            InitVersion();
            InitStateKey();
            InitEqualizerGroup();
            InitBassBoostGroup();
            InitPlayModeGroup();
            InitResumeModeGroup();
            InitVolume();
            InitTrickPlaySlider();
            InitModeIcon();

            InitScreen();

            SetEventHandler();

            // Started last, after every control exists, because UpdateScreen looks the labels up
            // by name.
            mainThread = new Thread(new ThreadStart(MainThreadProc));
            mainThread.Start();
        }

        /// <summary>
        /// Builds the two-item popup that btnBranoria_Click shows. The strip is created with
        /// components as its container, so Dispose releases it.
        /// </summary>
        private void InitPopupMenu()
        {
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuGoToWeb = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuAppExit = new System.Windows.Forms.ToolStripMenuItem();

            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuGoToWeb,
            this.toolStripMenuItem1,
            this.mnuAppExit});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(188, 76);
            // 
            // mnu_GoToWeb
            // 
            this.mnuGoToWeb.Name = "mnuGoToWeb";
            this.mnuGoToWeb.Size = new System.Drawing.Size(187, 22);
            this.mnuGoToWeb.Text = "サンプル電子株式会社のページ";
            this.mnuGoToWeb.Click += new System.EventHandler(this.mnuGoToWeb_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(184, 6);
            // 
            // mnuExit
            // 
            this.mnuAppExit.Name = "mnuAppExit";
            this.mnuAppExit.Size = new System.Drawing.Size(187, 22);
            this.mnuAppExit.Text = "終了";
            this.mnuAppExit.Click += new System.EventHandler(this.mnuAppExit_Click);
        }

        /// <summary>
        /// イベントハンドラのセットを行う
        /// </summary>
        private void SetEventHandler() {
            //button
            this.GetControl("btnBranoria").MouseClick += new MouseEventHandler(this.btnBranoria_Click);
            this.GetControl("btnExit").MouseClick += new MouseEventHandler(this.btnExit_Click);
            // Transport buttons act on MouseDown rather than on click, so the command is queued as
            // soon as the button is pressed.
            this.GetControl("btnPlay").MouseDown += new MouseEventHandler(this.btnPlay_Click);
            this.GetControl("btnStop").MouseDown += new MouseEventHandler(this.btnStop_Click);
            this.GetControl("btnDeviceChange").MouseDown += new MouseEventHandler(this.btnDeviceChange_Click);
            // FF and FB need both events. MouseDown starts the long-press watcher, and MouseUp
            // decides between a single step and the end of a fast scan.
            this.GetControl("btnFB").MouseDown += new MouseEventHandler(this.btnFB_MouseDown);
            this.GetControl("btnFB").MouseUp += new MouseEventHandler(this.btnFB_MouseUp);
            this.GetControl("btnFF").MouseDown += new MouseEventHandler(this.btnFF_MouseDown);
            this.GetControl("btnFF").MouseUp += new MouseEventHandler(this.btnFF_MouseUp);
            this.GetControl("btnFolderM").MouseDown += new MouseEventHandler(this.btnFolderM_Click);
            this.GetControl("btn10M").MouseDown += new MouseEventHandler(this.btn10M_Click);
            this.GetControl("btn10P").MouseDown += new MouseEventHandler(this.btn10P_Click);
            this.GetControl("btnFolderP").MouseDown += new MouseEventHandler(this.btnFolderP_Click);

            //slider
            ((ImageSlider)GetControl("sldTrickPlay")).ChangeValue += new EventHandler(this.sldTrickPlay_ChangeValue);
            //- play volume
            ((ImageVolume)GetControl("volPlayVolume")).ChangeValue += new System.EventHandler(this.volPlayVolume_ChangeValue);
            // Each volume button also needs MouseUp, to stop both the long-press watcher and the
            // repeat timer.
            this.GetControl("btnVolumeUp").MouseDown += new MouseEventHandler(this.btnVolumeUp_MouseDown);
            this.GetControl("btnVolumeUp").MouseUp += new MouseEventHandler(this.btnVolumeUp_MouseUp);
            this.GetControl("btnVolumeDown").MouseDown += new MouseEventHandler(this.btnVolumeDown_MouseDown);
            this.GetControl("btnVolumeDown").MouseUp += new MouseEventHandler(this.btnVolumeDown_MouseUp);
            //- trickplay volume
            ((ImageVolume)GetControl("volTrickPlayVolume")).ChangeValue += new System.EventHandler(this.volTrickPlayVolume_ChangeValue);
            this.GetControl("btnTrickPlayVolumeUp").MouseDown += new MouseEventHandler(this.btnTrickPlayVolumeUp_MouseDown);
            this.GetControl("btnTrickPlayVolumeUp").MouseUp += new MouseEventHandler(this.btnTrickPlayVolumeUp_MouseUp);
            this.GetControl("btnTrickPlayVolumeDown").MouseDown += new MouseEventHandler(this.btnTrickPlayVolumeDown_MouseDown);
            this.GetControl("btnTrickPlayVolumeDown").MouseUp += new MouseEventHandler(this.btnTrickPlayVolumeDown_MouseUp);
            
            //radiobutton
            //get control object and upcast it.
            ((ImageRadioButton)GetControl("rdoResumeOn")).CheckedChanged += new System.EventHandler(this.ResumeModeGroup_CheckedChanged);
            ((ImageRadioButton)GetControl("rdoResumeOff")).CheckedChanged += new System.EventHandler(this.ResumeModeGroup_CheckedChanged);
            ((ImageRadioButton)GetControl("rdoEquFlat")).CheckedChanged += new System.EventHandler(this.EqualizerModeGroup_CheckedChanged);
            ((ImageRadioButton)GetControl("rdoEquPops")).CheckedChanged += new System.EventHandler(this.EqualizerModeGroup_CheckedChanged);
            ((ImageRadioButton)GetControl("rdoEquJazz")).CheckedChanged += new System.EventHandler(this.EqualizerModeGroup_CheckedChanged);
            ((ImageRadioButton)GetControl("rdoEquRock")).CheckedChanged += new System.EventHandler(this.EqualizerModeGroup_CheckedChanged);
            ((ImageRadioButton)GetControl("rdoEquClassic")).CheckedChanged += new System.EventHandler(this.EqualizerModeGroup_CheckedChanged);
            ((ImageRadioButton)GetControl("rdoRnB")).CheckedChanged += new System.EventHandler(this.EqualizerModeGroup_CheckedChanged);
            ((ImageRadioButton)GetControl("rdoBassFlat")).CheckedChanged += new System.EventHandler(this.BassModeGroup_CheckedChanged);
            ((ImageRadioButton)GetControl("rdoBassLow")).CheckedChanged += new System.EventHandler(this.BassModeGroup_CheckedChanged);
            ((ImageRadioButton)GetControl("rdoBassHigh")).CheckedChanged += new System.EventHandler(this.BassModeGroup_CheckedChanged);
            ((ImageRadioButton)GetControl("rdoPlaymodeAll")).CheckedChanged += new System.EventHandler(this.PlayModeGroup_CheckedChanged);
            ((ImageRadioButton)GetControl("rdoPlaymodeFolder")).CheckedChanged += new System.EventHandler(this.PlayModeGroup_CheckedChanged);
            ((ImageRadioButton)GetControl("rdoPlaymode1File")).CheckedChanged += new System.EventHandler(this.PlayModeGroup_CheckedChanged);
            ((ImageRadioButton)GetControl("rdoPlaymodeRandom")).CheckedChanged += new System.EventHandler(this.PlayModeGroup_CheckedChanged);
            ((ImageRadioButton)GetControl("rdoPlaymodeOff")).CheckedChanged += new System.EventHandler(this.PlayModeGroup_CheckedChanged);
        }
        
       
        /// <summary>
        /// スクリーン上部のステータスパネルと水量を表示する
        /// </summary>
        private void MainThreadProc() {
            // Built once and then reused, so the count captured by the closure persists across
            // refreshes. With the 100 ms sleep, a resume snapshot is taken about once a second,
            // every tenth refresh, while PLAY is nonzero.
            VoidFuncDelegate voidFuncDel = null;
            int count = 0;

            while (!mainThreadExitFlag) {
                // Invoke needs a window handle, so nothing is marshalled before the form is shown
                // or while it is hidden.
                if (this.Visible && this.IsHandleCreated) {
                    if (voidFuncDel == null) {
                        voidFuncDel = delegate() {
                            try {
                                this.UpdateScreen();
                                count++;
                                if (count >= 10) {
                                    count = 0;
                                    if (odenStatusInfo.PLAY != 0) {
                                        this.SaveResumeToMemory();
                                    }
                                }
                            } catch (Exception) {
                                // An update cut short must not keep later ones out.
                                updating = false;
                            }
                        };
                    }
                    // Invoke blocks this worker until the UI thread has run the refresh. Refreshes
                    // therefore never overlap and never run faster than the UI can process them.
                    // The window can close between the check above and this call; the loop then
                    // ends on the exit flag.
                    try {
                        Invoke(voidFuncDel);
                    } catch (ObjectDisposedException) {
                    } catch (InvalidOperationException) {
                    }
                }
                // Sets the refresh rate and stops the loop from spinning while the form is hidden.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// サブフォーム上のコントロールを取得する
        /// </summary>
        protected Control GetControl(string ctrlName) {
            // Searches nested children too, unlike Controls[name]. When several controls match,
            // the first one found is returned. With no match the array is empty and indexing it
            // throws IndexOutOfRangeException.
            Control[] ctrls = Controls.Find(ctrlName, true);
            return ctrls[0];
        }

        /// <summary>
        /// Maps each theme image id to its ImageParam. Hashtable.Add throws ArgumentException on a
        /// duplicate id, and an image element without an id attribute throws NullReferenceException
        /// when Value is read.
        /// </summary>
        private static Hashtable ConfigImageToHashtable()
        {
            Hashtable hash = new Hashtable();
            XmlNodeList imageNodeList = Config.Theme.GetNodeList("/themeSetting/images/image");

            foreach (XmlElement e in imageNodeList) {
                string id = e.Attributes["id"].Value;
                Hashtable paramHash = XmlAccessor.AttributeToHashtable(e);
                ImageParam param = new ImageParam(paramHash);
                hash.Add(id, param);
            }

            return hash;
        }

        /// <summary>
        /// Same as ConfigImageToHashtable, but for fonts. GetActiveLabelParam later looks fonts up
        /// here by each label's font attribute.
        /// </summary>
        private static Hashtable ConfigFontToHashtable()
        {
            Hashtable hash = new Hashtable();
            XmlNodeList fontNodeList = Config.Theme.GetNodeList("/themeSetting/fonts/font");

            foreach (XmlElement e in fontNodeList) {
                string id = e.Attributes["id"].Value;
                Hashtable paramHash = XmlAccessor.AttributeToHashtable(e);
                FontParam param = new FontParam(paramHash);
                hash.Add(id, param);
            }

            return hash;
        }

        private static void ConfigValueToFormValue()
        {
            LongPushDetectMs = Convert.ToInt32(Config.Setting.GetValue("/setting/longpushdetectms"));
            // Example: a setting of 500 stays 500 ms, and a setting of 0 becomes 1000 ms.
            if (LongPushDetectMs == 0) {
                LongPushDetectMs = 1000;
            }
        }

        /// <summary>
        /// テーマ（表示するコントロール群）の読み込み、適用を行う
        /// </summary>
        private void ThemeLoad() {
            ConfigValueToFormValue();

            //イメージリスト用意
            ImageHash = ConfigImageToHashtable();
            FontHash = ConfigFontToHashtable();

            // Every Get*Param call below resolves image names through ImageHash, so both maps are
            // filled before themeData is built.
            themeData = new ThemeData();
            themeData.CommandButtonParam       = GetButtonParam(ImageHash);
            themeData.EqualizerParam           = GetEqualizerParam(ImageHash);
            themeData.BassBoostParam           = GetBassBoostParam(ImageHash);
            themeData.ResumeModeParam          = GetResumeModeParam(ImageHash);
            themeData.PlayModeParam            = GetPlayModeParam(ImageHash);
            themeData.PmOffParam               = GetPmOffParam(ImageHash);
            themeData.PlayVolumeParam          = GetPlayVolumeParam(ImageHash);
            themeData.TrickPlayVolumeParam     = GetTrickPlayVolumeParam(ImageHash);
            themeData.ActiveLabelParam         = GetActiveLabelParam(ImageHash, FontHash);
            themeData.TrickPlaySliderParam     = GetSliderParam(ImageHash);
        }
       
        /// <summary>
        /// Replaces each label's font name with its FontParam before building the ActiveLabelParam.
        /// An unknown font name leaves null in its place, because Hashtable returns null for a
        /// missing key.
        /// </summary>
        private static ActiveLabelParam[] GetActiveLabelParam(Hashtable imageHash, Hashtable fontHash)
        {
            XmlNodeList nodeList = Config.Theme.GetNodeList("/themeSetting/controls/control[@kind='label']");
            ActiveLabelParam[] param = new ActiveLabelParam[nodeList.Count];

            for (int i = 0; i < nodeList.Count; i++) {
                Hashtable paramHash = XmlAccessor.AttributeToHashtable((XmlElement)nodeList[i]);
                string fontStr = (string)paramHash["font"];
                FontParam font = (FontParam)fontHash[fontStr];
                paramHash["font"] = font;
                param[i] = new ActiveLabelParam(paramHash);
            }

            return param;
        }

        /// <summary>
        /// Reads the first sldTrickPlay slider node, then its childimage nodes in document order.
        /// In each one the image and selectedimage names are swapped for their ImageParam objects,
        /// and an unknown name becomes null.
        /// </summary>
        private static ImageSliderParam GetSliderParam(Hashtable imageHash)
        {
            string control_id = "sldTrickPlay";
            XmlNodeList nodeList = Config.Theme.GetNodeList(string.Format("/themeSetting/controls/control[@kind='slider' and @id='{0}']", control_id));
            Hashtable paramHash = XmlAccessor.AttributeToHashtable((XmlElement)nodeList[0]);
            ImageSliderParam param = new ImageSliderParam(paramHash);

            nodeList = Config.Theme.GetNodeList(string.Format("/themeSetting/controls/control[@kind='slider' and @id='{0}']/childimage", control_id));
            param.ImageItems = new ImageSliderItem[nodeList.Count];
            for(int i=0; i < nodeList.Count; i++) {
                paramHash = XmlAccessor.AttributeToHashtable((XmlElement)nodeList[i]);
                string image = (string)paramHash["image"];
                string selectedimage = (string)paramHash["selectedimage"];
                ImageParam imageParam = (ImageParam)imageHash[image];
                ImageParam selectedParam = (ImageParam)imageHash[selectedimage];
                paramHash["image"] = imageParam;
                paramHash["selectedimage"] = selectedParam;

                param.ImageItems[i] = new ImageSliderItem(paramHash);
            }

            return param;
        }

        /// <summary>
        /// トリックプレイボリュームの情報をイメージリストから取得する
        /// </summary>
        private static ImageVolumeParam GetTrickPlayVolumeParam(Hashtable imageHash) {
            return GetVolumeParam(imageHash, "volTrickPlayVolume");
        }

        /// <summary>
        /// プレイボリュームの情報をイメージリストから取得する
        /// </summary>
        private static ImageVolumeParam GetPlayVolumeParam(Hashtable imageHash)
        {
            return GetVolumeParam(imageHash, "volPlayVolume");
        }

        /// <summary>
        /// ボリュームの情報をイメージリストから取得する
        /// </summary>
        private static ImageVolumeParam GetVolumeParam(Hashtable imageHash, string controlId)
        {
            // The volume node's own attributes become the ImageVolumeParam. Its childimage nodes
            // become ImageItems in document order, each with its image name resolved through
            // imageHash.
            XmlNodeList nodeList = Config.Theme.GetNodeList(string.Format("/themeSetting/controls/control[@kind='volume' and @id='{0}']", controlId));
            Hashtable paramHash = XmlAccessor.AttributeToHashtable((XmlElement)nodeList[0]);
            ImageVolumeParam param = new ImageVolumeParam(paramHash);

            nodeList = Config.Theme.GetNodeList(string.Format("/themeSetting/controls/control[@kind='volume' and @id='{0}']/childimage", controlId));
            param.ImageItems = new ImageVolumeItem[nodeList.Count];
            for (int i=0; i < nodeList.Count; i++) {
                paramHash = XmlAccessor.AttributeToHashtable((XmlElement)nodeList[i]);
                string image = (string)paramHash["image"];
                ImageParam imageParam = (ImageParam)imageHash[image];
                paramHash["image"] = imageParam;

                param.ImageItems[i] = new ImageVolumeItem(paramHash);
            }

            return param;
        }

        /// <summary>
        /// プレイモードグループの情報をイメージリストから取得する
        /// </summary>
        private static RadioButtonParam [] GetPlayModeParam(Hashtable imageHash)
        {
            return GetRadioButtonParam(imageHash, "playmode");
        }

        /// <summary>
        /// プレイモードオフの情報をイメージリストから取得する
        /// </summary>
        private static RadioButtonParam[] GetPmOffParam(Hashtable imageHash)
        {
            return GetRadioButtonParam(imageHash, "pmoff");
        }

        /// <summary>
        /// レジュームモードグループの情報をイメージリストから取得する
        /// </summary>
        private static RadioButtonParam[] GetResumeModeParam(Hashtable imageHash)
        {
            return GetRadioButtonParam(imageHash, "resumemode");
        }

        /// <summary>
        /// ベースブーストコントロールの情報をイメージリストから取得する
        /// </summary>
        private static RadioButtonParam[] GetBassBoostParam(Hashtable imageHash)
        {
            return GetRadioButtonParam(imageHash, "bassboost");
        }

        /// <summary>
        /// イコライザコントロールの情報をイメージリストから取得する
        /// </summary>
        private static RadioButtonParam[] GetEqualizerParam(Hashtable imageHash) {
            return GetRadioButtonParam(imageHash, "equalizer");
        }

        /// <summary>
        /// ラジオボタンコントロールの情報をイメージリストから取得する
        /// </summary>
        private static RadioButtonParam[] GetRadioButtonParam(Hashtable imageHash, string groupStr) {
            // Selects radio controls by their group attribute, so the group strings passed by the
            // five callers must match the theme. Each of the four image names (normal, pushed, on,
            // on-pushed) is replaced by its ImageParam.
            XmlNodeList nodeList = Config.Theme.GetNodeList(string.Format("/themeSetting/controls/control[@kind='radio' and @group='{0}']", groupStr));
            RadioButtonParam[] param = new RadioButtonParam[nodeList.Count];

            for (int i=0; i < nodeList.Count; i++) {
                Hashtable paramHash = XmlAccessor.AttributeToHashtable((XmlElement)nodeList[i]);
                string imageStr = (string)paramHash["image"];
                string pushImageStr = (string)paramHash["pushimage"];
                string onImageStr = (string)paramHash["onimage"];
                string onPushImageStr = (string)paramHash["onpushimage"];
                ImageParam image = (ImageParam)imageHash[imageStr];
                ImageParam pushImage = (ImageParam)imageHash[pushImageStr];
                ImageParam onImage = (ImageParam)imageHash[onImageStr];
                ImageParam onPushImage = (ImageParam)imageHash[onPushImageStr];
                paramHash["image"] = image;
                paramHash["pushimage"] = pushImage;
                paramHash["onimage"] = onImage;
                paramHash["onpushimage"] = onPushImage;

                param[i] = new RadioButtonParam(paramHash);
            }

            return param;
        }

        /// <summary>
        /// ボタンの情報をイメージリストから取得する
        /// </summary>
        private static ButtonParam[] GetButtonParam(Hashtable imageHash)
        {
            // Every button node in the theme becomes one ButtonParam, with its normal and pushed
            // image names resolved through imageHash.
            XmlNodeList nodeList = Config.Theme.GetNodeList("/themeSetting/controls/control[@kind='button']");
            ButtonParam[] param = new ButtonParam[nodeList.Count];

            for (int i = 0; i < nodeList.Count; i++) {
                Hashtable paramHash = XmlAccessor.AttributeToHashtable((XmlElement)nodeList[i]);
                string imageStr = (string)paramHash["image"];
                string pushImageStr = (string)paramHash["pushimage"];
                ImageParam image = (ImageParam)imageHash[imageStr];
                ImageParam pushImage = (ImageParam)imageHash[pushImageStr];
                paramHash["image"] = image;
                paramHash["pushimage"] = pushImage;

                param[i] = new ButtonParam(paramHash);
            }

            return param;
        }

        private Hashtable ConfigCommandToHashtable()
        {
            // Maps each func id to its command string from the command settings. The result is
            // handed to CommandSetup, and a duplicate id throws ArgumentException.
            Hashtable hash = new Hashtable();
            XmlNodeList funcNodeList = Config.Command.GetNodeList("/commandSetting/functable/func");

            for(int i=0; i < funcNodeList.Count; i++){
                string id = funcNodeList[i].Attributes["id"].Value;
                string command = funcNodeList[i].Attributes["command"].Value;
                hash.Add(id, command);
            }

            return hash;
        }

        /// <summary>
        /// USB通信を初期化する
        /// </summary>
        private void InitUsbComn()
        {
            //通信用インスタンス作成
            odenCom = new Fx2Communication();
            // The command table is installed before the device is opened and queried.
            odenCom.CommandSetup(ConfigCommandToHashtable());
            
            //オープンしてコマンド発行
            odenCom.open();

            // A zero byte at this device address selects MODE3; any other value selects MODE2.
            if (odenCom.getMemory(0x84BD) == 0x00) {
                odenMode = OdenMode.MODE3;
            } else {
                odenMode = OdenMode.MODE2;
            }

            //デバイスの割り込みをクリアする
            odenCom.getSigChange();
            // The first status byte decides whether SEL_ID3 still needs to be set.
            byte[] sts = odenCom.getStatus();            
            //MODE3以外 and SEL_ID3が立ってなかったら
            if ((OdenMode.MODE3 != odenMode) && ((sts[0] & STS1_SEL_ID3) != STS1_SEL_ID3)) {
                //SEL_ID3を立てる
                odenCom.cmdSelId3(true);
            }

            // The controller is initialised and started only after the mode and SEL_ID3 setup.
            // odenStatusInfo is taken from Status after Init.
            this.odenCtrl.Init(this.odenCom);
            odenCtrl.IdTagDefaultEncoding = Config.Setting.GetValue("/setting/idtagencoding");
            this.odenStatusInfo = odenCtrl.Status;
            this.odenCtrl.Start();
        }

        private void InitStateKey()
        {
            // One ImageButton per theme button node. The fully transparent back color lets the
            // form's background image show through.
            for (int i = 0; i < this.themeData.CommandButtonParam.Length; i++) {
                ButtonParam param = this.themeData.CommandButtonParam[i];
                ImageButton control = new ImageButton(param);
                control.BackColor = Color.FromArgb(0, 0, 0, 0);
                this.Controls.Add(control);
            }
        }

        /// <summary>
        /// Adds each button to both the group and the form. The first button ends up checked until
        /// InitScreen or InitResumeModeGroup chooses another.
        /// </summary>
        private void InitRadioButtonGroup(ImageRadioButtonGroup targetGrp, RadioButtonParam[] rdoBtnParam)
        {
            for (int i=0; i < rdoBtnParam.Length; i++) {
                RadioButtonParam param = rdoBtnParam[i];
                ImageRadioButton control = new ImageRadioButton(param);
                control.BackColor = Color.FromArgb(0, 0, 0, 0);
                targetGrp.Add(control);
                targetGrp.CheckedIndex = 0;
                this.Controls.Add(control);
            }
        }

        /// <summary>
        /// イコライザのグループを初期化する
        /// </summary>
        private void InitEqualizerGroup() {
            InitRadioButtonGroup(grpEqualizer, this.themeData.EqualizerParam);
        }

        /// <summary>
        /// ベースブーストグループを初期化する
        /// </summary>
        private void InitBassBoostGroup() {
            InitRadioButtonGroup(grpBassBoost, this.themeData.BassBoostParam);
        }

        /// <summary>
        /// プレイモードグループを初期化する
        /// </summary>
        private void InitPlayModeGroup() {
            InitRadioButtonGroup(grpPlayMode, this.themeData.PlayModeParam);
        }

        /// <summary>
        /// レジュームモードグループを初期化する
        /// </summary>
        private void InitResumeModeGroup() {
            InitRadioButtonGroup(grpResumeMode, this.themeData.ResumeModeParam);
            // Index 0 is treated as ON and index 1 as OFF. Resume starts ON only when a resume
            // file was loaded.
            this.grpResumeMode.CheckedIndex = (this.resumeInfo == null) ? 1 : 0;
            this.resumeMode = (this.resumeInfo != null);
        }

        /// <summary>
        /// ボリュームを初期化する
        /// </summary>
        private void InitVolume()
        {
            // The play volume runs from 0 to 31 and starts at the device's VOLINF when a device
            // status exists.
            ImageVolume imgVol = new ImageVolume(this.themeData.PlayVolumeParam);
            ActiveLabel actLabel = null;
            imgVol.Minimum = 0;
            imgVol.Maximum = 31;
            if (this.odenStatusInfo != null) {
                imgVol.Volume = this.odenStatusInfo.VOLINF;
            }
            this.Controls.Add(imgVol);
            actLabel = (ActiveLabel)this.Controls["actPlayVolume"];
            // The label shows SelectedText plus a db suffix, the same format the ChangeValue
            // handlers use.
            actLabel.Text = imgVol.SelectedText + "db";

            ImageVolume imgVol2 = new ImageVolume(this.themeData.TrickPlayVolumeParam);
            imgVol2.Minimum = 0;
            // The trick-play volume starts at 14 on a 0 to 16 range. Its value is queued to the
            // device here directly rather than through volTrickPlayVolume_ChangeValue, which
            // SetEventHandler wires later.
            imgVol2.Maximum = 16;
            imgVol2.Volume = 14;
            this.odenCtrl.CommandQue.Add(new OdenCommand("cmdSETRPMATTENUATE", new Object[] { Convert.ToByte(imgVol2.SelectedValue) }));
            this.Controls.Add(imgVol2);
            actLabel = (ActiveLabel)this.Controls["actTrickPlayVolume"];
            actLabel.Text = imgVol2.SelectedText + "db";
        }

        /// <summary>
        /// トリックプレイのスライダを初期化する
        /// </summary>
        private void InitTrickPlaySlider()
        {
            ImageSlider slider = new ImageSlider(this.themeData.TrickPlaySliderParam);
            // Calls the change handler directly to queue the slider's initial cmdSETRPM, because
            // SetEventHandler wires ChangeValue only later.
            sldTrickPlay_ChangeValue(slider, EventArgs.Empty);

            this.Controls.Add(slider);
        }

        /// <summary>
        /// 出てきて流れるラベルを初期化する
        /// </summary>
        private void InitActiveLabel()
        {
            // These five labels are the only ones that scroll and have a push-out timer. Each
            // timer waits 5000 ms, and actLabel_PushOutComplete binds it to its label through Tag.
            string[] labelNames = new string[]{"actCurrentFolder", "actCurrentFile", "actTitle", "actArtist", "actAlbum"};
            for(int i=0; i < labelNames.Length; i++){
                ActiveLabel actLabel = (ActiveLabel)Controls[labelNames[i]];
                actLabel.AppearStyle = ActiveLabel.AppearStyles.Normal;
                actLabel.MouseClick += new MouseEventHandler(actLabel_MouseClick);
                actLabel.PushOutComplete += new EventHandler(actLabel_PushOutComplete);
                this.timerTable[labelNames[i]] = new Timer(this.components);
                ((Timer)this.timerTable[labelNames[i]]).Tick += new EventHandler(tmPushOutAndScroll_Tick);
                ((Timer)this.timerTable[labelNames[i]]).Interval = 5000;
            }
        }

        /// <summary>
        /// スクリーン上部のステータスパネルを初期化する
        /// </summary>
        private void InitStatusPanel()
        {
            // Creates every label described in the theme, so it must run before any code that
            // looks labels up by name.
            ActiveLabel actLabel = null;
            for (int i = 0; i < themeData.ActiveLabelParam.Length; i++) {
                actLabel = new ActiveLabel(themeData.ActiveLabelParam[i]);
                Controls.Add(actLabel);
            }
        }

        /// <summary>
        /// バージョンのテキスト表示を初期化する
        /// </summary>
        private void InitVersion()
        {
            ActiveLabel actLabel = (ActiveLabel)this.Controls["actVersion"];
            // The direct device call takes the controller's lock so it does not interleave with
            // the controller's own traffic. The lock is taken even when odenCom is null.
            OdenControler.Lock();
            byte[] version = (odenCom != null) ? odenCom.getVersion() : null;
            OdenControler.Unlock();

            if (version != null) {
                // Shows the first version byte as two hex digits; for example 0x1A becomes "VER.
                // 1A". With no device the label is blank.
                actLabel.Text = "VER. " + version[0].ToString("X2");
            }
            else {
                actLabel.Text = "";
            }

        }

        /// <summary>
        /// メインパネルのPictureBoxを初期化する
        /// </summary>
        private void InitModeIcon()
        {
            // Builds the pictMode box from the x, y, w and h attributes of the first matching
            // theme node. It then cuts one bitmap per childimage into ModeIconTable, keyed by the
            // childimage id.
            string controlId = "pictMode";
            XmlNodeList nodeList = Config.Theme.GetNodeList(string.Format("/themeSetting/controls/control[@kind='picturebox' and @id='{0}']", controlId));
            int x = Convert.ToInt32(nodeList[0].Attributes["x"].Value);
            int y = Convert.ToInt32(nodeList[0].Attributes["y"].Value);
            int w = Convert.ToInt32(nodeList[0].Attributes["w"].Value);
            int h = Convert.ToInt32(nodeList[0].Attributes["h"].Value);

            PictureBox pb = new PictureBox();
            pb.Name = "pictMode";
            pb.Left = x;
            pb.Top = y;
            pb.Width = w;
            pb.Height = h;

            this.Controls.Add(pb);

            nodeList = Config.Theme.GetNodeList(string.Format("/themeSetting/controls/control[@kind='picturebox' and @id='{0}']/childimage", controlId));

            for(int i=0;i < nodeList.Count; i++){
                string key = Convert.ToString(nodeList[i].Attributes["id"].Value);
                string value = Convert.ToString(nodeList[i].Attributes["image"].Value);
                ImageParam param = (ImageParam)ImageHash[value];
                // Dictionary.Add throws ArgumentException on a duplicate childimage id.
                ModeIconTable.Add(key, Util.BitmapCutter(param));
            }

            // Starts on the stop icon. The theme must provide MODE_STOP, or this throws.
            pb.BackgroundImage = ModeIconTable["MODE_STOP"];
            
        }

        /// <summary>
        /// テストバイトがテストパターンを含んでいるか？
        /// </summary>
        private bool bitTest(byte testByte, byte testPattern)
        {
            // True only when every bit of the pattern is set. For example, 0x0C with pattern 0x08
            // gives true, and 0x0C with pattern 0x03 gives false.
            if ((testByte & testPattern) == testPattern) {
                return true;
            } else
                return false;
        }

        /// <summary>
        /// スクリーン画面の初期値を取得する
        /// </summary>
        private void InitScreen()
        {
            // Stays 0 if getEqualizer throws, which leaves both the equalizer and the bass group
            // on FLAT.
            byte eqMode = 0;

            //エラー？
            if (this.odenStatusInfo == null) {
                // Without a device status, every group keeps its first button.
                return;
            }

            OdenControler.Lock();
            try {
                eqMode = this.odenCom.getEqualizer();
            } catch (Exception) {
            } finally {
                OdenControler.Unlock();
            }

            // The low three bits hold the preset (1 POPS .. 5 R&B) and bit 3 the bass boost, as in
            // the 52xx commands; 15 is the HIGH bass boost, which has no preset.
            if ((eqMode & 0x07) == (int)OdenStatusInfo.EqualizerConst.POPS) {
                this.grpEqualizer.CheckedButton = (ImageRadioButton)this.Controls["rdoEquPops"];
            } else if ((eqMode & 0x07) == (int)OdenStatusInfo.EqualizerConst.JAZZ) {
                this.grpEqualizer.CheckedButton = (ImageRadioButton)this.Controls["rdoEquJazz"];
            } else if ((eqMode & 0x07) == (int)OdenStatusInfo.EqualizerConst.ROCK) {
                this.grpEqualizer.CheckedButton = (ImageRadioButton)this.Controls["rdoEquRock"];
            } else if ((eqMode & 0x07) == (int)OdenStatusInfo.EqualizerConst.CLASSIC) {
                this.grpEqualizer.CheckedButton = (ImageRadioButton)this.Controls["rdoEquClassic"];
            } else if ((eqMode & 0x07) == (int)OdenStatusInfo.EqualizerConst.RnB) {
                this.grpEqualizer.CheckedButton = (ImageRadioButton)this.Controls["rdoRnB"];
            } else {
                //デフォルトはFLAT
                this.grpEqualizer.CheckedButton = (ImageRadioButton)this.Controls["rdoEquFlat"];
            }

            // 15 also has bit 3 set, so the LOW branch excludes it explicitly. Example: 0x09
            // selects POPS with LOW. 15 has low bits 7, which matches no preset, so the equalizer
            // is FLAT and bass falls through to HIGH.
            if (this.bitTest(eqMode, (byte)OdenStatusInfo.EqualizerConst.BASS_BOOST) && eqMode != (byte)OdenStatusInfo.EqualizerConst.BASS_BOOST_2) {
                this.grpBassBoost.CheckedButton = (ImageRadioButton)this.Controls["rdoBassLow"];

            } else if (this.bitTest(eqMode, (byte)OdenStatusInfo.EqualizerConst.BASS_BOOST_2)) {
                this.grpBassBoost.CheckedButton = (ImageRadioButton)this.Controls["rdoBassHigh"];                
            } else {
                //デフォルトはFLAT
                this.grpBassBoost.CheckedButton = (ImageRadioButton)this.Controls["rdoBassFlat"];
            }

            //プレイバック再生モード
            this.grpPlayMode.CheckedButton = (ImageRadioButton)this.Controls["rdoPlaymodeAll"];
            // The flags are applied in order after the All default, so when several are set the
            // last one wins: RPT_OFF over RANDOM over REP1 over REPFOL.
            if (this.odenStatusInfo.REPFOL == 0x01) {
                this.grpPlayMode.CheckedButton = (ImageRadioButton)this.Controls["rdoPlaymodeFolder"];
            }
            if (this.odenStatusInfo.REP1 == 0x01) {
                this.grpPlayMode.CheckedButton = (ImageRadioButton)this.Controls["rdoPlaymode1File"];
            }
            if (this.odenStatusInfo.RANDOM == 0x01) {
                this.grpPlayMode.CheckedButton =(ImageRadioButton) this.Controls["rdoPlaymodeRandom"];

            }
            if (this.odenStatusInfo.RPT_OFF == 0x01) {
                this.grpPlayMode.CheckedButton = (ImageRadioButton)this.Controls["rdoPlaymodeOff"];

            }
        }
        /////////////////////
        //// Event Handlers
        /////////////////////

        
        protected void actLabel_MouseClick(Object sender, MouseEventArgs e)
        {
            // A click toggles scrolling. A scrolling label stops, and a label in any other state
            // starts scrolling.
            ActiveLabel actLabel = (ActiveLabel)sender;

            if (actLabel.Status == ActiveLabel.StatusValue.Scroll) {
                actLabel.ScrollStop();
            }
            else {
                actLabel.Scroll();
            }
        }

        protected void actLabel_PushOutComplete(object sender, EventArgs e)
        {
            ActiveLabel actLabel = (ActiveLabel)sender;

            //テキストが横幅をはみ出していない場合は何もしない
            if (actLabel.IsWidthProtrude == false) {
                return;
            }

            // Turning the timer off and then on restarts the 5000 ms countdown, so the latest
            // push-out decides when scrolling resumes. Tag tells the tick which label to scroll.
            Invoke(new VoidFuncDelegate(delegate() {
                Timer tm = (Timer)this.timerTable[actLabel.Name];
                tm.Enabled = false;
                tm.Tag = actLabel;
                tm.Enabled = true;
            }));
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Sizes the borderless window from the form node's w and h and uses its cut image as
            // an unscaled background.
            XmlNodeList nodeList = Config.Theme.GetNodeList("/themeSetting/controls/control[@kind='form']");
            Hashtable paramHash = XmlAccessor.AttributeToHashtable((XmlElement)nodeList[0]);

            ImageParam param = (ImageParam)ImageHash[Convert.ToString(paramHash["image"])];
            Bitmap bitmap = Util.BitmapCutter(param);

            this.FormBorderStyle = FormBorderStyle.None;
            this.Size = new Size(Convert.ToInt32(paramHash["w"]), Convert.ToInt32(paramHash["h"]));

            this.BackgroundImage = bitmap;
            this.BackgroundImageLayout = ImageLayout.None;
        }

        private void Form1_MouseDown(object sender, MouseEventArgs e)
        {

            // Records the grab point only for the left button and only while the form holds mouse
            // capture.
            if (e.Button == MouseButtons.Left && ((Control)sender).Capture) {
                dragPoint.X = e.X;
                dragPoint.Y = e.Y;

                dragVector.X = 0;
                dragVector.Y = 0;
            }
        }

        private void Form1_MouseMove(object sender, MouseEventArgs e)
        {
            if (((Control)sender).Capture) {
                // Moving the window also moves the client origin, so e stays measured from the
                // grab point and dragPoint never needs updating. For example, grabbing at (10,10)
                // and moving to (15,12) shifts the form by (5,2).
                dragVector.X = e.X - dragPoint.X;
                dragVector.Y = e.Y - dragPoint.Y;

                Left = Left + dragVector.X;
                Top = Top + dragVector.Y;

                dragVector.X = 0;
                dragVector.Y = 0;

                // Repaints at once so the skinned background follows the drag.
                this.Invalidate();
                this.Update();
                
            }
        }

        ///////////////////////////
        /// ステータスキー群
        /// ///////////////////////
        #region "Command Auto Requester"
        private void btnPlay_Click(object sender, MouseEventArgs e)
        {
            // Acts on the device state. Paused resumes, stopped starts (with resume data when
            // enabled), a fast scan is ended, and anything else pauses.
            if (odenStatusInfo.PAUSE != 0) {
                //一時停止中
                odenCtrl.CommandQue.Add(new OdenCommand("cmdPlay", null));
            } else if (odenStatusInfo.STOP != 0) {//停止中
                // The play-mode selection shown on screen is sent before starting, so the device
                // starts in that mode.
                SetPlayMode();

                if (this.resumeMode) {
                    if (this.resumeInfo != null) {
                        // setResumeInfo is queued before cmdPlayResume, so the saved position is
                        // ahead of the resume command in the queue.
                        odenCtrl.CommandQue.Add(new OdenCommand("setResumeInfo", this.resumeInfo));
                        odenCtrl.CommandQue.Add(new OdenCommand("cmdPlayResume", null));
                    } else {
                        odenCtrl.CommandQue.Add(new OdenCommand("cmdPlay", null));
                    }
                } else {
                    odenCtrl.CommandQue.Add(new OdenCommand("cmdPlay", null));
                }
            } else if (odenStatusInfo.FBP != 0) {//早戻し中
                // false ends the fast scan; FxP_TickProc queues true to start one.
                odenCtrl.CommandQue.Add(new OdenCommand("cmdFBP", false));
            } else if (odenStatusInfo.FFP != 0) {//早送り中
                odenCtrl.CommandQue.Add(new OdenCommand("cmdFFP", false));
            } else {//再生中
                odenCtrl.CommandQue.Add(new OdenCommand("cmdPause", null));
            }
        }

        private void btnStop_Click(object sender, MouseEventArgs e)
        {
            if (this.odenCom != null) {
                // Resume data is read before cmdStop is queued.
                SaveResumeToMemory();
                odenCtrl.CommandQue.Add(new OdenCommand("cmdStop", null));
            }
        }

        private void SaveResumeToMemory()
        {
            if (this.resumeMode) {
                //Get and Hold
                OdenControler.Lock();
                try {
                    // Example: starting from the loaded data F, a save returning A leaves
                    // resumeInfo F and lastResumeInfo A, and a second save returning B leaves A
                    // and B. The finally releases the lock even when the read throws.
                    this.resumeInfo = this.lastResumeInfo;
                    this.lastResumeInfo = this.odenCom.getResumeInfo();
                } finally {
                    OdenControler.Unlock();
                }
            }
        }

        private void btnDeviceChange_Click(object sender, MouseEventArgs e)
        {
            // Does nothing when no device was opened.
            if (this.odenCom != null) {
                odenCtrl.CommandQue.Add(new OdenCommand("cmdChangeDevice", null));
            }
        }

        /*
         * 長押しを継続して押していくように
         */
        private void LongTimePushWatcherStart(object sender, EventHandler targetHandler, int interval)
        {
            // A watcher that already exists is left as it is, so a second held button does not
            // replace the first button's handler.
            if (this.longTimePushingWatcherTimer == null) {
                this.longTimePushingWatcherTimer = new Timer();
                this.longTimePushingWatcherTimer.Tick += targetHandler;
                this.longTimePushingWatcherTimer.Interval = interval;
                this.longTimePushingWatcherTimer.Enabled = true;
            }
        }

        private void LongTimePushWatcherStop()
        {
            if (this.longTimePushingWatcherTimer != null) {
                // Disabling before Dispose stops further ticks. Clearing the field lets the next
                // press create a new watcher.
                lock (this.longTimePushingWatcherTimer) {
                    this.longTimePushingWatcherTimer.Enabled = false;
                    this.longTimePushingWatcherTimer.Dispose();
                    this.longTimePushingWatcherTimer = null;
                }
            }
        }

        private void FxP_TickProc(object sender, string controlName, string commandName)
        {
            // The watcher fires only once, because it is stopped first. The fast-scan command is
            // queued with true only if the button still holds capture, that is, it is still
            // pressed.
            LongTimePushWatcherStop();
            ImageButton btn = (ImageButton)GetControl(controlName);

            if (!btn.Capture) {
                return;
            }

            odenCtrl.CommandQue.Add(new OdenCommand(commandName, true));
        }

        /// <summary>
        /// On release, decides which of the button's two meanings applies. If the status already
        /// reports the fast scan ON, the scan is ended with false. Otherwise the press counts as
        /// short, so the play mode is sent and one step command (cmdFF or cmdFB) is queued.
        /// </summary>
        private void FxPLongTimePushWatcherEnd(object sender, int conditionFxP, string commandFxP, string commandFx)
        {
            LongTimePushWatcherStop();

            Button btn = (Button)sender;
            btn.Capture = false;

            if (conditionFxP == (int)FxP.ON) {
                odenCtrl.CommandQue.Add(new OdenCommand(commandFxP, false));
            }
            else {
                SetPlayMode();
                odenCtrl.CommandQue.Add(new OdenCommand(commandFx, true));
            }
        }

        private void FBP_Tick(object sender, EventArgs e)
        {
            FxP_TickProc(sender, "btnFB", "cmdFBP");
        }

        private void btnFB_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left){
                return;
            }

            ImageButton btn = (ImageButton)sender;
            btn.Capture = true;
            // Capture lets the tick check whether the button is still held when the long-press
            // delay ends.
            LongTimePushWatcherStart(sender, FBP_Tick, Form1.LongPushDetectMs);
        }

        private void btnFB_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) {
                return;
            }

            ImageButton btn = (ImageButton)sender;
            btn.Capture = false;
            FxPLongTimePushWatcherEnd(sender, odenStatusInfo.FBP, "cmdFBP", "cmdFB");
        }

        private void FFP_Tick(object sender, EventArgs e)
        {
            FxP_TickProc(sender, "btnFF", "cmdFFP");
        }

        private void btnFF_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) {
                return;
            }

            ImageButton btn = (ImageButton)sender;
            btn.Capture = true;
            LongTimePushWatcherStart(sender, FFP_Tick, Form1.LongPushDetectMs);
        }

        private void btnFF_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) {
                return;
            }

            ImageButton btn = (ImageButton)sender;
            btn.Capture = false;
            FxPLongTimePushWatcherEnd(sender, odenStatusInfo.FFP, "cmdFFP", "cmdFF");
        }

        private void btnFolderM_Click(object sender, MouseEventArgs e)
        {
            if (this.odenCom != null) {

                // In MODE3 folder and ten-step navigation are ignored; the same check guards the
                // other three navigation buttons.
                if (this.odenMode == OdenMode.MODE3) {
                    return;
                }
                odenCtrl.CommandQue.Add(new OdenCommand("cmdFolderMinus", true));
            }
        }

        private void btn10M_Click(object sender, MouseEventArgs e)
        {
            if (this.odenCom != null) {

                if (this.odenMode == OdenMode.MODE3) {
                    return;
                }
                odenCtrl.CommandQue.Add(new OdenCommand("cmd10Minus", true));
            }
        }

        private void btn10P_Click(object sender, MouseEventArgs e)
        {
            if (this.odenCom != null) {

                if (this.odenMode == OdenMode.MODE3) {
                    return;
                }
                odenCtrl.CommandQue.Add(new OdenCommand("cmd10Plus", true));
            }
        }

        private void btnFolderP_Click(object sender, MouseEventArgs e)
        {
            if (this.odenCom != null) {

                if (this.odenMode == OdenMode.MODE3) {
                    return;
                }
                odenCtrl.CommandQue.Add(new OdenCommand("cmdFolderPlus", true));
            }
        }

        private void btnBranoria_Click(object sender, MouseEventArgs e)
        {
            ImageButton btn = (ImageButton)sender;

            this.contextMenuStrip1.Top = btn.Top;
            this.contextMenuStrip1.Top = this.contextMenuStrip1.Top - this.contextMenuStrip1.Height;
            this.contextMenuStrip1.Left = btn.Left;
            // A negative y offset equal to the menu's height opens the menu above the button, with
            // its bottom edge at the button's top.
            this.contextMenuStrip1.Show(btn, 0, this.contextMenuStrip1.Height * -1);

        }

        private void btnExit_Click(object sender, MouseEventArgs e)
        {
            ExitApplication();
        }

        private void mnuGoToWeb_Click(object sender, EventArgs e)
        {

            // Only a value that starts with http, after trimming, is passed to Process.Start. A
            // missing value or any other value does nothing.
            string url = Config.Setting.GetValue("/setting/url");
            if (url != null) {
                url = url.Trim();
                if (url.StartsWith("http")) {
                    Process.Start(url);
                }
            }
        }

        private void mnuAppExit_Click(object sender, EventArgs e)
        {
            ExitApplication();
        }


        private void ExitApplication()
        {
            if(odenCtrl != null){
                // The controller is stopped first. A separate thread then waits until IsLiving
                // turns false before it stops playback and closes the device, so Application.Exit
                // is not held up by the wait.
                this.odenCtrl.Stop();
                ThreadStart ts = delegate {
                    do {} while (odenCtrl.IsLiving);
                    
                    if (this.odenCom != null) {
                        this.odenCom.cmdStop();
                        this.odenCom.close();
                        this.odenCom = null;
                    }
                };
                new Thread(ts).Start();
            }
            Application.Exit();
        }

        #endregion


        private void VolumeLongTimePushingTimerStart(EventHandler targetHandler, int interval)
        {
            // A running repeat timer is left as it is. Its handler fires every interval until
            // VolumeLongTimePushingTimerStop.
            if (this.volumeLongTimePushingTimer == null) {
                this.volumeLongTimePushingTimer = new Timer();
                this.volumeLongTimePushingTimer.Tick += targetHandler;
                this.volumeLongTimePushingTimer.Interval = interval;
                this.volumeLongTimePushingTimer.Enabled = true;
            }
        }

        private void VolumeLongTimePushingTimerStop()
        {
            if (this.volumeLongTimePushingTimer != null) {
                lock (this.volumeLongTimePushingTimer) {
                    this.volumeLongTimePushingTimer.Stop();
                    this.volumeLongTimePushingTimer.Enabled = false;
                    this.volumeLongTimePushingTimer.Dispose();
                    this.volumeLongTimePushingTimer = null;
                }
            }
        }

        private void volumeButtonMouseDownProc(object sender, MouseEventArgs e, string controlName, int step, int interval, EventHandler tickProc)
        {
            // One step is applied at once on press, and holding past LongPushDetectMs starts a 100
            // ms repeat through tickProc. For example, with 1000 ms, holding Up for 1.5 s from 10
            // gives 11 at the press and then about five more steps.
            ImageVolume volume = (ImageVolume)Controls[controlName];

            if (e.Button != MouseButtons.Left) {
                return;
            }
            volume.Volume = volume.Volume + step;
            ImageButton btn= (ImageButton)sender;
            btn.Capture = true;
        
            LongTimePushWatcherStart(sender, tickProc, interval);
        }

        private void volumeButtonMouseUpProc(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) {
                return;
            }

            // Both timers are stopped, so releasing before the delay cancels the repeat and
            // releasing after it ends the repeat.
            LongTimePushWatcherStop();
            ImageButton btn = (ImageButton)sender;
            btn.Capture = false;
            VolumeLongTimePushingTimerStop();
        }

        private void VolumeUp_Tick(object sender, EventArgs e)
        {
            // After the long-press delay, volume steps come every 100 ms.
            Volume_TickProc(sender, "btnVolumeUp", VolumeUp_ContinuingLongTimePushingProc, 100);
        }

        private void VolumeDown_Tick(object sender, EventArgs e)
        {
            Volume_TickProc(sender, "btnVolumeDown", VolumeDown_ContinuingLongTimePushingProc, 100);
        }

        private void VolumeUp_ContinuingLongTimePushingProc(object sender, EventArgs e)
        {
            ImageVolume volume = (ImageVolume)Controls["volPlayVolume"];
            volume.Volume++;
        }

        private void VolumeDown_ContinuingLongTimePushingProc(object sender, EventArgs e)
        {
            ImageVolume volume = (ImageVolume)Controls["volPlayVolume"];
            volume.Volume--;
        }

        private void Volume_TickProc(object sender, string controlName, EventHandler targetHandler, int interval)
        {
            // Single-shot, like FxP_TickProc. The repeat starts only if the button is still held.
            LongTimePushWatcherStop();
            ImageButton btn = (ImageButton)GetControl(controlName);

            if (!btn.Capture) {
                return;
            }

            VolumeLongTimePushingTimerStart(targetHandler, interval);
        }


        private void btnVolumeUp_MouseDown(object sender, MouseEventArgs e)
        {
            volumeButtonMouseDownProc(sender, e, "volPlayVolume", 1, Form1.LongPushDetectMs, VolumeUp_Tick);
        }

        private void btnVolumeUp_MouseUp(object sender, MouseEventArgs e)
        {
            volumeButtonMouseUpProc(sender, e);
        }

        private void btnVolumeDown_MouseDown(object sender, MouseEventArgs e)
        {
            volumeButtonMouseDownProc(sender, e, "volPlayVolume", -1, Form1.LongPushDetectMs, VolumeDown_Tick);
        }

        private void btnVolumeDown_MouseUp(object sender, MouseEventArgs e)
        {            
            volumeButtonMouseUpProc(sender, e);
        }

        private void btnTrickPlayVolumeUp_Click(object sender, MouseEventArgs e)
        {
            ImageVolume volume = (ImageVolume)Controls["volTrickPlayVolume"];
            volume.Volume++;
        }

        private void btnTrickPlayVolumeDown_Click(object sender, MouseEventArgs e)
        {
            ImageVolume volume = (ImageVolume)Controls["volTrickPlayVolume"];
            volume.Volume--;
        }

        private void TrickPlayVolumeUp_Tick(object sender, EventArgs e)
        {
            TrickPlayVolume_TickProc(sender, "btnTrickPlayVolumeUp", TrickPlayVolumeUp_ContinuingLongTimePushingProc, 100);
        }

        private void TrickPlayVolumeDown_Tick(object sender, EventArgs e)
        {
            TrickPlayVolume_TickProc(sender, "btnTrickPlayVolumeDown", TrickPlayVolumeDown_ContinuingLongTimePushingProc, 100);
        }

        private void TrickPlayVolumeUp_ContinuingLongTimePushingProc(object sender, EventArgs e)
        {
            ImageVolume volume = (ImageVolume)Controls["volTrickPlayVolume"];
            volume.Volume++;
        }

        private void TrickPlayVolumeDown_ContinuingLongTimePushingProc(object sender, EventArgs e)
        {
            ImageVolume volume = (ImageVolume)Controls["volTrickPlayVolume"];
            volume.Volume--;
        }

        private void TrickPlayVolume_TickProc(object sender, string controlName, EventHandler targetHandler, int interval)
        {
            // Same flow as Volume_TickProc, for the trick-play volume buttons.
            LongTimePushWatcherStop();
            ImageButton btn = (ImageButton)GetControl(controlName);

            if (!btn.Capture) {
                return;
            }

            VolumeLongTimePushingTimerStart(targetHandler, interval);
        }

        private void btnTrickPlayVolumeUp_MouseDown(object sender, MouseEventArgs e)
        {
            volumeButtonMouseDownProc(sender, e, "volTrickPlayVolume", 1, LongPushDetectMs, TrickPlayVolumeUp_Tick);
        }

        private void btnTrickPlayVolumeUp_MouseUp(object sender, MouseEventArgs e)
        {
            volumeButtonMouseUpProc(sender, e);
        }

        private void btnTrickPlayVolumeDown_MouseDown(object sender, MouseEventArgs e)
        {
            volumeButtonMouseDownProc(sender, e, "volTrickPlayVolume", -1, Form1.LongPushDetectMs, TrickPlayVolumeDown_Tick);
        }

        private void btnTrickPlayVolumeDown_MouseUp(object sender, MouseEventArgs e)
        {
            volumeButtonMouseUpProc(sender, e);
        }

        private void volPlayVolume_ChangeValue(object sender, EventArgs e)
        {
            ImageVolume vol = (ImageVolume)sender;
            string text = vol.SelectedText;
            // SelectedValue goes to the device as a single byte, and SelectedText is what the
            // label shows. For example, a value of 20 queues cmdSETVOL with 20. The byte cast
            // keeps only the low eight bits.
            int val = Convert.ToInt32(vol.SelectedValue);

            odenCtrl.CommandQue.Add(new OdenCommand("cmdSETVOL", (Byte)val));

            ActiveLabel actLabel = (ActiveLabel)Controls["actPlayVolume"];
            actLabel.Text = text + "db";
            // Invalidate followed by Update repaints the label straight away rather than on the
            // next paint cycle.
            actLabel.Invalidate();
            actLabel.Update();
        }

        private void volTrickPlayVolume_ChangeValue(object sender, EventArgs e)
        {
            ImageVolume vol = (ImageVolume)sender;
            string text = vol.SelectedText;
            int val = Convert.ToInt32(vol.SelectedValue);

            // The trick-play volume goes out as cmdSETRPMATTENUATE, the same command InitVolume
            // queues for the starting value.
            odenCtrl.CommandQue.Add(new OdenCommand("cmdSETRPMATTENUATE", (Byte)val));


            ActiveLabel actLabel = (ActiveLabel)Controls["actTrickPlayVolume"];
            actLabel.Text = text + "db";
            actLabel.Invalidate();
            actLabel.Update();
        }

        private void sldTrickPlay_ChangeValue(object sender, EventArgs e)
        {
            ImageSlider sld = (ImageSlider)sender;
            // Without a ValueAry, v1 is 300 and v2 is 2 to the power of the item's Value, times
            // 600, minus 300. For example, Value 0 gives 300, 1 gives 900 and 2 gives 2100.
            int param = Convert.ToInt32(sld.ImageItems[sld.SelectedIndex].Value);
            int v1 = 300; 
            int v2 = (int)Math.Pow(2, param) * 600 - 300;

            // A ValueAry on the selected item overrides v1 with its first entry and v2 with its
            // second, each only when that entry is present.
            if (sld.ImageItems[sld.SelectedIndex].ValueAry != null) {
                if (sld.ImageItems[sld.SelectedIndex].ValueAry.Length >= 1) {
                    v1 = Convert.ToInt32(sld.ImageItems[sld.SelectedIndex].ValueAry[0]);
                }
                if (sld.ImageItems[sld.SelectedIndex].ValueAry.Length >= 2) {
                    v2 = Convert.ToInt32(sld.ImageItems[sld.SelectedIndex].ValueAry[1]);
                }
            }

            // Both numbers go out together in one cmdSETRPM.
            odenCtrl.CommandQue.Add(new OdenCommand("cmdSETRPM", v1, v2));
        }

        private void ResumeModeGroup_CheckedChanged(object sender, EventArgs e)
        {
            ImageRadioButton activeRb = (ImageRadioButton)sender;

            // Only the call for the newly checked button acts; the call for the button being
            // unchecked returns here.
            if (activeRb.Checked == false){
                return;
            }

            if (this.grpResumeMode.CheckedButton.Value == (int)ImageRadioButton.StatusValue.ON) {
                resumeMode = true;
                return;
            }
            else {
                // Turning resume off also drops both snapshots. Turning it back on therefore
                // leaves nothing to resume until the next save, and FormClosing writes no file.
                this.resumeMode = false;
                this.resumeInfo = null;
                this.lastResumeInfo = null;
                return; 
            }
        }

        private void EqualizerModeGroup_CheckedChanged(object sender, EventArgs e)
        {
            ImageRadioButton activeRb = (ImageRadioButton)sender;

            if (activeRb.Checked == false) {
                return;
            }

            //macro label
            int equLb = this.grpEqualizer.CheckedButton.Value;
            int boostLb = this.grpBassBoost.CheckedButton.Value;
            // The equalizer and bass groups share EqualizerEffect, so changing either one resends
            // the pair of current selections.
            EqualizerEffect(equLb, boostLb);

        }

        /// <summary>
        /// 与えられたパラメータに従ってイコライザエフェクトを変更する
        /// </summary>
        /// <param name="equValue">イコライザのパラメータ(_label)</param>
        /// <param name="boostValue">ベースブーストパラメータ(_label)</param>
        protected void EqualizerEffect(int equValue, int boostValue) {
            // The row is the equalizer button's Value and the column is the bass button's Value,
            // so the Values must stay within 0 to 5 and 0 to 1 or indexing throws. For example,
            // row 2 with column 1 queues cmdEQJAZZBOOST.
            string[,] commandName = new string[,] {
                { 
                        "cmdEQOFF", "cmdEQBASSBOOST1"
                    },{
                        "cmdEQPOPS", "cmdEQPOPSBOOST"
                    },{
                        "cmdEQJAZZ", "cmdEQJAZZBOOST"
                    },{
                        "cmdEQROCK", "cmdEQROCKBOOST"
                    },{
                        "cmdEQCLASSIC", "cmdEQCLASSICBOOST"
                    },{
                        "cmdEQRnB", "cmdEQRnBBOOST"
                }
            };

            // HIGH bass boost replaces the preset. One cmdEQBASSBOOST2 is sent whatever the
            // equalizer selection, which matches InitScreen reading 15 as having no preset.
            if (boostValue == (int)GrpBoost.HIGH) {
                odenCtrl.CommandQue.Add(new OdenCommand("cmdEQBASSBOOST2", null));
                return;
            }

            odenCtrl.CommandQue.Add(new OdenCommand(commandName[equValue, boostValue], null));
        }

        private void BassModeGroup_CheckedChanged(object sender, EventArgs e)
        {
            ImageRadioButton activeRb = (ImageRadioButton)sender;

            if (activeRb.Checked == false) {
                return;
            }

            //macro label
            int equLb = this.grpEqualizer.CheckedButton.Value;
            int boostLb = this.grpBassBoost.CheckedButton.Value;
            EqualizerEffect(equLb, boostLb);
        }

        private void PlayModeGroup_CheckedChanged(object sender, EventArgs e)
        {
            ImageRadioButton activeRb = (ImageRadioButton)sender;

            if (activeRb.Checked == false) {
                return;
            }

            // Runs only for the newly checked button, so one selection change sends exactly one
            // cmdREPRAND.
            SetPlayMode();
        }

        /// <summary>
        /// Sends the checked play-mode button's Value as the single byte of cmdREPRAND. Called on a
        /// selection change and before Play from stop or a short FF/FB step.
        /// </summary>
        private void SetPlayMode()
        {
            //Macro Label
            this.odenCtrl.CommandQue.Add(new OdenCommand("cmdREPRAND", (Byte)this.grpPlayMode.CheckedButton.Value));
        }

        /// <summary>
        /// Time Out後、出ているラベルを引っ込め、スクロールを再スタートさせる
        /// </summary>
        private void tmPushOutAndScroll_Tick(object sender, EventArgs e)
        {
            // Turning the timer off first makes it single-shot. The label comes from the Tag set
            // in actLabel_PushOutComplete.
            Timer tm = (Timer)sender;
            ActiveLabel actLabel;
            tm.Enabled = false;
            actLabel = (ActiveLabel)tm.Tag;
            actLabel.Scroll();
        }

        /// <summary>
        /// フォームが閉じられる時に、
        /// Hooked to FormClosing, because Mono's Application.Exit raises FormClosing but not FormClosed.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Resume data is written only when resume is on and a snapshot exists, so a session
            // with resume off does not call ResumeSave.
            if (this.resumeMode) {
                if (this.resumeInfo != null) {
                    odenCtrl.ResumeSave(RES_FILE, this.resumeInfo);
                }
            }

            //PushLabel制御のTimerを終了する
            for (int i = 0; i < this.themeData.ActiveLabelParam.Length; i++) {
                // Looked up by the Name in its theme parameters, so every label created in
                // InitStatusPanel is reached.
                ActiveLabel lb = (ActiveLabel)this.Controls[this.themeData.ActiveLabelParam[i].Name];
                lb.ActionCancel();
            }

            // The worker sees the flag within about one 100 ms sleep. An Invoke it attempts after
            // the window is gone is caught in MainThreadProc.
            this.mainThreadExitFlag = true;
            
        }

        /// <summary>
        /// 取得してきた情報で画面を更新する
        /// </summary>
        protected void UpdateScreen()
        {

            // Without a device there is no status to show.
            if (odenCom == null) {
                return;
            }
            ActiveLabel actLabel = null;

            //タイムアウト 5秒
            if (odenStatusInfo.LastUpdateTime.AddSeconds(5).CompareTo(DateTime.Now) < 0) {
                // If the status was last refreshed more than 5 seconds ago (for example 6 s), only
                // TIME OUT is shown and the rest of the screen is left untouched.
                actLabel = (ActiveLabel)Controls["actError"];
                actLabel.Text = "TIME OUT";
                actLabel.Visible = true;
                actLabel.Invalidate();
                actLabel.Update();
                return;
            }

            // Hides a TIME OUT left from an earlier pass once fresh status arrives.
            actLabel = (ActiveLabel)Controls["actError"];
            if (actLabel.Visible) {
                actLabel.Visible = false;
                actLabel.Invalidate();
                actLabel.Update();
            }
              
            //更新中はリターン
            if (updating) {
                return;
            }
            // From here to the end of the method the flag stays set. It is cleared on the last line,
            // or by MainThreadProc when an exception cuts the update short.
            updating = true;

            ModeIconDraw();


            actLabel = (ActiveLabel)Controls["actError"];
            // ERROR uses the same label and is set on every pass, so it replaces any TIME OUT
            // text.
            if (odenStatusInfo.ERROR == 0) {
                actLabel.Visible = false;
            }
            else {
                actLabel.Text = "ERROR";
                actLabel.Visible = true;
            }


            
            // Each play-time digit has its own label and animates only when its digit changes. For
            // example, going from 1:09 to 1:10 pushes out the seconds tens and units labels, but
            // neither minute label.
            actLabel = (ActiveLabel)Controls["actPlayTimeM10"];
            string tempStr = odenStatusInfo.Minute10;
            if (actLabel.Text != tempStr) {
                actLabel.NextText = tempStr;
                actLabel.AppearStyle = ActiveLabel.AppearStyles.Vertical;
                actLabel.PushOut();
            }

            actLabel = (ActiveLabel)Controls["actPlayTimeM1"];
            tempStr = odenStatusInfo.Minute1;
            if (actLabel.Text != tempStr) {
                actLabel.NextText = tempStr;
                actLabel.AppearStyle = ActiveLabel.AppearStyles.Vertical;
                actLabel.PushOut();
            }

            actLabel = (ActiveLabel)Controls["actPlayTimeS10"];
            tempStr = odenStatusInfo.Second10;
            if (actLabel.Text != tempStr) {
                actLabel.NextText = tempStr;
                actLabel.AppearStyle = ActiveLabel.AppearStyles.Vertical;
                actLabel.PushOut();
            }

            actLabel = (ActiveLabel)Controls["actPlayTimeS1"];
            tempStr = odenStatusInfo.Second1;
            if (actLabel.Text != tempStr) {
                actLabel.NextText = tempStr;
                actLabel.AppearStyle = ActiveLabel.AppearStyles.Vertical;
                actLabel.PushOut();
            }

            // The five status values are pushed out on every pass, even when they have not
            // changed.
            actLabel = (ActiveLabel)Controls["actS1Value"];
            actLabel.NextText = odenStatusInfo.Status[0];
            actLabel.PushOut();
            actLabel = (ActiveLabel)Controls["actS2Value"];
            actLabel.NextText = odenStatusInfo.Status[1];
            actLabel.PushOut();
            actLabel = (ActiveLabel)Controls["actS3Value"];
            actLabel.NextText = odenStatusInfo.Status[2];
            actLabel.PushOut();
            actLabel = (ActiveLabel)Controls["actS4Value"];
            actLabel.NextText = odenStatusInfo.Status[3];
            actLabel.PushOut();
            actLabel = (ActiveLabel)Controls["actS5Value"];
            actLabel.NextText = odenStatusInfo.Status[4];
            actLabel.PushOut();

            //ACTIVE MEDIA
            Boolean isUsbActive = false;
            // A media label is hidden when the medium is absent, dimmed when it is present but not
            // selected, and shown normally when selected.
            actLabel = (ActiveLabel)Controls["actMediaUSB"];
            if (odenStatusInfo.USBINS != 0) {
                actLabel.Show();
                if (odenStatusInfo.MDEVUSB != 0) {
                    isUsbActive = true;
                    actLabel.ForeColor = actLabel.Param.ForeColor;
                }
                else {
                    actLabel.ForeColor = actLabel.Param.DisableColor;
                }
            }
            else {
                actLabel.Hide();
            }
            actLabel.Invalidate();
            actLabel.Update();

            Boolean isSdActive = false;
            actLabel = (ActiveLabel)Controls["actMediaSD"];
            if (odenStatusInfo.SDINS != 0) {
                actLabel.Show();
                if (odenStatusInfo.MDEVSD != 0) {
                    isSdActive = true;
                    actLabel.ForeColor = actLabel.Param.ForeColor;
                }
                else {
                    actLabel.ForeColor = actLabel.Param.DisableColor;
                }
            }
            else {
                actLabel.Hide();
            }
            actLabel.Invalidate();
            actLabel.Update();

            //ACTIVE CNT
            int FolderCount = 0;
            int FileCount = 0;
            // When both media are selected, the SD counts win because they are assigned last. With
            // neither selected, both counts stay 0.
            if (isUsbActive) {
                FolderCount = this.odenStatusInfo.MediaInfo[0].FolderCount;
                FileCount = this.odenStatusInfo.MediaInfo[0].FileCount;
            }
            if (isSdActive) {
                FolderCount = this.odenStatusInfo.MediaInfo[1].FolderCount;
                FileCount = this.odenStatusInfo.MediaInfo[1].FileCount;
            }

            actLabel = (ActiveLabel)Controls["actFolderCount"];
            // D5 pads to five digits; for example 42 becomes 00042.
            tempStr = FolderCount.ToString("D5");
            if (actLabel.Text != tempStr) {
                actLabel.NextText = tempStr;
                actLabel.PushOut();
            }

            actLabel = (ActiveLabel)Controls["actFileCount"];
            tempStr = FileCount.ToString("D5");
            if (actLabel.Text != tempStr) {
                actLabel.NextText = tempStr;
                actLabel.PushOut();
            }

            actLabel = (ActiveLabel)Controls["actTitle"];
            tempStr = odenStatusInfo.PlayingTitle;
            PlayInfoTextPushOutProc(actLabel, tempStr);

            actLabel = (ActiveLabel)Controls["actArtist"];
            tempStr = odenStatusInfo.PlayingArtist;
            PlayInfoTextPushOutProc(actLabel, tempStr);

            actLabel = (ActiveLabel)Controls["actAlbum"];
            tempStr = odenStatusInfo.PlayingAlbum;
            PlayInfoTextPushOutProc(actLabel, tempStr);

            actLabel = (ActiveLabel)Controls["actCurrentFolder"];
            tempStr = odenStatusInfo.PlayingFolder;
            PlayInfoTextPushOutProc(actLabel, tempStr);

            actLabel = (ActiveLabel)Controls["actCurrentFile"];
            tempStr = odenStatusInfo.PlayingFile;
            //フォーマットは、ODEN2styleを想定しているので、この関数はODEN2 only
            if(actLabel.Text != tempStr){
                // The format marks are refreshed only when the file label changes.
                PlayInfoTextPushOutProc(actLabel, tempStr);

                tempStr = "???";
                string[] formatStr = { "actFormatMP3", "actFormatWMA", "actFormatAAC" };
                // An unknown codec leaves tempStr at ???, which matches no label, so all three
                // marks are dimmed.
                switch ((CODEC_ID)odenStatusInfo.WMAPLAY){
                    case CODEC_ID.CODEC_ID_MP3:
                        tempStr = formatStr[0];
                        break;
                    case CODEC_ID.CODEC_ID_WMA:
                        tempStr = formatStr[1];
                        break;
                    case CODEC_ID.CODEC_ID_AAC:
                        tempStr = formatStr[2];
                        break;
                }
                for (int i = 0; i < formatStr.Length; i++) {
                    actLabel = (ActiveLabel)Controls[formatStr[i]];
                    if (tempStr == formatStr[i]) {
                        actLabel.ForeColor = actLabel.Param.ForeColor;
                    }
                    else {
                        actLabel.ForeColor = actLabel.Param.DisableColor;
                    }
                    actLabel.Invalidate();
                    actLabel.Update();
                }
            }

            // Cleared here only when the update finishes normally. The early returns above happen
            // before the flag is set.
            updating = false;
        }

        private void ModeIconDraw()
        {
            Image image = null;

            if (image == null) {
                // Later checks override earlier ones, so FF or FB wins over play, pause or stop,
                // and the device-change icon wins over all of them.
                if (odenStatusInfo.PLAY == 1) {
                    image = ModeIconTable["MODE_PLAY"];
                }
                if (odenStatusInfo.PAUSE == 1) {
                    image = ModeIconTable["MODE_PAUSE"];
                }

                if (odenStatusInfo.STOP == 1) {
                    image = ModeIconTable["MODE_STOP"];
                }

                if (odenStatusInfo.FFP == 1) {
                    image = ModeIconTable["MODE_FF"];
                }

                if (odenStatusInfo.FBP == 1) {
                    image = ModeIconTable["MODE_FB"];
                }

                // Requires both media to be inserted, with the file flags and both device flags
                // zero for USB and for SD.
                if (odenStatusInfo.USBINS ==1 &&
                    odenStatusInfo.SDINS ==1 &&
                    odenStatusInfo.USBFILE ==0 &&
                    odenStatusInfo.SDFILE ==0 &&
                    odenStatusInfo.MDEVUSB ==0 &&
                    odenStatusInfo.MDEVSD ==0 &&
                    odenStatusInfo.PDEVUSB ==0 &&
                    odenStatusInfo.PDEVSD ==0) {
                    image = ModeIconTable["MODE_DEVICE_CHANGE"]; 
                }
                    
            }

            // When no flag matches, the icon from the previous pass stays.
            if (image != null) {
                ((PictureBox)this.Controls["pictMode"]).BackgroundImage = image;
            }

        }

        private void PlayInfoTextPushOutProc(ActiveLabel actLabel, string tempStr)
        {
            // A null string leaves the label as it is rather than blanking it.
            if (tempStr == null) {
                return;
            }

            // Stopping the label's timer cancels a pending scroll restart, because new text is
            // about to push out. actLabel_PushOutComplete starts the timer again if the new text
            // is too wide.
            if (actLabel.Text != tempStr) {
                actLabel.NextText = tempStr;
                ((Timer)this.timerTable[actLabel.Name]).Enabled = false;
                actLabel.PushOut();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing components also disposes the label timers and the popup menu that were
            // added to it.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets only the basic form properties and hooks Load, FormClosing and the drag handlers.
        /// Every skinned control is created later in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(410, 270);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Form1";
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Form1_MouseMove);
            this.ResumeLayout(false);

        }

    }
}
