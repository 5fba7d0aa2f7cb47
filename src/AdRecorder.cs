/*
 * Writes A/D samples as CSV rows, each with a running index and a timestamp. RecordAD keeps time
 * continuous across sample-rate changes by anchoring each rate segment at the time and index where
 * it began. Call Close or Dispose when finished so the writer's buffered rows reach the file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;

namespace R4267_test
{
    internal class AdRecorder : IDisposable
    {
        FileStream fs;
        StreamWriter sw;

        long sampleCount;
        double sampleTime;

        long changeCount;
        double changeTime;

        /// <summary>
        /// Starts at zero, so the first call always opens a segment at time zero.
        /// </summary>
        int lastFs;
        public AdRecorder(string fileName)
        {
            fs = new FileStream(fileName, FileMode.Create);
            sw = new StreamWriter(fs);

            sampleCount = 0;
            sampleTime = 0;

            sw.WriteLine("Sample,Time,Fs,Noise,CH,I,Q");
        }

        public void Dispose()
        {
            sw.Close();
            fs.Close();
        }

        public void Close()
        {
            Dispose();
        }

        public void RecordAD(int I, int Q, int Fs, bool noise, int ch)
        {
            if (lastFs != Fs)
            {
                // The new segment starts where the samples at the previous rate end.
                changeTime = (lastFs == 0) ? 0 : changeTime + (sampleCount - changeCount) / (double)lastFs;
                lastFs = Fs;
                changeCount= sampleCount;
            }
            // Example: 100 samples at 1000 Hz, then a switch to 500 Hz sets changeTime to 0.1, so
            // sample 100 is at 0.1 and sample 101 is at 0.102.
            sampleTime = changeTime + (sampleCount - changeCount) / (double)Fs;
            int n = (noise) ? 1 : 0;
            // Invariant culture keeps the decimal separator from being a comma, which would split
            // the time field.
            string out_string =
                sampleCount.ToString() + ","
                + sampleTime.ToString(CultureInfo.InvariantCulture) + ","
                + Fs.ToString() + ","
                + n.ToString() + ","
                + ch.ToString() + ","
                + I.ToString() + ","
                + Q.ToString();
            sw.WriteLine(out_string);
            sampleCount++;
        }
    }
}
