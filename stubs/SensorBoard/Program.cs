// Stand-in for the motion-sensor evaluation board, so that the program can be run and each row
// tried without the board. Start it with the name of a serial port, the other end of a virtual
// null-modem pair whose first end is opened in the program:
//     dotnet run --project stubs/SensorBoard -- COM11
// It speaks the board's two-byte protocol as MainWindow writes and reads it, until Ctrl+C.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;

// One 7-bit value for each command code of MainWindow's Commands table (the 14-bit times as two
// codes each) and the two PASS codes, all starting at 0. Code 0x80 is the detection state.
byte[] codes = {
    0x80, 0x81, 0x83, 0x85, 0x90, 0x91, 0x92, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0x9b, 0x9c,
    0xa0, 0xa1, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xab, 0xb0, 0xb1, 0xb2,
    0xc0, 0xc1, 0xc2, 0xd0, 0xd1, 0xd2, 0xf0, 0xf1, 0xf2
};
byte[] values = new byte[0x100];
const byte DetectCode = 0x80, SampleRateCode = 0x9a, ChannelCode = 0x9c, AdModeCode = 0xd2;

// The baud rate is not emulated: virtual pairs ignore it.
var port = new SerialPort(args[0], 115200, Parity.None, 8, StopBits.One);
port.Open();
var sendLock = new object();
void Send(params byte[] bytes)
{
    lock (sendLock)
    {
        port.Write(bytes, 0, bytes.Length);
    }
}

new Thread(ReportState) { IsBackground = true }.Start();
Console.WriteLine("Sensor board stand-in on " + args[0] + ". Ctrl+C stops it.");

var message = new byte[2];
while (true)
{
    port.BaseStream.ReadExactly(message, 0, 2);
    byte code = message[0], value = message[1];
    if (code == 0xff && value == 0x7f)
    {
        // READ ALL answers every held code in turn.
        foreach (byte held in codes)
        {
            Send(held, values[held]);
        }
    }
    else if (code == 0xff && codes.Contains((byte)(value | 0x80)))
    {
        Send((byte)(value | 0x80), values[value | 0x80]);
    }
    else if (codes.Contains(code))
    {
        values[code] = value;
        Send(code, value);
    }
    else
    {
        // The syntax error flag.
        Send(0xfe, 0x01);
    }
}

// AdMode 0: the detection state moves every 2 s (no detect, approach, leave) and is reported.
// AdMode 1 to 3: AD frames stream in real time at the SampleRate value's rate, in small batches.
void ReportState()
{
    var tick = Stopwatch.StartNew();
    var detectClock = Stopwatch.StartNew();
    double owed = 0, phase = 0;
    while (true)
    {
        Thread.Sleep(10);
        double seconds = tick.Elapsed.TotalSeconds;
        tick.Restart();
        byte adMode = values[AdModeCode];
        if (adMode >= 1 && adMode <= 3)
        {
            detectClock.Restart();
            int rateCode = Math.Min((int)values[SampleRateCode], 3);
            int rate = 1000 << rateCode;
            var frames = new List<byte>();
            for (owed += seconds * rate; owed >= 1; owed--)
            {
                // A 20 Hz tone: I and Q are a 12-bit sine and cosine around 0x800.
                phase += 2 * Math.PI * 20 / rate;
                int i = 0x800 + (int)(0x600 * Math.Sin(phase));
                int q = 0x800 + (int)(0x600 * Math.Cos(phase));
                frames.AddRange(new byte[] {
                    0xda,
                    (byte)((rateCode << 4) | (i >> 8)),
                    (byte)(i & 0xff),
                    (byte)((values[ChannelCode] << 4) | (q >> 8)),
                    (byte)(q & 0xff)
                });
            }
            Send(frames.ToArray());
        }
        else
        {
            owed = 0;
            if (adMode == 0 && detectClock.ElapsedMilliseconds >= 2000)
            {
                detectClock.Restart();
                values[DetectCode] = (byte)((values[DetectCode] + 1) % 3);
                Send(DetectCode, values[DetectCode]);
            }
        }
    }
}
