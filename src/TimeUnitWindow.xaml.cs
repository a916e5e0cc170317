/*
 * Lets the user pick sockets, a time, and either a daily or a weekday schedule for one timed
 * open/close action. When the dialog is confirmed, it writes those choices into TimerInfo. The
 * constructor wraps each socket in a UnitInfo and applies defaults. It then either creates a fresh
 * TimerOperateInfo or loads an existing one through InitModifyData. Every checkbox change on a
 * UnitInfo flows through ItemPropertyChanged into SelectedText, which btnSave_Click uses to test
 * whether any socket is selected. The caller reads TimerInfo only after ShowDialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Windows.Controls.Primitives;

namespace PDUManager
{
    /// <summary>
    /// TimeUnitWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TimeUnitWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store that the Unitlist getter creates on first use; always go through Unitlist
        /// so the item handlers are attached.
        /// </summary>
        private ObservableCollection<UnitInfo> unitlist;

        /// <summary>
        /// 选择插口
        /// </summary>
        public string SelectedText { 
            get
            {
                return _selectedText;
            }
            set
            {
                if (_selectedText != value)
                {
                    // Object.ToString of a UnitInfo yields this full type name, so that text is
                    // ignored and a UnitInfo turned into a string never replaces the joined socket
                    // names.
                    if (value != "PDUManager.UnitInfo")
                    {
                        _selectedText = value;                        
                        RaisePropertyChange("SelectedText");
                    }
                }
            }
        }

        private string _selectedText = string.Empty;
        public ObservableCollection<UnitInfo> Unitlist
        {
            get
            {
                // The CollectionChanged handler keeps ItemPropertyChanged subscribed to exactly
                // the items currently in the list, detaching removed ones and attaching added
                // ones, so any item added through this property feeds SelectedText.
                if (unitlist == null)
                {
                    unitlist = new ObservableCollection<UnitInfo>();                                      
                    unitlist.CollectionChanged += (sender, e) =>
                    {
                        if (e.OldItems != null)
                            foreach (UnitInfo p in e.OldItems)
                                p.PropertyChanged -= ItemPropertyChanged;

                        if (e.NewItems != null)
                            foreach (UnitInfo p in e.NewItems)
                                p.PropertyChanged += ItemPropertyChanged;
                    };                
                }
                return unitlist;
            }
        }

        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked")
            {
                if(sender is UnitInfo)
                {
                    // Rebuilds the text from scratch in list order on every IsChecked change, with
                    // a space after each name; with sockets A and C checked it becomes "A C ", and
                    // with none checked it is the empty string that blocks saving.
                    var checkedUnits = Unitlist.Where(j => j.IsChecked);                                      
                    StringBuilder builder = new StringBuilder();
                    foreach(var unit in checkedUnits)
                    {
                        builder.Append(unit.SockInfo.SockName + " ");
                    }
                    SelectedText = builder.ToString();
                }
            }
        }

            /// <summary>
            /// 小时集合
            /// </summary>
            public List<string> listHours;
        /// <summary>
        /// 分钟集合
        /// </summary>
        public List<string> listMinute;


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the bindings; does nothing while no handler is attached.
        /// </summary>
        public void RaisePropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// 小时集合通知类
        /// </summary>
        public List<string> ListHours { get { return listHours; } }
        /// <summary>
        /// 分钟集合通知类
        /// </summary>
        public List<string> ListMinute { get { return listMinute; } }

        private int hourIndex;
        /// <summary>
        /// 打开时间小时
        /// </summary>
        public int HourIndex
        {
            get { return hourIndex; }
            set
            {
                // Like the other setters below, this notifies only on a real change, so assigning
                // the same index again raises nothing.
                if (hourIndex != value)
                {
                    hourIndex = value;
                    RaisePropertyChange("HourIndex");
                }
            }
        }

        private int minuteIndex;
        /// <summary>
        /// 打开时间 分钟
        /// </summary>
        public int MinuteIndex
        {
            get { return minuteIndex; }
            set
            {
                if (minuteIndex != value)
                {
                    minuteIndex = value;
                    RaisePropertyChange("MinuteIndex");
                }
            }
        }

        private int opTypeIndex;
        /// <summary>
        /// 操作类型 打开 关闭
        /// </summary>
        public int OpTypeIndex
        {
            get { return opTypeIndex; }
            set
            {
                if (opTypeIndex != value)
                {
                    opTypeIndex = value;
                    RaisePropertyChange("OpTypeIndex");
                }
            }
        }

        private bool isEnable;
        /// <summary>
        /// 操作状态 启用 禁用
        /// </summary>
        public bool IsEnable
        {
            get { return isEnable; }
            set
            {
                if (isEnable != value)
                {
                    isEnable = value;
                    RaisePropertyChange("IsEnable");
                }
            }
        }

        private int modeIndex;
        /// <summary>
        /// 操作模式 每天 定时
        /// </summary>
        public int ModeIndex
        {
            get { return modeIndex; }
            set
            {
                if (modeIndex != value)
                {
                    modeIndex = value;
                    RaisePropertyChange("ModeIndex");
                }
            }
        }

        /// <summary>
        /// 承载数据
        /// </summary>
        public TimerOperateInfo TimerInfo;

        /// <summary>
        /// Order matters: Unitlist is filled before any IsChecked is set so the handlers are in
        /// place, and defaults are applied before InitModifyData so a stored record overrides them.
        /// </summary>
        public TimeUnitWindow(ObservableCollection<PDUSockInfo> listInfo, TimerOperateInfo Info = null)
        {
            InitializeComponent();
            // Makes the window's own properties the binding source for the XAML.
            DataContext = this;
            foreach (PDUSockInfo i in listInfo)
            {
                UnitInfo m = new UnitInfo(i);
                Unitlist.Add(m);
            }
            // HourIndex and MinuteIndex are positions in these lists, and btnSave_Click also
            // writes them directly as the hour and minute numbers.
            listHours = PublicFunc.GetHoursList();
            listMinute = PublicFunc.GetMinuteList();

            // Defaults for a new record: daily mode, 06:00, operation type 0, enabled.
            ModeIndex = 0;
            HourIndex = 6;
            MinuteIndex = 0;
            OpTypeIndex = 0;
            IsEnable = true;
            if (Info == null)
            {
                TimerInfo = new TimerOperateInfo();
                // A new record starts with the first socket checked, which through
                // ItemPropertyChanged also fills SelectedText; an empty socket list leaves nothing
                // checked.
                if (Unitlist.Count > 0)
                    Unitlist[0].IsChecked = true;
            }
            else
            {
                InitModifyData(Info);
            }
            // Row 3 of gridTimer is collapsed to zero height in daily mode (ModeIndex 0) and shown
            // 40 units high otherwise; cmbTimeMode_SelectionChanged applies the same rule.
            if(ModeIndex == 0)
            gridTimer.RowDefinitions[3].Height = new GridLength(0);
            else
            gridTimer.RowDefinitions[3].Height = new GridLength(40);
        }

        /// <summary>
        /// 修改数据初始化
        /// </summary>
        /// <param name="Info"></param>
        private void InitModifyData(TimerOperateInfo Info)
        {
            // TimerInfo is the caller's own object, not a copy, so the writes in btnSave_Click
            // change the caller's record directly.
            TimerInfo = Info;
            OpTypeIndex = Info.Octype;
            // The stored flag is inverted relative to this window: 0 means enabled, and any other
            // value means disabled.
            if (Info.IsEnable == 0)
                IsEnable = true;
            else
                IsEnable = false;
            
            // Mode holds either the daily marker or a comma-separated list of weekday labels; each
            // label checks the first CheckBox in panelWeeks whose Content text equals it exactly,
            // and labels with no matching box are ignored.
            if (TimerInfo.Mode == "每天")
            {
                ModeIndex = 0;
            }
            else
            {
                ModeIndex = 1;//定时
                List<string> ModeSplitList = new List<string>(TimerInfo.Mode.Split(','));
                foreach (string s in ModeSplitList)
                {
                    foreach (UIElement uie in panelWeeks.Children)
                    {
                        if (uie is CheckBox)
                        {
                            CheckBox checkbox = uie as CheckBox;
                            if (checkbox.Content.ToString() == s)
                            {
                                checkbox.IsChecked = true;
                                break;
                            }
                        }
                    }
                }
            }
            //init socks
            List<string> listsSocks = new List<string>(TimerInfo.Socks.Split(','));
            // Socks is a comma-separated list of socket numbers such as "1,3"; each entry goes
            // through int.Parse, which throws on text that is not an integer, and checks the first
            // unit with that SockNo.
            foreach (string s in listsSocks)
            {
                for (int i = 0; i < Unitlist.Count; i++)
                {
                    if (Unitlist[i].SockInfo.SockNo == int.Parse(s))
                    {
                        Unitlist[i].IsChecked = true;
                        break;
                    }
                }
            }
            // Time is expected as "HH:mm", so "07:30" gives HourIndex 7 and MinuteIndex 30; text
            // without exactly one colon leaves the 06:00 defaults in place.
            List<string> times = new List<string>(TimerInfo.Time.Split(':'));
            if (times.Count == 2)
            {
                HourIndex = int.Parse(times[0]);
                MinuteIndex = int.Parse(times[1]);
            }
        }

        /// <summary>
        /// 拖动窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridTimer_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Moves the window while the left button is held over gridTimer.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                this.DragMove();
        }

        /// <summary>
        /// 取消 按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog so that ShowDialog returns false and the caller writes nothing.
            this.DialogResult = false;
        }
        /// <summary>
        /// 确认
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //初始化timerinfo 数据
            //定时插口序列
            if (string.IsNullOrEmpty(SelectedText))
            {
                // SelectedText is empty exactly when no unit is checked, so this stops a save with
                // no socket chosen.
                MessageBox.Show("未选则插口");
                return;
            }

            // Collects the SockNo of each checked unit in list order; units 1 and 3 checked give
            // "1,3", the same format InitModifyData parses.
            List<string> ls = new List<string>();
            foreach (UnitInfo info in Unitlist)
            {
                if (info.IsChecked == true)
                {
                    ls.Add(info.SockInfo.SockNo.ToString());
                }
            }
            //校验通过后才写入，取消时调用方的记录不变
            string sSocks = string.Join(",", ls.ToArray());

            // Daily mode stores the fixed marker; weekday mode stores the Content of each checked
            // box in panel order, joined by commas.
            if (ModeIndex == 0)
                TimerInfo.Mode = "每天";
            else
            {
                List<string> lss = new List<string>();

                foreach (UIElement uie in panelWeeks.Children)
                {
                    if (uie is CheckBox)
                    {
                        CheckBox checkbox = uie as CheckBox;
                        if (checkbox.IsChecked == true)
                            lss.Add(checkbox.Content.ToString());
                    }
                }

                // With no weekday checked, the method returns before Mode, Socks, Time, Octype or
                // IsEnable is written.
                if (lss.Count <= 0)
                {
                    MessageBox.Show("未选则星期几");
                    return;
                }
                else
                {
                    TimerInfo.Mode = string.Join(",", lss.ToArray());
                }
            }
            TimerInfo.Socks = sSocks;
            //定时时间
            TimerInfo.Time = string.Format("{0:D2}:{1:D2}", HourIndex, MinuteIndex);
            TimerInfo.Octype = OpTypeIndex;
            // Converts back to the stored inverted flag: enabled (true) becomes 0, and disabled
            // becomes 1.
            TimerInfo.IsEnable = IsEnable == true ? 0 : 1;

            // Closes the dialog with a true result; the caller then reads TimerInfo.
            this.DialogResult = true;
        }

        private void cmbTimeMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reapplies the row 3 height rule whenever the mode selection changes.
            if(ModeIndex == 0)
                gridTimer.RowDefinitions[3].Height = new GridLength(0);
            else
                gridTimer.RowDefinitions[3].Height = new GridLength(40);
        }
    }
}
