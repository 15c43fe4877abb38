using System;
using System.Linq;

namespace HDHR_VCR
{
    /// <summary>
    /// Each metric array holds [minimum, running sum, maximum] over lines with a lock. Averages are
    /// the sum divided by dataPoints.
    /// </summary>
    public class TunerStats
    {
        long dataPoints;
        long[] ss;
        long[] snq;
        long[] seq;
        long[] bps;
        long[] pps;
        long noLockPoints;
        public TunerStats()
        {
            ss = new long[3];
            snq = new long[3];
            seq = new long[3];
            bps = new long[3];
            pps = new long[3];
            reset();
        }
        /// <summary>
        /// Resets the data points.
        /// </summary>
        public void reset()
        {
            dataPoints = 0;
            // Minimums start high and maximums low so the first valid line replaces both.
            ss[0] = this.snq[0] = this.seq[0] = this.bps[0] = this.pps[0] = 999000999;
            ss[1] = this.snq[1] = this.seq[1] = this.bps[1] = this.pps[1] = 0;
            ss[2] = this.snq[2] = this.seq[2] = this.bps[2] = this.pps[2] = -999000999;
            noLockPoints = 0;
        }
        /// <summary>
        /// parses a line of text that contains stat info from our CTRL-D dialoge and either adds it to totals or adds it to failures
        /// </summary>
        /// <param name="toAdd">the text we want added</param>
        public void addStatsFromString(string toAdd)
        {
            //split the line into logical chunks
            string[] pieces = toAdd.Split(' ');
            //if there are fewer than 7 peiceslike 'ch=none', then we dont have a lock
            if (pieces.Length < 7 || !pieces[0].StartsWith("ch=auto") || toAdd.Contains("lock=none"))
            {
                noLockPoints++;
                return;
            }
            //we have a lock, break it down further and copy the pieces we want over
            string[] curSS = pieces[2].Split('=');
            string[] curSNQ = pieces[3].Split('=');
            string[] curSEQ = pieces[4].Split('=');
            string[] curBPS = pieces[5].Split('=');
            string[] curPPS = pieces[6].Split('=');
            // TryParse sets the value to 0 on failure, overwriting the initializer. A piece with
            // no '=' makes [1] throw IndexOutOfRangeException to the caller.
            long ssVal = 999009000; long.TryParse(curSS[1], out ssVal);
            long snqVal = 999009000; long.TryParse(curSNQ[1], out snqVal);
            long seqVal = 999009000; long.TryParse(curSEQ[1], out seqVal);
            long bpsVal = 999009000; long.TryParse(curBPS[1], out bpsVal);
            long ppsVal = 999009000; long.TryParse(curPPS[1], out ppsVal);
            //double check that values are valid
            //if one is not, we simply dont have a PROPER lock
            if(ppsVal <= 0){
                noLockPoints++;
                return;
            }
            //now we know the line is valid, so record it by incrementing data points
            dataPoints++;
            //check min values
            if (ss[0] > ssVal)
            {
                ss[0] = ssVal;
            }
            if (snq[0] > snqVal)
            {
                snq[0] = snqVal;
            }
            if (seq[0] > seqVal)
            {
                seq[0] = seqVal;
            }
            if (this.bps[0] > bpsVal)
            {
                this.bps[0] = bpsVal;
            }
            if (pps[0] > ppsVal)
            {
                pps[0] = ppsVal;
            }
            //check totals
            ss[1] += ssVal;
            seq[1] += seqVal;
            snq[1] += snqVal;
            bps[1] += bpsVal;
            pps[1] += ppsVal;
            //check max values
            if (ss[2] < ssVal)
            {
                ss[2] = ssVal;
            }
            if (snq[2] < snqVal)
            {
                snq[2] = snqVal;
            }
            if (seq[2] < seqVal)
            {
                seq[2] = seqVal;
            }
            if (bps[2] < bpsVal)
            {
                bps[2] = bpsVal;
            }
            if (pps[2] < ppsVal)
            {
                this.pps[2] = ppsVal;
            }
        }
        /// <summary>
        /// This function operates over all the data points presented to it via the 'addStatsFromString' method
        /// it returns a large preformated string that can be displayed. 
        /// </summary>
        /// <returns>Section of the 'Scan Debugger' window that holds a summary of data and some stats</returns>
        public string getStatsString()
        {
            // Averages are rounded to one decimal, e.g. a sum of 245 over 3 points gives 81.7.
            // With no data points the averages come out as NaN, and min/max still show their reset
            // values.
            string compiled = "Tuner Statistics:" + Environment.NewLine +
                "No Lock DataPoints: " + noLockPoints +
                Environment.NewLine + "Active DataPoints: " + dataPoints +
                Environment.NewLine;
            compiled += "SS - Min:" + ss[0].ToString().PadLeft(11) +
                " Avg:" + Math.Round(((double)ss[1] / dataPoints), 1).ToString().PadLeft(11) +
                " Max:" + ss[2].ToString().PadLeft(11) + Environment.NewLine;
            compiled += "SEQ- Min:" + seq[0].ToString().PadLeft(11) +
                " Avg:" + Math.Round(((double)seq[1] / dataPoints), 1).ToString().PadLeft(11) +
                " Max:" + seq[2].ToString().PadLeft(11) + Environment.NewLine;
            compiled += "SNQ- Min:" + snq[0].ToString().PadLeft(11) +
                " Avg:" + Math.Round(((double)snq[1] / dataPoints), 1).ToString().PadLeft(11) +
                " Max:" + snq[2].ToString().PadLeft(11) + Environment.NewLine;
            compiled += "PPS- Min:" + pps[0].ToString().PadLeft(11) +
                " Avg:" + Math.Round(((double)pps[1] / dataPoints), 1).ToString().PadLeft(11) +
                " Max:" + pps[2].ToString().PadLeft(11) + Environment.NewLine;
            compiled += "BPS- Min:" + bps[0].ToString().PadLeft(11) +
                " Avg:" + Math.Round(((double)bps[1] / dataPoints), 1).ToString().PadLeft(11) +
                " Max:" + bps[2].ToString().PadLeft(11) + Environment.NewLine;
            return compiled;
        }

    }
}
