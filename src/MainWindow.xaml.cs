/*
 * Runs the main dashboard for a set of networked power devices: it lists saved devices, accepts
 * their TCP logins, keeps live totals and raises door, smoke and water alarm windows. The
 * constructor loads devices from SQLiteHelper, lays them out in gridPDU and starts two one-second
 * DispatcherTimers and a listener thread. Each accepted socket gets its own thread that waits for
 * a "START login" message, then hands the device to the UI thread through Dispatcher.BeginInvoke.
 * From then on, PDUItems is read and changed only on the UI thread, by the timers, the layout code
 * and the button handlers.
 */
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;


namespace PDUManager
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window , INotifyPropertyChanged        //主窗口主要功能，设备管理，消息提示
    {
        /// <summary>
        /// Backing fields for the bound status values; the two string fields hold totals that
        /// TimerMain has already formatted.
        /// </summary>
        private string _title;
        private string _strTime;
        private int _nAlarmNum;
        private int _nOnlineNum;
        private int _nOfflineNum;
        private string _nEleNum;
        private string _nPowerNum;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called by every setter below; does nothing while no binding has subscribed to
        /// PropertyChanged.
        /// </summary>
        public void RaisePropertyChange(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this , new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Property
        /// <summary>
        /// Each setter raises PropertyChanged only when the value actually differs, so the
        /// once-per-second timer can reassign unchanged values without refreshing their bindings.
        /// </summary>
        public string StrTitle
        {
            get
            {
                return this._title;
            }
            set
            {
                if ( this._title != value )
                {
                    this._title = value;
                    this.RaisePropertyChange("StrTitle");
                }
            }
        }
        public string StrTime
        {
            get
            {
                return this._strTime;
            }
            set
            {
                if ( this._strTime != value )
                {
                    this._strTime = value;
                    this.RaisePropertyChange("StrTime");
                }
            }
        }

        public int NAlarmNum
        {
            get
            {
                return this._nAlarmNum;
            }
            set
            {
                if ( this._nAlarmNum != value )
                {
                    this._nAlarmNum = value;
                    this.RaisePropertyChange("NAlarmNum");
                }
            }
        }
        public int NOnlineNum
        {
            get
            {
                return this._nOnlineNum;
            }
            set
            {
                if ( this._nOnlineNum != value )
                {
                    this._nOnlineNum = value;
                    this.RaisePropertyChange("NOnlineNum");
                }
            }
        }
        public int NOfflineNum
        {
            get
            {
                return this._nOfflineNum;
            }
            set
            {
                if ( this._nOfflineNum != value )
                {
                    this._nOfflineNum = value;
                    this.RaisePropertyChange("NOfflineNum");
                }
            }
        }

        public string NEleNum
        {
            get
            {
                return this._nEleNum;
            }
            set
            {
                if ( this._nEleNum != value )
                {
                    this._nEleNum = value;
                    this.RaisePropertyChange("NEleNum");
                }
            }
        }

        public string NPowerNum
        {
            get
            {
                return this._nPowerNum;
            }
            set
            {
                if ( this._nPowerNum != value )
                {
                    this._nPowerNum = value;
                    this.RaisePropertyChange("NPowerNum");
                }
            }
        }
        /// <summary>
        /// The PDUView items in this collection are also the visual children that UpDateUI places
        /// in gridPDU; replacing the whole collection, as sorting does, raises PropertyChanged for
        /// PDUItems.
        /// </summary>
        private ObservableCollection<PDUView> _PDUItems;
        public ObservableCollection<PDUView> PDUItems
        {
            get
            {
                return this._PDUItems;
            }
            set
            {
                if ( this._PDUItems != value )
                {
                    this._PDUItems = value;
                    this.RaisePropertyChange("PDUItems");
                }
            }
        }
        #endregion

        /// <summary>
        /// Draws 10-pixel dark-grey lines over a grid: one border per row plus one extra, each with
        /// a top edge, and the extra one with a bottom edge, then the same for columns with left
        /// and right edges. With 2 rows, borders go to rows 0 and 1 with a top line, and a third
        /// goes to row 2 with a bottom line; WPF places a row index past the last definition in the
        /// last row, so that line closes the bottom of row 1.
        /// </summary>
        public static void InsertFrameForGrid(Grid grid)
        {
            int row = grid.RowDefinitions.Count;
            int column = grid.ColumnDefinitions.Count;
            for ( int i = 0 ; i < row + 1 ; i++ )
            {
                var border = new Border
                {
                    BorderBrush = new SolidColorBrush(Color.FromRgb(61 , 61 , 61)),
                    BorderThickness = ( i == row ) ? new Thickness(0 , 0 , 0 , 10) : new Thickness(0 , 10 , 0 , 0)
                };
                Grid.SetRow(border , i);
                Grid.SetColumnSpan(border , column);
                grid.Children.Add(border);
            }
            for ( int i = 0 ; i < column + 1 ; i++ )
            {
                var border = new Border
                {
                    BorderBrush = new SolidColorBrush(Color.FromRgb(61 , 61 , 61)),
                    BorderThickness = ( i == column ) ? new Thickness(0 , 0 , 10 , 0) : new Thickness(10 , 0 , 0 , 0)
                };
                Grid.SetColumn(border , i);
                Grid.SetRowSpan(border , row);
                grid.Children.Add(border);
            }
        }

        #region Member
        /// <summary>
        /// True while the window is in its restored state; Grid_MouseDown flips it on each
        /// double-click, and Window_SizeChanged uses it to choose between the saved rectangle and
        /// the full work area.
        /// </summary>
        public bool bnormal = true;

        /// <summary>
        /// Window position and size captured in Window_Loaded and reused when Window_SizeChanged
        /// has to pull an oversized window back.
        /// </summary>
        public Rect rcnormal;
        /// <summary>
        /// Size of the receive buffer each login thread allocates: 1 MiB per connection while it
        /// waits to log in.
        /// </summary>
        public const int nMaxRecvLen = (1024*1024);
        /// <summary>
        /// Scale factors for layout: columns get the full share of the grid width times nScaleW,
        /// grid columns are narrowed to nScalePdu of that share, and device views to nSideRatio of
        /// it on load and double-click.
        /// </summary>
        public const double nScaleW = 1;
        public const double nScalePdu = 0.98;
        public const double nSideRatio = 0.94;
        /// <summary>
        /// Number of device columns; gridPDU must define at least this many ColumnDefinitions,
        /// because the layout methods index them directly.
        /// </summary>
        public const int nMaxCol = 3;
        private ObservableCollection<CustomOper> listCustomOper;
        //服务器socket
        public static Socket SocketServer;
        //监听线程
        public Thread ThreadWatch = null;
        //启动标志位
        public bool bRunning = true;
        //服务器主定时器
        public DispatcherTimer timer;
        //告警定时器
        public DispatcherTimer tmWarning;
        /// <summary>
        /// Named semaphore used only to detect a second running copy; the name is the executing
        /// assembly's name.
        /// </summary>
        private static Semaphore singleInstance;
        private static bool createdNew = false;
        #endregion

        public MainWindow()
        {
            // createdNew is false when a semaphore with this name already exists, so a second
            // instance shows the message and exits with code -2 before any UI or socket is
            // created.
            singleInstance = new Semaphore(0 , 1 , Assembly.GetExecutingAssembly().GetName().Name , out createdNew);
            if ( !createdNew )
            {
                MessageBox.Show("请不要重复运行");
                Environment.Exit(-2);
            }
            InitializeComponent();

            // The window title comes from the MAIN_TITLE app setting; a missing key yields null.
            StrTitle = ConfigurationManager.AppSettings["MAIN_TITLE"];
            // The window is its own binding source, so the XAML binds directly to StrTitle,
            // StrTime, the counters and PDUItems.
            this.DataContext = this;
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            this.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;

            // The frame borders are added before the devices; btnSort has to add them again after
            // clearing the grid's children.
            InsertFrameForGrid(gridPDU);
            SQLiteHelper _help = new SQLiteHelper();
            // Saved devices are laid out at startup; a later login is matched to them by DeviceID
            // instead of adding a duplicate.
            PDUItems = _help.GetAllDeviceInfo();
            // This call runs before the first layout pass, so gridPDU.ActualWidth is still 0 and
            // UpDateUI falls back to the work-area width.
            UpDateUI();
            StrTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            //定时刷新页面信息
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(1000);
            // DispatcherTimer ticks run on the UI thread, so TimerMain and TimerWarning can
            // enumerate PDUItems without cross-thread access.
            timer.Tick += new EventHandler(TimerMain);
            timer.Start();
            //门禁开门|进水|烟雾告警
            tmWarning = new DispatcherTimer();
            tmWarning.Interval = TimeSpan.FromMilliseconds(1000);
            // The alarm timer polls the per-device alarm flags every second, separately from the
            // main status timer.
            tmWarning.Tick += new EventHandler(TimerWarning);
            tmWarning.Start();
            // Counters and totals start at zero or empty until the first TimerMain tick fills
            // them.
            NAlarmNum = 0;

            NOnlineNum = 0;
            NOfflineNum = 0;
            NEleNum = string.Empty;
            NPowerNum = string.Empty;

            //启动TCP服务
            StartServer();

            // Buttons are listed from btnCustom5 down to btnCustom1, so the first custom operation
            // returned by the database appears on btnCustom5.
            listButtons = new ObservableCollection<Button>();
            listButtons.Add(this.btnCustom5);
            listButtons.Add(this.btnCustom4);
            listButtons.Add(this.btnCustom3);
            listButtons.Add(this.btnCustom2);
            listButtons.Add(this.btnCustom1);
            UpDateCustomUI();
        }

        #region 监听socket连接
        //开启监听服务
        public void StartServer()
        {
            // Binds to LOCAL_IP and LOCAL_PORT from the app settings; IPAddress.Parse and
            // int.Parse throw on missing or malformed values, and that exception reaches the
            // constructor.
            SocketServer = new Socket(AddressFamily.InterNetwork , SocketType.Stream , ProtocolType.Tcp);
            PublicFunc.GetRealIP();
            string strAddr = ConfigurationManager.AppSettings["LOCAL_IP"];
            string strPort = ConfigurationManager.AppSettings["LOCAL_PORT"];
            IPAddress Ipadr = IPAddress.Parse(strAddr);
            int nPort = int.Parse(strPort);
            IPEndPoint ep = new IPEndPoint(Ipadr , nPort);
            SocketServer.Bind(ep);
            // Up to 20 pending connections are queued while the watch thread is between Accept
            // calls.
            SocketServer.Listen(20);

            ThreadWatch = new Thread(ThreadWatchConnect);
            // A background thread does not keep the process alive after the window closes, even
            // while it is blocked in Accept.
            ThreadWatch.IsBackground = true;
            ThreadWatch.Start();
            LogHelper.loginfo.Info("开启监听。。。");
        }

        /// <summary>
        /// 等待设备连接
        /// </summary>
        /// <param name="clientDevSock">套接字</param>
        /// <param name="sIpAddr">连接设备IP地址</param>
        public void RecogClient(Socket clientDevSock , string sIpAddr)
        {
            // Waits on one connection until it sends a login message, then registers it on the UI
            // thread and returns; any receive error or a closed connection ends the thread and
            // closes the socket. The socket's later reads are not handled here once it is given to
            // a PDUView.
            Byte[] buffer = new Byte[nMaxRecvLen];
            while ( true )
            {
                if ( clientDevSock == null )
                {
                    Thread.Sleep(50);
                    continue;
                }

                // The buffer is cleared before each read, although only the first len bytes are
                // decoded.
                Array.Clear(buffer , 0 , nMaxRecvLen);

                string strRecv = string.Empty;
                try
                {
                    // Receive blocks this connection's thread only; a return of 0 means the peer
                    // closed the connection, so the socket is closed and the thread ends.
                    int len = clientDevSock.Receive(buffer);
                    if ( len == 0 )
                    {
                        Thread.Sleep(50);
                        clientDevSock.Close();
                        break;
                    }
                    // The incoming bytes are decoded with the system default code page, while
                    // replies below are encoded as UTF-8.
                    strRecv = Encoding.Default.GetString(buffer , 0 , len);
                    // If the chunk contains "password=", the whole payload is logged as "***"
                    // rather than only the password value.
                    string strLog = string.Format("接收到设备[{0}]信息:{1}" , clientDevSock.RemoteEndPoint , strRecv.IndexOf("password=") >= 0 ? "***" : strRecv);
                    LogHelper.loginfo.Info(strLog);
                    // The login message must be contained in a single Receive result; any other
                    // chunk is logged and the loop waits for the next one.
                    if ( strRecv.IndexOf("START login ") >= 0 )         //登陆信息
                    {
                        DeviceInfo devInfo = new DeviceInfo();
                        devInfo.DeviceIP = sIpAddr;
                        // Fields are space-separated key='value' tokens; for example
                        // "device='PDU1'" becomes DeviceName "PDU1" once the key and all single
                        // quotes are stripped. Values containing spaces would be split across
                        // tokens.
                        string[] strInfo = strRecv.Split(' ');
                        List<string> list = new List<string>(strInfo);
                        foreach ( string str in list )
                        {
                            if ( str.IndexOf("device=") >= 0 )//PDU 设备名称
                            {
                                devInfo.DeviceName = str.Replace("device=" , "").Replace("'" , "");
                            }
                            if ( str.IndexOf("id=") >= 0 )//设备ID
                            {
                                devInfo.DeviceID = str.Replace("id=" , "").Replace("'" , "");
                            }
                            if ( str.IndexOf("type=") >= 0 )//设备型号
                            {
                                devInfo.DeviceType = str.Replace("type=" , "").Replace("'" , "");
                            }
                            if ( str.IndexOf("user=") >= 0 )
                            {
                                devInfo.DeviceUser = str.Replace("user=" , "").Replace("'" , "");
                            }
                            if ( str.IndexOf("password=") >= 0 )
                            {
                                devInfo.DevicePassWd = str.Replace("password=" , "").Replace("'" , "");
                            }
                        }

                        // The reply goes out on this thread before the UI work is queued, so the
                        // device receives it even if the dispatcher is busy.
                        clientDevSock.Send(Encoding.UTF8.GetBytes("Login Successful"));
                        // PDUItems and the PDUView controls belong to the UI thread, so matching,
                        // creating and laying out the device is queued to the Dispatcher; this
                        // thread does not wait for it to finish.
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal , new ThreadStart(
                            () =>
                            {
                                bool bUpdate = false;
                                // A known DeviceID takes over the new socket and is marked online,
                                // and its stored record is overwritten with the freshly parsed
                                // login fields, including the sender's address.
                                foreach ( PDUView p in PDUItems )
                                {
                                    if ( p.DeviceID == devInfo.DeviceID )
                                    {
                                        p.clientDevSock = clientDevSock;
                                        bUpdate = true;
                                        p.SetOnline(true);
                                        SQLiteHelper _sh = new SQLiteHelper();
                                        _sh.UpDateDeviceInfo(devInfo);
                                        break;
                                    }
                                }

                                // Unknown IDs get a new PDUView bound to this socket, are added to
                                // the database, and refresh the custom buttons so that
                                // UpDateCustomUI also resets the new view's CustomID.
                                if ( !bUpdate )
                                {
                                    PDUView pdu = new PDUView(clientDevSock);
                                    pdu.DeviceIP = sIpAddr;
                                    pdu.DeviceName = devInfo.DeviceName;
                                    pdu.DeviceID = devInfo.DeviceID;
                                    pdu.DeviceType = devInfo.DeviceType;
                                    pdu.DeviceUser = devInfo.DeviceUser;
                                    pdu.DevicePassWd = devInfo.DevicePassWd;
                                    pdu.SetOnline(true);
                                    PDUItems.Add(pdu);
                                    SQLiteHelper _sh = new SQLiteHelper();
                                    _sh.AddDeviceInfo(devInfo);
                                    //新设备也参与自定义操作
                                    UpDateCustomUI();
                                }
                                //登录后请求设备时间
                                try
                                {
                                    // After login the device is asked for its time; a send failure
                                    // is only logged, so registration still completes.
                                    clientDevSock.Send(Encoding.UTF8.GetBytes("START TIME_getup check='136' END"));
                                }
                                catch ( Exception ex )
                                {
                                    LogHelper.WriteLog("TIME_getup" , ex);
                                }
                                // Places any newly added view in the grid; views that are already
                                // children keep their cell.
                                UpDateUI();
                            }
                        ));
                        // After the login is queued, this thread stops reading; the socket stays
                        // open and belongs to the PDUView from then on.
                        break;
                    }
                }
                catch ( Exception ex )
                {
                    // Any exception during receive or parsing closes only this connection; other
                    // devices and the listener keep running.
                    LogHelper.logerror.Error("RecogClient" , ex);
                    clientDevSock.Close();
                    break;
                }
            }
        }

        /// <summary>
        /// 监听线程
        /// </summary>
        public void ThreadWatchConnect()
        {
            // Holds the accepted socket only until it is handed to its login thread, so the
            // cleanup after the loop never closes a socket that a login thread owns.
            Socket sock = null;
            try
            {
                while ( bRunning )
                {
                    // Accept blocks until a device connects, so clearing bRunning takes effect
                    // only after the next connection arrives or Accept throws.
                    sock = SocketServer.Accept();
                    IPAddress ipAddr = ( ( IPEndPoint ) ( sock.RemoteEndPoint ) ).Address;
                    int nPort = ( ( IPEndPoint ) ( sock.RemoteEndPoint ) ).Port;
                    // The "IP:" prefix stays in the string that becomes DeviceIP for both new and
                    // updated devices.
                    string strIpAddr = string.Format("IP:{0}" , ipAddr.ToString());
                    string strLog = string.Format("接收到设备连接:[{0}]:[{1}]" , strIpAddr , nPort);
                    LogHelper.loginfo.Info(strLog);
                    //每个连接在自己的线程里等待登录，不登录的连接不挡住其他设备
                    Socket client = sock;
                    // A separate copy of the socket is captured so that the lambda keeps this
                    // connection even after sock is reassigned on the next loop iteration.
                    Thread thRecog = new Thread(() => RecogClient(client , strIpAddr));
                    thRecog.IsBackground = true;
                    thRecog.Start();
                    //已交给登录线程，出错时不在此关闭
                    sock = null;
                }
            }
            catch ( Exception ex )
            {
                LogHelper.WriteLog("WatchConnect" , ex);
            }
            // Reached only when Accept or the logging throws and ends the loop; then the socket
            // not yet handed off, if any, is closed.
            if ( sock != null )
            {
                sock.Close();   //关闭通信Socket
                sock.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Recomputes the clock, the online/offline counts and the summed electricity and power of
        /// online devices every second. Counts are reset first, so if a value fails to parse, the
        /// loop stops there and the counts reflect only the devices already visited, while both
        /// totals stay empty.
        /// </summary>
        private void TimerMain(object sender , EventArgs e)
        {
            StrTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            NEleNum = string.Empty;
            NPowerNum = string.Empty;
            double dEle = 0;
            int nPower = 0;
            NOnlineNum = 0;
            NOfflineNum = 0;
            try
            {
                foreach ( PDUView p in PDUItems )
                {
                    if ( p.bOnLine )
                    {
                        // Electricity is summed as a double and Power as an int, so each online
                        // device's strings must parse in those forms or the exception ends this
                        // tick.
                        dEle += double.Parse(p.Electricity);
                        nPower += int.Parse(p.Power);
                        NOnlineNum += 1;
                    }
                    else
                        NOfflineNum += 1;
                }
                NEleNum = string.Format("{0:F2}" , dEle);
                // Power is summed in its own unit and shown divided by 1000 with three decimals;
                // for example devices reporting 1500 and 250 give 1750, shown as "1.750".
                NPowerNum = string.Format("{0:F3}" , nPower / 1000.0);
            }
            catch ( Exception ex )
            {
                LogHelper.WriteLog("TimerMain" , ex);
            }
        }

        #region 全部开关操作

        /// <summary>
        /// Sends OpenOrCloseAll(false) to every online device whose UI is not locked, and runs that
        /// pass over the list twice, so each eligible device receives the call two times.
        /// </summary>
        private void AllOpen_Click(object sender , RoutedEventArgs e)
        {
            try
            {
                foreach ( var p in PDUItems )
                {
                    if ( p.bLockUI != true && p.bOnLine == true )
                    {
                        p.OpenOrCloseAll(false);
                    }
                }
                foreach ( PDUView p in PDUItems )
                {
                    if ( p.bLockUI != true && p.bOnLine == true )
                    {
                        p.OpenOrCloseAll(false);
                    }
                }
            }
            catch ( Exception ex )
            {
                LogHelper.WriteLog("AllOpen_Click" , ex);
            }
        }

        /// <summary>
        /// Same two-pass broadcast as AllOpen_Click but with OpenOrCloseAll(true), again skipping
        /// offline devices and devices whose UI is locked.
        /// </summary>
        private void AllOff_Click(object sender , RoutedEventArgs e)
        {
            try
            {
                foreach ( var p in PDUItems )
                {
                    if ( p.bLockUI != true && p.bOnLine == true )
                    {
                        p.OpenOrCloseAll(true);
                    }
                }
                foreach ( var p in PDUItems )
                {
                    if ( p.bLockUI != true && p.bOnLine == true )
                    {
                        p.OpenOrCloseAll(true);
                    }
                }
            }
            catch ( Exception ex )
            {
                LogHelper.WriteLog("AllOff_Click" , ex);
            }
        }
        #endregion

        #region 右下角按钮事件

        private void exit_Click(object sender , RoutedEventArgs e)
        {
            // Clearing bRunning lets the watch loop stop after its next Accept returns; the
            // process ends when the window closes, because the listener and login threads are
            // background threads.
            bRunning = false;
            Close();
        }

        /// <summary>
        /// The editor dialog is modal, so the buttons are rebuilt from the database only after it
        /// closes, picking up added, renamed or removed operations.
        /// </summary>
        private void btnCustom_Click(object sender , RoutedEventArgs e)
        {
            CustomWindow _cw = new CustomWindow();
            _cw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _cw.ShowDialog();
            UpDateCustomUI();
        }

        /// <summary>
        /// Holds the custom-operation buttons in display order; UpDateCustomUI matches index i here
        /// to the i-th stored operation.
        /// </summary>
        public ObservableCollection<Button> listButtons;

        /// <summary>
        /// Looks up the custom operation whose name equals this button's caption, converts it into
        /// a socket mask with GetSockCmd, and sends it with its Cmd to every online, unlocked
        /// device whose CustomID is at least 0.
        /// </summary>
        private void btnCustom1_Click(object sender , RoutedEventArgs e)
        {
            try
            {
                SQLiteHelper _help = new SQLiteHelper();
                CustomOper _def = _help.GetCustomOper(btnCustom1.Content.ToString());
                if ( _def != null )
                {
                    // The value from GetSockCmd is computed once and reused for every device in
                    // the loop.
                    int m = _def.GetSockCmd();
                    foreach ( PDUView pdu in PDUItems )
                    {
                        // CustomID is set to 0 for every device by UpDateCustomUI whenever at
                        // least one operation exists, so this filter normally admits all online,
                        // unlocked devices.
                        if ( pdu.bLockUI == false && pdu.CustomID >= 0 && pdu.bOnLine == true )
                        {
                            pdu.OnOffMulti(m , _def.Cmd);
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                LogHelper.WriteLog("btnCustom1" , ex);
            }
        }
        /// <summary>
        /// Same lookup and broadcast as btnCustom1_Click, keyed by btnCustom2's caption.
        /// </summary>
        private void btnCustom2_Click(object sender , RoutedEventArgs e)
        {
            try
            {
                SQLiteHelper _help = new SQLiteHelper();
                CustomOper _def = _help.GetCustomOper(btnCustom2.Content.ToString());
                if ( _def != null )
                {
                    int m = _def.GetSockCmd();
                    foreach ( PDUView pdu in PDUItems )
                    {
                        if ( pdu.bLockUI == false && pdu.CustomID >= 0 && pdu.bOnLine == true )
                        {
                            pdu.OnOffMulti(m , _def.Cmd);
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                LogHelper.WriteLog("btnCustom2" , ex);
            }
        }
        /// <summary>
        /// Same lookup and broadcast as btnCustom1_Click, keyed by btnCustom3's caption.
        /// </summary>
        private void btnCustom3_Click(object sender , RoutedEventArgs e)
        {
            try
            {
                SQLiteHelper _help = new SQLiteHelper();
                CustomOper _def = _help.GetCustomOper(btnCustom3.Content.ToString());
                if ( _def != null )
                {
                    int m = _def.GetSockCmd();
                    foreach ( PDUView pdu in PDUItems )
                    {
                        if ( pdu.bLockUI == false && pdu.CustomID >= 0 && pdu.bOnLine == true )
                        {
                            pdu.OnOffMulti(m , _def.Cmd);
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                LogHelper.WriteLog("btnCustom3" , ex);
            }
        }
        /// <summary>
        /// Same lookup and broadcast as btnCustom1_Click, keyed by btnCustom4's caption.
        /// </summary>
        private void btnCustom4_Click(object sender , RoutedEventArgs e)
        {
            try
            {
                SQLiteHelper _help = new SQLiteHelper();
                CustomOper _def = _help.GetCustomOper(btnCustom4.Content.ToString());
                if ( _def != null )
                {
                    int m = _def.GetSockCmd();
                    foreach ( PDUView pdu in PDUItems )
                    {
                        if ( pdu.bLockUI == false && pdu.CustomID >= 0 && pdu.bOnLine == true )
                        {
                            pdu.OnOffMulti(m , _def.Cmd);
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                LogHelper.WriteLog("btnCustom4" , ex);
            }
        }
        /// <summary>
        /// Same lookup and broadcast as btnCustom1_Click, keyed by btnCustom5's caption; btnCustom5
        /// shows the first stored operation.
        /// </summary>
        private void btnCustom5_Click(object sender , RoutedEventArgs e)
        {
            try
            {
                SQLiteHelper _help = new SQLiteHelper();
                CustomOper _def = _help.GetCustomOper(btnCustom5.Content.ToString());
                if ( _def != null )
                {
                    int m = _def.GetSockCmd();
                    foreach ( PDUView pdu in PDUItems )
                    {
                        if ( pdu.bLockUI == false && pdu.CustomID >= 0 && pdu.bOnLine == true )
                        {
                            pdu.OnOffMulti(m , _def.Cmd);
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                LogHelper.WriteLog("btnCustom5" , ex);
            }
        }
        /// <summary>
        /// Closes every tracked alarm window but leaves them in listWarn; the next TimerWarning
        /// tick removes the windows that are no longer visible and updates NAlarmNum.
        /// </summary>
        private void ClearAlarm_Click(object sender , RoutedEventArgs e)
        {
            try
            {
                foreach ( WndWarning warn in listWarn )
                {
                    warn.Close();
                }
            }
            catch ( Exception ex )
            {
                LogHelper.WriteLog("ClearAlarm_Click" , ex);
            }
        }

        #endregion

        #region 门禁开门|烟雾警报|进水警告
        /// <summary>
        /// Tracks the alarm windows this class opened; only TimerWarning adds to and prunes it.
        /// </summary>
        public ObservableCollection<WndWarning> listWarn = new ObservableCollection<WndWarning>();       //list里保存着已开启的窗口

        /// <summary>
        /// Each second, turns raised alarm flags on online devices into popup windows and then
        /// counts the windows still open. A flag equal to 1 is reset to 0 as it is consumed, so one
        /// raised flag produces exactly one window.
        /// </summary>
        private void TimerWarning(object sender , EventArgs e)
        {
            string time = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss");
            string strAlarm = string.Empty;
            try
            {
                foreach ( PDUView pdu in PDUItems )
                {
                    if ( pdu.bOnLine )
                    {
                        // Either door flag opens one door window, and both door flags are cleared
                        // together, so two doors opening within the same tick give a single alarm.
                        if ( pdu.nIndexDoor == 1 || pdu.nIndexDoor1 == 1 )
                        {
                            pdu.nIndexDoor = 0;
                            pdu.nIndexDoor1 = 0;
                            strAlarm = string.Format("{0} 门禁打开 {1}" , pdu.DeviceName , time);
                            WndWarning wnd = new WndWarning();
                            listWarn.Add(wnd);
                            wnd.WarInfo = strAlarm;
                            // nWavIndex selects the alarm type for the window: 0 for door, 1 for
                            // smoke and 2 for water.
                            wnd.nWavIndex = 0;
                            wnd.Show();
                        }
                        // Smoke and water flags are checked independently of the door, so one
                        // device can open up to three windows in the same tick.
                        if ( pdu.nIndexSmoke == 1 )
                        {
                            pdu.nIndexSmoke = 0;
                            strAlarm = string.Format("{0} 烟雾警报 {1}" , pdu.DeviceName , time);
                            WndWarning wndSmoke = new WndWarning();
                            wndSmoke.WarInfo = strAlarm;
                            wndSmoke.nWavIndex = 1;
                            wndSmoke.Show();
                            listWarn.Add(wndSmoke);
                        }
                        if ( pdu.nIndexWater == 1 )
                        {
                            pdu.nIndexWater = 0;
                            strAlarm = string.Format("{0} 进水警告 {1}" , pdu.DeviceName , time);
                            WndWarning wnd = new WndWarning();
                            wnd.WarInfo = strAlarm;
                            wnd.nWavIndex = 2;
                            wnd.Show();
                            listWarn.Add(wnd);
                        }
                    }
                }
                //告警数为仍打开的告警窗口数
                foreach ( WndWarning warn in listWarn.Where(w => !w.IsVisible).ToList() )
                {
                    // Windows the user closed are no longer visible and are dropped here, which
                    // keeps the list and the counter in step with what is on screen.
                    listWarn.Remove(warn);
                }
                // NAlarmNum is the number of alarm windows still open, not the number of events
                // raised.
                NAlarmNum = listWarn.Count;
            }
            catch ( Exception ex )
            {
                LogHelper.WriteLog("TimerWarning" , ex);
            }
        }
        #endregion
        /// <summary>
        /// Bound list of stored custom operations; UpDateCustomUI reassigns it from the database
        /// each time.
        /// </summary>
        public ObservableCollection<CustomOper> ListCustomOper
        {
            get
            {
                return this.listCustomOper;
            }
            set
            {
                if ( value != this.listCustomOper )
                {
                    this.listCustomOper = value;
                    this.RaisePropertyChange("ListCustomOper");
                }
            }
        }
        /// <summary>
        /// Hides all custom buttons, reloads the operations from the database, and shows one button
        /// per operation with its name as the caption. The database must return at most
        /// listButtons.Count (five) operations, since operation i is written to button i.
        /// </summary>
        public void UpDateCustomUI()
        {

            for ( int i = 0 ; i < listButtons.Count ; i++ )
            {
                // Hidden rather than Collapsed, so buttons without an operation keep their space
                // in the layout.
                listButtons[i].Visibility = Visibility.Hidden;
            }
            SQLiteHelper _help = new SQLiteHelper();
            ListCustomOper = _help.GetAllCustomOper();
            for ( int i = 0 ; i < ListCustomOper.Count ; i++ )
            {
                listButtons[i].Visibility = Visibility.Visible;
                listButtons[i].Content = listCustomOper[i].Name;
            }
            if ( ListCustomOper.Count > 0 )
            {
                // With at least one operation stored, every device's CustomID becomes 0; with
                // none, CustomID is left unchanged.
                for ( int i = 0 ; i < PDUItems.Count ; i++ )
                {
                    PDUItems[i].CustomID = 0;
                }
            }
        }

        #region UI延展
        /// <summary>
        /// Fills gridPDU left to right in nMaxCol columns, wrapping to a new row after each full
        /// row. Views that are already children keep their cell but still advance the column and
        /// row counters, so new views continue after them.
        /// </summary>
        public void UpDateUI()      //当前处理方式显示为3 col
        {
            int pdunum = PDUItems.Count;
            int col = 0, row = 0;
            //列
            double dwidth = gridPDU.ActualWidth;
            // Before the first layout pass ActualWidth is 0, so the work-area width is used to
            // size the columns.
            if ( gridPDU.ActualWidth == 0 )
            {
                dwidth = SystemParameters.WorkArea.Width;
            }
            // The column share is the width divided by nMaxCol times nScaleW; for example a width
            // of 1800 gives 600 per column.
            double dpducol = dwidth / nMaxCol * nScaleW;
            for ( int i = 0 ; i < nMaxCol ; i++ )
            {
                gridPDU.ColumnDefinitions[i].MaxWidth = dpducol;
                gridPDU.ColumnDefinitions[i].MinWidth = dpducol;
            }
            //添加PDU列表
            for ( int i = 0 ; i < pdunum ; i++ )
            {
                PDUItems[i].Width = dpducol;
                // Adding an element that already has a parent would throw, so existing children
                // are skipped here and only their width is updated.
                if ( gridPDU.Children.Contains(PDUItems[i]) )
                {
                    col++;
                    if ( col == nMaxCol )       //跳行
                    {
                        row++;
                        col = 0;
                    }
                    continue;
                }
                PDUItems[i].Margin = new Thickness(3 , 3 , 3 , 3);
                gridPDU.Children.Add(PDUItems[i]);
                // Row and column are attached to the view after it is added, using the counters
                // that place it after the previous view.
                PDUItems[i].SetValue(Grid.RowProperty , row);
                PDUItems[i].SetValue(Grid.ColumnProperty , col++);
                if ( col == nMaxCol )       //跳行
                {
                    row++;
                    col = 0;
                }
            }
        }
        /// <summary>
        /// If the window grows past the work area, it is forced back to Normal and then set to
        /// either the full work area or the rectangle saved on load, depending on bnormal. After
        /// that the grid columns and device widths are recalculated from the new grid width.
        /// </summary>
        private void Window_SizeChanged(object sender , SizeChangedEventArgs e)     //当产生变化时
        {
            if ( this.ActualHeight > SystemParameters.WorkArea.Height || this.ActualWidth > SystemParameters.WorkArea.Width )
            {
                WindowState = WindowState.Normal;
                if ( !bnormal )
                {
                    Left = 0;
                    Top = 0;
                    Rect rc = System.Windows.SystemParameters.WorkArea;
                    this.Width = rc.Width;
                    this.Height = rc.Height;
                }
                else
                {
                    Left = rcnormal.Left;
                    Top = rcnormal.Top;
                    this.Width = rcnormal.Width;
                    this.Height = rcnormal.Height;
                }
            }
            // Columns get nScalePdu of the share while devices get the full share; for example a
            // 1500-wide grid gives 500 per share, 490-wide columns and 500-wide devices.
            double dpducol = gridPDU.ActualWidth / nMaxCol * nScaleW;
            for ( int i = 0 ; i < nMaxCol ; i++ )
            {
                gridPDU.ColumnDefinitions[i].MaxWidth = dpducol * nScalePdu;
                gridPDU.ColumnDefinitions[i].MinWidth = dpducol * nScalePdu;
            }
            for ( int i = 0 ; i < PDUItems.Count ; i++ )
            {
                PDUItems[i].Width = dpducol;
            }
        }

        #endregion
        /// <summary>
        /// Saves the window's initial bounds for Window_SizeChanged, then sizes columns to
        /// nScalePdu and devices to nSideRatio of the share; for example a 1500-wide grid gives
        /// 490-wide columns and 470-wide devices.
        /// </summary>
        private void Window_Loaded(object sender , RoutedEventArgs e)
        {
            rcnormal = new Rect(Left , Top , this.Width , this.Height);
            double dpducol = gridPDU.ActualWidth / nMaxCol * nScaleW;
            for ( int i = 0 ; i < nMaxCol ; i++ )
            {
                gridPDU.ColumnDefinitions[i].MaxWidth = dpducol * nScalePdu;
                gridPDU.ColumnDefinitions[i].MinWidth = dpducol * nScalePdu;
            }
            for ( int i = 0 ; i < PDUItems.Count ; i++ )
            {
                PDUItems[i].Width = dpducol * nSideRatio;
            }
        }

        /// <summary>
        /// Dragging with the left button anywhere on the handled grid moves the window.
        /// </summary>
        private void Grid_MouseMove(object sender , System.Windows.Input.MouseEventArgs e)      //grid点中拖动
        {
            if ( e.LeftButton == System.Windows.Input.MouseButtonState.Pressed )
            {
                DragMove();
            }
        }
        /// <summary>
        /// A double-click toggles between maximized and normal and flips bnormal; every mouse-down,
        /// single or double, then recalculates the column and device widths from the grid's current
        /// width.
        /// </summary>
        private void Grid_MouseDown(object sender , System.Windows.Input.MouseButtonEventArgs e)      //自适应grid改变大小
        {
            if ( e.ClickCount == 2 )
            {
                WindowState = ( WindowState == WindowState.Maximized ) ? WindowState.Normal : WindowState.Maximized;
                bnormal = !bnormal;
            }
            double dpducol = gridPDU.ActualWidth / nMaxCol * nScaleW;
            for ( int i = 0 ; i < nMaxCol ; i++ )
            {
                gridPDU.ColumnDefinitions[i].MaxWidth = dpducol * nScalePdu;
                gridPDU.ColumnDefinitions[i].MinWidth = dpducol * nScalePdu;
            }
            for ( int i = 0 ; i < PDUItems.Count ; i++ )
            {
                PDUItems[i].Width = dpducol * nSideRatio;
            }
        }

        /// <summary>
        /// Opens the user management dialog modally; nothing here depends on its result.
        /// </summary>
        private void btnAddUser_Click(object sender , RoutedEventArgs e)
        {
            UserManager um = new UserManager();
            um.ShowDialog();
        }

        /// <summary>
        /// Opens the password dialog modally; nothing here depends on its result.
        /// </summary>
        private void btnModUser_Click(object sender , RoutedEventArgs e)
        {
            WindUpdatePasswd wup = new WindUpdatePasswd();
            wup.ShowDialog();
        }

        /// <summary>
        /// Rebuilds the grid with devices sorted by DeviceName in descending order, because the
        /// comparison puts b2 before b1.
        /// </summary>
        private void btnSort_Click(object sender , RoutedEventArgs e)
        {
            // Clearing the children also removes the frame borders, so they are added back before
            // the devices are placed again.
            gridPDU.Children.Clear();
            InsertFrameForGrid(gridPDU);
           
            List<PDUView> list = new List<PDUView>();
            foreach ( PDUView v in PDUItems )
            {
                list.Add(v);
            }
            // Sorting a copy keeps the old collection unchanged until it is replaced as a whole.
            list.Sort((b1 , b2) =>
            {
                return Comparer<string>.Default.Compare(b2.DeviceName , b1.DeviceName);
            });
            // Replacing the collection raises PropertyChanged for PDUItems, and because the grid
            // is now empty, UpDateUI places every device again in the new order.
            PDUItems = new ObservableCollection<PDUView>(list);
            UpDateUI();
        }
    }
}
