/*
 * Classifies each measured disc sample into a red, orange, green or no-problem level, and passes
 * every flagged sample to Add. It also records the highest track number seen. A single shared
 * instance, reached through GetInstance, gathers the samples during a check. SetEnableRadius and
 * SetLaserPoint convert disc radii into picture coordinates for drawing the disc image. After the
 * run, GetResultText writes the overall verdict, a short explanation and a per-track letter, in
 * Japanese or English, through a delegate invoked on the result form. Clear resets the lists, the
 * overall result, the per-track results and the track maximum before a new run.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using System.Windows.Forms;

internal partial class CInspectionResult
{
    /// <summary>
    /// Highest track number SetData has seen since the last Clear. In non-track mode it is the
    /// upper bound of the per-track listing in GetResultText.
    /// </summary>
    private int m_trackNumberMax;
    /// <summary>
    /// Created on the first GetInstance call and reused afterwards.
    /// </summary>
    private static CInspectionResult m_instance = null;
    private List<CNgData> m_arrayGreenLevel;
    private List<CNgData> m_arrayOrangeLevel;
    private List<CNgData> m_arrayRedLevel;
    /// <summary>
    /// Per-track levels, shared by every instance because the field is static. GetResultText reads
    /// entry track - 1, so track 1 is entry 0. Clear resets all 100 entries to NONE.
    /// </summary>
    private static E_INSPEC_RESULT[] m_trackResult = new E_INSPEC_RESULT[100];
    private E_INSPEC_RESULT m_result;
    /// <summary>
    /// Kept in picture units, not disc units: it stores either the output of GetImageRadius or
    /// m_maxRadius.
    /// </summary>
    private double m_enableRadius;
    /// <summary>
    /// Picture-space radius range. GetImageRadius maps disc radius 25 to 60 and disc radius 58 to
    /// 140.
    /// </summary>
    private static double m_maxRadius = 140;
    private static double m_minRadius = 60;
   
    /// <summary>
    /// Holds a boxed Rectangle. Passing the field by ref lets SetRect store a new box in it.
    /// </summary>
    private static ValueType m_laserPoint = new Rectangle();

    /// <summary>
    /// The tests run in order and the first match wins, so a sample that fails both the TE test and
    /// the C2 test is counted once, as red.
    /// </summary>
    public void SetData(ref S_RAW_DATA data)
    {
        // S_RAW_DATA is a class, so sData refers to the same object as data. Each result set below
        // is therefore carried by the object handed to Add.
        S_RAW_DATA sData = data;

        if (sData.isValid)
        {
            S_MEASURE_DATA mData = sData.measureData;

            // All three TE conditions must hold. For example, teIntegrationMax 1200 with tePeak 44
            // fails this test and falls through to the C2 checks.
            if (mData.isTeDataValid && mData.teIntegrationMax > 1140 && mData.tePeak >= 45)
            {
                    sData.result = E_INSPEC_RESULT.e_INSPEC_RESULT_RED;
                    Add(ref data);
            }
            else if (mData.c2UncorrectableBytes > 15)
            {
                // More than 15 uncorrectable C2 bytes is red, the same as a TE failure.
                sData.result = E_INSPEC_RESULT.e_INSPEC_RESULT_RED;
                Add(ref data);
            }
            else if (mData.c2UncorrectableBytes > 0)
            {
                // Covers 1 to 15 uncorrectable C2 bytes; for example, 10 gives orange.
                sData.result = E_INSPEC_RESULT.e_INSPEC_RESULT_ORANGE;
                Add(ref data);
            }
            else if (mData.c1UncorrectableFramesNum > 25)
            {
                // Reached only when C2 is 0. For example, 30 uncorrectable C1 frames gives green,
                // while exactly 25 gives NONE.
                sData.result = E_INSPEC_RESULT.e_INSPEC_RESULT_GREEN;
                Add(ref data);
            }
            else
            {
                // NONE samples are not passed to Add.
                sData.result = E_INSPEC_RESULT.e_INSPEC_RESULT_NONE;
            }
   
        }
        else
        {
            // An invalid sample is red without any measurement being examined.
            sData.result = E_INSPEC_RESULT.e_INSPEC_RESULT_RED;
            Add(ref data);
        }

        // Runs for every sample, including NONE ones, so clean tracks still appear in the listing.
        byte trackNumber = data.trackNumber;

        if (m_trackNumberMax < trackNumber)
        {
            m_trackNumberMax = trackNumber;
        }

    }

    /// <summary>
    /// Lazily creates the one instance that the inspection thread and the result form share.
    /// </summary>
    public static CInspectionResult GetInstance()
    {
        if (m_instance == null)
        {
            m_instance = new CInspectionResult();
        }
        return m_instance;
    }

    /// <summary>
    /// Must run before a new check, because the per-track array and the track maximum would
    /// otherwise carry over from the previous disc.
    /// </summary>
    public void Clear()
    {
        m_arrayGreenLevel.Clear();
        m_arrayOrangeLevel.Clear();
        m_arrayRedLevel.Clear();
        m_result = E_INSPEC_RESULT.e_INSPEC_RESULT_NONE;
        int i = 0;

        // Resets all 100 entries, matching the array size.
        do
        {
            m_trackResult[i] = E_INSPEC_RESULT.e_INSPEC_RESULT_NONE;
            i++;
        }
        while (i < 100);

        m_trackNumberMax = 0;
    }

    /// <summary>
    /// Converts a disc radius and stores the result as the enabled radius in picture units.
    /// </summary>
    public void SetEnableRadius(double radius)
    {
        m_enableRadius = GetImageRadius(radius);
    }

    /// <summary>
    /// Converts the disc radius to picture units, then lets SetRect rebuild the laser-point
    /// rectangle at that radius and angle.
    /// </summary>
    public void SetLaserPoint(double radius, double degree)
    {

        double imgRadius = GetImageRadius(radius);
        SetRect(ref m_laserPoint, imgRadius, degree);

    }

    /// <summary>
    /// m_maxRadius is already in picture units, so no conversion is applied; the whole disc becomes
    /// enabled.
    /// </summary>
    public void ResetEnableRadius()
    {
        m_enableRadius = m_maxRadius;
    }
    /// <summary>
    /// Appends, in order: a heading, the overall level letter in its colour, an explanation
    /// paragraph, one line per track and a final newline. Each piece is sent through form.Invoke
    /// with the delegate, which runs it on the form's UI thread.
    /// </summary>
    public void GetResultText(PribeVex.CCheckAudioCDResultForm form, PribeVex.DelegatetextBoxCDCheckResult textBoxCDCheckResult, PribeVex.CMainForm mform)
    {
        // 1041 is the Windows language ID for Japanese; any other UI language gets the English
        // text.
        if (Module1.GetUserDefaultUILanguage() == 1041)
        {
            form.Invoke(textBoxCDCheckResult, "チェック結果 ： ", System.Drawing.Color.Black);
        }
        else
        {
            form.Invoke(textBoxCDCheckResult, "Result : ", System.Drawing.Color.Black);
        }
        System.Drawing.Color color = new System.Drawing.Color();
        // Green shows as Level B, orange as Level C and red as Level D. Any other value, including
        // the NONE that Clear sets, shows as Level A in black.
        switch (m_result)
        {
            case E_INSPEC_RESULT.e_INSPEC_RESULT_GREEN:
                System.Drawing.Color colorGreen = System.Drawing.Color.FromArgb(0, 240, 0);
                if (Module1.GetUserDefaultUILanguage() == 1041)
                {
                    form.Invoke(textBoxCDCheckResult, "レベルB", colorGreen);
                }
                else
                {
                    form.Invoke(textBoxCDCheckResult, "Level B", colorGreen);
                }
                break;
            case E_INSPEC_RESULT.e_INSPEC_RESULT_ORANGE:
                System.Drawing.Color colorOrange = System.Drawing.Color.FromArgb(255, 165, 0);
                if (Module1.GetUserDefaultUILanguage() == 1041)
                {
                    form.Invoke(textBoxCDCheckResult, "レベルC", colorOrange);
                }
                else
                {
                    form.Invoke(textBoxCDCheckResult, "Level C", colorOrange);
                }
                break;
            case E_INSPEC_RESULT.e_INSPEC_RESULT_RED:
                System.Drawing.Color colorRed = System.Drawing.Color.FromArgb(255, 0, 0);
                if (Module1.GetUserDefaultUILanguage() == 1041)
                {
                    form.Invoke(textBoxCDCheckResult, "レベルD", colorRed);
                }
                else
                {
                    form.Invoke(textBoxCDCheckResult, "Level D", colorRed);
                }
                break;
            default:
                System.Drawing.Color colorBlack = System.Drawing.Color.FromArgb(0, 0, 0);
                if (Module1.GetUserDefaultUILanguage() == 1041)
                {
                    form.Invoke(textBoxCDCheckResult, "レベルA", colorBlack);
                }
                else
                {
                    form.Invoke(textBoxCDCheckResult, "Level A", colorBlack);
                }
                break;
        }

        System.Drawing.Color checkResultColor = System.Drawing.Color.Black;
        color = checkResultColor;
        // Ends the level line so the explanation starts on its own line.
        form.Invoke(textBoxCDCheckResult, "\r\n", checkResultColor);

        // Uses the same level-to-case mapping as the switch above, but the explanation text is
        // always black.
        switch (m_result)
        {
            case E_INSPEC_RESULT.e_INSPEC_RESULT_GREEN:
                if (Module1.GetUserDefaultUILanguage() == 1041)
                {
                    form.Invoke(textBoxCDCheckResult, "おおむね良好です。読み取りにくい箇所がありますが、多くのCDプレーヤーで原音で再生可能な状態です。\r\n", checkResultColor);
                }
                else
                {
                    form.Invoke(textBoxCDCheckResult, "Normal condition. Some part is unable to read smoothly, though, the disc remains the condition that can be played the ORIGNAL SOUND in most CD players.\r\n", checkResultColor);
                }
                break;
            case E_INSPEC_RESULT.e_INSPEC_RESULT_ORANGE:
                if (Module1.GetUserDefaultUILanguage() == 1041)
                {
                    form.Invoke(textBoxCDCheckResult, "多くのCDプレーヤーで再生可能な状態ですがデータ補間が発生し音質に影響が出る可能性があります。\r\nPureReadでデータを別のディスクに複製すると、おおむね原音で再生できます。\r\nRealTimePureReadを有効にすると原音で再生できます。\r\n", checkResultColor);
                }
                else
                {
                    form.Invoke(textBoxCDCheckResult, "Low condition. The disc remains the condition that can be played in most CD players, though, its data may be incorporated.\r\nPure read function can be helped to recover the ORIGINAL SOUND condition by duplicating the disc.\r\nMaster mode:Some part might be incorporated during the disc duplication.\r\nPerfect mode:No incorporation and duplicate a disc with the complete ORIGINAL SOUND condition.\r\nOr Real Time Pure Read function enable to play back the ORIGINAL SOUND without duplication.\r\n", checkResultColor);
                }
                break;
            case E_INSPEC_RESULT.e_INSPEC_RESULT_RED:
                if (Module1.GetUserDefaultUILanguage() == 1041)
                {
                    form.Invoke(textBoxCDCheckResult, "CDプレーヤーによっては再生できない状態です。\r\nPureRead(パーフェクトモード)でデータを別のディスクに複製すると、原音で再生できる可能性があります。\r\nただし、PureRead(パーフェクトモード)選択時は、ディスクの状態によって読み込み時にエラーが発生し複製できないことがあります。\r\nRealTimePureReadを有効にすると再生時に改善します。\r\n", checkResultColor);
                }
                else
                {
                    form.Invoke(textBoxCDCheckResult, "Bad condition. The disc might not be played back in some CD players.\r\nPure read function can be helped to recover the ORIGINAL SOUND condition by duplicating the disc.\r\nMaster mode:Some part might be incorporated during the disc duplication.\r\nPerfect mode:No incorporation and duplicate a disc with the complete ORIGINAL SOUND condition.\r\nOr Real Time Pure Read function enable to play back the ORIGINAL SOUND without duplication.\r\n", checkResultColor);
                }
                break;
            default:
                if (Module1.GetUserDefaultUILanguage() == 1041)
                {
                    form.Invoke(textBoxCDCheckResult, "良好です。\r\n", checkResultColor);
                }
                else
                {
                    form.Invoke(textBoxCDCheckResult, "Good condition.\r\n", checkResultColor);
                }
                break;

        }

        int track;
        // Without track mode, every track from 1 to m_trackNumberMax is listed.
        if (!mform.IsSupportTrackMode())
        {
            track = 1;
            // Skips the do-while when no sample raised the maximum, so nothing is listed when
            // m_trackNumberMax is 0.
            if (1 <= m_trackNumberMax)
            {
                do
                {
                    string resultData;
                    if (Module1.GetUserDefaultUILanguage() == 1041)
                    {
                        // D2 pads to two digits, so track 3 prints as "03".
                        resultData = string.Format("\r\n  トラック {0:D2} \t: ", track);
                    }
                    else
                    {
                        resultData = string.Format("\r\n  Track {0:D2} \t: ", track);
                    }
                    form.Invoke(textBoxCDCheckResult, resultData, System.Drawing.Color.Black);

                    // Letters A to D follow the same colours as the overall level.
                    switch (m_trackResult[track - 1])
                    {
                        case E_INSPEC_RESULT.e_INSPEC_RESULT_GREEN:
                            System.Drawing.Color colorGreen = System.Drawing.Color.FromArgb(0, 240, 0);
                            color = colorGreen;
                            form.Invoke(textBoxCDCheckResult, "B", colorGreen);
                            break;
                        case E_INSPEC_RESULT.e_INSPEC_RESULT_ORANGE:
                            System.Drawing.Color colorOrange = System.Drawing.Color.FromArgb(255, 165, 0);
                            color = colorOrange;
                            form.Invoke(textBoxCDCheckResult, "C", colorOrange);
                            break;
                        case E_INSPEC_RESULT.e_INSPEC_RESULT_RED:
                            System.Drawing.Color colorRed = System.Drawing.Color.FromArgb(255, 0, 0);
                            color = colorRed;
                            form.Invoke(textBoxCDCheckResult, "D", colorRed);
                            break;
                        default:
                            System.Drawing.Color colorBlack = System.Drawing.Color.FromArgb(0, 0, 0);
                            color = colorBlack;
                            form.Invoke(textBoxCDCheckResult, "A", colorBlack);
                            break;

                    }

                    track++;
                }
                while (track <= m_trackNumberMax);
            }
        }
        else
        {
            // In track mode, only the tracks in the main form's list are printed, in list order.
            List<byte> trackNumber = new List<byte>();
            trackNumber = mform.getValueTrackNumber();

            foreach (byte num in trackNumber)
            {
                string resultData;
                if (Module1.GetUserDefaultUILanguage() == 1041)
                {
                    resultData = string.Format("\r\n  トラック {0:D2} \t: ", num);
                }
                else
                {
                    resultData = string.Format("\r\n  Track {0:D2} \t: ", num);
                }
                form.Invoke(textBoxCDCheckResult, resultData, System.Drawing.Color.Black);

                // Looks up the same track - 1 entry as the non-track branch.
                switch (m_trackResult[(num)-1])
                {
                    case E_INSPEC_RESULT.e_INSPEC_RESULT_GREEN:
                        System.Drawing.Color colorGreen = System.Drawing.Color.FromArgb(0, 240, 0);
                        color = colorGreen;
                        form.Invoke(textBoxCDCheckResult, "B", colorGreen);
                        break;
                    case E_INSPEC_RESULT.e_INSPEC_RESULT_ORANGE:
                        System.Drawing.Color colorOrange = System.Drawing.Color.FromArgb(255, 165, 0);
                        color = colorOrange;
                        form.Invoke(textBoxCDCheckResult, "C", colorOrange);
                        break;
                    case E_INSPEC_RESULT.e_INSPEC_RESULT_RED:
                        System.Drawing.Color colorRed = System.Drawing.Color.FromArgb(255, 0, 0);
                        color = colorRed;
                        form.Invoke(textBoxCDCheckResult, "D", colorRed);
                        break;
                    default:
                        System.Drawing.Color colorBlack = System.Drawing.Color.FromArgb(0, 0, 0);
                        color = colorBlack;
                        form.Invoke(textBoxCDCheckResult, "A", colorBlack);
                        break;
                }
            }
        }
        System.Drawing.Color checkResultColor1 = System.Drawing.Color.Black;
        form.Invoke(textBoxCDCheckResult, "\r\n", checkResultColor1);
    }

    /// <summary>
    /// Linear map from disc radius 25..58 to picture radius 60..140. For example, 41.5 gives 80 *
    /// 16.5 / 33 = 40, plus 60 = 100. Inputs outside the range are extrapolated, so 0 gives about
    /// -0.61.
    /// </summary>
    private double GetImageRadius(double discRadius)
    {
        double imgRadius = (m_maxRadius - m_minRadius) * (discRadius - 25) / (58 - 25);
        imgRadius = m_minRadius + imgRadius;
        return imgRadius;
    }
}
