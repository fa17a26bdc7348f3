/*
 * Holds a theme as parameter records for the player's custom controls and moves it to and from an
 * XML file with XmlSerializer, which writes every public field here as part of the file format.
 * Load and Save catch any exception, show its text in a message box and signal failure through
 * their return value, so callers only need to check for null or false.
 */
namespace BELRETO {
    using System.Xml.Serialization;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Xml保存形式のテーマデータ
    /// </summary>
    [System.Serializable]
    public  class ThemeData {

        /// <summary>
        /// コマンドボタンのテーマデータ
        /// </summary>
        public CustomControls.ButtonParam[] CommandButtonParam;
        /// <summary>
        /// イコライザのテーマデータ
        /// </summary>
        public CustomControls.RadioButtonParam[] EqualizerParam;
        /// <summary>
        /// バスブーストモードのテーマデータ
        /// </summary>
        public CustomControls.RadioButtonParam[] BassBoostParam;
        /// <summary>
        /// レジュームモードのテーマデータ
        /// </summary>
        public CustomControls.RadioButtonParam[] ResumeModeParam;
        /// <summary>
        /// 再生モードのテーマデータ
        /// </summary>
        public CustomControls.RadioButtonParam[] PlayModeParam;
        /// <summary>
        /// 自動電源オフのテーマデータ
        /// </summary>
        public CustomControls.RadioButtonParam[] PmOffParam;
        /// <summary>
        /// 再生のボリュームのテーマデータ
        /// </summary>
        public CustomControls.ImageVolumeParam PlayVolumeParam;
        /// <summary>
        /// トリックプレイのボリュームのテーマデータ
        /// </summary>
        public CustomControls.ImageVolumeParam TrickPlayVolumeParam;
        /// <summary>
        /// ラベルのテーマデータ
        /// </summary>
        public CustomControls.ActiveLabelParam[] ActiveLabelParam;
        /// <summary>
        /// トリックプレイのスライダのデータ
        /// </summary>
        public CustomControls.ImageSliderParam TrickPlaySliderParam;
        
        /// <summary>
        /// テーマデータをXmlファイルから読み込む
        /// </summary>
        /// <param name="filename">Xmlファイル名</param>
        /// <returns>テーマデータ</returns>
        public static ThemeData Load(string filename) {
            // A missing file returns null without any message, the same result as a failed parse,
            // so the return value alone does not tell the two cases apart.
            if (!File.Exists(filename)) {
                return null;
            }
            ThemeData data = null;
            XmlSerializer serializer = null;
            try {
                serializer = new XmlSerializer(typeof(ThemeData));
                using(FileStream s = new FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read)) {
                    data = serializer.Deserialize(s) as ThemeData;
                }
            }
            catch (System.Exception ex) {
                // Any error, such as malformed XML or a locked file, ends here with data still
                // null, so the caller gets null after the message box closes.
                MessageBox.Show(ex.ToString(), "BELRETO");
            }
            return data;
        }

        /// <summary>
        /// テーマデータをXmlファイルに書き込む
        /// </summary>
        /// <param name="target">テーマデータ</param>
        /// <param name="filename">Xmlファイル名</param>
        /// <returns>成功したかどうか</returns>
        public static bool Save(ThemeData target, string filename) {
            XmlSerializer serializer = null;
            try {
                serializer = new XmlSerializer(typeof(ThemeData));
                // FileMode.Create replaces an existing file of the same name, truncating it before
                // serialization starts.
                using (FileStream s = new FileStream(filename, System.IO.FileMode.Create)) {
                    serializer.Serialize(s, target);
                }
            } catch (System.Exception ex) {
                MessageBox.Show(ex.ToString(), "BELRETO");
                // Because the stream is disposed inside the try block, errors raised while
                // flushing and closing the file are also caught here and reported as false.
                return false;
            }
            return true;
        }
    }
}
