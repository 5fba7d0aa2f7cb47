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
            "1," + (1 / 4000.0) + ",4000,1,3,4095,1",
            "2," + (2 / 4000.0) + ",4000,0,5,291,1110",
        }, lines);
    }
}
