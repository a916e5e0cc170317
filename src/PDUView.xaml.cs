/*
 * Monitors and switches one outlet-switching power device over a TCP socket that is already
 * connected. The UI has eight outlet slots, and the device reports how many of them are in use. A
 * background thread started in the constructor reads "START ... END" text frames from the device.
 * From them it updates the heartbeat time, the outlet on/off bitmask, power, voltage, current,
 * energy, temperature, humidity and sensor animations, which the XAML binds to through
 * PropertyChanged. DispatcherTimers on the UI thread poll measurements and outlet state, switch
 * the view between online and offline from the heartbeat age, and run daily and weekly switching
 * tasks loaded from SQLite. Clicks, timed tasks, loop switching and a reboot thread all send
 * commands on the same socket; the displayed outlet state changes only when the receive thread
 * parses the device's reply frames.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace PDUManager
{
    /// <summary>
    /// PDUView.xaml 的交互逻辑
    /// </summary>
    public partial class PDUView : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Device clock text as "date time", filled from TIME_setup or TIME_getup frames.
        /// </summary>
        private string pduTime;
        private string _DeviceIP;
        private string _DeviceName;
        /// <summary>
        /// Key passed to SQLiteHelper when loading timer tasks and saving the device name and
        /// outlet names.
        /// </summary>
        private string _DeviceID;
        private string _DeviceType;
        private string _User;
        private string _PassWd;
        private int _customId;
        private string _Power;
        private string _Electricity;
        private string _Voltage;
        private string temperature;
        private string humidity;
        /// <summary>
        /// Second temperature and humidity reading, taken from the t1= and h1= keys of a PVC_Info
        /// frame.
        /// </summary>
        private string temperature1;
        private string humidity1;
        /// <summary>
        /// Set to "A" when a PVC_Info frame carries cl='1', and cleared for any other cl value.
        /// </summary>
        private string subAName;
        /// <summary>
        /// Per-outlet currents: current1 holds the c0 value, and so on up to current8 for c7.
        /// </summary>
        private string current1;
        private string current2;
        private string current3;
        private string current4;
        private string current5;
        private string current6;
        private string current7;
        private string current8;
        /// <summary>
        /// Energy text, formatted with one or two decimals depending on whether the device sent a
        /// decimal point.
        /// </summary>
        private string energy;
        /// <summary>
        /// Outlet names: skName1 is outlet 1. Set from remark frames or from the name text boxes.
        /// </summary>
        private string skName1;
        private string skName2;
        private string skName3;
        private string skName4;
        private string skName5;
        private string skName6;
        private string skName7;
        private string skName8;
        /// <summary>
        /// 0 lets device remark frames overwrite the outlet names; any user edit of a name or the
        /// device name sets it to 1.
        /// </summary>
        private int _FlagName;

        /// <summary>
        /// Raises PropertyChanged with the given name on the calling thread. Setters here are
        /// called from both the UI thread and the receive thread.
        /// </summary>
        public void RaisePropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

     
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Like every data property above the animation region, the setter raises PropertyChanged
        /// only when the new value differs from the stored one.
        /// </summary>
        public string PduTime
        {
            get { return pduTime; }
            set
            {
                if (pduTime != value)
                {
                    pduTime = value;
                    RaisePropertyChange("PduTime");
                }
            }
        }

        public string DeviceIP
        {
            get { return _DeviceIP; }
            set
            {
                if (_DeviceIP != value)
                {
                    _DeviceIP = value;
                    RaisePropertyChange("DeviceIP");
                }
            }
        }

        public string DeviceName
        {
            get { return _DeviceName; }
            set
            {
                if (_DeviceName != value)
                {
                    _DeviceName = value;
                    RaisePropertyChange("DeviceName");
                }
            }
        }

        public string DeviceID
        {
            get { return _DeviceID; }
            set
            {
                if (_DeviceID != value)
                {
                    _DeviceID = value;
                    RaisePropertyChange("DeviceID");
                }
            }
        }

        public string DeviceType
        {
            get { return _DeviceType; }
            set
            {
                if (_DeviceType != value)
                {
                    _DeviceType = value;
                    RaisePropertyChange("DeviceType");
                }
            }
        }

        /// <summary>
        /// Backed by _User; DevicePassWd below is backed by _PassWd. Both raise under their
        /// property names, not the field names.
        /// </summary>
        public string DeviceUser
        {
            get { return _User; }
            set
            {
                if (_User != value)
                {
                    _User = value;
                    RaisePropertyChange("DeviceUser");
                }
            }
        }

        public string DevicePassWd
        {
            get { return _PassWd; }
            set
            {
                if (_PassWd != value)
                {
                    _PassWd = value;
                    RaisePropertyChange("DevicePassWd");
                }
            }
        }

        public int CustomID
        {
            get { return _customId; }
            set
            {
                if (_customId != value)
                {
                    _customId = value;
                    RaisePropertyChange("CustomID");
                }
            }
        }

        /// <summary>
        /// Raw text from a P= or p= key with the quotes removed and no scaling applied.
        /// </summary>
        public string Power
        {
            get { return _Power; }
            set
            {
                if (_Power != value)
                {
                    _Power = value;
                    RaisePropertyChange("Power");
                }
            }
        }

        /// <summary>
        /// Total current, shown with two decimals after dividing the device's integer value by 100.
        /// </summary>
        public string Electricity
        {
            get { return _Electricity; }
            set
            {
                if (_Electricity != value)
                {
                    _Electricity = value;
                    RaisePropertyChange("Electricity");
                }
            }
        }

        /// <summary>
        /// Voltage after dividing the device's integer value by 100, formatted without a fixed
        /// decimal count; '22050' gives "220.5".
        /// </summary>
        public string Voltage
        {
            get { return _Voltage; }
            set
            {
                if (_Voltage != value)
                {
                    _Voltage = value;
                    RaisePropertyChange("Voltage");
                }
            }
        }

        /// <summary>
        /// Temperature in tenths from the device: t='253' becomes "25.3".
        /// </summary>
        public string Temperature
        {
            get { return temperature; }
            set
            {
                if (temperature != value)
                {
                    temperature = value;
                    RaisePropertyChange("Temperature");
                }
            }
        }

        public string Humidity
        {
            get { return humidity; }
            set
            {
                if (humidity != value)
                {
                    humidity = value;
                    RaisePropertyChange("Humidity");
                }
            }
        }

        public string Temperature1
        {
            get { return temperature1; }
            set
            {
                if (temperature1 != value)
                {
                    temperature1 = value;
                    RaisePropertyChange("Temperature1");
                }
            }
        }

        public string Humidity1
        {
            get { return humidity1; }
            set
            {
                if (humidity1 != value)
                {
                    humidity1 = value;
                    RaisePropertyChange("Humidity1");
                }
            }
        }

        /// <summary>
        /// Label bound next to the per-outlet currents; it is only non-empty while cl is 1.
        /// </summary>
        public string SubAName
        {
            get { return subAName; }
            set
            {
                if (subAName != value)
                {
                    subAName = value;
                    RaisePropertyChange("SubAName");
                }
            }
        }

        /// <summary>
        /// Filled from the c0 key; Current2 to Current8 take c1 to c7 in the same way.
        /// </summary>
        public string Current1
        {
            get { return current1; }
            set
            {
                if (current1 != value)
                {
                    current1 = value;
                    RaisePropertyChange("Current1");
                }
            }
        }

        public string Current2
        {
            get { return current2; }
            set
            {
                if (current2 != value)
                {
                    current2 = value;
                    RaisePropertyChange("Current2");
                }
            }
        }

        public string Current3
        {
            get { return current3; }
            set
            {
                if (current3 != value)
                {
                    current3 = value;
                    RaisePropertyChange("Current3");
                }
            }
        }

        public string Current4
        {
            get { return current4; }
            set
            {
                if (current4 != value)
                {
                    current4 = value;
                    RaisePropertyChange("Current4");
                }
            }
        }

        public string Current5
        {
            get { return current5; }
            set
            {
                if (current5 != value)
                {
                    current5 = value;
                    RaisePropertyChange("Current5");
                }
            }
        }

        public string Current6
        {
            get { return current6; }
            set
            {
                if (current6 != value)
                {
                    current6 = value;
                    RaisePropertyChange("Current6");
                }
            }
        }

        public string Current7
        {
            get { return current7; }
            set
            {
                if (current7 != value)
                {
                    current7 = value;
                    RaisePropertyChange("Current7");
                }
            }
        }

        public string Current8
        {
            get { return current8; }
            set
            {
                if (current8 != value)
                {
                    current8 = value;
                    RaisePropertyChange("Current8");
                }
            }
        }

        /// <summary>
        /// Bound under the name "Eenergy" exactly as spelled, so XAML bindings must use that name.
        /// </summary>
        public string Eenergy
        {
            get { return energy; }
            set
            {
                if (energy != value)
                {
                    energy = value;
                    RaisePropertyChange("Eenergy");
                }
            }
        }

        /// <summary>
        /// Written by remark frames only while FlagName is 0; user edits in txtName1 write the
        /// backing field directly.
        /// </summary>
        public string SkName1
        {
            get { return skName1; }
            set
            {
                if (skName1 != value)
                {
                    skName1 = value;
                    RaisePropertyChange("SkName1");
                }
            }
        }

        public string SkName2
        {
            get { return skName2; }
            set
            {
                if (skName2 != value)
                {
                    skName2 = value;
                    RaisePropertyChange("SkName2");
                }
            }
        }

        public string SkName3
        {
            get { return skName3; }
            set
            {
                if (skName3 != value)
                {
                    skName3 = value;
                    RaisePropertyChange("SkName3");
                }
            }
        }

        public string SkName4
        {
            get { return skName4; }
            set
            {
                if (skName4 != value)
                {
                    skName4 = value;
                    RaisePropertyChange("SkName4");
                }
            }
        }

        public string SkName5
        {
            get { return skName5; }
            set
            {
                if (skName5 != value)
                {
                    skName5 = value;
                    RaisePropertyChange("SkName5");
                }
            }
        }

        public string SkName6
        {
            get { return skName6; }
            set
            {
                if (skName6 != value)
                {
                    skName6 = value;
                    RaisePropertyChange("SkName6");
                }
            }
        }

        public string SkName7
        {
            get { return skName7; }
            set
            {
                if (skName7 != value)
                {
                    skName7 = value;
                    RaisePropertyChange("SkName7");
                }
            }
        }

        public string SkName8
        {
            get { return skName8; }
            set
            {
                if (skName8 != value)
                {
                    skName8 = value;
                    RaisePropertyChange("SkName8");
                }
            }
        }

        /// <summary>
        /// Once set to 1 by a text edit, nothing in this class sets it back to 0, so later remark
        /// frames no longer replace SkName1 to SkName8.
        /// </summary>
        public int FlagName
        {
            get { return _FlagName; }
            set
            {
                if (_FlagName != value)
                {
                    _FlagName = value;
                    RaisePropertyChange("FlagName");
                }
            }
        }

        #region 联动动画
        /// <summary>
        /// Full paths of the sensor animation gifs, chosen from the dictionaries by the 0 to 2
        /// codes in PVC_Info frames.
        /// </summary>
        private string gifSmokePath;
        private string gifDoorPath;
        private string gifDoorPath1;
        private string gifWaterPath;

        /// <summary>
        /// Unlike the properties above, these four raise PropertyChanged on every set, even when
        /// the path is unchanged.
        /// </summary>
        public string GifSmokePath
        {
            get { return this.gifSmokePath; }
            set
            {
                this.gifSmokePath = value;
                RaisePropertyChange("GifSmokePath");
            }
        }

        public string GifDoorPath
        {
            get { return this.gifDoorPath; }
            set
            {
                this.gifDoorPath = value;
                RaisePropertyChange("GifDoorPath");
            }
        }

        public string GifDoorPath1
        {
            get { return this.gifDoorPath1; }
            set
            {
                this.gifDoorPath1 = value;
                RaisePropertyChange("GifDoorPath1");
            }
        }

        public string GifWaterPath
        {
            get { return this.gifWaterPath; }
            set
            {
                this.gifWaterPath = value;
                RaisePropertyChange("GifWaterPath");
            }
        }

        #endregion

        /// <summary>
        /// Shared by the receive thread, the UI handlers, the timers and the reboot thread. Null
        /// means no connection: the receive loop waits, and senders skip sending.
        /// </summary>
        public Socket clientDevSock;
        /// <summary>
        /// Outlet bit last built by OpenOrCloseOne: outlet n uses bit n-1, so outlet 3 is 4.
        /// </summary>
        public int nCmdValue = 1;
        /// <summary>
        /// True when any visible outlet is on. The all-outlets button uses it to choose close-all
        /// over open-all.
        /// </summary>
        private bool bOpenAll;

        /// <summary>
        /// Index i holds the control for outlet i+1. The eight entries added in the constructor set
        /// the upper bound for nSocketCount.
        /// </summary>
        ObservableCollection<Button> listPDUSocket = new ObservableCollection<Button>();
        ObservableCollection<TextBox> listSocketName = new ObservableCollection<TextBox>();
        ObservableCollection<TextBlock> listCurrent = new ObservableCollection<TextBlock>();
        /// <summary>
        /// Toggled by both lock buttons; while true, ScreenGrid and the unlock controls are
        /// visible.
        /// </summary>
        public bool bLockUI;

        /// <summary>
        /// On/off per outlet, index 0 for outlet 1. Replaced as a whole by SetAllState, and empty
        /// until the first state frame arrives.
        /// </summary>
        ObservableCollection<bool> listOpenState = new ObservableCollection<bool>();
        /// <summary>
        /// Outlet number and name pairs from the last remark frame, handed to TimerWindow.
        /// </summary>
        ObservableCollection<PDUSockInfo> listSockInfo = new ObservableCollection<PDUSockInfo>();
        /// <summary>
        /// Set only by SetOnline; BeatHeartTimer compares it with the heartbeat age to decide when
        /// to switch.
        /// </summary>
        public bool bOnLine = false;

        public Thread thRecv;

        /// <summary>
        /// Scratch string for log lines, overwritten by whichever thread logs next.
        /// </summary>
        public string slogInfo;
        /// <summary>
        /// Periodic poll senders, recreated on each switch to online.
        /// </summary>
        public DispatcherTimer TimerRTData;
        public DispatcherTimer TimerRTIO;
        public DispatcherTimer TimerEveryDay;     //everyday定时器
        public DispatcherTimer TimerEveryWeek;    //everyWeek定时器
        /// <summary>
        /// One-second tick that compares the heartbeat age with BeatHeartInterval.
        /// </summary>
        public DispatcherTimer TimerBeatHeart;
        /// <summary>
        /// Set to now by each "S" heartbeat frame and by SetOnline(true).
        /// </summary>
        public DateTime LastBeatHeartTime;
        /// <summary>
        /// Seconds without a heartbeat before going offline. SetOnline(true) replaces the 80 here
        /// with BEAT_HEART_INTERVAL, or 60 if that setting is empty.
        /// </summary>
        public int BeatHeartInterval = 80;
        /// <summary>
        /// Read by ThreadRecv on each pass; set by the dispatcher shutdown handler.
        /// </summary>
        public bool _stopThread = false;

        /// <summary>
        /// Outlet bitmask: bit 0 is outlet 1. Replaced by iostate frames and adjusted bit by bit by
        /// open and close frames.
        /// </summary>
        public int nAllSockState = 0;
        /// <summary>
        /// Number of outlets shown, from 1 to 8 after an iostate frame; it is 4 until then.
        /// </summary>
        public int nSocketCount = 4;
        /// <summary>
        /// Pause in milliseconds after each reboot command, read from REBOOT_INTERVAL.
        /// </summary>
        public int nInterval = 100;

        /// <summary>
        /// All timer tasks for this device, as returned by SQLite, before being split by mode.
        /// </summary>
        public ObservableCollection<TimerOperateInfo> ListTimerOper;
 
        public ObservableCollection<TimerOperateInfo> EachDayTimerList;
        public ObservableCollection<TimerOperateInfo> EachWeekTimerList;

        /// <summary>
        /// Loop-switching state: the timer, ticks done, tick limit, whether the next tick opens,
        /// and the outlet mask.
        /// </summary>
        public DispatcherTimer TimerLoop;
        public int nCountLoop = 0;
        public int nCountLoopMax = 0;
        public bool bOpenLoop = false;
        public int nCmdloop;

        /// <summary>
        /// Thread running the last requested reboot sequence; a new request replaces the reference
        /// without waiting.
        /// </summary>
        public Thread thrReboot;

        /// <summary>
        /// Animation paths for door, water and smoke, keyed by the state codes 0, 1 and 2.
        /// </summary>
        private Dictionary<int,string> dicDoor = new Dictionary<int, string>();
        private Dictionary<int, string> dicWater = new Dictionary<int, string>();
        private Dictionary<int, string> dicSmoke = new Dictionary<int, string>();

        /// <summary>
        /// Last accepted sensor state codes (0 to 2) from D=, D1=, S= and W= keys.
        /// </summary>
        public int nIndexDoor;
        public int nIndexDoor1;
        public int nIndexSmoke;
        public int nIndexWater;

        /// <summary>
        /// Takes an already connected client socket and starts reading from it at once, so the
        /// control is usable before the device proves itself online.
        /// </summary>
        public PDUView(Socket sckClient)
        {
            InitializeComponent();
            // The control binds to itself, so the XAML reads the properties declared above.
            this.DataContext = this;
            this.CustomID = -1;
            // A missing or non-numeric REBOOT_INTERVAL makes int.Parse throw, and construction
            // fails.
            nInterval = int.Parse(ConfigurationManager.AppSettings["REBOOT_INTERVAL"]);

            // The stop flag is set before Join so the loop ends on its next pass. The socket is
            // closed before the join, so a Receive that waits on a silent device returns.
            Dispatcher.ShutdownStarted += (object sender, EventArgs e) =>
            {
                _stopThread = true;
                if (thRecv != null)
                {
                    Socket sock = clientDevSock;
                    if (sock != null)
                    {
                        sock.Close();
                        sock.Dispose();
                    }

                    thRecv.Join();
                    clientDevSock = null;
                    thRecv = null;
                }
            };

            //初始化联动动画gif路径
            LoadGifPath();

            // Starting display values until the first PVC_Info frame arrives; Voltage,
            // Temperature1 and Humidity1 stay null.
            this.Electricity = "0.0";
            this.Eenergy = "0";
            this.Power = "0";
            this.Temperature = "0";
            this.Humidity = "0";
            this.SubAName = "";
            this.Current1 = "";
            this.Current2 = "";
            this.Current3 = "";
            this.Current4 = "";
            this.Current5 = "";
            this.Current6 = "";
            this.Current7 = "";
            this.Current8 = "";



            this.SkName1 = "";
            this.SkName2 = "";
            this.SkName3 = "";
            this.SkName4 = "";
            this.SkName5 = "";
            this.SkName6 = "";
            this.SkName7 = "";
            this.SkName8 = "";

            // Adding in order keeps index i tied to outlet i+1 for the buttons, name boxes and
            // current labels alike.
            listPDUSocket.Add(this.btnSwitch1);
            listPDUSocket.Add(this.btnSwitch2);
            listPDUSocket.Add(this.btnSwitch3);
            listPDUSocket.Add(this.btnSwitch4);
            listPDUSocket.Add(this.btnSwitch5);
            listPDUSocket.Add(this.btnSwitch6);
            listPDUSocket.Add(this.btnSwitch7);
            listPDUSocket.Add(this.btnSwitch8);

            listSocketName.Add(this.txtName1);
            listSocketName.Add(this.txtName2);
            listSocketName.Add(this.txtName3);
            listSocketName.Add(this.txtName4);
            listSocketName.Add(this.txtName5);
            listSocketName.Add(this.txtName6);
            listSocketName.Add(this.txtName7);
            listSocketName.Add(this.txtName8);

            // Buttons and names stay hidden until an iostate frame reports how many outlets exist
            // and their state.
            for (int i = 0; i < listPDUSocket.Count; i++)
            {
                listPDUSocket[i].Visibility =
                listSocketName[i].Visibility = Visibility.Hidden;
            }

            listCurrent.Add(this.txtCurrent1);
            listCurrent.Add(this.txtCurrent2);
            listCurrent.Add(this.txtCurrent3);
            listCurrent.Add(this.txtCurrent4);
            listCurrent.Add(this.txtCurrent5);
            listCurrent.Add(this.txtCurrent6);
            listCurrent.Add(this.txtCurrent7);
            listCurrent.Add(this.txtCurrent8);

            // SetOnline(false) shows the offline label and ScreenGrid and starts no timers. Going
            // online relies on a later SetOnline(true).
            clientDevSock = sckClient;
            this.SetOnline(false);

            // A background thread, so it does not keep the process running on its own.
            thRecv = new Thread(ThreadRecv);
            thRecv.IsBackground = true;
            thRecv.Start();
        }

        /// <summary>
        /// Fills each sensor dictionary with three gif paths under the application base directory
        /// and shows state 0 for each sensor.
        /// </summary>
        private void LoadGifPath()
        {
            dicDoor.Add(0, AppDomain.CurrentDomain.BaseDirectory + @"images/door0.gif");
            dicDoor.Add(1, AppDomain.CurrentDomain.BaseDirectory + @"images/door1.gif");
            dicDoor.Add(2, AppDomain.CurrentDomain.BaseDirectory + @"images/door2.gif");
            // Both door properties share dicDoor; D= drives the first and D1= the second.
            this.GifDoorPath = dicDoor[0];
            this.GifDoorPath1 = dicDoor[0];

            dicWater.Add(0, AppDomain.CurrentDomain.BaseDirectory + @"images/water0.gif");
            dicWater.Add(1, AppDomain.CurrentDomain.BaseDirectory + @"images/water1.gif");
            dicWater.Add(2, AppDomain.CurrentDomain.BaseDirectory + @"images/water2.gif");
            this.GifWaterPath = dicWater[0];

            dicSmoke.Add(0, AppDomain.CurrentDomain.BaseDirectory + @"images/smoke0.gif");
            dicSmoke.Add(1, AppDomain.CurrentDomain.BaseDirectory + @"images/smoke1.gif");
            dicSmoke.Add(2, AppDomain.CurrentDomain.BaseDirectory + @"images/smoke2.gif");
            this.GifSmokePath = dicSmoke[0];

        }

        /// <summary>
        /// Reloads this device's timer tasks from SQLite and splits them into a daily and a weekly
        /// list. It also turns each task's outlet list into a bitmask command, then restarts both
        /// minute timers. It runs on every switch to online and after the timer window closes.
        /// </summary>
        public void StartTimerOperTask()
        {
            try
            {
                SQLiteHelper sqlHelper = new SQLiteHelper();
                this.ListTimerOper = sqlHelper.GetAllTimerInfo(this.DeviceID);

                // The lists are reused when they exist, so the minute timers never hold a stale
                // reference between reloads.
                if (EachDayTimerList == null)
                {
                    this.EachDayTimerList = new ObservableCollection<TimerOperateInfo>();
                }
                else
                {
                    this.EachDayTimerList.Clear();
                }

                if (EachWeekTimerList == null)
                {
                    this.EachWeekTimerList = new ObservableCollection<TimerOperateInfo>();
                }
                else
                {
                    this.EachWeekTimerList.Clear();
                }

                // Socks is a comma list of outlet numbers. For "1,3" the bits 1 and 4 add up to
                // nSockCmd 5, which opens or closes outlets 1 and 3 in one command.
                foreach (var time in ListTimerOper)
                {
                    List<string> ListStr = new List<string>(time.Socks.Split(','));
                    foreach (string str in ListStr)
                    {
                        // A non-numeric entry throws here. The catch below then logs it, and the
                        // rest of the tasks and the timer restart are skipped.
                        int npos = int.Parse(str);
                        int nCmd = 0;
                        // Maps outlet n to bit value 2^(n-1). Numbers outside 1 to 8 add 0.
                        switch (npos)
                        {
                            case 1:
                                nCmd = 1; break;
                            case 2:
                                nCmd = 2; break;
                            case 3:
                                nCmd = 4; break;
                            case 4:
                                nCmd = 8; break;
                            case 5:
                                nCmd = 16; break;
                            case 6:
                                nCmd = 32; break;
                            case 7:
                                nCmd = 64; break;
                            case 8:
                                nCmd = 128; break;
                            default:
                                break;
                        }

                        // The bits are summed rather than ORed, so a repeated number such as "1,1"
                        // gives 2 and targets outlet 2.
                        time.nSockCmd += nCmd;
                    }


                    // Mode is either "每天" for every day or a comma list of weekday names. Anything
                    // else goes to the weekly list.
                    if (time.Mode == "每天")
                    {
                        EachDayTimerList.Add(time);
                    }
                    else
                    {
                        // Unrecognised names are skipped, so a mode with no valid weekday gives an
                        // empty ListDW, and that task never fires.
                        time.ListDW = new List<DayOfWeek>();
                        List<string> ListStr1 = new List<string>(time.Mode.Split(','));
                        foreach (string str in ListStr1)
                        {
                            if (str == "星期一")
                            {
                                time.ListDW.Add(DayOfWeek.Monday);
                            }
                            else if (str == "星期二")
                            {
                                time.ListDW.Add(DayOfWeek.Tuesday);
                            }
                            else if (str == "星期三")
                            {
                                time.ListDW.Add(DayOfWeek.Wednesday);
                            }
                            else if (str == "星期四")
                            {
                                time.ListDW.Add(DayOfWeek.Thursday);
                            }
                            else if (str == "星期五")
                            {
                                time.ListDW.Add(DayOfWeek.Friday);
                            }
                            else if (str == "星期六")
                            {
                                time.ListDW.Add(DayOfWeek.Saturday);
                            }
                            else if (str == "星期日")
                            {
                                time.ListDW.Add(DayOfWeek.Sunday);
                            }

                        }
                        this.EachWeekTimerList.Add(time);
                    }


                }

                // The timers are created only after both lists are filled, so an error above
                // leaves them unstarted. The previous ones are stopped first, so each entry fires
                // once.
                if (TimerEveryDay != null)
                    TimerEveryDay.Stop();
                if (TimerEveryWeek != null)
                    TimerEveryWeek.Stop();
                TimerEveryDay = new DispatcherTimer();
                this.TimerEveryDay.Interval = TimeSpan.FromMilliseconds(60000);
                this.TimerEveryDay.Tick += new EventHandler(EveryDayTimer);
                this.TimerEveryDay.Start();

                TimerEveryWeek = new DispatcherTimer();
                this.TimerEveryWeek.Interval = TimeSpan.FromMilliseconds(60000);
                this.TimerEveryWeek.Tick += new EventHandler(EveryWeekTimer);
                this.TimerEveryWeek.Start();
            }
            catch (Exception ex)
            {
                LogHelper.logerror.Info("启动定时任务", ex);
            }
        }

        /// <summary>
        /// Asks the device for a measurement frame every 30 s while online. The reply is parsed by
        /// ThreadRecv, not here.
        /// </summary>
        private void Timer_RealTimeData(object sender, EventArgs e)
        {
            try
            {
                if (this.clientDevSock != null)
                {
                    // Sent with a fixed check value, unlike the switching commands that compute it
                    // with PublicFunc.getCode.
                    this.clientDevSock.Send(Encoding.UTF8.GetBytes("START PVC_get check='136' END"));
                }
            }
            catch (Exception ex)
            {
                LogHelper.logerror.Info("Timer_RealTimeData", ex);
            }
        }

        /// <summary>
        /// Asks for the outlet switch state every 20 s. The reply is expected as an iostate frame
        /// handled in ThreadRecv.
        /// </summary>
        private void Timer_RealTimeIoState(object sender, EventArgs e)
        {
            try
            {
                if (this.clientDevSock != null)
                {
                    this.clientDevSock.Send(Encoding.UTF8.GetBytes("START PDU_getswitch "));
                }
            }
            catch (Exception ex)
            {
                LogHelper.logerror.Info("Timer_RealTimeIoState", ex);
            }
        }

        /// <summary>
        /// Runs every minute and fires each enabled daily task whose hour and minute equal the
        /// current ones.
        /// </summary>
        private void EveryDayTimer(object sender, EventArgs e)
        {
            try
            {
                DateTime Now = DateTime.Now;

                foreach (TimerOperateInfo time in EachDayTimerList)
                {
                    // A task runs unless IsEnable is exactly 1.
                    if (time.IsEnable != 1)
                    {
                        // Only the hour and minute of the parsed Time are used; its date part is
                        // ignored.
                        DateTime dtTime = Convert.ToDateTime(time.Time);

                        // Matching is on hour and minute only. A task fires on each tick that
                        // falls inside its minute, and a minute with no tick passes it by.
                        if (Now.Hour == dtTime.Hour && Now.Minute == dtTime.Minute)
                        {
                            slogInfo = string.Format("执行每天定时任务(OPEN):时间:{0:D2}:{1:D2},执行插口:{2},命令字:{3}", Now.Hour, Now.Minute,time.Socks, time.nSockCmd);
                            LogHelper.loginfo.Info(slogInfo);

                            // Octype 0 opens the outlets in nSockCmd; any other value closes them.
                            if (time.Octype == 0)
                            {
                                OnOffSockets(time.nSockCmd, true);                               
                            }
                            else
                            {
                                OnOffSockets(time.nSockCmd, false);
                            }
                        }
                        
                    }
                }


            }
            catch (Exception ex)
            {
                LogHelper.logerror.Info("执行每天定时任务", ex);
            }
        }

        /// <summary>
        /// Like EveryDayTimer, but a task fires only when today's DayOfWeek is in its ListDW.
        /// </summary>
        private void EveryWeekTimer(object sender, EventArgs e)
        {
            try
            {
                DateTime Nowtime = DateTime.Now;
                DayOfWeek DW = Nowtime.DayOfWeek;

                foreach (TimerOperateInfo time in EachWeekTimerList)
                {
                    if(time.IsEnable != 1)
                    {
                        DateTime dtTime = Convert.ToDateTime(time.Time);

                        bool bFlag = false;

                        // The same test as ListDW.Contains(DW): stop at the first matching
                        // weekday.
                        foreach (DayOfWeek dw in time.ListDW)
                        {
                            if (dw == DW)
                            {
                                bFlag = true;
                                break;
                            }
                        }

                        if (bFlag)
                        {
                            if (Nowtime.Hour == dtTime.Hour && Nowtime.Minute == dtTime.Minute)
                            {
                                slogInfo = string.Format("执行每周定时任务(OPEN):时间:{0:D2}:{1:D2},执行插口:{2},命令字:{3},模式:{4}", 
                                Nowtime.Hour, Nowtime.Minute, time.Socks, time.nSockCmd,time.Mode);
                                LogHelper.loginfo.Info(slogInfo);

                                if (time.Octype == 0)
                                {
                                    OnOffSockets(time.nSockCmd, true);
                                }
                                else
                                {
                                    OnOffSockets(time.nSockCmd, false);
                                }
                            }
                        }
                        
                    }                   
                }

            }
            catch (Exception ex)
            {
                LogHelper.logerror.Info("执行每周定时任务", ex);
            }
        }

        /// <summary>
        /// Runs every second once online has been set. The timer is not stopped when going offline,
        /// so it brings the view back online when heartbeats resume.
        /// </summary>
        private void BeatHeartTimer(object sender, EventArgs e)
        {
            TimeSpan ts = DateTime.Now - LastBeatHeartTime;
            // Whole seconds since the last heartbeat. With the default of 60, it goes offline
            // after 61 seconds of silence.
            int nValue = (int)ts.TotalSeconds;

            // Each branch acts only on a change of state, so logging and SetOnline happen once per
            // transition, not every second.
            if (nValue > BeatHeartInterval && bOnLine == true)
            {
                slogInfo = string.Format("设备已离线:ID:{0},IP:{1},最后一次心跳时间:{2}", DeviceID,DeviceIP,LastBeatHeartTime.ToString("yyyy-MM-dd HH:mm:ss"));
                LogHelper.loginfo.Info(slogInfo);

                Dispatcher.Invoke(new Action(() =>
                {
                    SetOnline(false);
                }));
            }
            else if (bOnLine == false && nValue <= BeatHeartInterval)
            {
                // SetOnline(true) here restarts the poll, task and heartbeat timers and resets
                // LastBeatHeartTime.
                Dispatcher.Invoke(new Action(() =>
                {
                    SetOnline(true);
                }));
            }
        }

        /// <summary>
        /// Turns an outlet bitmask into listOpenState and updates outlet visibility, margins and
        /// button images. It is called from the receive thread, so the UI part goes through
        /// Dispatcher.Invoke, which blocks until it has run.
        /// </summary>
        public void SetAllState(int nState)
        {
            // Built as a new list on every call and swapped in on the UI thread below, so a click
            // never reads a half-filled list.
            ObservableCollection<bool> listState = new ObservableCollection<bool>();
            // Binary text padded to at least nSocketCount digits. With 5 and 4 outlets it gives
            // "101", then "0101".
            string strValue = Convert.ToString(nState, 2).PadLeft(nSocketCount, '0');

            // Reading from the last digit puts bit 0 first: "0101" gives [true, false, true,
            // false], so outlets 1 and 3 are on. The list always has at least nSocketCount
            // entries.
            for (int i = strValue.Length - 1; i >= 0; i--)
            {
                if (strValue[i].CompareTo('1') == 0)
                    listState.Add(true);
                else
                    listState.Add(false);
            }

            Dispatcher.Invoke(new Action(() =>
            {
                listOpenState = listState;
                // Every slot is hidden first, so a device that reports fewer outlets than before
                // loses the extra buttons.
                for (int i = 0; i < listPDUSocket.Count; i++)
                {
                    listPDUSocket[i].Visibility = Visibility.Collapsed;
                    listPDUSocket[i].Margin = new Thickness(5, 5, 5, 5);
                    listCurrent[i].Visibility = Visibility.Collapsed;
                    listCurrent[i].Margin = new Thickness(5, 5, 5, 5);
                }
                // nSocketCount is at most listPDUSocket.Count after an iostate frame, so the
                // indexes stay within the eight controls.
                for (int i = 0; i < nSocketCount; i++)
                {
                    listPDUSocket[i].Visibility =listSocketName[i].Visibility = Visibility.Visible;
                    listCurrent[i].Visibility = Visibility.Visible;

                    // Wider spacing for four or fewer outlets. UserControl_SizeChanged later
                    // overrides these margins with values based on the width.
                    if (nSocketCount <= 4)
                        listCurrent[i].Margin = new Thickness(20, 2, 20, 2);
                    else
                        listCurrent[i].Margin = new Thickness(2, 2, 2, 2);
                }

                // Runs inside the UI callback because it sets button backgrounds and reads the new
                // listOpenState.
                SetAllButtonState();
            }));


        }

        /// <summary>
        /// Applies one open or close frame to nAllSockState. The io value is a bitmask and may
        /// cover several outlets.
        /// </summary>
        public void SetOneState(List<string> datalist, bool bopen)
        {
            int nValue = 0;
            foreach (string str in datalist)
            {
                if (str.Contains("io="))
                {
                    // The first token containing "io=" wins. A frame with none leaves nValue 0,
                    // and the state is unchanged.
                    nValue = int.Parse(str.Replace("io=", "").Replace("'", ""));
                    break;
                }
            }

            slogInfo = string.Format("SetOneState:{0}",nValue);
            LogHelper.loginfo.Info(slogInfo);

            // Open sets the bits and close clears them. With state 5 (outlets 1 and 3), close
            // io='4' leaves 1.
            if (bopen == true)
            {
                nAllSockState |= nValue;
            }
            else
            {
                nAllSockState &= (~nValue);
            }

            // Redraws all outlets from the updated mask, on the UI thread.
            SetAllState(nAllSockState);

        }
     
        /// <summary>
        /// Paints each visible outlet button with the open or closed image and records whether any
        /// outlet is on. Must run on the UI thread after listOpenState holds at least nSocketCount
        /// entries.
        /// </summary>
        private void SetAllButtonState()
        {
            bOpenAll = false;
            for (int i = 0; i < nSocketCount; i++)
            {
                if (listOpenState[i])
                {
                    bOpenAll = true;
                    Uri uri = new Uri("images/btnOpen.png", UriKind.Relative);
                    ImageBrush brushPower = new ImageBrush();
                    brushPower.ImageSource = new BitmapImage(uri);
                    listPDUSocket[i].Background = brushPower;
                }
                else
                {
                    Uri uri = new Uri("images/btnClose.png", UriKind.Relative);
                    ImageBrush brushPower = new ImageBrush();
                    brushPower.ImageSource = new BitmapImage(uri);
                    listPDUSocket[i].Background = brushPower;
                }
            }

            // When any outlet is on, the all button shows the close-all image, and
            // btnAllOnOff_Click then closes all.
            if (bOpenAll)
            {
                Uri uri = new Uri("images/all_close.png", UriKind.Relative);
                ImageBrush brushPower = new ImageBrush();
                brushPower.ImageSource = new BitmapImage(uri);
                this.btnAllOnOff.Background = brushPower;
            }
            else
            {
                Uri uri = new Uri("images/all_open.png", UriKind.Relative);
                ImageBrush brushPower = new ImageBrush();
                brushPower.ImageSource = new BitmapImage(uri);
                this.btnAllOnOff.Background = brushPower;
                this.btnAllOnOff.FocusVisualStyle = this.FocusVisualStyle.BasedOn;
            }
        }

        /// <summary>
        /// Receive loop run on thRecv until _stopThread is set. Each buffer from one Receive is
        /// tested against every frame type in turn, and a buffer may match several of them.
        /// Measurement and name updates are made here on the receive thread; outlet state goes to
        /// the UI thread through SetAllState.
        /// </summary>
        public void ThreadRecv()
        {
            while (!_stopThread)
            {
                // After a disconnect, the loop polls every 50 ms until clientDevSock is given a
                // new socket.
                if (clientDevSock == null)
                {
                    Thread.Sleep(50);
                    continue;
                }

                string strRecved = String.Empty;
                try
                {
                    // The buffer size is nMaxRecvLen from MainWindow. A frame split over two reads
                    // is parsed as two separate pieces.
                    byte[] msg = new byte[MainWindow.nMaxRecvLen];
                    int length = clientDevSock.Receive(msg);
                    if (length == 0)
                    {
                        // The device closed the connection: close the socket as after an error and
                        // wait for the socket of its next login.
                        clientDevSock.Close();
                        clientDevSock = null;
                        continue;
                    }
                    // Decoded with the system default code page, while commands are sent as UTF-8.
                    strRecved = Encoding.Default.GetString(msg, 0, length);

                    slogInfo = string.Format("PDU接收到设备[{0}]信息:{1}", clientDevSock.RemoteEndPoint, strRecved);
                    LogHelper.loginfo.Info(slogInfo);

                    // Only CR LF pairs are removed, so a heartbeat ending in a lone LF is caught
                    // by the "S\n" test.
                    strRecved = Regex.Replace(strRecved, @"\r\n", "");
                    // A heartbeat only refreshes LastBeatHeartTime and skips all other parsing for
                    // this read.
                    if (strRecved == "S" || strRecved == "S\n")
                    {
                        this.LastBeatHeartTime = DateTime.Now;
                        continue;
                    }

                    // A login is answered with a clock query, and the rest of the buffer is not
                    // parsed.
                    if (strRecved.IndexOf("START login") >= 0)
                    {
                        string strCmd = "START TIME_getup check='136' END";
                        clientDevSock.Send(Encoding.UTF8.GetBytes(strCmd));
                        continue;
                    }

                    int nPos = -1;
                    // Expected shape is space-separated key='value' tokens, for example total='4'
                    // io4='5', which gives four outlets with outlets 1 and 3 on.
                    if ((nPos = strRecved.IndexOf("START iostate")) >= 0)
                    {
                        List<string> ListStr = new List<string>(strRecved.Split(' '));
                        // Both values are reset before parsing, so a frame without total or io
                        // keys shows four outlets, all off.
                        nAllSockState = 0;
                        nSocketCount = 4;
                        foreach (string str in ListStr)
                        {
                            if (str.IndexOf("total=") >= 0)
                            {
                                string temp1 = str.Replace("total=", "").Replace("'", "");
                                nSocketCount = Int32.Parse(temp1);
                                // A total of 0 or less shows all eight slots, and a total above 8
                                // is capped at the eight controls.
                                nSocketCount = nSocketCount <= 0 ? 8 : nSocketCount;
                                nSocketCount = Math.Min(nSocketCount, listPDUSocket.Count);
                            }
                            // When both keys are present, io8 replaces the io4 value and also ends
                            // the scan, so tokens after io8 are ignored.
                            if (str.IndexOf("io4=") >= 0)
                            {
                                string temp1 = str.Replace("io4=", "").Replace("'", "");
                                nAllSockState = Int32.Parse(temp1);
                            }
                            if (str.IndexOf("io8=") >= 0)
                            {
                                string temp1 = str.Replace("io8=", "").Replace("'", "");
                                nAllSockState = Int32.Parse(temp1);
                                break;
                            }
                        }
                        SetAllState(nAllSockState);
                    }

                    // Also matches "START PVC_Info", so upper-case P=, V= and A= keys in such a
                    // frame are read here before ParsePVCInfo reads the lower-case keys.
                    if ((nPos = strRecved.IndexOf("START PVC")) >= 0)
                    {
                        foreach (string str in new List<string>(strRecved.Split(' ')))
                        {
                            if ((nPos = str.IndexOf("P=")) >= 0)
                            {
                                this.Power = str.Replace("P=", "").Replace("'", ""); 
                            }
                            if ((nPos = str.IndexOf("V=")) >= 0)
                            {
                                // Hundredths of a volt: '22050' becomes 220.5.
                                float fTemp = (Int32.Parse(str.Replace("V=", "").Replace("'", ""))) / 100f;
                                this.Voltage = string.Format("{0}", fTemp);
                            }
                            if ((nPos = str.IndexOf("A=")) >= 0)
                            {
                                // Hundredths of an ampere with two decimals: '150' becomes "1.50".
                                float fTemp = (Int32.Parse(str.Replace("A=", "").Replace("'", ""))) / 100.0f;
                                this.Electricity = string.Format("{0:F2}", fTemp);
                            }
                        }
                    }

                    // Called for every buffer; it does nothing unless the buffer contains "START
                    // PVC_Info".
                    ParsePVCInfo(strRecved);

                    // The trailing space in "START open " and "START close " keeps them from
                    // matching other command words that begin with open or close.
                    if ((nPos = strRecved.IndexOf("START open ")) >= 0)
                    {
                        List<string> ListStr = new List<string>(strRecved.Split(' '));
                        SetOneState(ListStr, true);
                    }
                    if ((nPos = strRecved.IndexOf("START close ")) >= 0)
                    {
                        List<string> ListStr = new List<string>(strRecved.Split(' '));
                        SetOneState(ListStr, false);
                    }

                    // Rebuilds listSockInfo from a remark frame. When FlagName is 0, it also
                    // stores each name in SkName1 to SkName8 and saves it through UpDateSockName
                    // with 0 as the last argument.
                    if ((nPos = strRecved.IndexOf("START remark"))>= 0)
                    {
                        listSockInfo.Clear();

                        // The frame is cut at its own END. If no END follows, Substring gets a
                        // negative length and throws, and the catch then drops the connection.
                        int nEndPos = strRecved.IndexOf("END", nPos);
                        string strInfo = strRecved.Substring(nPos, nEndPos + 3 - nPos);

                        List<string> ListStr = new List<string>(strInfo.Split(' '));
                        int nSockNo = 1;
                        foreach (string str in ListStr)
                        {
                            if (str.Contains("name"))
                            {
                                // Skips the six characters "nameN=", then drops the quotes:
                                // name1='Rack' becomes Rack. This assumes a one-digit outlet
                                // number.
                                string strTemp = str.Substring(6).Replace("'", "");

                                // The device's names apply only until a user has edited a name,
                                // which sets FlagName to 1.
                                if (FlagName == 0)
                                {
                                    if (str.Contains("name1="))
                                    {
                                        this.SkName1 = strTemp;
                                        SQLiteHelper sqlHelper = new SQLiteHelper();
                                        sqlHelper.UpDateSockName(this.DeviceID, SkName1,1,0);
                                    }
                                    else if (str.Contains("name2="))
                                    {
                                        this.SkName2 = strTemp;
                                        SQLiteHelper sqlHelper = new SQLiteHelper();
                                        sqlHelper.UpDateSockName(this.DeviceID, SkName2, 2, 0);
                                    }
                                    else if (str.Contains("name3="))
                                    {
                                        this.SkName3 = strTemp;
                                        SQLiteHelper sqlHelper = new SQLiteHelper();
                                        sqlHelper.UpDateSockName(this.DeviceID, SkName3, 3, 0);
                                    }
                                    else if (str.Contains("name4="))
                                    {
                                        this.SkName4 = strTemp;
                                        SQLiteHelper sqlHelper = new SQLiteHelper();
                                        sqlHelper.UpDateSockName(this.DeviceID, SkName4, 4, 0);
                                    }
                                    else if (str.Contains("name5="))
                                    {
                                        this.SkName5 = strTemp;
                                        SQLiteHelper sqlHelper = new SQLiteHelper();
                                       sqlHelper.UpDateSockName(this.DeviceID, SkName5, 5, 0);
                                    }
                                    else if (str.Contains("name6="))
                                    {
                                        this.SkName6 = strTemp;
                                        SQLiteHelper sqlHelper = new SQLiteHelper();
                                        sqlHelper.UpDateSockName(this.DeviceID, SkName6, 6, 0);
                                    }
                                    else if (str.Contains("name7="))
                                    {
                                        this.SkName7 = strTemp;
                                        SQLiteHelper sqlHelper = new SQLiteHelper();
                                       sqlHelper.UpDateSockName(this.DeviceID, SkName7, 7, 0);
                                    }
                                    else if (str.Contains("name8="))
                                    {
                                        this.SkName8 = strTemp;
                                        SQLiteHelper sqlHelper = new SQLiteHelper();
                                        sqlHelper.UpDateSockName(this.DeviceID, SkName8, 8, 0);
                                    }
                                }
                               
                                // SockNo counts name tokens in order, not the digit in the key, so
                                // it matches the outlet only when names arrive as name1, name2 and
                                // so on.
                                PDUSockInfo sockInfo = new PDUSockInfo() { SockName = strTemp, SockNo = nSockNo++ };
                                listSockInfo.Add(sockInfo);
                            }
                        }
                    }

                    // Date and time come from separate space-separated tokens, so neither value
                    // may contain a space.
                    if ((nPos = strRecved.IndexOf("START TIME_setup")) >= 0)
                    {
                        List<string> ListStr = new List<string>(strRecved.Split(' '));
                        string sDate = string.Empty;
                        string sTime = string.Empty;
                        foreach (string str in ListStr)
                        {
                            if ((nPos = str.IndexOf("date=")) >= 0)
                            {
                                sDate = str.Replace("date=", "").Replace("'", "");
                            }

                            if ((nPos = str.IndexOf("time=")) >= 0)
                            {
                                sTime = str.Replace("time=", "").Replace("'", "");
                            }

                        }
                        this.PduTime = string.Format("{0} {1}", sDate, sTime);
                    }

                    // Parsed the same way as TIME_setup; this is the reply to the query sent after
                    // a login.
                    if ((nPos = strRecved.IndexOf("START TIME_getup")) >= 0)
                    {
                        List<string> ListStr = new List<string>(strRecved.Split(' '));
                        string sDate = string.Empty;
                        string sTime = string.Empty;
                        foreach (string str in ListStr)
                        {
                            if ((nPos = str.IndexOf("date=")) >= 0)
                            {
                                sDate = str.Replace("date=", "").Replace("'", "");
                            }

                            if ((nPos = str.IndexOf("time=")) >= 0)
                            {
                                sTime = str.Replace("time=", "").Replace("'", "");
                            }
                        }
                        this.PduTime = string.Format("{0} {1}", sDate, sTime);
                    }
                }
                catch (Exception ex)
                {
                    // Parse errors such as a non-numeric value also land here, so a malformed
                    // frame drops the connection just as a socket error does.
                    LogHelper.logerror.Info("ThreadRecv", ex);
                    clientDevSock.Close();
                    clientDevSock.Dispose();
                    clientDevSock = null;
                }

                // A short pause between reads keeps the loop from spinning when reads return
                // quickly.
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Reads the lower-case keys of a PVC_Info frame: power, voltage, current, energy, two
        /// temperature and humidity pairs, sub-current count, per-outlet currents, and door, water
        /// and smoke codes. Each token is tested by substring against every key, and each test that
        /// matches applies.
        /// </summary>
        private void ParsePVCInfo(string sRecvMsg)
        {
            if (sRecvMsg.IndexOf("START PVC_Info") >= 0)
            {
                foreach (string str in new List<string>(sRecvMsg.Split(' ')))
                {
                    if (str.IndexOf("p=") >= 0)
                    {
                        // Raw power text, unscaled, the same as the upper-case P= key.
                        this.Power = str.Replace("p=", "").Replace("'", ""); 

                    }
                    if (str.IndexOf("v=") >= 0)
                    {
                        // Voltage and total current use hundredths, the same as the V= and A=
                        // keys.
                        float fTemp = (Int32.Parse(str.Replace("v=", "").Replace("'", ""))) / 100f;
                        this.Voltage = string.Format("{0}", fTemp);
                    }
                    if (str.IndexOf("c=") >= 0)
                    {
                        float fTemp = (Int32.Parse(str.Replace("c=", "").Replace("'", ""))) / 100f;
                        this.Electricity = string.Format("{0:F2}", fTemp);
                    }

                    // Energy has two formats: with a decimal point the value is divided by 100 and
                    // shown with two decimals, so '123.45' gives "1.23". Without one it is divided
                    // by 1000 and shown with one decimal, so '12345' gives "12.3".
                    if (str.IndexOf("e=") >= 0)
                    {
                        string strT = str.Replace("e=", "").Replace("'", "");
                        // IndexOf > 0 requires a digit before the point; a value starting with "."
                        // takes the integer branch, and Int32.Parse then throws.
                        if (strT.IndexOf(".") > 0)
                        {
                            float fTemp = float.Parse(strT);
                            fTemp = fTemp / 100;
                            this.Eenergy = fTemp.ToString("F2");
                        }
                        else
                        {
                            float fTemp = (Int32.Parse(strT)) / 1000.0f;
                            this.Eenergy = fTemp.ToString("F1");
                        }

                    }

                    // Temperatures and humidities are tenths: h='456' gives "45.6".
                    if (str.IndexOf("t=") >= 0)
                    {
                        float fTemp = (Int32.Parse(str.Replace("t=", "").Replace("'", ""))) / 10f;
                        this.Temperature = string.Format("{0:F1}", fTemp);
                    }
                    if (str.IndexOf("h=") >= 0)
                    {
                        float fTemp = (Int32.Parse(str.Replace("h=", "").Replace("'", ""))) / 10f;
                        this.Humidity = string.Format("{0:F1}", fTemp);
                    }

                    if (str.IndexOf("t1=") >= 0)
                    {
                        float fTemp = (Int32.Parse(str.Replace("t1=", "").Replace("'", ""))) / 10f;
                        this.Temperature1 = string.Format("{0:F1}", fTemp);
                    }
                    if (str.IndexOf("h1=") >= 0)
                    {
                        float fTemp = (Int32.Parse(str.Replace("h1=", "").Replace("'", ""))) / 10f;
                        this.Humidity1 = string.Format("{0:F1}", fTemp);
                    }

                    // cl is read as a sub-current count. Any value other than 1 clears all
                    // per-outlet currents and the label, and 1 shows the label "A".
                    if (str.IndexOf("cl=") >= 0)
                    {
                        int nCount = Int32.Parse(str.Replace("cl=", "").Replace("'", ""));
                        if (nCount != 1)
                        {
                            this.Current1 = string.Empty;
                            this.Current2 = string.Empty;
                            this.Current3 = string.Empty;
                            this.Current4 = string.Empty;
                            this.Current5 = string.Empty;
                            this.Current6 = string.Empty;
                            this.Current7 = string.Empty;
                            this.Current8 = string.Empty;
                            this.SubAName = string.Empty;

                        }
                        else
                        {
                            this.SubAName = "A";
                        }

                    }
                    // Keys c0 to c7 fill Current1 to Current8 in hundredths of an ampere: c2='75'
                    // gives Current3 "0.75".
                    if (str.IndexOf("c0") >= 0)
                    {
                        double fTemp = (Int32.Parse(str.Replace("c0=", "").Replace("'", ""))) / 100.0d;
                        this.Current1 = string.Format("{0:F2}", fTemp);
                    }
                    if (str.IndexOf("c1") >= 0)
                    {
                        double fTemp = (Int32.Parse(str.Replace("c1=", "").Replace("'", ""))) / 100.0d;
                        this.Current2 = string.Format("{0:F2}", fTemp);
                    }
                    if (str.IndexOf("c2") >= 0)
                    {
                        double fTemp = (Int32.Parse(str.Replace("c2=", "").Replace("'", ""))) / 100.0d;
                        this.Current3 = string.Format("{0:F2}", fTemp);
                    }
                    if (str.IndexOf("c3") >= 0)
                    {
                        double fTemp = (Int32.Parse(str.Replace("c3=", "").Replace("'", ""))) / 100.0d;
                        this.Current4 = string.Format("{0:F2}", fTemp);
                    }
                    if (str.IndexOf("c4") >= 0)
                    {
                        double fTemp = (Int32.Parse(str.Replace("c4=", "").Replace("'", ""))) / 100.0d;
                        this.Current5 = string.Format("{0:F2}", fTemp);
                    }
                    if (str.IndexOf("c5") >= 0)
                    {
                        double fTemp = (Int32.Parse(str.Replace("c5=", "").Replace("'", ""))) / 100.0d;
                        this.Current6 = string.Format("{0:F2}", fTemp);
                    }
                    if (str.IndexOf("c6") >= 0)
                    {
                        double fTemp = (Int32.Parse(str.Replace("c6=", "").Replace("'", ""))) / 100.0d;
                        this.Current7 = string.Format("{0:F2}", fTemp);
                    }
                    if (str.IndexOf("c7") >= 0)
                    {
                        double fTemp = (Int32.Parse(str.Replace("c7=", "").Replace("'", ""))) / 100.0d;
                        this.Current8 = string.Format("{0:F2}", fTemp);
                    }

                    // Sensor codes outside 0 to 2 are ignored, so the gif last shown stays.
                    if (str.IndexOf("D=") >= 0)
                    {
                        int nD = Int32.Parse(str.Replace("D=", "").Replace("'", ""));
                        if (nD >= 0 && nD <= 2)
                        {
                            this.nIndexDoor = nD;
                            this.GifDoorPath = dicDoor[nD];
                        }
                    }

                    if (str.IndexOf("D1=") >= 0)
                    {
                        int nD1 = Int32.Parse(str.Replace("D1=", "").Replace("'", ""));
                        if (nD1 >= 0 && nD1 <= 2)
                        {
                            this.nIndexDoor1 = nD1;
                            this.GifDoorPath1 = dicDoor[nD1];
                        }
                    }

                    if (str.IndexOf("W=") >= 0)
                    {
                        int nW = Int32.Parse(str.Replace("W=", "").Replace("'", ""));
                        if (nW >= 0 && nW <= 2)
                        {
                            this.nIndexWater = nW;
                            this.GifWaterPath = dicWater[nW];
                        }
                    }

                    if (str.IndexOf("S=") >= 0)
                    {
                        int nS = Int32.Parse(str.Replace("S=", "").Replace("'", ""));
                        if (nS >= 0 && nS <= 2)
                        {
                            this.nIndexSmoke = nS;
                            this.GifSmokePath = dicSmoke[nS];
                        }
                    }

                }
            }
        }

        public static DateTime GetCurrentTime()
        {
            return DateTime.Now;
        }

        //开启或关闭所有
        public void OpenOrCloseAll(bool bClose)
        {
            // Sends one command for all eight outlets (io='255' sets bits 0 to 7). bClose chooses
            // close over open, and nothing is sent unless the socket exists and reports Connected.
            try
            {
                if (bClose == true)
                {
                    if (clientDevSock != null && clientDevSock.Connected == true)
                    {
                        string strCmd = string.Empty;
                        // The check value is computed over the inner text without "START", "check"
                        // or "END", and the same text is then embedded in the frame.
                        int nCode = PublicFunc.getCode("close io='255'");
                        strCmd = string.Format("START close io='255' check='{0}' END", nCode);

                        slogInfo = string.Format("发送到设备[{0}]信息:{1}", clientDevSock.RemoteEndPoint, strCmd);
                        LogHelper.loginfo.Info(slogInfo);

                        clientDevSock.Send(Encoding.UTF8.GetBytes(strCmd));
                    }
                }
                else
                {
                    if (clientDevSock != null && clientDevSock.Connected == true)
                    {
                        string strCmd = string.Empty;
                        int nCode = PublicFunc.getCode("open io='255'");
                        strCmd = string.Format("START open io='255' check='{0}' END", nCode);

                        slogInfo = string.Format("发送到设备[{0}]信息:{1}", clientDevSock.RemoteEndPoint, strCmd);
                        LogHelper.loginfo.Info(slogInfo);

                        clientDevSock.Send(Encoding.UTF8.GetBytes(strCmd));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("OpenOrCloseAll", ex);
            }
        }

        /// <summary>
        /// Passes bOpenAll as bClose: if any visible outlet is on, all are closed; otherwise all
        /// are opened.
        /// </summary>
        private void btnAllOnOff_Click(object sender, RoutedEventArgs e)
        {
            OpenOrCloseAll(bOpenAll);
        }

        //开启or关闭某一个socket
        private void OpenOrCloseOne(int index, bool bOpen)
        {

            // Switches one outlet after the user confirms in a Yes/No box. Indexes outside 1 to 8
            // are ignored. Sending does not touch listOpenState; the button changes only when a
            // reply frame is parsed in ThreadRecv.
            if (1 > index || index > 8)
            {
                return;
            }

            // Outlet n maps to bit value 2^(n-1), the same mapping as the timer tasks: index 5
            // gives 16.
            nCmdValue = 1;
            switch (index)
            {
                case 1:
                    nCmdValue = 1;
                    break;
                case 2:
                    nCmdValue = 2;
                    break;
                case 3:
                    nCmdValue = 4;
                    break;
                case 4:
                    nCmdValue = 8;
                    break;
                case 5:
                    nCmdValue = 16;
                    break;
                case 6:
                    nCmdValue = 32;
                    break;
                case 7:
                    nCmdValue = 64;
                    break;
                case 8:
                    nCmdValue = 128;
                    break;
                default:
                    break;
            }

            string StrCmd;
            int nCode = 0;
            string Info;
            try
            {
                // Any answer other than Yes, including closing the box, cancels without sending.
                string sSelect = bOpen ? "是否要打开?" : "是否要关闭?";
                MessageBoxButton msgBtn = MessageBoxButton.YesNo;
                if (MessageBox.Show(sSelect, "提醒", msgBtn, MessageBoxImage.Information) !=
                    MessageBoxResult.Yes)
                {
                    return;
                }

                if (bOpen == true)
                {
                    Info = string.Format("open io='{0}'",nCmdValue);
                    nCode = PublicFunc.getCode(Info);
                    StrCmd = string.Format("START {0} check='{1}' END", Info, nCode);
                }
                else
                {
                    Info = string.Format("close io='{0}'",nCmdValue);
                    nCode = PublicFunc.getCode(Info);
                    StrCmd = string.Format("START {0} check='{1}' END", Info, nCode);
                }

                // Connected reflects the last socket operation, so a dropped link may show only
                // when Send throws into the catch below.
                if (clientDevSock != null && clientDevSock.Connected == true)
                {
                   int nRet = clientDevSock.Send(Encoding.UTF8.GetBytes(StrCmd));

                    slogInfo = string.Format("发送到设备[{0}]信息:{1},Ret:{2}", clientDevSock.RemoteEndPoint, StrCmd, nRet);
                    LogHelper.loginfo.Info(slogInfo);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("OpenOrCloseOne", ex);
            }
        }

        //执行定时任务多口开启及关闭--总命令字
        private void OnOffSockets(int nCmdValue, bool bOpen)
        {
            // Sends one open or close command for a multi-outlet bitmask with no confirmation,
            // used by the daily and weekly tasks. The parameter hides the nCmdValue field, which
            // is left unchanged.
            string StrCmd;
            int nCode = 0;
            string Info;
            try
            {

                if (bOpen == true)
                {
                    Info = string.Format("open io='{0}'", nCmdValue);
                    nCode = PublicFunc.getCode(Info);
                    StrCmd = string.Format("START {0} check='{1}' END", Info, nCode);
                }
                else
                {
                    Info = string.Format("close io='{0}'", nCmdValue);
                    nCode = PublicFunc.getCode(Info);
                    StrCmd = string.Format("START {0} check='{1}' END", Info, nCode);
                }

                if (clientDevSock != null && clientDevSock.Connected == true)
                {
                    int nRet = clientDevSock.Send(Encoding.UTF8.GetBytes(StrCmd));

                    slogInfo = string.Format("发送到设备[{0}]信息:{1},Ret:{2}", clientDevSock.RemoteEndPoint, StrCmd, nRet);
                    LogHelper.loginfo.Info(slogInfo);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("OnOffSockets", ex);
            }
        }



        /// <summary>
        /// 开启or关闭单个 Socket
        /// </summary>
        private void btnSwitch1_Click(object sender, RoutedEventArgs e)
        {
            // Sends the opposite of the known state of outlet 1. The buttons are shown only after
            // a state frame, so listOpenState has an entry for every visible button.
            OpenOrCloseOne(1, !listOpenState[0]);
        }
        private void btnSwitch2_Click(object sender, RoutedEventArgs e)
        {
            OpenOrCloseOne(2, !listOpenState[1]);
        }
        private void btnSwitch3_Click(object sender, RoutedEventArgs e)
        {
            OpenOrCloseOne(3, !listOpenState[2]);
        }
        private void btnSwitch4_Click(object sender, RoutedEventArgs e)
        {
            OpenOrCloseOne(4, !listOpenState[3]);
        }
        private void btnSwitch5_Click(object sender, RoutedEventArgs e)
        {
            OpenOrCloseOne(5, !listOpenState[4]);

        }
        private void btnSwitch6_Click(object sender, RoutedEventArgs e)
        {
            OpenOrCloseOne(6, !listOpenState[5]);

        }
        private void btnSwitch7_Click(object sender, RoutedEventArgs e)
        {
            OpenOrCloseOne(7, !listOpenState[6]);

        }
        private void btnSwitch8_Click(object sender, RoutedEventArgs e)
        {
            OpenOrCloseOne(8, !listOpenState[7]);
        }

        public void SetCalendarBtnVisibility(bool IsVisibility)
        {
        }

        //离线状态
        public void SetOnline(bool isOnline)
        {
            // Switches the view between online and offline. Going online (re)creates the poll
            // timers, reloads the timer tasks and restarts heartbeat checking; going offline only
            // changes visibility and leaves every timer running.
            bOnLine = isOnline;
            if (isOnline == true)
            {
                offlineLabel.Visibility = Visibility.Hidden;
                ScreenGrid.Visibility = Visibility.Collapsed;
                stpCurent.Visibility = Visibility.Visible;

                // Polls measurements every 30 s and outlet state every 20 s while online. The
                // timers of an earlier online spell are stopped before new ones start.
                if (this.TimerRTData != null)
                    this.TimerRTData.Stop();
                if (this.TimerRTIO != null)
                    this.TimerRTIO.Stop();
                this.TimerRTData = new DispatcherTimer();
                this.TimerRTData.Interval = TimeSpan.FromMilliseconds(30000);
                this.TimerRTData.Tick += new EventHandler(Timer_RealTimeData);
                this.TimerRTData.Start();

                this.TimerRTIO = new DispatcherTimer();
                this.TimerRTIO.Interval = TimeSpan.FromMilliseconds(20000);
                this.TimerRTIO.Tick += new EventHandler(Timer_RealTimeIoState);
                this.TimerRTIO.Start();

                this.StartTimerOperTask();

                // An empty or missing setting falls back to 60 s, while a non-numeric one makes
                // Int32.Parse throw out of SetOnline.
                string sHeartInt = ConfigurationManager.AppSettings["BEAT_HEART_INTERVAL"];
                if(!string.IsNullOrEmpty(sHeartInt))
                    this.BeatHeartInterval = Int32.Parse(sHeartInt);
                else
                    this.BeatHeartInterval = 60;

                // Resetting the heartbeat time gives a newly online device a full interval before
                // it can be marked offline again.
                this.LastBeatHeartTime = DateTime.Now;

                LogHelper.loginfo.Info("开启心跳检测...");
                if (this.TimerBeatHeart != null)
                    this.TimerBeatHeart.Stop();
                TimerBeatHeart = new DispatcherTimer();
                this.TimerBeatHeart.Interval = TimeSpan.FromMilliseconds(1000);
                this.TimerBeatHeart.Tick += new EventHandler(BeatHeartTimer);
                this.TimerBeatHeart.Start();
            }
            else
            {
                // ScreenGrid is the same element the lock button shows, so offline and locked look
                // alike apart from the label and unlock controls.
                offlineLabel.Visibility = Visibility.Visible;
                stpCurent.Visibility = Visibility.Hidden;
                offlineLabel.Content = "已离线";
                ScreenGrid.Visibility = Visibility.Visible;
            }
        }

        //控件，设置设备信息
        public void SetInfo(string strDeviceName, string strDeviceIp, string strPower, string strElectricity, string strVoltage)
        {
            // Fills the header values in one call. Each setter raises PropertyChanged only if its
            // value changed.
            this.DeviceName = strDeviceName;
            this.DeviceIP = strDeviceIp;
            this.Power = strPower;
            this.Electricity = strElectricity;
            this.Voltage = strVoltage;

        }

        //开关锁
        private void btnLock_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the lock. Locking shows ScreenGrid with the unlock button and text;
            // unlocking collapses ScreenGrid even when the device is offline.
            bLockUI = !bLockUI;
            if (bLockUI == true)
            {
                Uri uri = new Uri("images/suo.png", UriKind.Relative);
                ImageBrush brushPower = new ImageBrush();
                brushPower.ImageSource = new BitmapImage(uri);
                btnLock.Background = brushPower;
                this.ScreenGrid.Visibility =
                this.btnunLock.Visibility =
                this.txtLock.Visibility = Visibility.Visible;
            }
            else
            {
                Uri uri = new Uri("images/kaisuo.png", UriKind.Relative);
                ImageBrush brushPower = new ImageBrush();
                brushPower.ImageSource = new BitmapImage(uri);
                btnLock.Background = brushPower;
                this.btnLock.FocusVisualStyle = this.FocusVisualStyle.BasedOn;
                this.ScreenGrid.Visibility = Visibility.Collapsed;
                this.btnunLock.Visibility =
                this.txtLock.Visibility = Visibility.Hidden;
            }
        }

        //解锁按钮
        private void btnunLock_Click(object sender, RoutedEventArgs e)
        {
            // Same toggle as btnLock_Click, so either button unlocks a locked view.
            bLockUI = !bLockUI;
            if (bLockUI == true)
            {
                Uri uri = new Uri("images/suo.png", UriKind.Relative);
                ImageBrush brushPower = new ImageBrush();
                brushPower.ImageSource = new BitmapImage(uri);
                btnLock.Background = brushPower;

                this.ScreenGrid.Visibility =
                this.btnunLock.Visibility =
                this.txtLock.Visibility = Visibility.Visible;
            }
            else
            {
                Uri uri = new Uri("images/kaisuo.png", UriKind.Relative);
                ImageBrush brushPower = new ImageBrush();
                brushPower.ImageSource = new BitmapImage(uri);
                btnLock.Background = brushPower;
                this.btnLock.FocusVisualStyle = this.FocusVisualStyle.BasedOn;
                this.ScreenGrid.Visibility = Visibility.Collapsed;
                this.btnunLock.Visibility =
                this.txtLock.Visibility = Visibility.Hidden;
            }
        }

        //定时开关
        private void btnClock_Click(object sender, RoutedEventArgs e)
        {
            // The timer editor gets the current outlet names and device ID. Tasks are reloaded
            // after the modal window closes, so changes take effect without reconnecting.
            TimerWindow timerWindow = new TimerWindow(listSockInfo, this.DeviceID);
            timerWindow.ShowDialog();
            this.StartTimerOperTask();
        }

        //循环开关
        private void btnClockLoop_Click(object sender, RoutedEventArgs e)
        {
            // Starts alternating open and close of a chosen outlet mask at a fixed period, for a
            // set number of ticks, after the dialog returns true.
            WndOnOffLoop wndLoop = new WndOnOffLoop();
            wndLoop.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? isOK = wndLoop.ShowDialog();

            if (isOK == true)
            {
                // The counter and direction are reset before the mask is checked, so a
                // non-positive mask returns leaving any running loop timer in place.
                nCountLoop = 0;
                this.bOpenLoop = true;
                this.nCmdloop = wndLoop.nCmd;
                if (nCmdloop <= 0)
                {
                    return;
                }
                // nTimes counts ticks, not open/close pairs: 4 ticks send open, close, open,
                // close.
                this.nCountLoopMax = wndLoop.nTimes;
                // A loop still running is replaced by the new one.
                if (TimerLoop != null)
                    TimerLoop.Stop();
                TimerLoop = new DispatcherTimer();
                // nTimeSpan is in seconds; the first command goes out one period after the dialog
                // closes.
                this.TimerLoop.Interval = TimeSpan.FromSeconds(wndLoop.nTimeSpan);
                this.TimerLoop.Tick += new EventHandler(DoLoopTimer);
                this.TimerLoop.Start();
            }
        }

        /// <summary>
        /// One loop step: sends open or close for nCmdloop by the state of bOpenLoop, flips it,
        /// counts the tick and stops the timer at the limit.
        /// </summary>
        private void DoLoopTimer(object sender, EventArgs e)
        {
            try
            {
                string sInfo;
                string strCmd = string.Empty;
                int nCode = 0;

                // bOpenLoop is also flipped by OnOffMulti, so a call there changes what the next
                // tick sends.
                if (bOpenLoop == true)
                {
                    sInfo = string.Format("open io='{0}'", nCmdloop);
                    nCode = PublicFunc.getCode(sInfo);
                    strCmd = string.Format("START {0} check='{1}' END", sInfo, nCode);
                    bOpenLoop = false;
                }
                else
                {
                    sInfo = string.Format("close io='{0}'", nCmdloop);
                    nCode = PublicFunc.getCode(sInfo);
                    strCmd = string.Format("START {0} check='{1}' END", sInfo, nCode);
                    bOpenLoop = true;
                }

                if (clientDevSock != null && clientDevSock.Connected == true)
                {
                    int nRet = clientDevSock.Send(Encoding.UTF8.GetBytes(strCmd));

                    slogInfo = string.Format("发送到设备[{0}]信息:{1},Ret:{2}", clientDevSock.RemoteEndPoint, strCmd, nRet);
                    LogHelper.loginfo.Info(slogInfo);
                }

                // The tick counts even when nothing was sent because the socket was down.
                nCountLoop++;
                Console.WriteLine(string.Format("DoLoopTimer:{0}/{1}", nCountLoop, nCountLoopMax));
                // A limit of 0 or less still allows one tick, since 1 >= 0 stops the timer after
                // the first command.
                if (nCountLoop >= nCountLoopMax)
                {
                    TimerLoop.Stop();
                }
            }
            catch (Exception ex)
            {
                LogHelper.logerror.Info("执行循环开关", ex);
            }
        }

        //循环重启
        private void btnCustom_Click(object sender, RoutedEventArgs e)
        {
            // Runs a reboot sequence for the outlets chosen in WndReboot on a separate thread, so
            // the sleeps between commands do not block the UI.
            WndReboot wndReboot = new WndReboot();
            wndReboot.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? isOK = wndReboot.ShowDialog();
            if (isOK == true)
            {
                // An empty command list means nothing to reboot, and no thread is started.
                if (wndReboot.listCmd.Count <= 0)
                {
                    return;
                }
                // The thread is not marked as background, so a running sequence keeps the process
                // alive until RebootThread returns.
                thrReboot = new Thread(() =>
                    {
                        RebootThread(wndReboot.listCmd, wndReboot.nTimes, wndReboot.nTimeSpan);
                    });
                thrReboot.Start();
            }
        }

        /// <summary>
        /// For each of nMaxCount rounds, sends one Reboot handcontrol command per entry of listCmd,
        /// each followed by nInterval ms, then waits nTimeSpan seconds. A round is skipped silently
        /// for any command sent while the socket is down.
        /// </summary>
        private void RebootThread(List<int> listCmd, int nMaxCount, int nTimeSpan)
        {
            try
            {
                string sInfo;
                string strCmd = string.Empty;
                int nCode = 0;
                for (int nCount = 1; nCount <= nMaxCount; nCount++)
                {
                    for (int i = 0; i < listCmd.Count; i++)
                    {
                        // Each listCmd value goes into the state attribute as given, not as a
                        // computed outlet bit.
                        sInfo = string.Format("handcontrol state='{0}' type='Reboot'", listCmd[i]);
                        nCode = PublicFunc.getCode(sInfo);
                        strCmd = string.Format("START {0} check='{1}' END", sInfo, nCode);

                        if (clientDevSock != null && clientDevSock.Connected == true)
                        {
                            int nRet = clientDevSock.Send(Encoding.UTF8.GetBytes(strCmd));

                            slogInfo = string.Format("发送到设备[{0}]信息:{1},Ret:{2}", clientDevSock.RemoteEndPoint, strCmd, nRet);
                            LogHelper.loginfo.Info(slogInfo);
                        }
                        // nInterval is milliseconds between commands (from REBOOT_INTERVAL).
                        // nTimeSpan below is seconds between rounds. Three commands, 100 ms and 10
                        // s make one round about 10.3 s.
                        Thread.Sleep(nInterval);
                    }

                    Console.WriteLine(string.Format("RebootCircle:{0}/{1}", nCount, nMaxCount));
                    // The wait follows every round, including the last, so the thread ends
                    // nTimeSpan seconds after the final command.
                    Thread.Sleep(nTimeSpan * 1000);
                }
            }
            catch (Exception ex)
            {
                LogHelper.logerror.Info("执行循环重启", ex);
            }
        }

        //点击域名打开PDU页面
        private void Label_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Drops the first three characters of DeviceIP and opens the rest as an http
                // address with the shell's default handler. A DeviceIP shorter than three
                // characters throws, and the error is only logged.
                string strWeb = this.DeviceIP.Substring(3);
                System.Diagnostics.Process.Start(string.Format("http://{0}", strWeb));
            }
            catch (Exception ex)
            {
                LogHelper.logerror.Info("打开PDU网页", ex);
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Public entry for switching a bitmask of outlets: nOnOff 1 opens and any other value
        /// closes. It sets bOpenLoop to the opposite direction of what it sent, so a running loop
        /// continues by reversing it.
        /// </summary>
        public void OnOffMulti(int nCmd, int nOnOff)
        {
            try
            {
                string sInfo;
                string strCmd = string.Empty;
                int nCode = 0;
                if (nOnOff == 1)
                {
                    sInfo = string.Format("open io='{0}'", nCmd);
                    nCode = PublicFunc.getCode(sInfo);
                    strCmd = string.Format("START {0} check='{1}' END", sInfo, nCode);
                    bOpenLoop = false;
                }
                else
                {
                    sInfo = string.Format("close io='{0}'", nCmd);
                    nCode = PublicFunc.getCode(sInfo);
                    strCmd = string.Format("START {0} check='{1}' END", sInfo, nCode);
                    bOpenLoop = true;
                }

                if (clientDevSock != null && clientDevSock.Connected == true)
                {
                    int nRet = clientDevSock.Send(Encoding.UTF8.GetBytes(strCmd));

                    slogInfo = string.Format("发送到设备[{0}]信息:{1},Ret:{2}", clientDevSock.RemoteEndPoint, strCmd, nRet);
                    LogHelper.loginfo.Info(slogInfo);
                }
            }
            catch (Exception ex)
            {
                LogHelper.logerror.Info("OnOffMulti", ex);
            }
        }

        /// <summary>
        /// Spreads the current labels evenly over the control's width, and shows outlet buttons
        /// whose state is already known.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Half of the free width per outlet: width 600 with four outlets gives (600 - 4*30) /
            // 4 / 2 = 60 on each side.
            double dMargin = (this.ActualWidth - nSocketCount*30) / nSocketCount/2;
            for (int i = 0; i < nSocketCount; i++)
            {
                // An outlet button is shown only once an iostate frame has given its state.
                if (i < listOpenState.Count)
                {
                    listPDUSocket[i].Visibility =
                     listSocketName[i].Visibility = Visibility.Visible;
                }
                listCurrent[i].Visibility = Visibility.Visible;
                listCurrent[i].Margin = new Thickness(dMargin, 2, dMargin, 2);
            }
           
        }

        /// <summary>
        /// Each change saves the device name with flag 1 and updates DeviceName. It also sets
        /// FlagName, which stops remark frames from replacing outlet names.
        /// </summary>
        private void TextBox_TextChanged(object sender, RoutedEventArgs e)
        {
            FlagName = 1;
            SQLiteHelper sqlHelper = new SQLiteHelper();
            sqlHelper.UpDateDeviceName(this.DeviceID, this.txtDevName.Text,1);
            this.DeviceName = this.txtDevName.Text;
        }

        /// <summary>
        /// Assigns the backing field, not SkName1, so no PropertyChanged is raised for the edited
        /// name, then saves it with flag 1. The other seven name handlers do the same for their
        /// outlet.
        /// </summary>
        private void txtName1_TextChanged(object sender, RoutedEventArgs e)
        {
            FlagName = 1;
            skName1 = this.txtName1.Text;
            SQLiteHelper sqlHelper = new SQLiteHelper();
            sqlHelper.UpDateSockName(this.DeviceID, skName1, 1,1);
        }

        private void txtName2_TextChanged(object sender, RoutedEventArgs e)
        {
            FlagName = 1;
            skName2 = this.txtName2.Text;
            SQLiteHelper sqlHelper = new SQLiteHelper();
            sqlHelper.UpDateSockName(this.DeviceID, skName2, 2, 1);
        }

        private void txtName3_TextChanged(object sender, RoutedEventArgs e)
        {
            FlagName = 1;
            skName3 = this.txtName3.Text;
            SQLiteHelper sqlHelper = new SQLiteHelper();
            sqlHelper.UpDateSockName(this.DeviceID, skName3, 3, 1);
        }

        private void txtName4_TextChanged(object sender, RoutedEventArgs e)
        {
            FlagName = 1;
            skName4 = this.txtName4.Text;
            SQLiteHelper sqlHelper = new SQLiteHelper();
            sqlHelper.UpDateSockName(this.DeviceID, skName4, 4, 1);
        }

        private void txtName5_TextChanged(object sender, RoutedEventArgs e)
        {
            FlagName = 1;
            skName5 = this.txtName5.Text;
            SQLiteHelper sqlHelper = new SQLiteHelper();
            sqlHelper.UpDateSockName(this.DeviceID, skName5, 5, 1);
        }

        private void txtName6_TextChanged(object sender, RoutedEventArgs e)
        {
            FlagName = 1;
            skName6 = this.txtName6.Text;
            SQLiteHelper sqlHelper = new SQLiteHelper();
            sqlHelper.UpDateSockName(this.DeviceID, skName6, 6, 1);
        }

        private void txtName7_TextChanged(object sender, RoutedEventArgs e)
        {
            FlagName = 1;
            skName7 = this.txtName7.Text;
            SQLiteHelper sqlHelper = new SQLiteHelper();
            sqlHelper.UpDateSockName(this.DeviceID, skName7, 7, 1);
        }

        private void txtName8_TextChanged(object sender, RoutedEventArgs e)
        {
            FlagName = 1;
            skName8 = this.txtName8.Text;
            SQLiteHelper sqlHelper = new SQLiteHelper();
            sqlHelper.UpDateSockName(this.DeviceID, skName8, 8, 1);
        }
    }
}
