/*
 * Holds one bindable progress value, InitLoading, which starts at 0 and raises PropertyChanged
 * only when it is assigned a different number.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace deviceNameCfg.Model
{
    /// <summary>
    /// 处理过程控制
    /// </summary>
    public class ProcessCom : INotifyPropertyChanged
    {
        /// <summary>
        /// 初始化等待
        /// </summary>
        private int _InitLoading = 0;
        /// <summary>
        /// 初始化等待
        /// </summary>
        public int InitLoading
        {
            get { return _InitLoading; }
            set
            {
                // Comparing first means bound UI refreshes only on real changes: 0→1 notifies, but
                // 1→1 does not.
                if (_InitLoading != value)
                {
                    _InitLoading = value;
                    OnPropertyChanged("InitLoading");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a subscriber exists, avoiding a null invocation.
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
