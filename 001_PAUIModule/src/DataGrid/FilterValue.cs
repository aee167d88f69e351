/*
 * Represents one distinct display value in the filter checklist, collecting the keys of every row
 * that shares it and reporting tick changes through INotifyPropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace PAUIModule.DataGrid
{
    public class FilterValue : INotifyPropertyChanged
    {
        private bool m_IsChecked = true;

        public FilterValue(uint num, string name, bool ischecked)
        {
            NumList = new HashSet<uint>();
            NumList.Add(num);
            Name = name;

            IsChecked = ischecked;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void AddNum(uint num)
        {
            NumList.Add(num);
        }

        public HashSet<uint> NumList { get; private set; }
        //表示するテキスト
        public string Name { get; private set; }
        public bool IsChecked
        {
            get { return m_IsChecked; }
            set
            {
                // PropertyChanged is raised on every set, even when the value does not change, so
                // the check-all logic sees each assignment.
                m_IsChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

    }
}
