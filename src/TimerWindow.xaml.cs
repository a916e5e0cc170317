/*
 * Shows the list of timed socket actions for one PDU, loaded from SQLite by device id, and lets
 * the user add, edit and delete them. TimerOperateInfo is the row model: it keeps each field in
 * its stored form and keeps the display text in State and SAction in step with IsEnable and
 * Octype. Add and edit open TimeUnitWindow, and when it returns true they write its TimerInfo
 * through SQLiteHelper. Every change is followed by reloading the whole list and rebinding
 * GridList. UnitInfo wraps one socket with a checked flag for TimeUnitWindow.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls.Primitives;

namespace PDUManager
{
    /// <summary>
    /// Every setter raises a change only when the value differs, so bound views update only on real
    /// changes.
    /// </summary>
    public class TimerOperateInfo : INotifyPropertyChanged
    {
        private string sID;
        private string sNo;
        private string socks;
        private string timeMode;
        private string time;
        private int octype;
        private int isEnable;
        private bool? isChecked;
        private string state;//执行状态
        private string sAction;//打开关闭
        public List<System.DayOfWeek> ListDW;//0-6 代表由周日到周六
        public int nSockCmd;//合并/分开套接字

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Octype and IsEnable already default to 0, so their setters see no change and would not
        /// fill the text; SAction and State are therefore set explicitly to match. IsChecked starts
        /// as null and becomes false here.
        /// </summary>
        public TimerOperateInfo()
        {
            IsChecked = false;
            IsEnable = 0;
            Octype = 0;
            SAction = "打开";
            State = "启用";
        }

        public string SID
        {
            get { return sID; }
            set
            {
                if (value != sID)
                {
                    sID = value;
                    RaisePropertyChange("SID");
                }
            }
        }
        public string SNo
        {
            get
            {
                return sNo;
            }
            set
            {
                if (value != sNo)
                {
                    sNo = value;
                    RaisePropertyChange("SNo");
                }
            }
        }
        /// <summary>
        /// Comma-separated socket numbers, for example "1,3", as written by TimeUnitWindow.
        /// </summary>
        public string Socks
        {
            get
            {
                return socks;
            }
            set
            {
                if (value != socks)
                {
                    socks = value;
                    RaisePropertyChange("Socks");
                }
            }
        }
        /// <summary>
        /// Either the daily marker or the comma-separated weekday labels taken from
        /// TimeUnitWindow's checkboxes.
        /// </summary>
        public string Mode
        {
            get
            {
                return timeMode;
            }
            set
            {
                if (value != timeMode)
                {
                    timeMode = value;
                    RaisePropertyChange("Mode");
                }
            }
        }

        /// <summary>
        /// Hour and minute in the form "HH:mm".
        /// </summary>
        public string Time
        {
            get
            {
                return time;
            }
            set
            {
                if (value != time)
                {
                    time = value;
                    RaisePropertyChange("Time");
                }
            }
        }
        public int Octype
        {
            get
            {
                return octype;
            }
            set
            {
                if (value != octype)
                {
                    octype = value;
                    RaisePropertyChange("Octype");
                    // Keeps SAction in step: 0 gives the open text, and any other value gives the
                    // close text.
                    if (Octype == 0)
                        SAction = "打开";
                    else
                        SAction = "关闭";
                }
            }
        }
        public int IsEnable
        {
            get
            {
                return isEnable;
            }
            set
            {
                if (value != isEnable)
                {
                    isEnable = value;
                    RaisePropertyChange("IsEnable");
                    // 0 means enabled and any other value means disabled; State carries the
                    // matching text.
                    if (isEnable == 0)
                        State = "启用";
                    else
                        State = "禁用";
                }
            }
        }
        /// <summary>
        /// Nullable, so a CheckBox's IsChecked value can be copied in unchanged, including null.
        /// </summary>
        public bool? IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                if (value != isChecked)
                {
                    isChecked = value;
                    RaisePropertyChange("IsChecked");
                }
            }
        }

        public string State
        {
            get
            {
                return state;
            }
            set
            {
                if (value != state)
                {
                    state = value;
                    RaisePropertyChange("State");
                }
            }
        }

        public string SAction
        {
            get
            {
                return sAction;
            }
            set
            {
                if (value != sAction)
                {
                    sAction = value;
                    RaisePropertyChange("SAction");
                }
            }
        }

    }

    /// <summary>
    /// TimerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TimerWindow : Window, INotifyPropertyChanged
    {
        private TimerOperateInfo curItemInfo;
        /// <summary>
        /// 当前选中的timerInfo
        /// </summary>
        public TimerOperateInfo CurItemInfo
        {
            get
            {
                return curItemInfo;
            }
            set
            {
                if (value != curItemInfo)
                {
                    curItemInfo = value;
                    RaisePropertyChange("CurItemInfo");
                }
            }
        }
        /// <summary>
        /// PDU下所有定时操作列表
        /// </summary>
        private ObservableCollection<TimerOperateInfo> listTimerOper;
        /// <summary>
        /// PDU下所有定时操作列表
        /// </summary>
        public ObservableCollection<TimerOperateInfo> ListTimerOper
        {
            get
            {
                return listTimerOper;
            }
            set
            {
                if (value != listTimerOper)
                {
                    listTimerOper = value;
                    RaisePropertyChange("ListTimerOper");
                }
            }
        }
        /// <summary>
        /// 插口列表，由 PDUView 传入
        /// </summary>
        public ObservableCollection<PDUSockInfo> listSockInfo;

        /// <summary>
        /// 选定PDU的唯一标识符，对应数据库 TimerOper 表 deviceid 字段
        /// </summary>
        public string sPDUDeviceID = "";
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// The socket list is kept only to hand to TimeUnitWindow; the device id scopes every
        /// database read and write in this window.
        /// </summary>
        public TimerWindow(ObservableCollection<PDUSockInfo> listInfo, string DeviceId )
        {
            InitializeComponent();
            DataContext = this;
            listSockInfo = listInfo;
            sPDUDeviceID = DeviceId;
            SQLiteHelper m_SQLiteHelper = new SQLiteHelper();
            // GridList gets the collection directly, as well as through the ListTimerOper
            // property.
            ListTimerOper = m_SQLiteHelper.GetAllTimerInfo(sPDUDeviceID);
            GridList.ItemsSource = ListTimerOper;
        }

        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            // Closes with a true result; nothing is saved here because each action writes to the
            // database when it happens.
            this.DialogResult = true;
        }

        private void checkAllRows_Click(object sender, RoutedEventArgs e)
        {
            // Copies the header box's state, null included, to every row's IsChecked.
            CheckBox checkAll = (CheckBox)sender;
            for (int i = 0; i < ListTimerOper.Count; i++)
            {
                ListTimerOper[i].IsChecked = checkAll.IsChecked;
            }
        }

        private void checkRow_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = (CheckBox)sender;

            // Applies the clicked box's state to CurItemInfo; does nothing when no item is
            // current.
            if (CurItemInfo != null)
                CurItemInfo.IsChecked = checkbox.IsChecked;
        }
        /// <summary>
        /// 添加定时操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Without a record, TimeUnitWindow creates its own TimerOperateInfo; only a true
            // dialog result leads to the insert.
            TimeUnitWindow m_TimeUnitWindow = new TimeUnitWindow(this.listSockInfo);
            if (m_TimeUnitWindow.ShowDialog() == true)
            {
                SQLiteHelper m_SQLiteHelper = new SQLiteHelper();
                m_SQLiteHelper.AddTimerInfo(m_TimeUnitWindow.TimerInfo, sPDUDeviceID);
                // Reloads the full list from the database after the insert so the grid shows the
                // stored rows.
                ListTimerOper = m_SQLiteHelper.GetAllTimerInfo(sPDUDeviceID);
                GridList.ItemsSource = ListTimerOper;
            }
        }
        /// <summary>
        /// 修改定时操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (CurItemInfo == null)
                return;
            // The current item itself is passed in, so a confirmed edit has already changed this
            // object before UpDateTimerInfo stores it, while a cancelled edit leaves it untouched.
            TimeUnitWindow m_TimeUnitWindow = new TimeUnitWindow(this.listSockInfo,curItemInfo);
            if (m_TimeUnitWindow.ShowDialog() == true)
            {
                SQLiteHelper m_SQLiteHelper = new SQLiteHelper();
                m_SQLiteHelper.UpDateTimerInfo(m_TimeUnitWindow.TimerInfo, sPDUDeviceID);
                ListTimerOper = m_SQLiteHelper.GetAllTimerInfo(sPDUDeviceID);
                GridList.ItemsSource = ListTimerOper;
            }
        }
        /// <summary>
        /// 删除定时操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (CurItemInfo == null)
                return;

            SQLiteHelper m_SQLiteHelper = new SQLiteHelper();
            // Deletes only the current item.
            m_SQLiteHelper.DeleteTimerInfo(CurItemInfo, sPDUDeviceID);
            ListTimerOper = m_SQLiteHelper.GetAllTimerInfo(sPDUDeviceID);
            GridList.ItemsSource = ListTimerOper;
        }

        /// <summary>
        /// 删除全部操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            SQLiteHelper m_SQLiteHelper = new SQLiteHelper();
            // Deletes every row whose IsChecked is true and skips false and null. The loop only
            // reads ListTimerOper, which is replaced after the loop ends, so the deletions do not
            // disturb the enumeration.
            foreach(TimerOperateInfo info in ListTimerOper)
            {
                if(info.IsChecked.GetValueOrDefault())
                m_SQLiteHelper.DeleteTimerInfo(info, sPDUDeviceID);
            }
            ListTimerOper = m_SQLiteHelper.GetAllTimerInfo(sPDUDeviceID);
            GridList.ItemsSource = ListTimerOper;
        }

        private void gridhead_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Moves the window while the left button is held over the header.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                this.DragMove();
        }
    }

    /// <summary>
    /// 可选插口项
    /// </summary>
    public class UnitInfo : ObservableObject
    {
        private bool _isChecked;

        /// <summary>
        /// The wrapped socket is fixed at construction by the private setter.
        /// </summary>
        public PDUSockInfo SockInfo { get; private set; }

        /// <summary>
        /// TimeUnitWindow.ItemPropertyChanged listens for this notification to rebuild its
        /// selected-socket text; it is raised only on a real change.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    this.RaisePropertyChanged("IsChecked");
                }
            }
        }
        public UnitInfo(PDUSockInfo Info)
        {
            SockInfo = Info;
        }
    }
}
