using System.Globalization;
using System.IO;
using R4267_test;
using Xunit;

public class AdRecorderTests
{
    [Fact]
    public void RecordAD_WritesHeaderAndOneRowPerSample()
    {
        string fileName = Path.GetTempFileName();
        var recorder = new AdRecorder(fileName);
        // The arguments are I, Q, Fs, noise and channel, so 0x800 and 0x7ff appear in the row as
        // 2048 and 2047.
        recorder.RecordAD(0x800, 0x7ff, 4000, false, 3);
        recorder.RecordAD(0xfff, 0x001, 4000, true, 3);
        recorder.RecordAD(0x123, 0x456, 4000, false, 5);
        recorder.Close();

        string[] lines = File.ReadAllLines(fileName);
        File.Delete(fileName);
        Assert.Equal(new[]
        {
            "Sample,Time,Fs,Noise,CH,I,Q",
            "0,0,4000,0,3,2048,2047",
            "1,0.00025,4000,1,3,4095,1",
            "2,0.0005,4000,0,5,291,1110",
        }, lines);
    }

    [Fact]
    public void RecordAD_TimeContinuesFromTheEndOfTheLastRate()
    {
        string fileName = Path.GetTempFileName();
        var recorder = new AdRecorder(fileName);
        for (int i = 0; i < 1000; i++)
        {
            recorder.RecordAD(0, 0, 1000, false, 0);
        }
        for (int i = 0; i < 101; i++)
        {
            recorder.RecordAD(0, 0, 2000, false, 0);
        }
        recorder.Close();

        string[] lines = File.ReadAllLines(fileName);
        File.Delete(fileName);
        // The first 1000 samples at 1000 Hz cover 0 to 0.999 s, so sample 1000 at 2000 Hz starts
        // at 1 s; it is at lines[1001] because the header comes first. Sample 1100 is at 1 +
        // 100/2000 = 1.05 s.
        Assert.Equal("1000,1,2000,0,0,0,0", lines[1001]);
        Assert.Equal("1100,1.05,2000,0,0,0,0", lines[1101]);
    }

    [Fact]
    public void RecordAD_WritesTimeWithADotUnderACommaDecimalCulture()
    {
        var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        culture.NumberFormat.NumberDecimalSeparator = ",";
        CultureInfo saved = CultureInfo.CurrentCulture;
        // The culture is put back in the finally block, so a failing recorder call does not leave
        // the comma culture in place for the tests that follow.
        CultureInfo.CurrentCulture = culture;
        string fileName = Path.GetTempFileName();
        try
        {
            var recorder = new AdRecorder(fileName);
            recorder.RecordAD(0, 0, 4000, false, 0);
            recorder.RecordAD(0, 0, 4000, false, 0);
            recorder.Close();
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }

        string[] lines = File.ReadAllLines(fileName);
        File.Delete(fileName);
        // lines[2] is the second sample, at 1/4000 = 0.00025 s.
        Assert.Equal("1,0.00025,4000,0,0,0,0", lines[2]);
    }
}
