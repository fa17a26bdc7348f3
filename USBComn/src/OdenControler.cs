/*
 * Runs a background thread that is the single place where device commands are executed and device
 * status is polled. Callers enqueue OdenCommand objects. The thread drains the queue, invoking
 * each command by name on the communication object, and when the queue is idle it refreshes
 * statusInfo about every 250 ms. That refresh reads the status bytes, then the play position, then
 * the media counts, and reads tag and file names only when the folder or file ID changes. Every
 * device call is made under one static monitor, which outside code can also hold through Lock and
 * Unlock. Init must be called before Start, and Stop ends the loop and waits for it.
 */
using System;
using System.Text;
using System.Threading;
using System.Reflection;


namespace USBComn
{
    public class OdenControler
    {
        
        private OdenCommandQue commandQue;
        private bool activeFlag;
        private bool threadIsLive;
        /// <summary>
        /// This is null when no usable default is configured, which makes Id3ByteDataToString
        /// detect the encoding from the data.
        /// </summary>
        private Encoding idTagDefaultEncoding;

        /// <summary>
        /// This is set by Init. Start does nothing while it is null.
        /// </summary>
        OdenCommunicationBase odenComn;


        // 状態制御用の情報
        private OdenStatusInfo statusInfo = new OdenStatusInfo();

        public OdenStatusInfo Status
        {
            get { return statusInfo; }
        }

        public OdenCommandQue CommandQue
        {
            get 
            {
                if (commandQue == null)
                {
                    commandQue = new OdenCommandQue();
                }
                return commandQue;
            }
        }

        private Thread joinThread;


        // Id3タグのデフォルトエンコードを保存しておく
        // 空文字列・未設定時は エンコードを自動判定する
        private string idTagDefaultEncodingString = "";

        // ID3タグのエンコードが指定されていない場合に
        // エンコードを判定する
        private TxtEnc txtEnc = new TxtEnc();


        public string IdTagDefaultEncoding
        {
            get 
            { 
                return idTagDefaultEncodingString;
            }
            set 
            {
                // A blank value only clears the Encoding object, which switches decoding to
                // detection. The stored name is left as it was.
                if (value == null || value.Trim() == "") // 空文字列
                {
                    idTagDefaultEncoding = null;
                    return;
                }

                try
                {
                    // An unknown name throws ArgumentException, which is caught below. Both the
                    // previous Encoding and the previous name then stay in effect.
                    idTagDefaultEncoding = System.Text.Encoding.GetEncoding(value);
                }
                catch (System.ArgumentException)
                {
                    // 使用できないエンコードだったらここで処理をやめる
                    return;
                }

                // 使用可能なエンコード名だったらここまで降りてくるので、文字列を保存しておく
                idTagDefaultEncodingString = value;

            }
        }


        // ロック用のオブジェクト
        private static object lockObject = new object();

        public static void Lock()
        {
            // The monitor is static, so it is shared by every controller instance and is the same
            // lock that guards each device call below. A caller holding it blocks the polling
            // thread, and Unlock must run on the thread that called Lock.
            System.Threading.Monitor.Enter(lockObject);
        }
        public static void Unlock()
        {
            System.Threading.Monitor.Exit(lockObject);
        }



        public OdenControler()
        {
            commandQue = new OdenCommandQue();
        }

        // コントローラにくっつける
        public void Init(OdenCommunicationBase newOdenComn)
        {
            this.odenComn = newOdenComn;
        }

        public void Start()
        {
            if (odenComn == null)
            {
                return;
            }

            // TOC再生にする
            odenComn.cmdSELTOC();


            threadIsLive = true;
            // Set before the thread runs, so a Stop right after Start is not undone by the thread.
            activeFlag = true;
            // Start does not check for an existing thread, so calling it twice starts a second
            // loop over the same queue.
            joinThread = new Thread(this.MainThread);
            joinThread.Start();
        }

        public void Stop()
        {
            // ループを抜けてスレッドを終了させる
            activeFlag = false;
            // Join blocks until the loop notices the cleared flag. Because ThreadSleep checks the
            // flag every 50 ms, the wait is at most one sleep step plus any device call already in
            // progress.
            if (joinThread != null)
            {
                joinThread.Join();
            }
            
        }

        public bool IsLiving
        {
            get
            {
                return this.threadIsLive;
            }
        }

        /// <summary>
        /// The loop gives queued commands priority. While the queue is non-empty, status polling
        /// does not run at all.
        /// </summary>
        private void MainThread()
        {
            while (activeFlag == true)
            {
                // 新規の処理
                if (commandQue.Count > 0)
                {
                    // キューが空になるまで実行する
                    while (commandQue.Count > 0)
                    {
                        OdenCommand workCmd = commandQue.GetFirst();
                        if (workCmd != null)
                        {
                            InvokeCommand(workCmd);
                            // A pause of 50 ms separates consecutive commands sent to the device.
                            ThreadSleep(1);
                        }
                    }
                }
                else
                {
                    try
                    {
                        // Failures are swallowed here, so a device that stops answering leaves
                        // statusInfo holding its last values instead of ending the thread.
                        GetStatus();
                    }
                    catch (Exception)
                    {
                        // 機器が応答しない: 次の周期で取り直す (LastUpdateTime は進まない)
                    }
                    ThreadSleep(5); // 50ms * 5 == 250ミリ秒
                }

            }

            // IsLiving becomes false only after the loop has exited.
            threadIsLive = false;
        }

        // 50ミリ秒ずつ count 回 sleepさせる
        private void ThreadSleep(int count)
        {
            for (int ii = 0; ii < count; ii++)
            {
                if (activeFlag == false)
                {
                    return;
                }
                Thread.Sleep(50);
            }
        }


        // ここで OD-EN「の」ステータスを取る
        private void GetStatus()
        {
            // ステータスを押し出す
            statusInfo.PushOut();

            // ステータスの取得
            byte[] rcvStatus = null;
            lock (lockObject)
            {
                rcvStatus = this.odenComn.getStatus();
            }

            // 最終更新時間
            statusInfo.LastUpdateTime = DateTime.Now;

            // A null reply leaves every flag at its previous value, although the play time and
            // counts below are still refreshed from those old flags.
            if (rcvStatus != null)
            {
                statusInfo.Status[0] = rcvStatus[0].ToString("X2");
                statusInfo.Status[1] = rcvStatus[1].ToString("X2");
                statusInfo.Status[2] = rcvStatus[2].ToString("X2");
                statusInfo.Status[3] = rcvStatus[3].ToString("X2");
                statusInfo.Status[4] = rcvStatus[4].ToString("X2");

                // Each flag is reduced to 0 or 1 by masking one bit. For example, rcvStatus[0] =
                // 0x05 gives PLAY = 1, STOP = 1 and PAUSE = 0.
                statusInfo.ERROR = (rcvStatus[0] & (int)STS1.STS1_ERROR) == 0 ? 0 : 1;
                statusInfo.SEARCH = (rcvStatus[0] & (int)STS1.STS1_SEARCH) == 0 ? 0 : 1;
                statusInfo.SEL_ID3 = (rcvStatus[0] & (int)STS1.STS1_SEL_ID3) == 0 ? 0 : 1;
                statusInfo.SEL_TOC = (rcvStatus[0] & (int)STS1.STS1_SEL_TOC) == 0 ? 0 : 1;
                statusInfo.DEC_ERR = (rcvStatus[0] & (int)STS1.STS1_DEC_ERR) == 0 ? 0 : 1;
                statusInfo.STOP = (rcvStatus[0] & (int)STS1.STS1_STOP) == 0 ? 0 : 1;
                statusInfo.PAUSE = (rcvStatus[0] & (int)STS1.STS1_PAUSE) == 0 ? 0 : 1;
                statusInfo.PLAY = (rcvStatus[0] & (int)STS1.STS1_PLAY) == 0 ? 0 : 1;

                statusInfo.USBINS = (rcvStatus[1] & (int)STS2.STS2_USBINS) == 0 ? 0 : 1;
                statusInfo.SDINS = (rcvStatus[1] & (int)STS2.STS2_SDINS) == 0 ? 0 : 1;
                statusInfo.USBFILE = (rcvStatus[1] & (int)STS2.STS2_USBFILE) == 0 ? 0 : 1;
                statusInfo.SDFILE = (rcvStatus[1] & (int)STS2.STS2_SDFILE) == 0 ? 0 : 1;
                statusInfo.MDEVUSB = (rcvStatus[1] & (int)STS2.STS2_MDEVUSB) == 0 ? 0 : 1;
                statusInfo.MDEVSD = (rcvStatus[1] & (int)STS2.STS2_MDEVSD) == 0 ? 0 : 1;
                statusInfo.PDEVUSB = (rcvStatus[1] & (int)STS2.STS2_PDEVUSB) == 0 ? 0 : 1;
                statusInfo.PDEVSD = (rcvStatus[1] & (int)STS2.STS2_PDEVSD) == 0 ? 0 : 1;

                statusInfo.BUSY = (rcvStatus[2] & (int)STS3.STS3_BUSY) == 0 ? 0 : 1;
                statusInfo.MCHNG = (rcvStatus[2] & (int)STS3.STS3_MCHNG) == 0 ? 0 : 1;
                statusInfo.ID3READY = (rcvStatus[2] & (int)STS3.STS3_ID3READY) == 0 ? 0 : 1;
                statusInfo.ID3RSID1 = (rcvStatus[2] & (int)STS3.STS3_ID3RSID1) == 0 ? 0 : 1;
                statusInfo.ID3RSID2 = (rcvStatus[2] & (int)STS3.STS3_ID3RSID2) == 0 ? 0 : 1;
                statusInfo.TINFUSB = (rcvStatus[2] & (int)STS3.STS3_TINFUSB) == 0 ? 0 : 1;
                statusInfo.TINFSD = (rcvStatus[2] & (int)STS3.STS3_TINFSD) == 0 ? 0 : 1;

                statusInfo.RPT_OFF = (rcvStatus[3] & (int)STS4.STS4_RPT_OFF) == 0 ? 0 : 1;
                statusInfo.RANDOM = (rcvStatus[3] & (int)STS4.STS4_RANDOM) == 0 ? 0 : 1;
                statusInfo.REP1 = (rcvStatus[3] & (int)STS4.STS4_REP1) == 0 ? 0 : 1;
                statusInfo.REPFOL = (rcvStatus[3] & (int)STS4.STS4_REPFOL) == 0 ? 0 : 1;

                statusInfo.CLK12MOUT = (rcvStatus[4] & (int)STS5.STS5_12MOUT) == 0 ? 0 : 1;
                statusInfo.WDT_RFLG = (rcvStatus[4] & (int)STS5.STS5_WDT_RFLG) == 0 ? 0 : 1;
                // Unlike the other fields, WMAPLAY keeps the raw masked bits, 0x00, 0x10, 0x20 or
                // 0x30, so it can be compared directly with CODEC_ID. For example, byte 0x1C gives
                // WMAPLAY = 0x10 (WMA), FBP = 1 and FFP = 1.
                statusInfo.WMAPLAY = (rcvStatus[4] & (int)STS5.STS5_WMAPLAY_BITS);
                statusInfo.FBP = (rcvStatus[4] & (int)STS5.STS5_FBP) == 0 ? 0 : 1;
                statusInfo.FFP = (rcvStatus[4] & (int)STS5.STS5_FFP) == 0 ? 0 : 1;
                statusInfo.STS5_BIT1 = (rcvStatus[4] & (int)STS5.STS5_MEMOP) == 0 ? 0 : 1;
                statusInfo.RES_ERR = (rcvStatus[4] & (int)STS5.STS5_RES_ERR) == 0 ? 0 : 1;

                // The reply must be at least six bytes long. Byte 5 supplies the volume from its
                // low five bits, giving a value from 0 to 31.
                statusInfo.VOLINF = (rcvStatus[5] & 0x1F);
            }



            // 再生時間を取りに行く
            UpdatePlayTime();


            // USBのファイル数・フォルダ数を取りに行く
            UsbCountDetect();
            SdCountDetect();


            // Tags and names are fetched only when the track identity changes, which keeps the 250
            // ms poll cheap. Going from stopped (0/0) to a track counts as a change.
            if(statusInfo.BeforeFolderId != statusInfo.FolderId || statusInfo.BeforeFileId != statusInfo.FileId)
            {
                // 直前のIDが変わっていたら
                // ID3タグを取りに行く
                UpdatePlayTitle();

                // The cast keeps the value as it is. A value of 0x30, which matches no CODEC_ID
                // member, still gets stored.
                statusInfo.PlayingCodecId = (CODEC_ID)statusInfo.WMAPLAY;
            }


        }

        // タグ情報を更新する
        private void UpdatePlayTitle()
        {
            // タグ情報のデフォルトを作っておく
            string strTitle = "-";
            string strArtist = "-";
            string strAlbum = "-";


            // 曲タイトルとか
            string tmpTitle = "-";

            // A field that cannot be read or decodes to an empty string falls back to "-".
            byte[] byteTitle, byteArtist, byteAlbum, byteFolder, byteFile;


            // ID3タグ情報を作る
            lock (lockObject)
            {

                // 引数になるべくなにも渡さないようにするため、
                // 先にここでTagEncodeを呼ぶ
                odenComn.getEncode();


                // ID3タグがあるときだけ
                if (statusInfo.ID3READY != 0)
                {

                    // 曲タイトルとか
                    byteTitle = odenComn.getId3Title();
                    tmpTitle = Id3ByteDataToString(byteTitle);
                    if(tmpTitle.Length > 0)
                    {
                        strTitle = tmpTitle;
                    }

                    byteArtist = odenComn.getId3Artist();
                    tmpTitle = Id3ByteDataToString(byteArtist);
                    if(tmpTitle.Length > 0)
                    {
                        strArtist = tmpTitle;
                    }

                    byteAlbum = odenComn.getId3Album();
                    tmpTitle = Id3ByteDataToString(byteAlbum);
                    if(tmpTitle.Length > 0)
                    {
                        strAlbum = tmpTitle;
                    }
                }
            }

            // 違うときだけ上書きする
            if (statusInfo.PlayingTitle != strTitle)
            {
                statusInfo.PlayingTitle = strTitle;
            }
            if (statusInfo.PlayingArtist != strArtist)
            {
                statusInfo.PlayingArtist = strArtist;
            }
            if (statusInfo.PlayingAlbum != strAlbum)
            {
                statusInfo.PlayingAlbum = strAlbum;
            }

            // フォルダ名を取得
            byteFolder = null;
            lock (lockObject)
            {
                byteFolder = odenComn.getFolderName();
            }
            // Folder and file names are decoded by Util.ConvOdenFileName, not by the ID3 encoding
            // logic below, and each name is read in its own locked block.
            tmpTitle = Util.ConvOdenFileName(byteFolder);
            if(tmpTitle.Length == 0)
            {
                tmpTitle = "-";
            }
            if(statusInfo.PlayingFolder != tmpTitle)
            {
                statusInfo.PlayingFolder = tmpTitle;
            }

            // ファイル名を取得
            byteFile = null;
            lock (lockObject)
            {
                byteFile = odenComn.getFileName();
            }
            tmpTitle = Util.ConvOdenFileName(byteFile);
            if(tmpTitle.Length == 0)
            {
                tmpTitle = "-";
            }
            if (statusInfo.PlayingFile != tmpTitle)
            {
                statusInfo.PlayingFile = tmpTitle;
            }


        }


        /// <summary>
        /// The decoding is chosen in this order. WMA playback forces big-endian UTF-16. Otherwise
        /// the configured default encoding is used, then TxtEnc detection, and finally
        /// Encoding.Default.
        /// </summary>
        private String Id3ByteDataToString(byte[] srcByteData)
        {
            // idTagDefaultEncodingが未設定なら 自動判定する

            Encoding decodeEncoding = idTagDefaultEncoding;

            if (statusInfo.WMAPLAY == (int)CODEC_ID.CODEC_ID_WMA)
            {
                // WMAの場合、ビッグエンディアンしかないので戻しておく
                decodeEncoding = Encoding.BigEndianUnicode;
            }



            string str = null;

            // バイト順を反転しておく
            byte[] tmpByteData = Util.ByteReverse(srcByteData, srcByteData.Length / 2);


            if (tmpByteData == null || tmpByteData.Length == 0)
            {
                return "";
            }

            // 最低限のチェック
            if (tmpByteData[0] == 0x00) // 1バイト目が0ならどうしようもない
            {
                // 2バイト目が0でなければ 16bitの文字として意味があるので通す
                if (tmpByteData.Length >= 2)
                {
                    if (tmpByteData[1] == 0x00)
                    {
                        return "";
                    }
                }
                else
                {
                    // 1バイトしかない場合
                    return "";
                }
            }

            // Encodeが指定されていなかったら ここで変更してみる。
            if (decodeEncoding == null)
            {
                // tmpByteData is passed by ref, so the detector may replace the array that is then
                // decoded.
                decodeEncoding = this.txtEnc.SetFromByteArray(ref tmpByteData);

                // SetFromByteArrayでnullを拾うと中国語とかで文字化けします！！！
                if(decodeEncoding == null)
                {
                    decodeEncoding = Encoding.Default;
                }
            }


            str = decodeEncoding.GetString(tmpByteData);


            //「NULL」が入っているので消しておく 
            str = str.Replace("\0", "");

            return str;
        }





        // 「再生時間に変化があった場合 再生時間を表示させる」
        // それだけ
        private void UpdatePlayTime()
        {
            // MCHNG clear means no play information is requested from the device. The time shows
            // 0:00, and the IDs are zeroed only if STOP is set.
            if (statusInfo.MCHNG == 0)
            {
                if(statusInfo.STOP != 0)
                {
                    statusInfo.FolderId = 0;
                    statusInfo.FileId = 0;
                }

                statusInfo.Minute10 = "0";
                statusInfo.Minute1 = "0";
                statusInfo.Second10 = "0";
                statusInfo.Second1 = "0";
                return;
            }


            byte[] rcvPlayInfo = null;
            lock (lockObject)
            {
                // The reply needs at least six bytes, because indexes 0 to 5 are read without a
                // null or length check.
                rcvPlayInfo = odenComn.getPlayInfo();
            }

            // 少し待つ
            System.Threading.Thread.Sleep(50);

            if (statusInfo.STOP != 0)
            {
                // 停止中は0/0に戻る
                statusInfo.FolderId = 0;
                statusInfo.FileId = 0;
            }
            else
            {
                // Both IDs are 16-bit little-endian values. For example, bytes [0] = 0x05 and [1]
                // = 0x01 give FolderId 0x0105, which is 261.
                statusInfo.FolderId = (rcvPlayInfo[1] << 8) + rcvPlayInfo[0];
                statusInfo.FileId = (rcvPlayInfo[3] << 8) + rcvPlayInfo[2];
            }

            // Bytes 4 and 5 hold seconds and minutes as two BCD digits each, and each nibble is
            // printed as one hex digit. For example, [5] = 0x03 and [4] = 0x27 display as 03:27.
            statusInfo.Minute10 = ((rcvPlayInfo[5] >> 4) & 0x0F).ToString("X1");
            statusInfo.Minute1 = (rcvPlayInfo[5] & 0x0F).ToString("X1");
            statusInfo.Second10 = ((rcvPlayInfo[4] >> 4) & 0x0F).ToString("X1");
            statusInfo.Second1 = (rcvPlayInfo[4] & 0x0F).ToString("X1");
        }

        // SDカードの、ファイル数・フォルダ数を取りに行く
        // ステータスが変わっていない限りは実行しない
        private void SdCountDetect()
        {
            // MediaInfo[1] is the SD slot. No card present resets its counts on every poll.
            if (statusInfo.SDINS == 0)
            {
                statusInfo.MediaInfo[1].FileCount = 0;
                statusInfo.MediaInfo[1].FolderCount = 0;
                return;
            }

            // フォルダ数を更新していないなら
            if (statusInfo.MediaInfo[1].FolderCount == 0)
            {
                // ファイル数・フォルダ数が検出できていたら フォルダ数・ファイル数の数値をとりに行く
                if (statusInfo.TINFSD == 1)
                {
                    // フォルダ数・ファイル数を取得
                    byte[] byteArr = null;
                    lock (lockObject)
                    {
                        byteArr = odenComn.getSdFolFileCount();
                    }

                    // 5,4,3,2をファイル数にする
                    statusInfo.MediaInfo[1].FileCount = ((byteArr[5] << 24) +
                                                        (byteArr[4] << 16) +
                                                        (byteArr[3] << 8) +
                                                        byteArr[2]);
                    // 1,0がフォルダ数
                    statusInfo.MediaInfo[1].FolderCount = (byteArr[1] << 8) + byteArr[0];
                }
                else
                {
                    statusInfo.MediaInfo[1].FileCount = 0;
                    statusInfo.MediaInfo[1].FolderCount = 0;
                }
            }
        }
        // USBメモリの、ファイル数・フォルダ数を取りに行く
        // ステータスが変わっていない限りは実行しない
        private void UsbCountDetect()
        {
            // This mirrors SdCountDetect, using MediaInfo[0], USBINS and TINFUSB for the USB slot.
            if (statusInfo.USBINS == 0)
            {
                statusInfo.MediaInfo[0].FileCount = 0;
                statusInfo.MediaInfo[0].FolderCount = 0;
                return;
            }
            // フォルダ数を更新していないなら
            if (statusInfo.MediaInfo[0].FolderCount == 0)
            {
                // ファイル数・フォルダ数が検出できていたら フォルダ数・ファイル数の数値をとりに行く
                if (statusInfo.TINFUSB == 1)
                {
                    // フォルダ数・ファイル数を取得
                    byte[] byteArr = null;
                    lock (lockObject)
                    {
                        byteArr = odenComn.getUsbFolFileCount();
                    }

                    // 5,4,3,2をファイル数にする
                    statusInfo.MediaInfo[0].FileCount = ((byteArr[5] << 24) +
                                                        (byteArr[4] << 16) +
                                                        (byteArr[3] << 8) +
                                                        byteArr[2]);
                    // 1,0がフォルダ数
                    statusInfo.MediaInfo[0].FolderCount = (byteArr[1] << 8) + byteArr[0];
                }
                else
                {
                    statusInfo.MediaInfo[0].FileCount = 0;
                    statusInfo.MediaInfo[0].FolderCount = 0;
                }
            }
        }


        // 指定したコマンドを実行する
        private void InvokeCommand(OdenCommand targetCmd)
        {
            // リフレクションしちゃいます メソッド呼んじゃいます
            if (odenComn == null)
            {
                return;
            }

            // 通信クラスのメソッドを拾いに行く
            Type t = odenComn.GetType();
            // The command name is matched against public methods of the object's runtime type. A
            // name that matches nothing is dropped silently, with no error reported to whoever
            // queued it.
            MethodInfo info = t.GetMethod(targetCmd.Command);
            if (info == null)
            {
                return;
            }
            // リフレクション終わり

            lock (lockObject)
            {
                // 実行
                info.Invoke(odenComn, targetCmd.Parameter);
            }

        }



        // ============R E S U M E===
        private ResumeInfo CreateResumeInfo()
        {
            return new ResumeInfo_BU94XX();
        }

        public byte[] ResumeSave(string filename)
        {
            // Passing null makes the overload below read the resume data from the device.
            return ResumeSave(filename, null);
        }
        public byte[] ResumeSave(string filename, byte[] resumeBytes)
        {
            ResumeInfo info = this.CreateResumeInfo();

            // When caller-supplied bytes are given, the device is not contacted at all, and those
            // same bytes are parsed, saved and returned.
            if (resumeBytes == null)
            {
                // 指定がなければ機器から取得する
                lock (lockObject)
                {
                    resumeBytes = odenComn.getResumeInfo();
                }
            }


            info.Parse(resumeBytes);

            info.Save(filename);

            return resumeBytes;
        }

        public byte[] ResumeLoad(string filename)
        {
            byte[] ret = null;
            ResumeInfo info = CreateResumeInfo();

            // When Load reports failure, the method returns null instead of partial data.
            if (info.Load(filename))
            {
                ret = info.GetResumeData();
            }

            return ret;
        }

    }
}
