internal class S_TRACK_DATA
{
	public uint		slba;				// 開始 LBA（論理ブロックアドレス）値
	public uint		elba;				// 終了 LBA 値
	public byte		ctrl;				// 4 ビットのコントロールフィールド

	// CD−DA 用の絶対時間データ
	public byte		smin;
	public byte		ssec;
	public byte		sfrm;
	public byte		emin;
	public byte		esec;
	public byte		efrm;
}

internal class S_TRACK_INFO
{
	public byte		ftn;		// トラック シーケンス番号
	public byte		ltn;		// 使用中の最後のトラック シーケンス番号
	/// <summary>
	/// The array has 100 slots, and each entry stays null until it is assigned.
	/// </summary>
	public S_TRACK_DATA[]	data = new S_TRACK_DATA[100];	// サブチャンネルＱ モードＴＯＣ（１ｓｔとＬｅａｄｏｕｔ含む)
}

internal class S_MEASURE_DATA
{
	public uint		endAddress;

	public ushort		c1UncorrectableFramesNum;		// 01h + C1 Layer BlockErrors + C1 3Beam BlockErrors + C1 3Beam Bit Successes
	public ushort		c2UncorrectableBytes;			// 06h + Block Uncorrectable + Frame Uncorrectable + Byte Uncorrectable

	public ushort		teIntegrationMax;				// TEIntegral Max
	public ushort		tePeak;							// TEPPeak

	public bool		isErrorDataValid;				// C1/C2、TEデータ有効フラグ
	/// <summary>
	/// teIntegrationMax and tePeak are meaningful only when this flag is true.
	/// </summary>
	public bool		isTeDataValid;					// TEデータ（teIntegrationMax, tePeak）有効フラグ
}

internal class tagRealTimePureReadInfo
{
    public uint          lba;
    public uint          numberOfErrorSector;
    public uint          numberOfPlaySector;
}
