/*
 * Holds one snapshot of the player's state: one Int32 per status flag, the playing folder and file
 * numbers together with those from the previous display, the play time as four digit strings, the
 * playing names and codec, and folder and file counts for two media. All fields are public and
 * filled by other code. The class itself only sets up MediaInfo and copies the current ids in
 * PushOut.
 */
using System;

namespace USBComn
{
	//*************************************************************
	// クラス
	public class OdenStatusInfo
	{
		//=========================================================
		// メディア情報
		#region "メディア情報クラス"
		public class MediaInfoClass
		{
			public int	FolderCount;
			public int	FileCount;

			public MediaInfoClass()
			{
				FolderCount	= 0;
				FileCount	= 0;
			}
		}
		#endregion
		// 定数定義
		public enum EqualizerConst
		{
			/// <summary>
			/// Values 0 to 5 are the plain presets and 0x08 to 0x0D are the same presets with bass
			/// boost, so a boosted value is the plain one plus 8 (POPS 1 becomes POPS_BASS 9).
			/// BASS_BOOST_2 stands alone at 0x0F.
			/// </summary>
			OFF = 0,
			POPS,
			JAZZ,
			ROCK,
			CLASSIC,
			RnB,
			BASS_BOOST = 0x08,
			POPS_BASS,
			JAZZ_BASS,
			ROCK_BASS,
			CLASSIC_BASS,
			RnB_BASS,
			BASS_BOOST_2 = 0x0f,
		}
		// システムに上げる為の情報はこっち
		public OdenStatusInfo()
		{
			// Exactly two entries are created, each starting at zero folders and files, so indexes
			// 0 and 1 are not null on a new object.
			MediaInfo		= new MediaInfoClass[2];
			MediaInfo[0]	= new MediaInfoClass();
			MediaInfo[1]	= new MediaInfoClass();
		}
		/// <summary>
		/// Five slots, all null until assigned.
		/// </summary>
		public string[]		Status = new String[5];

		public DateTime	LastUpdateTime;				// 最後にデータが取得できた時刻

		public Int32		ERROR;				// ERROR			
		public Int32		SEARCH;				// SEARCHING		
					
		public Int32		SEL_ID3;			// /ID3			
		public Int32		SEL_TOC;			// /TOC			
					
		public Int32		DEC_ERR;			// DEC_ERR		
		public Int32		STOP;				// STOPPED 		
		public Int32		PAUSE;				// PAUSED		
		public Int32		PLAY;				// PLAYNING 	
	
		public Int32		USBINS;				// USB_INSERTED 	 
		public Int32		SDINS;				// SD_INSERTED	
				
		public Int32		USBFILE;			// USB_FILE		
		public Int32		SDFILE;				// SD_FILE		
				
		public Int32		MDEVUSB;			// RSDMODE_USB	
		public Int32		MDEVSD;				// RSDMODE_SD	
					
		public Int32		PDEVUSB;			// RSDPLAY_USB	
		public Int32		PDEVSD;				// RSDPLAY_SD	
					
		public Int32		BUSY;				// BUSY			
		public Int32		MCHNG;				// MCHANGED		
					
		public Int32		STS3_BIT5;
		public Int32		ID3READY;			// TEXT_READDY	
					
		public Int32		ID3RSID1;			// RSID1
		public Int32		ID3RSID2;			// RSID2		
					
		public Int32		TINFUSB;			// T_INF_USB	
		public Int32		TINFSD;				// T_INF_SD		

		public Int32		STS4_BIT7;
		public Int32		STS4_BIT6;
		public Int32		STS4_BIT5;
		public Int32		STS4_BIT4;

		public Int32		RPT_OFF;			// REPEAT_OFF	
		public Int32		RANDOM;				// RANDON		
		public Int32		REP1;				// REPEAT1		
		public Int32		REPFOL;				// REPEATFOLDER	
					
		public Int32		CLK12MOUT;			// CLKIN_12M_OUT
		public Int32		WDT_RFLG;			// WDT_RFLG		
		public Int32		WMAPLAY;			// WMA_PLAY		
					
		public Int32		FBP;				// FBP	 		
		public Int32		FFP;				// FFP			
		public Int32		STS5_BIT1;
		
		public Int32		RES_ERR;			// RES_ERR		
		public Int32		VOLINF;				// VOLUMEINFO	
		public Int32		EQINF;				// EQUALIZERINFO	
		public Int32		PRECOM;				// PRE-COMPLING	
					
		public Int32		FolderId;			// 現在再生中のフォルダ番号
		public Int32		FileId;				// 現在再生中のファイル番号
		public Int32		BeforeFolderId;		// 前回の表示時再生中のフォルダ番号
		public Int32		BeforeFileId;		// 前回の表示時再生中のファイル番号

		/// <summary>
		/// The play time is kept as four separate digit strings: tens and units of minutes, then
		/// tens and units of seconds.
		/// </summary>
		public string		Minute10;			// 再生時間 10十位  
		public string		Minute1;			// 再生時間 10位 
		public string		Second10;			// 再生時間 1十位 
		public string		Second1;			// 再生時間 1位  
		public MediaInfoClass[]	MediaInfo;

		public string		PlayingFolder;		// 再生中のフォルダ名
		public string		PlayingFile;		// 再生中のファイル名
		public string		PlayingTitle;		// 再生曲のタイトル
		public string		PlayingArtist;		// 再生曲のアーティスト
		public string		PlayingAlbum;		// 再生曲のアルバム

		public CODEC_ID		PlayingCodecId;		// 再生中の曲のコーデック

		/// <summary>
		/// Copies the current FolderId and FileId into BeforeFolderId and BeforeFileId, so that a
		/// later comparison can tell whether the folder or file changed.
		/// </summary>
		public void PushOut()
		{
			BeforeFolderId = FolderId;
			BeforeFileId = FileId;
		}
	}
}
