/*
 * Drives a device behind a USB bulk bridge. Commands are hex strings taken from a table and packed
 * into 64-byte packets on pipe 0, and replies come back in 64-byte packets on pipe 1. open must
 * run before any transfer: it opens the first \\.\ezusb-N device, downloads firmware from I2C.bix
 * when the string descriptors don't match, and then creates both pipes. Write-only commands go
 * through SendCommand. Reads go through ReadCommand, which writes the register request, waits 50
 * ms, asks for a byte count and gathers the bytes from response packets. The nested FxControl
 * classes wrap CreateFile and DeviceIoControl, and the pipes share the one device handle that
 * close releases.
 */
using System;
using System.Timers;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;


namespace USBComn
{
	/// <summary>
	/// CommandSetup and open must both have run before the status, name and resume methods are
	/// used, because those methods rely on the command template fields and on the two pipes.
	/// </summary>
	public class Fx2Communication : OdenCommunicationBase
	{
		#region "定数"	
		/// <summary>
		/// Packet header bytes: byte 0 of every 64-byte packet is CMD_WRITE, CMD_READ or
		/// CMD_STSREAD, and SendCommand and ReadCommand put SLAVE in byte 2 after the length in
		/// byte 1.
		/// </summary>
		private const byte SLAVE			= 0x40;
		private const byte CMD_WRITE		= 0x10;
		private const byte CMD_READ			= 0x11;
		private const byte CMD_PORTWRITE	= 0x14;
		private const byte CMD_PORTREAD		= 0x15;
		private const byte CMD_STSREAD		= 0x70;
		private const byte ID_CNT			= 0x90;
		private const byte ID_END			= 0x91;
		/// <summary>
		/// ReadCommand checks byte 1 of each response packet against ID_TOUT and ID_ERR and throws
		/// on either; only a zero in that byte is taken as a data packet.
		/// </summary>
		private const byte ID_TOUT			= 0x9e;
		private const byte ID_ERR			= 0x9f;
		#endregion
		//===========================================================
		// 変数
		//===========================================================
		#region "変数"
		private FxControl.USBPipe	m_hCmdPIPE;
		/// <summary>
		/// Pipe 0 carries command packets and pipe 1 carries response packets; open creates both,
		/// and both go through the single handle held by m_USB.
		/// </summary>
		private FxControl.USBPipe	m_hResPIPE;
		private FxControl.USBDevice	m_USB;

		/// <summary>
		/// Only ReloadPlayInfo sets this cache; getPlayInfo reads fresh data without updating it.
		/// </summary>
		private byte[]	playInfo;
		#endregion
		//===========================================================
		// メソッド
		//===========================================================
		//-----------------------------------------------------------
		/// コンストラクタ
		//-----------------------------------------------------------
		public Fx2Communication()
		{
			m_hCmdPIPE	= null;
			m_hResPIPE	= null;
		}
		//-------------------------------------------------
		/// コマンドセットアップ
		//-------------------------------------------------
		public override bool CommandSetup(object source)
		{
			// Throws InvalidCastException when source is not a Hashtable. A missing key stores a
			// null template, which throws only later, when ReadCommand parses it or string.Format
			// uses it. The method returns true whenever it completes.
			System.Collections.Hashtable commandTable = (System.Collections.Hashtable)source;

			m_CMD_READ_PLAY_INFO = (string)commandTable["CMD_READ_PLAY_INFO"];
			m_CMD_READ_STATUS0 = (string)commandTable["CMD_READ_STATUS0"];
			m_CMD_READ_STATUS1 = (string)commandTable["CMD_READ_STATUS1"];
			m_CMD_READ_ID3_TITLE = (string)commandTable["CMD_READ_ID3_TITLE"];
			m_CMD_READ_ID3_ARTIST = (string)commandTable["CMD_READ_ID3_ARTIST"];
			m_CMD_READ_ID3_ALBUM = (string)commandTable["CMD_READ_ID3_ALBUM"];
			m_CMD_READ_FILE_NAME = (string)commandTable["CMD_READ_FILE_NAME"];
			m_CMD_READ_FOLDER_NAME = (string)commandTable["CMD_READ_FOLDER_NAME"];
			m_CMD_EXEC_READ_ID3_TITLE = (string)commandTable["CMD_EXEC_READ_ID3_TITLE"];
			m_CMD_EXEC_READ_ID3_ARTIST = (string)commandTable["CMD_EXEC_READ_ID3_ARTIST"];
			m_CMD_EXEC_READ_ID3_ALBUM = (string)commandTable["CMD_EXEC_READ_ID3_ALBUM"];
			m_CMD_EXEC_READ_FILE_NAME = (string)commandTable["CMD_EXEC_READ_FILE_NAME"];
			m_CMD_EXEC_READ_FOLDER_NAME = (string)commandTable["CMD_EXEC_READ_FOLDER_NAME"];
			m_CMD_READ_ENCODE = (string)commandTable["CMD_READ_ENCODE"];
			m_CMD_READ_PRECOM = (string)commandTable["CMD_READ_PRECOM"];
			m_CMD_BUFF_READ_NAME = (string)commandTable["CMD_BUFF_READ_NAME"];
			m_CMD_SET_MEMOP = (string)commandTable["CMD_SET_MEMOP"];
			m_CMD_EXEC_MEMOP = (string)commandTable["CMD_EXEC_MEMOP"];
			m_CMD_BUFF_READ_MEM = (string)commandTable["CMD_BUFF_READ_MEM"];
			m_CMD_PLAY = (string)commandTable["CMD_PLAY"];
			m_CMD_PAUSE = (string)commandTable["CMD_PAUSE"];
			m_CMD_STOP = (string)commandTable["CMD_STOP"];
			m_CMD_FF_PLAY = (string)commandTable["CMD_FF_PLAY"];
			m_CMD_FF = (string)commandTable["CMD_FF"];
			m_CMD_FB_PLAY = (string)commandTable["CMD_FB_PLAY"];
			m_CMD_FB = (string)commandTable["CMD_FB"];
			m_CMD_FOLDER_PLUS_PLAY = (string)commandTable["CMD_FOLDER_PLUS_PLAY"];
			m_CMD_FOLDER_PLUS = (string)commandTable["CMD_FOLDER_PLUS"];
			m_CMD_FOLDER_MINUS_PLAY = (string)commandTable["CMD_FOLDER_MINUS_PLAY"];
			m_CMD_FOLDER_MINUS = (string)commandTable["CMD_FOLDER_MINUS"];
			m_CMD_10_PLUS_PLAY =(string) commandTable["CMD_10_PLUS_PLAY"];
			m_CMD_10_PLUS = (string)commandTable["CMD_10_PLUS"];
			m_CMD_10_MINUS_PLAY = (string)commandTable["CMD_10_MINUS_PLAY"];
			m_CMD_10_MINUS = (string)commandTable["CMD_10_MINUS"];
			m_CMD_SEL_ID3_ON = (string)commandTable["CMD_SEL_ID3_ON"];
			m_CMD_SEL_ID3_OFF = (string)commandTable["CMD_SEL_ID3_OFF"];
			m_CMD_REPEAT = (string)commandTable["CMD_REPEAT"];
			m_CMD_RANDOM = (string)commandTable["CMD_RANDOM"];
			m_CMD_CHNG_DEV = (string)commandTable["CMD_CHNG_DEV"];
			m_CMD_REPRAND = (string)commandTable["CMD_REPRAND"];
			m_CMD_SET_VOL = (string)commandTable["CMD_SET_VOL"];
			m_CMD_SET_RPM = (string)commandTable["CMD_SET_RPM"];
			m_CMD_SET_RPM_ATTENUATE = (string)commandTable["CMD_SET_RPM_ATTENUATE"];
			m_CMD_EQ_OFF = (string)commandTable["CMD_EQ_OFF"];
			m_CMD_EQ_POPS = (string)commandTable["CMD_EQ_POPS"];
			m_CMD_EQ_JAZZ = (string)commandTable["CMD_EQ_JAZZ"];
			m_CMD_EQ_ROCK = (string)commandTable["CMD_EQ_ROCK"];
			m_CMD_EQ_CLASSIC = (string)commandTable["CMD_EQ_CLASSIC"];
			m_CMD_EQ_RnB = (string)commandTable["CMD_EQ_RnB"];
			m_CMD_EQ_BOOST_OFF = (string)commandTable["CMD_EQ_BOOST_OFF"];
			m_CMD_EQ_BASS_BOOST_1 = (string)commandTable["CMD_EQ_BASS_BOOST_1"];
			m_CMD_EQ_POPS_BOOST = (string)commandTable["CMD_EQ_POPS_BOOST"];
			m_CMD_EQ_JAZZ_BOOST = (string)commandTable["CMD_EQ_JAZZ_BOOST"];
			m_CMD_EQ_ROCK_BOOST = (string)commandTable["CMD_EQ_ROCK_BOOST"];
			m_CMD_EQ_CLASSIC_BOOST = (string)commandTable["CMD_EQ_CLASSIC_BOOST"];
			m_CMD_EQ_RnB_BOOST = (string)commandTable["CMD_EQ_RnB_BOOST"];
			m_CMD_EQ_BASS_BOOST_2 = (string)commandTable["CMD_EQ_BASS_BOOST_2"];
			
			m_CMD_SEL_TOC = (string)commandTable["CMD_SEL_TOC"];
			m_CMD_SET_DIRECT = (string)commandTable["CMD_SET_DIRECT"];
			m_CMD_GET_DIRECT = (string)commandTable["CMD_GET_DIRECT"];
			m_CMD_PLAY_DIRECT = (string)commandTable["CMD_PLAY_DIRECT"];
			m_CMD_GET_ID3 = (string)commandTable["CMD_GET_ID3"];
			m_CMD_READ_REST_NUM = (string)commandTable["CMD_READ_REST_NUM"];
			m_CMD_READ_FOLDER_INFO = (string)commandTable["CMD_READ_FOLDER_INFO"];
			m_CMD_READ_FILE_INFO = (string)commandTable["CMD_READ_FILE_INFO"];
			m_CMD_READ_CLUST = (string)commandTable["CMD_READ_CLUST"];
			m_CMD_EXEC_READ_CLUST = (string)commandTable["CMD_EXEC_READ_CLUST"];
			//ファストシークリングシナリオ用
			m_CMD_FFP_START = (string)commandTable["CMD_FFP_START"];
			m_CMD_FFP_STOP = (string)commandTable["CMD_FFP_STOP"];
			m_CMD_FBP_START = (string)commandTable["CMD_FBP_START"];
			m_CMD_FBP_STOP = (string)commandTable["CMD_FBP_STOP"];

			//DVA対応
			m_CMD_READ_RESUME_INFO = (string)commandTable [ "CMD_READ_RESUME_INFO" ];
			m_CMD_SET_RESUME_INFO_1 = (string)commandTable [ "CMD_SET_RESUME_INFO_1" ];
			m_CMD_SET_RESUME_INFO_2 = (string)commandTable [ "CMD_SET_RESUME_INFO_2" ];
			m_CMD_SET_RESUME_INFO_3 = (string)commandTable [ "CMD_SET_RESUME_INFO_3" ];
			m_CMD_SET_RESUME_INFO_4 = (string)commandTable [ "CMD_SET_RESUME_INFO_4" ];
			m_CMD_SET_RESUME_INFO_5 = (string)commandTable [ "CMD_SET_RESUME_INFO_5" ];
			m_CMD_SET_RESUME_INFO_6 = (string)commandTable [ "CMD_SET_RESUME_INFO_6" ];
			m_CMD_SET_RESUME_INFO_7 = (string)commandTable [ "CMD_SET_RESUME_INFO_7" ];
			m_CMD_PLAY_RESUME = (string)commandTable [ "CMD_PLAY_RESUME" ];
			m_CMD_READ_VERSION = (string)commandTable [ "CMD_READ_VERSION" ];

			return true;
		}
		//-------------------------------------------------
		/// USBドライバオープン
		//-------------------------------------------------
		public override void open()
		{
			// ドライバオブジェクト生成
			m_USB = new FxControl.USBDevice();
			// On failure the handle is closed before the exception is thrown. Init can also throw
			// on its own if the firmware file cannot be opened.
			if( !m_USB.Init() ) {
				m_USB.Term();
				throw( new Exception("USB デバイスがオープンできません") );
			}
			// コマンド転送用オブジェクト生成
			m_hCmdPIPE = m_USB.MakePipe( 0x00 );
			// MakePipe returns null here only when the device handle is invalid, since a new pipe
			// always starts uninitialised.
			if( m_hCmdPIPE == null ) {
				// 異常ならクローズ(リソース解放)
				m_USB.Term();
				throw( new Exception("CMD パイプが生成できません") );
			}
			// レスポンス取得用オブジェクト生成
			m_hResPIPE = m_USB.MakePipe( 0x01 );
			// If the response pipe fails, the command pipe is marked invalid and dropped before
			// the exception is raised.
			if( m_hResPIPE == null ) {
				// 異常ならクローズ(リソース解放)
				m_hCmdPIPE.Term();
				m_hCmdPIPE = null;
				throw( new Exception("RES パイプが生成できません") );
			}
		}
		//-------------------------------------------------
		/// USBドライバクローズ
		//-------------------------------------------------
		public override void close()
		{
			// Closing the device handle covers the pipes too, because USBPipe.Term only marks a
			// pipe number invalid and never closes a handle.
			m_USB.Term();
		
			base.close ();
		}
		//-------------------------------------------------
		/// シグナルステータス取得
		//-------------------------------------------------
		public override byte[] getStatus()
		{
			return ReadCommand( m_CMD_READ_STATUS0 );
		}
		//-------------------------------------------------
		///  n-シグナルステータス取得
		//-------------------------------------------------
		public override byte getStatus1()
		{
			byte[] bufAry;
			bufAry = ReadCommand( m_CMD_READ_STATUS1 );
			// Returns the first byte of the reply; the reply length comes from the two-hex-digit
			// prefix of the CMD_READ_STATUS1 template.
			return( bufAry[ 0 ] );
		}
		//-------------------------------------------------
		/// ｽﾃｰﾀｽ,ｶﾚﾝﾄﾌｫﾙﾀ,ﾌｧｲﾙ,ｻｲｽﾞ,再生時間 情報を一度に取得
		//-------------------------------------------------
		public override byte[] getPlayInfo()
		{
			return ReadCommand( m_CMD_READ_PLAY_INFO );
		}
		//-------------------------------------------------
		///  ｽﾃｰﾀｽ,ｶﾚﾝﾄﾌｫﾙﾀ,ﾌｧｲﾙ,ｻｲｽﾞ,再生時間 を無条件で再取得
		//-------------------------------------------------
		public override byte[] ReloadPlayInfo()
		{
			playInfo = ReadCommand(m_CMD_READ_PLAY_INFO );
			return playInfo;
		}
		//-------------------------------------------------
		///  指定開始オフセットの任意の数だけ取得
		//-------------------------------------------------
		public override byte[] getAnyStatus( int offset, int getBytes )
		{
			string	cmd;
			// Builds a ReadCommand string: getBytes as the read count, then the register bytes 5E
			// and the offset. For example, offset 5 with getBytes 1 gives "01,5E05". Both values
			// must be 0 to 255 so that "X2" yields exactly two digits each.
			cmd = string.Format( "{0},5E{1}",
								 getBytes.ToString("X2"), offset.ToString("X2") );
			// コマンド取得
			return ReadCommand( cmd );
		}
		//-------------------------------------------------
		///  音量取得
		//-------------------------------------------------
		public override int getVolume()
		{
			byte[] val;

			val = getAnyStatus( 5, 0x01 );

			// Keeps the low five bits of status byte 5, so the volume is in the range 0 to 31.
			return( (byte)(val[ 0 ] & 0x1f) );
		}
		//-------------------------------------------------
		///  EQ取得
		//-------------------------------------------------
		public override byte getEqualizer()
		{
			// Shifts the high nibble of status byte 6 down, giving 0 to 15, the same range as
			// OdenStatusInfo.EqualizerConst; for example, 0x9A gives 9.
			return (byte)( getAnyStatus( 6, 0x01 )[0] >> 4 );
		}
		//-------------------------------------------------
		/// 再生ファイルのエンコード取得
		//-------------------------------------------------
		public override byte getEncode()
		{
			byte[] val;
			val = ReadCommand( m_CMD_READ_ENCODE );
			return( val[ 0 ] );
		}
		//-------------------------------------------------
		/// 再生ファイルのプリコンパイル取得
		//-------------------------------------------------
		public override byte getPrecom()
		{
			byte[] val;
			val = ReadCommand( m_CMD_READ_PRECOM );
			return( val[ 0 ] );
		}
		//-------------------------------------------------
		/// ファイル名、フォルダ名取得時処理
		//-------------------------------------------------
		protected override byte[] ReadName( string cmd )
		{
			byte[]	dat;
			// Resends the name request and rereads the name buffer, with 100 ms between them, for
			// as long as getPrecom reports 1. There is no retry limit, and the data returned is
			// from the last pass.
			do {
				SendCommand( cmd );
				Thread.Sleep( 100 );
				dat = ReadCommand( m_CMD_BUFF_READ_NAME );
			} while( getPrecom() == 1 );
			return( dat );
		}
		//-------------------------------------------------
		/// レジューム情報コマンド転送
		//-------------------------------------------------
		public override byte[] getResumeInfo()
		{
			byte[]	val;
			val = ReadCommand( m_CMD_READ_RESUME_INFO );
			return ( val );

		}
		//-------------------------------------------------
		/// レジューム情報コマンド転送
		//-------------------------------------------------
		public override void setResumeInfo( byte[] dat )
		{
			// Splits dat into seven 6-byte slices at offsets 0, 6, ... 36, covering bytes 0 to 41.
			// Each slice's getHex result fills its own template, and every send is followed by 100
			// ms, so the call takes at least 700 ms.
			SendCommand( string.Format( m_CMD_SET_RESUME_INFO_1, getHex( dat, 0, 6 ) ) );
			// コマンドに対する時間マージンを付加(ODをつぶさないため)
			Thread.Sleep( 100 );

			SendCommand( string.Format( m_CMD_SET_RESUME_INFO_2, getHex( dat, 6, 6 ) ) );
			Thread.Sleep( 100 );

			SendCommand( string.Format( m_CMD_SET_RESUME_INFO_3, getHex( dat, 12, 6 ) ) );
			Thread.Sleep( 100 );

			SendCommand( string.Format( m_CMD_SET_RESUME_INFO_4, getHex( dat, 18, 6 ) ) );
			Thread.Sleep( 100 );

			SendCommand( string.Format( m_CMD_SET_RESUME_INFO_5, getHex( dat, 24, 6 ) ) );
			Thread.Sleep( 100 );

			SendCommand( string.Format( m_CMD_SET_RESUME_INFO_6, getHex( dat, 30, 6 ) ) );
			Thread.Sleep( 100 );

			SendCommand( string.Format( m_CMD_SET_RESUME_INFO_7, getHex( dat, 36, 6 ) ) );
			Thread.Sleep( 100 );
		}
		//-------------------------------------------------
		/// コマンド送信
		//-------------------------------------------------
		public override void SendCommand( string cmd )
		{
			byte[]	buf = new byte[64];
			byte 	len;
			string	strCmd;
			byte	bDat, idx;
			
			// Every two characters of cmd form one byte, with no count prefix or separator. So
			// "5E05" gives len 2 and the payload bytes 0x5E and 0x05.
			len = (byte)(cmd.Length / 2);
			
			buf[ 0 ] = CMD_WRITE;					// write command
			buf[ 1 ] = len;							// length
			buf[ 2 ] = SLAVE;						// slave address
			
			idx = 0;
			strCmd = cmd;
			// The payload starts at byte 3, after the three header bytes, so the 64-byte buffer
			// holds at most 61 payload bytes.
			do {
				string	str;
				
				str = strCmd.Substring( 0, 2 );
				if( str.Length < 2 ) {
					break;
				}
				strCmd = strCmd.Substring( 2 );
				// HEX文字列から16進数値に変換しコマンド格納
				bDat = byte.Parse( str, System.Globalization.NumberStyles.AllowHexSpecifier );
				buf[ 3 + idx ] = bDat;
				idx++;
			} while( strCmd != "" );
			
			// The whole 64-byte buffer is sent whatever len is, and unused bytes stay zero.
			m_hCmdPIPE.Write( buf, 64 );
		}
		//-------------------------------------------------
		/// シグナルステータス(ALL)取得
		//-------------------------------------------------
		public override byte getSigChange()
		{
			byte[]	cmdBuf = new byte[64];
			byte[]	resBuf = new byte[64];

			// Only the opcode is set; a status read sends no length or slave address.
			cmdBuf[ 0 ] = CMD_STSREAD;					// status read command

			m_hCmdPIPE.Write( cmdBuf, 64 );
			m_hResPIPE.Read( resBuf, 64 );
			// Reads one response packet and returns byte 2, the same position ReadCommand takes
			// the first data byte from.
			return ( resBuf[ 2 ] );
		}
		//-------------------------------------------------
		/// コマンド取得
		//-------------------------------------------------
		public override byte[] ReadCommand( string cmd )
		{
			byte	len;		// レングス
			
			byte[]	cmdBuf = new byte[64];
			byte[]	resBuf = new byte[64];
			byte[]	datBuf;
	
			byte	head1, head2, bDat, lenWk, idx;
			string	strCmd;
			
			// Templates have the form "NN,HHHH...": NN is the reply byte count in hex, then a
			// comma, then the register request. For "01,5E05" (7 characters), len = (7-1)/2-1 = 2
			// payload bytes and head1 = 1, so datBuf is one byte long.
			len   = (byte)(( cmd.Length - 1 ) / 2 - 1);
			head1 = byte.Parse( cmd.Substring( 0,2 ), System.Globalization.NumberStyles.AllowHexSpecifier );
			datBuf = new byte[ head1 ];

			cmdBuf[ 0 ] = CMD_WRITE;					// write command
			cmdBuf[ 1 ] = len;							// length
			cmdBuf[ 2 ] = SLAVE;						// slave address
			
			strCmd = cmd;
			// Skips the count and the comma so that only the request bytes are packed, starting at
			// offset 3.
			strCmd = strCmd.Substring( 3 );
			head2 = 3;
			do {
				string	str;
				
				str = strCmd.Substring( 0, 2 );
				if( str.Length < 2 ) {
					break;
				}
				strCmd = strCmd.Substring( 2 );
				// HEX文字列から16進数値に変換しコマンド格納
				bDat = byte.Parse( str, System.Globalization.NumberStyles.AllowHexSpecifier );
				cmdBuf[ head2 ] = bDat;
				head2++;
			} while( strCmd != "" );
			idx = 0;

			// 1つ目のコマンドを転送
			m_hCmdPIPE.Write( cmdBuf, 64 );
			// The write request goes first and gets 50 ms before the read request. The read packet
			// reuses cmdBuf, so the request bytes from the first packet remain in bytes 3 onward.
			System.Threading.Thread.Sleep(50);
	
			// 2つ目のコマンドを転送
			cmdBuf[ 0 ] = CMD_READ;						// read command
			cmdBuf[ 1 ] = head1;					// length
			cmdBuf[ 2 ] = SLAVE;						// slave address

			m_hCmdPIPE.Write( cmdBuf, 64 );
	
			// Collects head1 bytes from as many response packets as needed, at most 62 per packet
			// (64 minus the two header bytes), starting at byte 2. For head1 = 100 this takes 62
			// bytes, then 38. Because head1 is a byte, at most 255 bytes can be requested.
			while (head1 > 0)
			{
				if (head1 > 62)
				{
					lenWk = 62;
				}
				else
				{
					lenWk = head1;
				}
	
				// 読めない、またはタイムアウト・エラー応答なら中断する
				if (m_hResPIPE.Read( resBuf, 64 ) == 0 || resBuf[1] == ID_TOUT || resBuf[1] == ID_ERR)
				{
					throw( new Exception("レスポンスが取得できません") );
				}
				// A packet whose byte 1 is neither zero nor a timeout or error code adds no data,
				// and the loop reads another packet.
				if (resBuf[1] == 0)
				{
					int i = 2;		//plus data start position
	
					for (int k = lenWk; k > 0; k--)
					{
						datBuf[ idx ] = resBuf[ i ];
						idx++;
						i++;
					}
					head1 -= lenWk;
				}
			}

			return datBuf;
		}
		#region "内部クラス"
		//-------------------------------------------------
		/// FXドライバコントロールクラス
		//-------------------------------------------------
		// ＢＵ９４ＸＸ用ドライバ制御
		public class FxControl
		{
			/// <summary>
			/// Compared with string descriptors 1 and 2 in USBDevice.Init; any mismatch triggers
			/// the firmware download.
			/// </summary>
			const string	Desc1		= "BRANORIA";
			const string	Desc2		= "BU94XX Control";
			/// <summary>
			/// Opened by a relative path, so the file is looked up in the process's current
			/// directory.
			/// </summary>
			const string	FW_FILE		= "I2C.bix";

			#region "Win32API 定義"
			const uint		NULL				= 0;
			const uint		GENERIC_READ		= 0x80000000;
			const uint		GENERIC_WRITE		= 0x40000000;
			const uint		FILE_SHARE_WRITE	= 0x00000002;
			const uint		OPEN_EXISTING		= 3;
			const uint		FILE_DEVICE_UNKNOWN	= 0x00000022;
			const uint		METHOD_BUFFERED		= 0;
			const uint		METHOD_IN_DIRECT	= 1;
			const uint		METHOD_OUT_DIRECT	= 2;
			const uint		FILE_ANY_ACCESS		= 0;
			
			const uint		Ezusb_IOCTL_INDEX	= 0x800;
			
			/// <summary>
			/// Each code follows the Windows CTL_CODE layout: device type &lt;&lt; 16 | access
			/// &lt;&lt; 14 | function &lt;&lt; 2 | method. Here 0x22 &lt;&lt; 16 = 0x220000 and
			/// (0x800+5) &lt;&lt; 2 = 0x2014, giving 0x222014.
			/// </summary>
			const uint IOCTL_Ezusb_VENDOR_REQUEST			= 
				 (FILE_DEVICE_UNKNOWN << 16) | 
				 (FILE_ANY_ACCESS << 14) |
				 ((Ezusb_IOCTL_INDEX+5) << 2) |
				 (METHOD_BUFFERED);

			const uint IOCTL_Ezusb_GET_STRING_DESCRIPTOR	= 
				 (FILE_DEVICE_UNKNOWN << 16) | 
				 (FILE_ANY_ACCESS << 14) |
				 ((Ezusb_IOCTL_INDEX+17) << 2) |
				 (METHOD_BUFFERED);
			const uint IOCTL_Ezusb_ANCHOR_DOWNLOAD			= 
				 (FILE_DEVICE_UNKNOWN << 16) | 
				 (FILE_ANY_ACCESS << 14) |
				 ((Ezusb_IOCTL_INDEX+7) << 2) |
				 (METHOD_BUFFERED);
			const uint IOCTL_Ezusb_RESETPIPE				=
				 (FILE_DEVICE_UNKNOWN << 16) |
				 (FILE_ANY_ACCESS << 14) | 
				 ((Ezusb_IOCTL_INDEX+13) << 2) |
				 (METHOD_IN_DIRECT);
			const uint IOCTL_EZUSB_BULK_WRITE				=
				 (FILE_DEVICE_UNKNOWN << 16) |
				 (FILE_ANY_ACCESS << 14) | 
				 ((Ezusb_IOCTL_INDEX+20) << 2) |
				 (METHOD_IN_DIRECT);
			const uint IOCTL_EZUSB_BULK_READ				=
				 (FILE_DEVICE_UNKNOWN << 16) |
				 (FILE_ANY_ACCESS << 14) | 
				 ((Ezusb_IOCTL_INDEX+19) << 2) |
				 (METHOD_OUT_DIRECT);

			const int INVALID_HANDLE_VALUE	= -1;

			[DllImport("kernel32", SetLastError = true)]
			static extern IntPtr CreateFile(
				string filename,         // open名
				uint desiredAccess,      // access mode
				uint shareMode,          // share mode
				uint attributes,         // SD
				uint creationDisposition,// how to create
				uint  flagsAndAttributes, // file attributes
				uint  templateFile       // handle to template file
			);
			[DllImport("kernel32", SetLastError = true)]
			unsafe static extern bool ReadFile(
				IntPtr		hFile,                   // handle to file
				void*		pBuffer,                // data buffer
				int			NumberOfBytesToRead,     // number of bytes to read
				int*		pNumberOfBytesRead,     // number of bytes read
				int			Overlapped               // overlapped I/O information
			);
			[DllImport("kernel32", SetLastError = true)]
			unsafe static extern bool WriteFile(
				IntPtr		hFile,                    // handle to file
				void*		pBuffer,                 // data buffer
				int			NumberOfBytesToWrite,     // number of bytes to write
				int*		pNumberOfBytesWritten,   // number of bytes written
				int			pOverlappd                // overlapped I/O information
			);
			[DllImport("kernel32", SetLastError = true)]
			static extern bool CloseHandle(
				IntPtr hObject     // handle to object
			);
			[DllImport("kernel32", SetLastError = true)]
			unsafe static extern bool DeviceIoControl(
				IntPtr hDevice,           // handle to device
				uint dwIoControlCode,          // operation
				void* lpInBuffer,         // input data buffer
				uint nInBufferSize,       // size of input data buffer
				void* lpOutBuffer,        // output data buffer
				int nOutBufferSize,       // size of output data buffer
				uint* lpBytesReturned,    // byte count
				uint lpOverlapped         // overlapped information
			);
			#endregion	

			public bool	IsInvalidHandle( IntPtr h )
			{
				return( h.ToInt32() == INVALID_HANDLE_VALUE );
			}

			// ＵＳＢデバイス制御用構造体
			#region "USBデバイス制御用構造体"
			[StructLayout( LayoutKind.Sequential, Pack = 2 )]
			public struct VENDOR_REQUEST_IN
			{
				/// <summary>
				/// Pack = 2 fixes the layout: bRequest at offset 0, the three ushorts at 2, 4 and
				/// 6, direction at 8 and bData at 9, so Marshal.SizeOf reports 10 bytes.
				/// </summary>
				public byte		bRequest; 
				public ushort	wValue;
				public ushort	wIndex; 
				public ushort	wLength; 
				public byte		direction; 
				// NX only
				public byte		bData;
			}
			[StructLayout( LayoutKind.Sequential, Pack = 2 )]
			public struct GET_STRING_DESCRIPTOR_IN
			{
				/// <summary>
				/// With Pack = 2, LanguageId sits at offset 2 and the structure is 4 bytes long.
				/// </summary>
				public byte		Index;
				public ushort	LanguageId;
			}
			[StructLayout( LayoutKind.Sequential, Pack = 2 )]
			public struct BULK_TRANSFER_CONTROL
			{
				/// <summary>
				/// The only input of a bulk transfer: the pipe to use, as a 4-byte value.
				/// </summary>
				public uint	pipeNum;
			}
			#endregion
			//-------------------------------------------------
			/// USBパイプ制御クラス
			//-------------------------------------------------
			public class USBPipe : IDisposable
			{
				private USBDevice m_pDev;
				/// <summary>
				/// Holds a pipe number, not an OS handle; INVALID_HANDLE_VALUE (-1) marks a pipe
				/// that is unset or terminated.
				/// </summary>
				public  int		m_hPIPE;

				public USBPipe()
				{
					m_pDev = null;
					m_hPIPE = INVALID_HANDLE_VALUE;
				}
				public void Dispose()
				{
					Term();
					m_hPIPE = INVALID_HANDLE_VALUE;
				}
				public bool Init( USBDevice husb, byte nPipe )
				{
					// A pipe can be initialised only once; Term, Reset or Dispose must clear it
					// before Init succeeds again.
					if( husb == null || m_hPIPE != INVALID_HANDLE_VALUE ) {
						return( false );
					}
					m_pDev = husb;
					m_hPIPE = nPipe;
					return( true );
				}
				public bool Term()
				{
					if( m_hPIPE == INVALID_HANDLE_VALUE ) {
						return( false );
					}
					// ドライバのクローズは親である USBDevice クラスが行うので、なにもしない。
					m_hPIPE = INVALID_HANDLE_VALUE;
					return( true );
				}
				/// <summary>
				/// Does the same as Term: it only marks the pipe number invalid, and returns false
				/// if it already was.
				/// </summary>
				public bool		Reset()
				{
					if( m_hPIPE == INVALID_HANDLE_VALUE ) {
						return( false );
					}
					// ドライバのクローズは親である USBDevice クラスが行うので、なにもしない。
					m_hPIPE = INVALID_HANDLE_VALUE;
					return( true );
				}
				public int Read( byte[] buf, int count )
				{
					int		cnt = 0;
					// A driver failure (-1) is reported as 0 bytes, which ReadCommand treats as no
					// response.
					if( (cnt = m_pDev.Read( m_hPIPE, buf, count )) < 0 ) {
						return( 0 );
					}
					return( cnt );
				}
				public int Write( byte[] buf, int count )
				{
					int		cnt = 0;
					if( (cnt = m_pDev.Write( m_hPIPE, buf, count )) < 0 ) {
						return( 0 );
					}
					return( cnt );
				}
			}
			//-------------------------------------------------
			/// USBデバイス制御クラス
			//-------------------------------------------------
			public class USBDevice : IDisposable
			{
				const int	FW_SIZE = 0x2000;

				/// <summary>
				/// Shared by every pipe made from this device; Term and Close set it back to
				/// INVALID_HANDLE_VALUE.
				/// </summary>
				public	IntPtr	m_hUSB;
				public	System.Timers.Timer	m_Timer;

				public USBDevice()
				{
					m_hUSB = (IntPtr)(INVALID_HANDLE_VALUE);
				}
				public void Dispose()
				{
					if( m_hUSB.ToInt32() != INVALID_HANDLE_VALUE ) {
						Term();
					}
				}
				public bool Init()
				{
					// Open tries the names \\.\ezusb-0 through \\.\ezusb-7 and keeps the first one
					// that opens.
					m_hUSB = Open();
					if( m_hUSB.ToInt32() == INVALID_HANDLE_VALUE ) {
						// デバイス無しで異常終了
						return( false );
					}
					string	s1 = "";
					string	s2 = "";

					// デバイスのデスクリプタを読んで一致するか調べます
					if( GetString( 1, ref s1 ) == false ) {
						s1 = "";
					}
					if( GetString( 2, ref s2 ) == false ) {
						s2 = "";
					}
					// Descriptors that cannot be read count as empty strings, so they also fail
					// the match and lead to a download. The sequence is: Halt, wait 200 ms, load
					// the image, Download, wait 200 ms, Run, close, then reopen. A false from any
					// driver call makes Init return false with the handle still open, and open's
					// Term then closes it.
					if( s1 != Desc1 || s2 != Desc2 ) {
						// FX2 の F/W がダウンロードされていない状態
						// ダウンロード前に停止させて f/w を書き込む
						if( !Halt() ) {
							// デバイス無効
							return( false );
						}
						//こうしないとHALTしない
						Thread.Sleep( 200 );

						// The buffer is always FW_SIZE (0x2000) bytes and all of it is downloaded.
						// A shorter file leaves the tail zero, and a longer one is cut at 0x2000
						// bytes.
						Byte[] image = new Byte[ FW_SIZE ];
						// f/w 読み込み
						FileStream	file = File.OpenRead( FW_FILE );

						//イメージを読み込む
						file.Read( image, 0, FW_SIZE );
						file.Close();

						if( !Download( image, FW_SIZE ) ) {
							// デバイスを無効
							return( false );
						}
						// こうしないと動かない
						Thread.Sleep( 200 );
						
						if( !Run() ) {
							// デバイス無効
							return( false );
						}
						// The old handle is closed, and Open is retried every 3 seconds, with no
						// retry limit, until it returns a valid handle. The descriptors are not
						// checked again.
						Close();
						
						// USBの再接続待ち
						do {
							System.Threading.Thread.Sleep( 3000 ) ;
							m_hUSB = Open();
						} while( m_hUSB.ToInt32() == INVALID_HANDLE_VALUE ) ;
					}
					return( true );
				}
				public bool	Term()
				{
					if( m_hUSB.ToInt32() != INVALID_HANDLE_VALUE ) {
						CloseHandle( m_hUSB );
					}
					m_hUSB = (IntPtr)(INVALID_HANDLE_VALUE);
					return( true );
				}
				public IntPtr	Open()
				{
					// Opens with write access and write sharing only. The first of the eight names
					// that opens is returned; if none does, INVALID_HANDLE_VALUE is returned.
					for( int iX = 0;  iX < 8;  iX += 1) {
						System.String DevName;
						
						//デバイス取得
						DevName = string.Format( "\\\\.\\ezusb-{0}", iX );

						// デバイスドライバオープン
						IntPtr	hDev = CreateFile( DevName, GENERIC_WRITE, FILE_SHARE_WRITE, 0, OPEN_EXISTING, 0, 0 );
					
						// オープン成否の判定
						if( hDev.ToInt32() != INVALID_HANDLE_VALUE ) {
							return( hDev );
						}
					}
					return( (IntPtr)(INVALID_HANDLE_VALUE) );
				}
				public bool Close()
				{
					bool	bRet = CloseHandle( m_hUSB );
					m_hUSB = (IntPtr)(INVALID_HANDLE_VALUE);
					return( bRet );
				}
				public unsafe bool Halt()
				{
					int	bytesRead = 0;
					bool	result = false;
					VENDOR_REQUEST_IN	reqIn;

					// USB制御用構造体初期化      
					reqIn.bRequest	= 0xA0;			// I2C Read
					// Halt and Run send the same vendor request, 0xA0 with wValue 0xE600, and
					// differ only in bData: 1 here, 0 in Run. No output buffer is given, and
					// bytesRead is ignored.
					reqIn.wValue	= 0xE600;		// Address of EZSUB.interrupt register
					reqIn.wIndex	= 0;			// for upper byte
					reqIn.wLength	= 1;			// length of receive
					reqIn.bData		= 1;			// Data byte to Write
					reqIn.direction	= 0;			// no Data Stage

					// HALTコマンド転送
					result = DeviceIoControl( m_hUSB,
											  IOCTL_Ezusb_VENDOR_REQUEST,
											  &reqIn,
											  (uint)Marshal.SizeOf(reqIn),
											  null,
											  0,
											  (uint*)(&bytesRead),
											  0 );
					return( result );
				}
				public unsafe bool Run()
				{
					int	bytesRead = 0;
					bool	result = false;
					VENDOR_REQUEST_IN	reqIn;

					// USB制御用構造体初期化      
					reqIn.bRequest	= 0xA0;			// I2C Read
					reqIn.wValue	= 0xE600;		// Address of EZSUB.interrupt register
					reqIn.wIndex	= 0;			// for upper byte
					reqIn.wLength	= 1;			// length of receive
					reqIn.bData		= 0;			// Data byte to Write
					reqIn.direction	= 0;			// no Data Stage

					// RUNコマンド転送
					result = DeviceIoControl( m_hUSB,
											  IOCTL_Ezusb_VENDOR_REQUEST,
											  &reqIn,
											  (uint)Marshal.SizeOf(reqIn), 
											  null, 
											  0, 
											  (uint*)(&bytesRead),
											  0 );
					return( result );
				}
				public unsafe bool Download( byte[] image, int len )
				{
					int	bytesRead = 0;
					bool	result = false;

					// image stays pinned while the driver reads len bytes from it.
					fixed( byte* p = image ) {
						result = DeviceIoControl( m_hUSB,
												  IOCTL_Ezusb_ANCHOR_DOWNLOAD,
												  p,
												  (uint)len,
												  null, 
												  0,
												  (uint*)(&bytesRead),
												  0 );
					}
					return( result );
				}
				//
				// 指定パイプをリセットします.
				//
				public unsafe bool Resetpipe( int p )
				{
					int	bytesRead = 0;
					bool	result = false;

					// The pipe number is passed by address as a 4-byte int input buffer.
					result = DeviceIoControl( m_hUSB,
											  IOCTL_Ezusb_RESETPIPE,
											  &p,
											  (uint)Marshal.SizeOf(p),
											  null, 
											  0, 
											  (uint*)(&bytesRead),
											  0 );
					return( result );
				}
				public unsafe bool GetString( int idx, ref string s )
				{
					int	bytesRead = 0;
					byte[] rBuf = new byte[130];
					GET_STRING_DESCRIPTOR_IN	vin;
					bool	result = false;

					//
					// EZUSBドライバに渡すパラメータ
					//
					vin.Index      = (byte)idx;
					vin.LanguageId = 0x1B;
			
					// The 130-byte reply buffer holds a 2-byte header plus up to 64 two-byte
					// characters.
					fixed( byte* p = rBuf ) {
						result = DeviceIoControl( m_hUSB,
												  IOCTL_Ezusb_GET_STRING_DESCRIPTOR,
												  &vin, 
												  (uint)Marshal.SizeOf(vin),
												  p,
												  130,
												  (uint*)(&bytesRead),
												  0 );
					}
					if( result == false ) {
						return( false );
					} else {
						int	i;

						s = "";
						// rBuf[0] holds the descriptor length in bytes, and the characters start
						// at byte 2 as 2-byte units; only the low byte of each unit is kept. A
						// length of 18 gives 18/2-1 = 8 characters, taken from bytes 2, 4, ... 16.
						for( i = 0; i < rBuf[0] / 2 - 1; i += 1 ) {
							s += (char)rBuf[ 2 + i * 2 ];
						}
						return( true );
					}
				}
				public unsafe int Write( int pipe, byte[] buf, int len )
				{
					int	cnt;
					BULK_TRANSFER_CONTROL ctrl;

					// Write and Read pass the pipe number as input and buf as the driver's data
					// buffer. They return the byte count, or -1 when DeviceIoControl fails.
					ctrl.pipeNum = (uint)pipe;

					fixed( byte* p = buf ) {
						if( !DeviceIoControl( m_hUSB,
											  IOCTL_EZUSB_BULK_WRITE,
											  &ctrl,
											  (uint)Marshal.SizeOf(ctrl),
											  p, len,
											  (uint*)(&cnt),
											  0 ) ) {
							cnt = -1;
						}
					}
					return( cnt );
				}
				public unsafe int	Read( int pipe, byte[] buf, int len )
				{
					int	cnt;
					BULK_TRANSFER_CONTROL ctrl;

					ctrl.pipeNum = (uint)pipe;

					fixed( byte* p = buf ) {
						if( !DeviceIoControl( m_hUSB,
											  IOCTL_EZUSB_BULK_READ,
											  &ctrl,
											  (uint)Marshal.SizeOf(ctrl),
											  p, len,
											  (uint*)(&cnt),
											  0 ) ) {
							cnt = -1;
						}
					}
					return( cnt );
				}
				//
				//タイムアウト処理のイベント処理メソッド 
				//
				private static void OnTimeOut(Object source, ElapsedEventArgs e)
				{
				}
				public USBPipe		MakePipe( byte nPipe )
				{
					// Pipes can be made only while the device handle is open, and each keeps a
					// reference to this device for its transfers.
					if( m_hUSB.ToInt32() == INVALID_HANDLE_VALUE ) {
						return( null );
					}
					USBPipe	obj = new USBPipe();
					if( !obj.Init( this, nPipe ) ) {
						return( null );
					}
					return( obj );
				}
			}
		}
		#endregion
	}
}
