namespace Commons
{
    /// <summary>
    /// 早送り/早戻し(FFP/FBP)ステータスの値
    /// </summary>
    public enum FxP
    {
        OFF = 0,
        ON = 1,
    }

    /// <summary>
    /// ベースブーストのラジオボタンの値。FLAT と LOW はコマンド表の列になる。
    /// </summary>
    public enum GrpBoost
    {
        FLAT = 0,
        LOW = 1,
        HIGH = 2,
    }
}
