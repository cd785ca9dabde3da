/*
 * Runs one disc check. It reads the TOC, totals the sectors of the chosen tracks, sets inspection
 * mode 1 and starts a drawing thread. It then measures each track in chunks of m_measureUnit
 * sectors, gives each sample to the shared CInspectionResult and reports progress through Invoke.
 * m_radius passes the current radius to the drawing thread, which is joined before mode 2 is set
 * and the result is sent.
 */
using System;
using System.Collections.Generic;

internal partial class CInspectionThread
{
    /// <summary>
    /// Checks every track of the disc.
    /// </summary>
    public void Run()
    {
        Inspect(null);
    }

    /// <summary>
    /// Checks only the tracks chosen on the main form.
    /// </summary>
    public void SelectTrackRun()
    {
        Inspect(m_form.getValueTrackNumber());
    }

    /// <summary>
    /// Disc radius in mm of an LBA: 25 mm at LBA 0, track pitch 1.6 um, 1.2 m/s, 75 sectors a second.
    /// </summary>
    private static double GetRadius(uint lba)
    {
        // Uses equal areas: each sector covers 16 mm of track (1200 mm/s / 75) times the 0.0016 mm
        // pitch, so π(r² − 25²) = lba·0.0256. For example, LBA 300000 gives √(625 + 2444.6) ≈ 55.4
        // mm.
        return Math.Sqrt(25.0 * 25.0 + lba * 0.0016 * 1200 / (75 * Math.PI));
    }

    private void Inspect(List<byte> selectedTracks)
    {
        PribeVex.DelegateInspectionThreadEnd delEnd = new PribeVex.DelegateInspectionThreadEnd(m_checkaudiocdform.SetInspectionThreadEndResult);
        PribeVex.DelegateChangeprogressBarCheckAudioCd delProgress = new PribeVex.DelegateChangeprogressBarCheckAudioCd(m_checkaudiocdform.SetprogressBarCheckAudioCd);
        PribeVex.DelegateChangeCheckAudioCDFormlabelRemainingtime delRemainingTime = new PribeVex.DelegateChangeCheckAudioCDFormlabelRemainingtime(m_checkaudiocdform.SetlabelRemainingtime);
        CInspectionResult inspectionResult = CInspectionResult.GetInstance();

        inspectionResult.Clear();
        m_stopThread = false;
        S_TRACK_INFO trackInfo = new S_TRACK_INFO();
        // Returns before the inspection mode is set or the drawing thread starts, so nothing is
        // left to undo.
        if (!p.isDiscExist() || !p.ReadTrackInfo(trackInfo))
        {
            m_checkaudiocdform.Invoke(delEnd, (int)E_INSPEC_THREAD_RESULT.e_INSPEC_THREAD_RESULT_NO_DISC);
            return;
        }

        // A given list is used as it is; tracks[0] below needs at least one entry.
        List<byte> tracks = selectedTracks;
        if (tracks == null)
        {
            tracks = new List<byte>();
            for (int track = trackInfo.ftn; track <= trackInfo.ltn; track++)
            {
                tracks.Add((byte)track);
            }
        }
        uint totalSectors = 0;
        foreach (byte track in tracks)
        {
            // Bounds are inclusive: slba 0 to elba 149 counts 150 sectors.
            totalSectors += trackInfo.data[track].elba - trackInfo.data[track].slba + 1;
        }

        p.SetCdInspection(1);
        // Seeded before the drawing thread starts, so its first frame has the first track's start
        // radius.
        m_radius = GetRadius(trackInfo.data[tracks[0]].slba);
        drawPoint = new System.Threading.Thread(new System.Threading.ThreadStart(DrawImage));
        drawPoint.Start();

        E_INSPEC_THREAD_RESULT result = E_INSPEC_THREAD_RESULT.e_INSPEC_THREAD_RESULT_SUCCESS;
        uint checkedSectors = 0;
        foreach (byte track in tracks)
        {
            S_TRACK_DATA trackData = trackInfo.data[track];
            // Chunks are clipped at elba. With m_measureUnit 75 and sectors 0-199, they are 0-74,
            // 75-149 and 150-199.
            for (uint lba = trackData.slba; lba <= trackData.elba; lba += m_measureUnit)
            {
                // A stop ends this track's loop, and the result check after it ends the track loop
                // too.
                if (m_checkaudiocdform.StopRequested)
                {
                    result = E_INSPEC_THREAD_RESULT.e_INSPEC_THREAD_RESULT_STOP_REQUESTED;
                    break;
                }
                uint stop = Math.Min(lba + m_measureUnit - 1, trackData.elba);
                S_RAW_DATA data = new S_RAW_DATA();
                data.trackNumber = track;
                data.radius = GetRadius(lba);
                p.Measure(data, (byte)m_form.GetSpeed, lba, stop);
                m_radius = data.radius;
                inspectionResult.SetData(ref data);

                checkedSectors += stop - lba + 1;
                // Counts seconds at 75 sectors a second, divided by m_highSpeedTimeCoef at high
                // speed. For example, 15000 sectors left gives 200 s.
                double remainingTime = (totalSectors - checkedSectors) / 75.0;
                if (m_form.GetSpeed == E_SPEED.E_SPEED_HIGH)
                {
                    remainingTime /= m_highSpeedTimeCoef;
                }
                // Widened to ulong so the product by 100 cannot wrap. For example, 225000 of
                // 300000 sectors shows 75.
                m_checkaudiocdform.Invoke(delProgress, (int)((ulong)checkedSectors * 100 / totalSectors));
                m_checkaudiocdform.Invoke(delRemainingTime, (int)remainingTime);
            }
            if (result != E_INSPEC_THREAD_RESULT.e_INSPEC_THREAD_RESULT_SUCCESS)
            {
                break;
            }
        }

        // The drawing thread is joined before mode 2 is set and the form gets the result, so it
        // has ended before the end notice.
        m_stopThread = true;
        drawPoint.Join();
        p.SetCdInspection(2);
        m_checkaudiocdform.Invoke(delEnd, (int)result);
    }
}
