/*
 * View-model classes for gateway rows and device or zone rows. Selected setters raise
 * PropertyChanged so that bound UI refreshes. Only properties with backing fields notify;
 * auto-properties such as Mac, IP, ChildNum and Zones change silently. Network tracks a gateway's
 * IP and binding flag. DeviceInfo describes a device or zone and carries its own nested Zones
 * list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace deviceNameCfg.Model
{
    public class Network:INotifyPropertyChanged
    {
        /// <summary>
        /// 网关mac
        /// </summary>
        public string Mac { get; set; }

        public string Name { get; set; }

        private string _IP;

        public string IP
        {
            get { return _IP; }
            set
            {
                // The equality check skips notification when the same IP is assigned again, so
                // bound views are not refreshed needlessly.
                if (_IP != value)
                {
                    _IP = value;
                    OnPropertyChanged("IP");
                }
            }
        }

        private bool _IsBinding;

        public bool IsBinding
        {
            get { return _IsBinding; }
            set
            {
                if (_IsBinding != value)
                {
                    _IsBinding = value;
                    OnPropertyChanged("IsBinding");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; invoking the event with no
        /// subscribers would throw NullReferenceException.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// 设备信息
    /// </summary>
    public class DeviceInfo : INotifyPropertyChanged
    {
        private string _DevName;

        /// <summary>
        /// Seeds Password with a default value; the two-argument constructor below does not call
        /// this one, so Password stays null there.
        /// </summary>
        public DeviceInfo()
        {
            Password = "123456";
            ColorValue = 0;
        }

        /// <summary>
        /// Sets DevName through its property, so the setter logic runs; no handler can be attached
        /// yet, so nothing is raised.
        /// </summary>
        public DeviceInfo(int devNo,string devName)
        {
            DevNo = devNo;
            DevName = devName;
        }

        /// <summary>
        /// 设备地址
        /// </summary>
        public int DevNo { get; set; }
        /// <summary>
        /// 防区编号
        /// </summary>
        public int ZoneNo { get; set; }
        /// <summary>
        /// 设备地址编号
        /// </summary>
        public string No
        {
            get
            {
                // A DevType of 0 shows the address alone; any other value appends the zone number.
                // For example, DevNo 12 and ZoneNo 3 give "12" or "12.3".
                return DevType == 0 ? DevNo.ToString() : DevNo.ToString() + "." + ZoneNo.ToString();
            }
        }
        /// <summary>
        /// 类型:0W网关,1集中器,2防区
        /// </summary>
        public int DevType { get; set; }
        /// <summary>
        /// 类型描述
        /// </summary>
        public string DevTypeStr
        {
            // Any nonzero DevType, including 1, gets the second label.
            get { return DevType == 0 ? "设备" : "防区"; }
        }
        /// <summary>
        /// 在线状态，1在线，0离线
        /// </summary>
        public int Online { get; set; }
        /// <summary>
        /// 设备Mac
        /// </summary>
        public string Mac { get; set; }
        /// <summary>
        /// 设备名字
        /// </summary>
        public string DevName
        {
            get { return _DevName; }
            set
            {
                if (_DevName != value)
                {
                    _DevName = value;
                    OnPropertyChanged("DevName");
                    // BorderColor has no setter and is computed from DevName, so its change must
                    // be announced here whenever the name changes.
                    OnPropertyChanged("BorderColor");
                }
            }
        }

        public string BorderColor
        {
            get
            {
                // A null or empty name yields "#f73131"; any other name, even whitespace, yields
                // "#D6D7DA".
                if (string.IsNullOrEmpty(DevName))
                {
                    return "#f73131";
                }
                else
                {
                    return "#D6D7DA";
                }
            }
        }
        /// <summary>
        /// 设备密码
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// 命令类型
        /// </summary>
        public string CmdType { get; set; }

        private int _colorValue;

        public int ColorValue
        {
            get { return _colorValue; }
            set
            {
                // Notifies only on a real change, for example 0→2 raises ColorValue, but 2→2
                // raises nothing.
                if (_colorValue != value)
                {
                    _colorValue = value;
                    OnPropertyChanged("ColorValue");
                }
            }
        }

        private string _ErrMsg;

        public string ErrMsg
        {
            get { return _ErrMsg; }
            set
            {
                // Same change-only pattern as the other notifying setters: reassigning an
                // identical message raises no event.
                if (_ErrMsg != value)
                {
                    _ErrMsg = value;
                    OnPropertyChanged("ErrMsg");
                }
            }
        }

        private bool _ischeck;

        /// <summary>
        /// Selection flag. It notifies on change so that bindings observe toggles made from code.
        /// </summary>
        public bool Check
        {
            get { return _ischeck; }
            set
            {
                if (_ischeck != value)
                {
                    _ischeck = value;
                    OnPropertyChanged("Check");
                }
            }
        }

        /// <summary>
        /// 设备IP
        /// </summary>
        public string IP { get; set; }
        /// <summary>
        /// 子防区数量
        /// </summary>
        public int ChildNum{get;set;}
        /// <summary>
        /// 防区列表
        /// </summary>
        public List<DeviceInfo> Zones{get;set;}

        public DateTime PrgTime { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Fires only when at least one subscriber exists; with none, raising the event would
        /// throw.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
