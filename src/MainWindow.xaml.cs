/*
 * Drives an evaluation board over a serial port in two modes and plots what comes back with
 * ScottPlot. In detection mode, button clicks send two-byte command frames, and the serial worker
 * thread parses two-byte replies and hands each pair to UpdateUI on the dispatcher. A threading
 * timer shifts the shared nowDet value into DetDrawBuf every 16 ms, while a DispatcherTimer
 * redraws the chart. In AD mode, five-byte sample frames fill staging buffers that are copied to
 * the plotted I/Q arrays one full window at a time, and may also be written to an AdRecorder
 * guarded by adRecorderLock. The port must be opened before either timer runs, and ChartMode,
 * switched by the mode buttons, chooses both the parser and the plots.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.IO.Ports;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ScottPlot;


namespace R4267_test
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        // UI描画用の配列
        private double[] DetDrawBuf;
        /// <summary>
        /// Latest detection state: 0 for no detect, 1 for approach, -1 for leave, matching the
        /// chart's y ticks. UpdateUI writes it on the UI thread and UpdateDetBuf reads it on a
        /// timer thread.
        /// </summary>
        int nowDet = 0;
        private double[] IDrawBuf;
        private double[] QDrawBuf;
        /// <summary>
        /// Staging buffers written by the receive thread at index AdRxCount. They are sized for 16
        /// kHz (0.2 s × 16000 = 3200 entries), which covers every window length bufLength can
        /// reach.
        /// </summary>
        private double[] IDrawBuf2;
        private double[] QDrawBuf2;
        /// <summary>
        /// Sample rate in kHz, decoded from each AD frame as 1, 2, 4 or 8. It stays 0 until the
        /// first AD frame arrives.
        /// </summary>
        private int rawSampleRate;
        /// <summary>
        /// Next write index into IDrawBuf2/QDrawBuf2; wraps to 0 when a window is full.
        /// </summary>
        private int AdRxCount = 0;

        // ADデータを記録する際に使用
        private AdRecorder adRecorder = null;
        // The receive thread records and the UI thread closes, so both take this lock.
        private readonly object adRecorderLock = new object();
        private string RecordFileName;

        /// <summary>
        /// Seconds of AD data per window. It sets the window length and the x range, e.g. 0.2 s at
        /// 8 kHz gives 1600 samples.
        /// </summary>
        private float rawDrawTime = 0.2f;

        /// <summary>
        /// The callback is built once in the constructor. The timer is created on port open and on
        /// return to Det mode, and disposed on close and on entering AD mode.
        /// </summary>
        private TimerCallback UpdateDetBufCallback;
        private Timer UpdateDetBufTimer;

        /// <summary>
        /// 0:Detflag
        /// 1:AD
        /// </summary>
        private int ChartMode = 0;

        /// <summary>
        /// Plottables are kept so that the mode buttons can remove them from the chart when
        /// switching between detection and AD views.
        /// </summary>
        private ScottPlot.Plottable.SignalPlot DetPlot = null;
        private ScottPlot.Plottable.SignalPlot IPlot = null;
        private ScottPlot.Plottable.SignalPlot QPlot = null;

        /// <summary>
        /// コンボボックスウィンドウで使用
        /// </summary>
        public Dictionary<string, string> ComPorts { get; set; }

        /// <summary>
        /// COMポートオープン中に通信コマンドを登録しておくための辞書
        /// </summary>
        private Dictionary<string, byte> Commands;

        /// <summary>
        /// パラメータコンボボックスの値調整
        /// </summary>
        private void Parameter()
        {
            // Fills the label arrays the combo boxes bind to. Index i of each array is the value
            // byte exchanged with the board, so labels must stay in index order.
            for (int i = 0; i < SensitivityList.Length; i++)
            {
                SensitivityList[i] = i.ToString() + "%";
            }
            for (int i = 0; i < ResponseSpeedList.Length; i++)
            {
                // Index 0 shows "16ms" and index 127 shows "2048ms", i.e. steps of 16 ms starting
                // at one step.
                ResponseSpeedList[i] = ((i + 1) * 16).ToString() + "ms";
            }
            for (int i = 0; i < ChannelList.Length; i++)
            {
                ChannelList[i] = (i).ToString() + "ch";
            }
            for (int i = 0; i < PwmFrequencyList.Length; i++)
            {
                // Offset by one, so index 0 is "1kHz" and index 9 is "10kHz".
                PwmFrequencyList[i] = (i + 1).ToString() + "kHz";
            }
            for (int i = 0; i < PwmDutyList.Length; i++)
            {
                PwmDutyList[i] = (i).ToString() + "%";
            }
            for (int i = 0; i < PwmFadeList.Length; i++)
            {
                PwmFadeList[i] = (i).ToString() + "ms";
            }
            for (int i = 0; i < PwmHoldList.Length; i++)
            {
                PwmHoldList[i] = (i).ToString() + "sec";
            }
            for (int i = 0; i < SoftwareVersionList.Length; i++)
            {
                SoftwareVersionList[i] = (i).ToString();
            }
        }
        /// <summary>
        /// デフォルトシリアルポート
        /// </summary>
        public SerialPort Serial { get; } = new SerialPort();

        // グラフ更新用タイマ
        private DispatcherTimer UpdateChartTimer = new DispatcherTimer();

        #region コンボボックス値定義
        /// <summary>
        /// These arrays are bound from XAML through DataContext = this, and for combo-box settings
        /// the selected index is the value sent on the wire.
        /// </summary>
        public string[] MmoModeList { get; set; } = { "Digital", "PWM", "UART TX" };
        public string[] RunModeList { get; set; } = { "Run", "Sleep", "DeepSleep" };
        public bool[] BoolSwitchList { get; set; } = { false, true };
        /// <summary>
        /// 101 entries, "0%" to "100%".
        /// </summary>
        public string[] SensitivityList { get; set; } = new string[101];
        public string[] ResponseSpeedList { get; set; } = new string[128];
        public string[] VelocityList { get; set; } = { "0.39m/s", "0.52m/s", "0.78m/s", "1.55m/s", "3.10m/s", "6.20m/s", "12.40m/s", "24.80m/s" };
        public string[] SampleRateList { get; set; } = { "1kHz", "2kHz", "4kHz", "8kHz", "16kHz" };
        public string[] ChannelList { get; set; } = new string[10];
        public string[] DigitalDetectStateList { get; set; } = { "Approach+Leave", "Approach", "Leave" };
        public string[] PwmFrequencyList { get; set; } = new string[10];
        public string[] PwmDutyList { get; set; } = new string[101];
        /// <summary>
        /// 0x4000 = 16384 entries, 0 to 16383, the range of a 14-bit value split into two 7-bit
        /// halves on the wire.
        /// </summary>
        public string[] PwmFadeList { get; set; } = new string[0x4000];
        public string[] PwmHoldList { get; set; } = new string[0x4000];
        public string[] HardwareTypeList { get; set; } = { "A Type", "B Type", "C Type" };
        public string[] FrequencyTypeList { get; set; } = { "F1", "F2", "F3" };
        public string[] SoftwareVersionList { get; set; } = new string[128];
        public string[] AdModeList { get; set; } = { "DET", "IF", "VT", "IFCW" };
        #endregion

        /// <summary>
        /// メインウィンドウ生成
        /// </summary>
        public MainWindow()
        {
            // Must run first, because UpdatePort and the chart setup below use named controls that
            // InitializeComponent creates.
            InitializeComponent();

            // パラメータコンボボックスの値調整
            Parameter();

            // コマンド辞書作成
            Commands = new Dictionary<string, byte>()
            {
                {"Detect", 0x80},
                {"MmoMode", 0x83},
                {"RunMode", 0x81},
                {"AutoDetect", 0x85},
                {"AutoSampleRateEnable", 0x91},
                {"RandomChannelEnable", 0x92},
                {"AnalogSensEnable", 0x90},
                {"ApSens", 0x95},
                {"LvSens"  , 0x96},
                {"ApResp"  , 0x97},
                {"LvResp"  , 0x98},
                {"TargetVelocity", 0x99},
                {"SampleRate", 0x9a},
                {"EnvNoiseFilt", 0x9b},
                {"Channel", 0x9c},
                {"DigitalDetectState" , 0xa0},
                {"DigitalDetectInv" , 0xa1},
                {"PwmFrequency" , 0xa3},
                {"NoDetectDuty" , 0xa4},
                {"DetectDuty" , 0xa5},
                {"FadeInTime" , 0xa6},
                {"FadeOutTime" , 0xa8},
                {"DetectHoldTime" , 0xaa},
                {"AutoSampleRate" , 0xb1},
                {"RandomChannel" , 0xb2},
                {"AnalogSens", 0xb0},
                {"HardwareType", 0xc0},
                {"FrequencyType", 0xc1},
                {"SoftwareVersion", 0xc2},
                {"Save", 0xf0},
                {"Preset", 0xf1},
                {"Reset", 0xf2},
                {"AdMode",0xd2 }
            };

            // メンバを初期化して、追加する
            Serial.BaudRate = 115200;
            // 115200 baud 8N1 is the detection-mode setting; the "AD Mode" button raises the rate
            // to 921600 and "Det Mode" restores it.
            Serial.Parity = Parity.None;
            Serial.DataBits = 8;
            Serial.StopBits = StopBits.One;
            // A threshold of 1 raises DataReceived as soon as any byte arrives; the handler then
            // loops over everything pending.
            Serial.ReceivedBytesThreshold = 1;
            // The handler runs on a serial worker thread, not the UI thread, so it must not touch
            // controls directly.
            Serial.DataReceived += new SerialDataReceivedEventHandler(SerialDataReceived);

            // 現在使用できるポート名一覧を作成して更新
            UpdatePort();

            // XAMLにバインディング先として渡す
            DataContext = this;

            // About 60 redraws per second. A DispatcherTimer ticks on the UI thread, so
            // ChartRender can use the plot control directly; it only runs while the port is open.
            UpdateChartTimer.Interval = TimeSpan.FromMilliseconds(16);
            UpdateChartTimer.Tick += new EventHandler(ChartRender);

            UpdateDetBufCallback = new TimerCallback(UpdateDetBuf);

            // グラフ初期設定
            this.PlotArea.Plot.Title("");
            // Black style with fully transparent figure and data backgrounds, so the window
            // background shows through.
            this.PlotArea.Plot.Style(ScottPlot.Style.Black);
            this.PlotArea.Plot.Style(figureBackground: System.Drawing.Color.FromArgb(0, 0, 0, 0));
            this.PlotArea.Plot.Style(dataBackground: System.Drawing.Color.FromArgb(0, 0, 0, 0));
            // The y range leaves a margin of 0.1 around the three detection levels -1, 0 and 1.
            this.PlotArea.Plot.SetAxisLimitsY(-1.1, 1.1);
            this.PlotArea.Plot.SetAxisLimitsX(0, 10);
            this.PlotArea.Plot.YTicks(new double[] { -1, 0, 1 }, new string[] { "Leave", "NoDetect", "Approach" });
            this.PlotArea.Configuration.Pan = false;
            this.PlotArea.Configuration.Zoom = false;
            this.PlotArea.Configuration.Quality = ScottPlot.Control.QualityMode.Low;
            // 0.2 × 16000 = 3200 samples, enough for one window at the highest listed sample rate.
            int rawBufLen = (int)(rawDrawTime * 16000);

            // 625 points plotted at 62.5 points per x unit span exactly the 10 units set above.
            // With one point appended every 16 ms (62.5 per second), the chart shows about the
            // last 10 seconds.
            DetDrawBuf = new double[625];
            IDrawBuf = new double[rawBufLen];
            QDrawBuf = new double[rawBufLen];
            IDrawBuf2 = new double[rawBufLen];
            QDrawBuf2 = new double[rawBufLen];
            // The signal plot reads DetDrawBuf in place at each render, which is why UpdateDetBuf
            // shifts this same array rather than replacing it.
            this.DetPlot = this.PlotArea.Plot.AddSignal(DetDrawBuf, 62.5);
            this.DetPlot.StepDisplay = true;
            this.DetPlot.Color = System.Drawing.Color.FromArgb(255, 200, 17, 61);

            // 表示言語の
            string jsonstr;
            {
                // Tooltip text comes from a resource embedded in the assembly, addressed by
                // default namespace plus folder and file name.
                var sr = new StreamReader(
                Assembly.GetExecutingAssembly().GetManifestResourceStream("R4267_test.res.localize.json")
                );
                jsonstr = sr.ReadToEnd();
                sr.Close();
            }

            // Expected shape: top-level keys "jp" and "en", each mapping control names to tooltip
            // text.
            Dictionary<string, Dictionary<string, string>> json = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(jsonstr);
            // Only the exact culture name "ja-JP" selects Japanese; any other culture, including
            // neutral "ja", gets English.
            string lang = System.Globalization.CultureInfo.CurrentUICulture.Name;

            // Only direct Grid children of CommandControl are looked up by name; a name missing
            // from the JSON leaves that tooltip unchanged.
            foreach (Object somegrid in this.CommandControl.Children)
            {
                if (somegrid is Grid)
                {
                    Grid grid = somegrid as Grid;
                    string gridname = grid.Name;
                    if (lang == "ja-JP")
                    {
                        if (json["jp"].ContainsKey(gridname))
                        {
                            grid.ToolTip = json["jp"][gridname];
                        }
                    }
                    else
                    {
                        if (json["en"].ContainsKey(gridname))
                        {
                            grid.ToolTip = json["en"][gridname];
                        }
                    }
                    // The COMMANDS grid's children are treated as buttons and looked up by button
                    // name in the same way.
                    if (gridname == "COMMANDS")
                    {
                        foreach (object gridChild in grid.Children)
                        {
                            Button button = gridChild as Button;
                            string buttonname = button.Name;
                            if (lang == "ja-JP")
                            {
                                if (json["jp"].ContainsKey(buttonname))
                                {
                                    button.ToolTip = json["jp"][buttonname];
                                }
                            }
                            else
                            {
                                if (json["en"].ContainsKey(buttonname))
                                {
                                    button.ToolTip = json["en"][buttonname];
                                }
                            }
                        }
                    }
                }
            }
            // The panel starts hidden, and Window_KeyDown is the only code that shows it.
            this.NJRCMD.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// オープンボタンクリック時
        /// ポートが開いていなければ開く
        /// ポートが開いていれば閉じる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Open_Click(object sender, RoutedEventArgs e)
        {
            // One button toggles: it opens when the port is closed and closes otherwise.
            if (this.Serial.IsOpen == false)
            {
                // ComPorts holds the result of the last UpdatePort call; an empty list means no
                // port was found.
                if (ComPorts.Count != 0)
                {
                    // With nothing selected, the PortName assignment throws ArgumentNullException,
                    // which the catch turns into the select-port message; any other failure, such
                    // as a port already in use, gives the generic message.
                    try
                    {
                        // コンボボックスからポート名を生成し
                        // シリアルポート名にセットし、ポートを開く
                        this.Serial.PortName = this.PortListCombo.SelectedValue as string;
                        this.Serial.Open();

                        // Resets the shared detection state so the new session starts at no
                        // detect.
                        this.nowDet = 0;
                        this.DetectText.Content = "NO DETECT";
                        this.DetectBack.Fill = new SolidColorBrush(Colors.Gray);
                        this.PortOpenButton.Content = "CLOSE";
                        // The timers start only after Open succeeds. The detection timer fires at
                        // once and then every 16 ms.
                        UpdateChartTimer.Start();
                        UpdateDetBufTimer = new Timer(UpdateDetBufCallback, null, 0, 16);

                    }
                    catch (Exception Except)
                    {
                        // Restores the closed-state UI and stops anything started before the
                        // failure; called on the UI thread, so Invoke runs it at once.
                        this.Dispatcher.Invoke(ClosePort);
                        if (Except is ArgumentNullException)
                        {
                            MessageBox.Show("Please select port");
                        }
                        else
                        {
                            MessageBox.Show("Cannot open serial port.");
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Plese connect evaluation board");
                    return;
                }
            }
            else
            {
                this.Dispatcher.Invoke(ClosePort);
            }
        }

        public void AddTx(int data)
        {
            // Newest entries go on top. Sent words sit in the left column and received ones in the
            // right, e.g. 0x9705 is written as "9705".
            string str = this.cmdLogBlock.Text;
            str = data.ToString("x4") + "     " + "\n" + str;
            this.cmdLogBlock.Text = RemoveLog(str);
        }

        public void AddRx(int data)
        {
            string str = this.cmdLogBlock.Text;
            str = "     " + data.ToString("x4") + "\n" + str;
            this.cmdLogBlock.Text = RemoveLog(str);
        }

        /// <summary>
        /// Keeps the first 1280 characters, so the oldest entries fall off the bottom. Each entry
        /// is 10 characters (4 digits, 5 spaces, newline), so about 128 entries remain.
        /// </summary>
        private string RemoveLog(string str)
        {
            if (str.Length > 1280)
            {
                str = str.Substring(0, 1280);
            }
            return str;
        }

        /// <summary>
        /// シリアルポートから受信したバイト配列を処理して、UIに適切なデータをセットする
        /// 受信データ数が128を超えていたら、受信バッファをすべて破棄
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerialDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Allocated per event, so each call parses into its own buffer. Only the first five
            // bytes are used.
            byte[] Buffer = new byte[0x1001];



            // If the UI thread closes the port mid-loop, Read and BytesToRead throw
            // InvalidOperationException, which the catch below swallows so the handler just ends.
            try
            {
                // The mode is read once per event, so bytes already pending are parsed with the
                // mode current when the event began.
                if (this.ChartMode == 0)
                {
                    while (this.Serial.IsOpen && this.Serial.BytesToRead >= 1)
                    {
                        // More than 128 pending bytes means parsing has fallen behind. Everything
                        // pending is dropped, and parsing realigns on the next byte with its top
                        // bit set.
                        if (this.Serial.BytesToRead > 128)
                        {
                            this.Serial.DiscardInBuffer();
                            break;
                        }
                        this.Serial.Read(Buffer, 0, 1);
                        // A pair starts with a byte whose top bit is set (every command code is
                        // 0x80 or above), followed by a value byte with its top bit clear. A lone
                        // value byte is skipped, which realigns the stream; e.g. 0x80 0x01 becomes
                        // APPROACH in UpdateUI.
                        if ((Buffer[0] & 0x80) == 0x80)
                        {
                            this.Serial.Read(Buffer, 1, 1);

                            // If the second byte also has its top bit set, the pair is discarded,
                            // including that second byte.
                            if ((Buffer[1] & 0x80) == 0x00)
                            {
                                // This handler runs on a serial worker thread, so UI changes are
                                // marshalled to the dispatcher. BeginInvoke does not wait for the
                                // UI thread, which may be blocked in Serial.Close, so UpdateUI gets
                                // its own copy of the pair while Buffer is read into again.
                                this.Dispatcher.BeginInvoke(UpdateUI, new object[] { new byte[] { Buffer[0], Buffer[1] } });
                            }
                        }
                    }
                }
                else
                {
                    // An AD frame is a 0xda marker plus 4 data bytes, so more than 4 pending bytes
                    // are needed. The loop also exits as soon as ChartMode leaves 1.
                    while (this.Serial.IsOpen && this.Serial.BytesToRead > 4 && this.ChartMode == 1)
                    {
                        this.Serial.Read(Buffer, 0, 1);
                        if (Buffer[0] == 0xda)
                        {
                            this.Serial.Read(Buffer, 1, 4);

                            // Bits 5–4 of the first data byte choose the rate as a power of two:
                            // 0..3 gives 1, 2, 4 or 8 kHz, e.g. 0x25 → field 2 → 4 kHz.
                            this.rawSampleRate = 1 << ((Buffer[1] & 0x30) >> 4);

                            // Each value is 12 bits: the low nibble of one byte is the high part
                            // and the next byte is the low part. E.g. 0x2A 0x34 → I = 0xA34 =
                            // 2612, within the 0..4095 range the AD chart shows.
                            int I = ((Buffer[1] & 0x0f) << 8) | Buffer[2];
                            int Q = ((Buffer[3] & 0x0f) << 8) | Buffer[4];

                            // Bit 6 of the first data byte is a flag that is passed on to the
                            // recorder. The upper nibble of the third data byte is the channel,
                            // recorded with the sample.
                            bool sensIncludeFlag = (((Buffer[1] & 0x40) >> 6) == 1);
                            int ch = ((Buffer[3] & 0xf0) >> 4);

                            // Samples are staged here so that the plotted arrays change only when
                            // a window completes.
                            this.IDrawBuf2[this.AdRxCount] = I;
                            this.QDrawBuf2[this.AdRxCount] = Q;

                            // Shared with Window_Closing and the STOP button, which close and
                            // clear the recorder from the UI thread.
                            lock (this.adRecorderLock)
                            {
                                if (this.adRecorder != null)
                                {
                                    //record process
                                    adRecorder.RecordAD(I, Q, this.rawSampleRate * 1000, sensIncludeFlag, ch);
                                }
                            }

                            AdRxCount++;

                            // E.g. 0.2 × 4 kHz × 1000 = 800 samples. When the window fills, it is
                            // copied to the plotted buffers in one step and staging restarts at 0.
                            int bufLength = (int)(rawDrawTime * this.rawSampleRate * 1000);
                            if (this.AdRxCount >= bufLength)
                            {
                                AdRxCount = 0;
                                Array.Copy(this.IDrawBuf2, this.IDrawBuf, bufLength);
                                Array.Copy(this.QDrawBuf2, this.QDrawBuf, bufLength);
                            }
                        }
                    }
                }
            }
            catch (InvalidOperationException)
            {

            }
        }
        /// <summary>
        /// ポートクローズ時のUIハンドラ
        /// </summary>

        private void ClosePort()
        {
            // Puts the UI into its disconnected state and stops both timers. It touches controls,
            // so callers on other threads go through the dispatcher.
            this.PortOpenButton.Content = "OPEN";
            DetectText.Content = "DISCONNECTED";
            DetectBack.Fill = new SolidColorBrush(Color.FromArgb(255, 44, 44, 44));
            UpdateChartTimer.Stop();

            // The field is null if the port was never opened.
            if (UpdateDetBufTimer != null)
            {
                UpdateDetBufTimer.Dispose();
            }
            // The port is closed last; the receive loop then sees IsOpen false or gets an
            // exception and stops.
            this.Serial.Close();
        }
        /// <summary>
        /// 受信したデータからUIを更新する
        /// </summary>
        /// <param name="rx"></param>
        private void UpdateUI(byte[] rx)
        {
            //Detect
            if (rx[0] == Commands["Detect"])
            {
                // Value 0, 1 or 2 maps to nowDet 0, 1 or -1. Any other value is ignored and not
                // logged.
                if (rx[1] == 0)
                {
                    this.nowDet = 0;
                    this.DetectText.Content = "NO DETECT";
                    this.DetectBack.Fill = new SolidColorBrush(Colors.Gray);
                    AddRx(rx[0] << 8 | rx[1]);
                }
                else if (rx[1] == 1)
                {
                    this.nowDet = 1;
                    this.DetectText.Content = "APPROACH";
                    this.DetectBack.Fill = new SolidColorBrush(Colors.LimeGreen);
                    AddRx(rx[0] << 8 | rx[1]);
                }
                else if (rx[1] == 2)
                {
                    this.nowDet = -1;
                    this.DetectText.Content = "LEAVE";
                    this.DetectBack.Fill = new SolidColorBrush(Colors.Red);
                    AddRx(rx[0] << 8 | rx[1]);
                }
            }
            else if (rx[0] == Commands["RunMode"])
            {
                (RunMode.Children[1] as ComboBox).SelectedIndex = rx[1];
                // For these settings the value byte is used directly as the combo box index
                // (Children[1] of the setting's grid), so 0x81 0x01 selects "Sleep". Each handled
                // frame is logged with the code in the high byte.
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["MmoMode"])
            {
                (MmoMode.Children[1] as ComboBox).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["AutoDetect"])
            {
                ((AutoDetect.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["AutoSampleRateEnable"])
            {
                ((AutoSampleRateEnable.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["RandomChannelEnable"])
            {
                ((RandomChannelEnable.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["AnalogSensEnable"])
            {
                ((AnalogSensEnable.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["ApSens"])
            {
                ((ApSens.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["LvSens"])
            {
                ((LvSens.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["ApResp"])
            {
                ((ApResp.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["LvResp"])
            {
                ((LvResp.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["TargetVelocity"])
            {
                ((TargetVelocity.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["SampleRate"])
            {
                ((SampleRate.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["EnvNoiseFilt"])
            {
                ((EnvNoiseFilt.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["Channel"])
            {
                ((Channel.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["DigitalDetectState"])
            {
                ((DigitalDetectState.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["DigitalDetectInv"])
            {
                ((DigitalDetectInv.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["PwmFrequency"])
            {
                ((PwmFrequency.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["NoDetectDuty"])
            {
                ((NoDetectDuty.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["DetectDuty"])
            {
                ((DetectDuty.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["FadeInTime"])
            {
                // 14-bit values come as two frames: the code carries bits 13–7, and code+1 carries
                // bits 6–0. Both halves are merged into the text box.
                TextBox inbox = ((TextBox)FadeInTime.Children[1]);

                if (inbox.Text == "")
                {
                    inbox.Text = (rx[1] << 7).ToString();
                }
                else
                {
                    // Keeps the low 7 bits already shown and replaces the upper ones. E.g. text
                    // "300" with value 5: (300 & 0x7f = 44) | (5 << 7 = 640) = 684.
                    inbox.Text = (((Int16.Parse(inbox.Text)) & 0x7f) | (rx[1] << 7)).ToString();
                }
                AddRx(rx[0] << 8 | rx[1]);

            }
            else if (rx[0] == Commands["FadeInTime"] + 1)
            {
                TextBox inbox = ((TextBox)FadeInTime.Children[1]);

                if (inbox.Text == "")
                {
                    inbox.Text = rx[1].ToString();
                }
                else
                {
                    // Keeps bits 13–7 (mask 0x3f80) and replaces the low 7. E.g. 684 with value
                    // 0x10: 640 | 16 = 656. Values up to 16383 fit Int16.
                    inbox.Text = ((Int16.Parse(inbox.Text) & 0x3f80) | rx[1]).ToString();
                }
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["FadeOutTime"])
            {
                // Same two-frame split as FadeInTime, on codes 0xa8 and 0xa9.
                TextBox inbox = ((TextBox)FadeOutTime.Children[1]);

                if (inbox.Text == "")
                {
                    inbox.Text = (rx[1] << 7).ToString();
                }
                else
                {
                    inbox.Text = (((Int16.Parse(inbox.Text)) & 0x7f) | (rx[1] << 7)).ToString();
                }
                AddRx(rx[0] << 8 | rx[1]);

            }
            else if (rx[0] == Commands["FadeOutTime"] + 1)
            {
                TextBox inbox = ((TextBox)FadeOutTime.Children[1]);
                if (inbox.Text == "")
                {
                    inbox.Text = rx[1].ToString();
                }
                else
                {
                    inbox.Text = ((Int16.Parse(inbox.Text) & 0x3f80) | rx[1]).ToString();
                }
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["DetectHoldTime"])
            {
                // Same two-frame split, on codes 0xaa and 0xab.
                TextBox inbox = ((TextBox)DetectHoldTime.Children[1]);

                if (inbox.Text == "")
                {
                    inbox.Text = (rx[1] << 7).ToString();
                }
                else
                {
                    inbox.Text = (((Int16.Parse(inbox.Text)) & 0x7f) | (rx[1] << 7)).ToString();
                }
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["DetectHoldTime"] + 1)
            {
                TextBox inbox = ((TextBox)DetectHoldTime.Children[1]);

                if (inbox.Text == "")
                {
                    inbox.Text = rx[1].ToString();
                }
                else
                {
                    inbox.Text = ((Int16.Parse(inbox.Text) & 0x3f80) | rx[1]).ToString();
                }
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["AutoSampleRate"])
            {
                ((AutoSampleRate.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["RandomChannel"])
            {
                ((RandomChannel.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["AnalogSens"])
            {
                ((AnalogSens.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["HardwareType"])
            {
                ((HardwareType.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["FrequencyType"])
            {
                ((FrequencyType.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["SoftwareVersion"])
            {
                ((SoftwareVersion.Children[1] as ComboBox)).SelectedIndex = rx[1];
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == Commands["Save"] || rx[0] == Commands["Preset"] || rx[0] == Commands["Reset"])
            {
                // Replies to Save, Preset and Reset are only logged.
                AddRx(rx[0] << 8 | rx[1]);
            }
            else if (rx[0] == 0xFE)
            {
                // Error status is a bit field: bit 3 noise, bit 2 framing, bit 1 overrun, bit 0
                // syntax. Each set bit turns its application brush red for a second and logs the
                // frame, so 0xFE 0x0A lights noise and overrun and logs twice.
                if ((rx[1] & 0x08) == 0b1000)
                {
                    Application.Current.Resources["NoiseErrorBrush"] = new SolidColorBrush(Colors.Red);
                    ClearError("NoiseErrorBrush");
                    AddRx(rx[0] << 8 | rx[1]);
                }

                if ((rx[1] & 0x04) == 0b100)
                {
                    Application.Current.Resources["FramingErrorBrush"] = new SolidColorBrush(Colors.Red);
                    ClearError("FramingErrorBrush");
                    AddRx(rx[0] << 8 | rx[1]);
                }

                if ((rx[1] & 0x02) == 0b10)
                {
                    Application.Current.Resources["OverrunErrorBrush"] = new SolidColorBrush(Colors.Red);
                    ClearError("OverrunErrorBrush");
                    AddRx(rx[0] << 8 | rx[1]);
                }

                if ((rx[1] & 0b01) == 0b1)
                {
                    Application.Current.Resources["SyntaxErrorBrush"] = new SolidColorBrush(Colors.Red);
                    ClearError("SyntaxErrorBrush");
                    AddRx(rx[0] << 8 | rx[1]);
                }
            }
        }


        /// <summary>
        /// The await resumes on the UI thread, so the application resource can be set there. Green
        /// is the resting color.
        /// </summary>
        private async void ClearError(string targetKey)
        {
            await Task.Delay(1000);
            Application.Current.Resources[targetKey] = new SolidColorBrush(Colors.Green);
        }

        private void UpdateDetBuf(object o)
        {
            // Runs on a thread-pool thread every 16 ms. A port that has stopped being open, such
            // as one whose device was removed, is closed through the dispatcher.
            if (!Serial.IsOpen)
            {
                this.Dispatcher.Invoke(ClosePort);
            }
            // Shifts history one slot left and appends the newest state at the end, so the trace
            // scrolls leftward with the latest value at x = 10. Array.Copy handles the overlapping
            // ranges.
            Array.Copy(DetDrawBuf, 1, DetDrawBuf, 0, DetDrawBuf.Length - 1);
            DetDrawBuf[DetDrawBuf.Length - 1] = nowDet;
        }


        /// <summary>
        /// グラフ描画のタイマハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChartRender(object sender, EventArgs e)
        {

            // ADモードでバッファ長が変わっている可能性があるのでリセットする
            if (this.ChartMode == 1)
            {
                // In AD mode x is a sample index (plot sample rate 1), so the range is window
                // length minus one, e.g. 1599 at 8 kHz. It is recomputed each tick because the
                // board can change its rate.
                this.PlotArea.Plot.SetAxisLimitsX(0, (int)(rawDrawTime * this.rawSampleRate * 1000) - 1);
            }
            // The argument requests ScottPlot's low-quality render, which keeps 60 redraws per
            // second cheap.
            this.PlotArea.Render(true);
        }

        /// <summary>
        /// ウィンドウを閉じるときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (this.Serial.IsOpen)
            {
                // Already on the UI thread, so Invoke closes the port at once.
                this.Dispatcher.Invoke(this.Serial.Close);
            }
            UpdateChartTimer.Stop();
            if (UpdateDetBufTimer != null)
            {
                UpdateDetBufTimer.Dispose();
            }
            // A recording still running is closed, so its last rows reach the file.
            lock (this.adRecorderLock)
            {
                if (this.adRecorder != null)
                {
                    this.adRecorder.Close();
                    this.adRecorder = null;
                }
            }
        }

        /// <summary>
        /// Ctrl+Shift+D shows or hides the NJRCMD panel, which starts hidden.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal exactly Ctrl+Shift, so adding Alt does not toggle.
            if (e.Key == Key.D && Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
            {
                this.NJRCMD.Visibility = (this.NJRCMD.Visibility == Visibility.Visible) ? Visibility.Hidden : Visibility.Visible;
            }
        }

        /// <summary>
        /// コンボボックスがクリックされたときの処理
        /// 使用できるシリアルポートの抽出結果をコンボボックスにセットする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboClick(object sender, EventArgs e)
        {
            // Refreshed on every click, so the drop-down lists ports present now.
            UpdatePort();
        }

        /// <summary>
        /// Lists the serial ports present now, so that a board plugged in after start appears.
        /// </summary>
        private void UpdatePort()
        {
            // Each port name is both key and value. Distinct is needed because ToDictionary throws
            // on a duplicate key.
            ComPorts = SerialPort.GetPortNames().Distinct().ToDictionary(name => name);
            this.PortListCombo.ItemsSource = ComPorts;
        }
        /// <summary>
        /// Readボタンの親でもあるグリッドは以下の形
        /// 親グリッド
        /// - ラベル(コマンド概要)
        /// -- 子グリッド
        /// --- ラベル(インスタンス名)
        /// --- コンボボックス
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            // Dispatches on the button's caption, so captions are part of the logic; the AD
            // Mode/Det Mode and RECORD/STOP buttons rewrite their own captions to toggle.
            switch ((string)button.Content)
            {
                case "SEND":
                    {
                        // The parent grid's name must be a Commands key, and Children[1] is its
                        // input control.
                        Grid parentGrid = button.Parent as Grid;
                        string instanceName = parentGrid.Name;

                        if (instanceName == "FadeInTime" ||
                            instanceName == "FadeOutTime" ||
                            instanceName == "DetectHoldTime"
                                        )
                        {
                            // Text that is not a number sends nothing. Text14Changed limits typed
                            // input to 0..16383.
                            if (!int.TryParse((parentGrid.Children[1] as TextBox).Text, out int inputFrameMilliSec))
                            {
                                break;
                            }

                            if (Serial.IsOpen)
                            {
                                // Splits the value into two 7-bit frames, the inverse of UpdateUI.
                                // E.g. FadeInTime 1000: 1000 >> 7 = 7 and 1000 & 0x7f = 104, so a6
                                // 07 then a7 68.
                                byte[] tx = {
                            Commands[instanceName],
                            (byte)((inputFrameMilliSec >> 7) & 0x7f),
                            (byte)(Commands[instanceName]+1),
                            (byte)(inputFrameMilliSec &0x7f),
                            };

                                // Each two-byte frame is logged before it is written.
                                AddTx(tx[0] << 8 | tx[1]);
                                Serial.Write(tx, 0, 2);

                                AddTx(tx[2] << 8 | tx[3]);
                                Serial.Write(tx, 2, 2);
                            }
                        }
                        else
                        {
                            // The selected index is sent as the value byte, the inverse of
                            // UpdateUI's combo handling.
                            int selectIndex = (parentGrid.Children[1] as ComboBox).SelectedIndex;

                            if (Serial.IsOpen)
                            {
                                byte[] tx = {
                            Commands[instanceName],
                            (byte)selectIndex
                                    };

                                AddTx(tx[0] << 8 | tx[1]);
                                Serial.Write(tx, 0, 2);
                            }
                        }
                    }
                    break;
                case "READ":
                    {
                        Grid parentGrid = button.Parent as Grid;
                        string instanceName = parentGrid.Name;

                        if (instanceName == "FadeInTime" ||
                            instanceName == "FadeOutTime" ||
                            instanceName == "DetectHoldTime"
                            )
                        {
                            if (Serial.IsOpen)
                            {
                                // A read request is 0xff followed by the code with its top bit
                                // cleared, e.g. FadeInTime 0xa6 → ff 26 and ff 27. The reply
                                // frames come back through SerialDataReceived and UpdateUI.
                                byte[] tx = {
                            0xff,
                            (byte)(Commands[instanceName]&0x7f),
                            0xff,
                            (byte)((Commands[instanceName]&0x7f)+1)
                                    };
                                AddTx(tx[0] << 8 | tx[1]);
                                Serial.Write(tx, 0, 2);

                                AddTx(tx[2] << 8 | tx[3]);
                                Serial.Write(tx, 2, 2);
                            }
                        }
                        else
                        {
                            if (Serial.IsOpen)
                            {
                                // E.g. ApSens 0x95 → ff 15.
                                byte[] tx = {
                            0xff,
                            (byte)(Commands[instanceName]&0x7f)
                                    };
                                AddTx(tx[0] << 8 | tx[1]);
                                Serial.Write(tx, 0, 2);
                            }
                        }
                    }
                    break;
                case "SAVE":
                    {
                        if (Serial.IsOpen)
                        {
                            // Save, Preset and Reset each send their code with the same fixed
                            // value byte.
                            byte[] tx = {
                            Commands["Save"] ,
                            0x5a
                                };
                            AddTx(tx[0] << 8 | tx[1]);
                            Serial.Write(tx, 0, 2);
                        }
                    }
                    break;
                case "PRESET":
                    {
                        if (Serial.IsOpen)
                        {
                            byte[] tx = {
                        Commands["Preset"],
                        0x5a
                                };
                            AddTx(tx[0] << 8 | tx[1]);
                            Serial.Write(tx, 0, 2);
                        }
                    }
                    break;
                case "RESET":
                    {
                        if (Serial.IsOpen)
                        {
                            byte[] tx = {
                        Commands["Reset"],
                        0x5a
                                };
                            AddTx(tx[0] << 8 | tx[1]);
                            Serial.Write(tx, 0, 2);
                        }
                    }
                    break;
                case "READ ALL":
                    {
                        if (Serial.IsOpen)
                        {
                            // A single read frame with value 0x7f.
                            byte[] tx = {
                        0xff,
                        0x7f
                                };
                            AddTx(tx[0] << 8 | tx[1]);
                            Serial.Write(tx, 0, 2);
                        }
                    }
                    break;
                case "PASS":
                    {
                        if (Serial.IsOpen)
                        {
                            // Two fixed frames, each logged and written separately.
                            byte[] tx = {
                                0xd1,
                                0x42,
                                0xd0,
                                0x67
                            };
                            AddTx(tx[0] << 8 | tx[1]);
                            Serial.Write(tx, 0, 2);
                            AddTx(tx[2] << 8 | tx[3]);
                            Serial.Write(tx, 2, 2);
                        }
                        break;
                    }
                case "AD":
                    {
                        if (Serial.IsOpen)
                        {
                            // This only tells the board to switch; parsing and plotting change
                            // separately with the "AD Mode" and "Det Mode" buttons.
                            byte[] tx = {
                        Commands["AdMode"],
                        0x01,

                    };
                            AddTx(tx[0] << 8 | tx[1]);
                            Serial.Write(tx, 0, 2);
                        }
                    }
                    break;
                case "DET":
                    {
                        if (Serial.IsOpen)
                        {
                            byte[] tx = {
                        Commands["AdMode"],
                        0x00,
                    };
                            AddTx(tx[0] << 8 | tx[1]);
                            Serial.Write(tx, 0, 2);
                        }
                    }
                    break;
                case "AD Mode":
                    {

                        // The next DataReceived event parses five-byte AD frames, and a running
                        // detection-mode loop ends on its next pass. The detection timer stops
                        // because DetDrawBuf is no longer plotted.
                        this.ChartMode = 1;
                        if (UpdateDetBufTimer != null)
                        {
                            UpdateDetBufTimer.Dispose();
                        }
                        if (this.DetPlot != null)
                        {
                            this.PlotArea.Plot.Remove(this.DetPlot);
                        }
                        // A plot sample rate of 1 makes x the sample index, matching the limits
                        // ChartRender sets.
                        this.IPlot = this.PlotArea.Plot.AddSignal(IDrawBuf, 1);
                        this.IPlot.LineWidth = 0.2;
                        this.QPlot = this.PlotArea.Plot.AddSignal(QDrawBuf, 1);
                        this.QPlot.LineWidth = 0.2;

                        // Ticks at 0, 256, … 4096 (0x11 = 17 positions), over the 12-bit range
                        // 0..0x1000.
                        var adTickPositions = Enumerable.Range(0, 0x11).Select(num => (double)(num * 0x100)).ToArray();

                        var adTickLabels = adTickPositions.Select(x => x.ToString()).ToArray();
                        this.PlotArea.Plot.YTicks(adTickPositions, adTickLabels);
                        this.PlotArea.Plot.SetAxisLimitsY(0, 0x1000);
                        // rawSampleRate may still be 0 here; ChartRender recomputes the range each
                        // tick once frames arrive.
                        this.PlotArea.Plot.SetAxisLimitsX(0, (int)(rawDrawTime * this.rawSampleRate * 1000) - 1);

                        // The new rate applies to the open port at once, and bytes already
                        // received at the old rate are discarded.
                        Serial.BaudRate = 921600;
                        if (Serial.IsOpen)
                        {
                            Serial.DiscardInBuffer();
                        }

                        button.Content = "Det Mode";
                    }
                    break;
                case "Det Mode":
                    {
                        // Reverses AD mode: the same DetDrawBuf is plotted again, so the detection
                        // history kept before the switch reappears.
                        this.ChartMode = 0;
                        if (UpdateDetBufTimer != null)
                        {
                            UpdateDetBufTimer.Dispose();
                        }
                        if (this.IPlot != null)
                        {
                            this.PlotArea.Plot.Remove(this.IPlot);
                        }
                        if (this.QPlot != null)
                        {
                            this.PlotArea.Plot.Remove(this.QPlot);
                        }
                        this.DetPlot = this.PlotArea.Plot.AddSignal(DetDrawBuf, 62.5);
                        this.DetPlot.StepDisplay = true;
                        this.DetPlot.Color = System.Drawing.Color.FromArgb(255, 200, 17, 61);
                        this.PlotArea.Plot.YTicks(new double[] { -1, 0, 1 }, new string[] { "Leave", "NoDetect", "Approach" });
                        this.PlotArea.Plot.SetAxisLimitsY(-1.1, 1.1);
                        this.PlotArea.Plot.SetAxisLimitsX(0, 10);
                        // An immediate full-quality render shows the restored axes without waiting
                        // for a timer tick.
                        this.PlotArea.Render(false);
                        UpdateDetBufTimer = new Timer(UpdateDetBufCallback, null, 0, 16);

                        // Back to the detection baud rate, with stale bytes discarded.
                        Serial.BaudRate = 115200;
                        if (Serial.IsOpen)
                        {
                            Serial.DiscardInBuffer();
                        }

                        button.Content = "AD Mode";

                    }
                    break;
                case "RECORD":
                    {
                        if (Serial.IsOpen)
                        {
                            // Recording starts only with the port open. Files go in a RecordDatas
                            // folder under the current directory, named by local date and time to
                            // the second.
                            button.Content = "STOP";
                            //record process

                            DateTime dt = DateTime.Now;
                            if (!(System.IO.Directory.Exists(@"./RecordDatas")))
                            {
                                System.IO.Directory.CreateDirectory(@"./RecordDatas");
                            }
                            RecordFileName = @"./RecordDatas/" + dt.ToString("yyyyMMdd_HHmmss") + ".csv";
                            // From here the receive thread feeds every parsed AD sample to the
                            // recorder while ChartMode is 1.
                            this.adRecorder = new AdRecorder(RecordFileName);

                        }
                    }
                    break;
                case "STOP":
                    {
                        button.Content = "RECORD";
                        // Closing under the lock lets any RecordAD call in progress finish first,
                        // and the receive thread sees null afterwards.
                        lock (this.adRecorderLock)
                        {
                            this.adRecorder.Close();
                            this.adRecorder = null;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        private void Text14Changed(object sender, TextCompositionEventArgs e)
        {
            // Preview input handler: setting Handled rejects the typed text. Only digits pass, and
            // the text with the input appended at the end must stay at or below 16383, the 14-bit
            // maximum; e.g. "1638" + "4" = 16384 is rejected.
            Regex reg = new Regex("[0-9]");
            string str = (sender as TextBox).Text + e.Text;
            if (reg.IsMatch(e.Text))
            {
                e.Handled = Int32.Parse(str) > 16383;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void ClickNorvevik(object sender, RoutedEventArgs e)
        {
            // Opens a web page in the default browser through the shell, in Japanese only for the
            // exact culture "ja-JP".
            string lang = System.Globalization.CultureInfo.CurrentUICulture.Name;
            string url = (lang == "ja-JP") ? "https://www.sensor-vendor.example/" : "https://www.sensor-vendor.example/en/";
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }

        private void ClickWaveEyes(object sender, RoutedEventArgs e)
        {
            // Same language choice as ClickNorvevik, for a product page.
            string lang = System.Globalization.CultureInfo.CurrentUICulture.Name;
            string url = (lang == "ja-JP") ? "https://www.sensor-vendor.example/ja/products/sensor/" : "https://www.sensor-vendor.example/en/products/sensor/";
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
    }
}
