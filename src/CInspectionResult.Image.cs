using System;
using System.Collections.Generic;

using System.Drawing;

internal partial class CInspectionResult
{
    private CInspectionResult()
    {
        m_arrayGreenLevel = new List<CNgData>();
        m_arrayOrangeLevel = new List<CNgData>();
        m_arrayRedLevel = new List<CNgData>();
        m_enableRadius = m_maxRadius;
    }

    /// <summary>
    /// Keeps a graded sample for the disc map at its place on the spiral, and raises the disc's and
    /// its track's grade to the worst seen.
    /// </summary>
    private void Add(ref S_RAW_DATA data)
    {
        CNgData ngData = new CNgData();
        ngData.discRadius = data.radius;
        ngData.imgRadius = GetImageRadius(data.radius);
        ngData.address = data.measureData.endAddress;
        ngData.result = data.result;
        // One turn of the spiral for each 1.6 um of radius.
        SetRect(ref ngData.rect, ngData.imgRadius, ((data.radius - 25) / 0.0016 * 360) % 360);

        switch (data.result)
        {
            case E_INSPEC_RESULT.e_INSPEC_RESULT_GREEN:
                m_arrayGreenLevel.Add(ngData);
                break;
            case E_INSPEC_RESULT.e_INSPEC_RESULT_ORANGE:
                m_arrayOrangeLevel.Add(ngData);
                break;
            default:
                m_arrayRedLevel.Add(ngData);
                break;
        }

        if (m_result < data.result)
        {
            m_result = data.result;
        }
        if (m_trackResult[data.trackNumber - 1] < data.result)
        {
            m_trackResult[data.trackNumber - 1] = data.result;
        }
    }

    /// <summary>
    /// A 6x6 rectangle centred on the point at imgRadius and degree of the 281x281 map.
    /// </summary>
    private static void SetRect(ref ValueType rect, double imgRadius, double degree)
    {
        double radian = degree * Math.PI / 180;
        int x = (int)Math.Round(140 + imgRadius * Math.Cos(radian));
        int y = (int)Math.Round(140 - imgRadius * Math.Sin(radian));
        rect = new Rectangle(x - 3, y - 3, 6, 6);
    }

    /// <summary>
    /// Draws one frame of the map: the points inside the enabled radius, green, then orange, then
    /// red, and the laser point in blue when asked.
    /// </summary>
    public void CreateImage(PribeVex.CCheckAudioCDForm form, PribeVex.DelegateDrawpictureBoxResult draw, PribeVex.DelegateRefreshpictureBoxResult refresh, bool isDrawLaserPoint)
    {
        form.Invoke(refresh, true, false);
        DrawPoints(form, draw, m_arrayGreenLevel, Color.FromArgb(0, 240, 0));
        DrawPoints(form, draw, m_arrayOrangeLevel, Color.FromArgb(255, 165, 0));
        DrawPoints(form, draw, m_arrayRedLevel, Color.FromArgb(255, 0, 0));
        if (isDrawLaserPoint)
        {
            form.Invoke(draw, Color.Blue, (Rectangle)m_laserPoint);
        }
        form.Invoke(refresh, false, true);
    }

    private void DrawPoints(PribeVex.CCheckAudioCDForm form, PribeVex.DelegateDrawpictureBoxResult draw, List<CNgData> points, Color color)
    {
        // Indexed, as the check thread adds points while the map is drawn.
        for (int i = 0; i < points.Count; i++)
        {
            if (points[i].imgRadius <= m_enableRadius)
            {
                form.Invoke(draw, color, (Rectangle)points[i].rect);
            }
        }
    }
}
