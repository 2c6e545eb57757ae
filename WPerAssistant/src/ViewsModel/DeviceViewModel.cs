using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using ProtectedStrings;
using Ornithopter.WP7Lib.DeviceCore;

namespace WPerAssistant.ViewsModel
{
    public class DeviceViewModel : INotifyPropertyChanged
    {
        private UnityHandler _unityhandler;
        
        public event PropertyChangedEventHandler PropertyChanged;

        public DeviceViewModel()
        {
            DeviceItems = new ObservableCollection<Devices>();
            _unityhandler = new UnityHandler();

            // Loading in the constructor means the list is filled before the view binds to it.
            LoadDeviceData();
        }

        private ObservableCollection<Devices> _deviceitems;
        /// <summary>
        /// Collection connect to IB_DeviceViewItems ObservableCollection Property
        /// to bind with device view xaml listbox itemsource
        /// </summary>
        public ObservableCollection<Devices> DeviceItems
        {
            get { return _deviceitems; }
            // Replacing the collection raises no change event, so a view bound to the old
            // collection would not see the new one.
            set { _deviceitems = value; }
        }

        /// <summary>
        /// Read devices and assign to respective Observable collection property instance
        /// </summary>
        public void LoadDeviceData()
        {
            //always clear the previous items
            DeviceItems.Clear();

            // UnityHandler object gives us instance to plaform object
            // and the device object as well to call its GetDevices() 
            foreach (Device dv in _unityhandler.platform.GetDevices())
            {
                // Checks run in order and each device gets exactly one entry, so a name matching
                // both this and the next text takes only this branch.
                if (dv.Name.Contains(StringTable.Get(9600)))
                {
                    // This branch replaces the device's own name with one fixed display text; only
                    // the stored Device keeps the real name.
                    DeviceItems.Add(new Devices()
                    {
                        Name = StringTable.Get(9616),
                        Device = dv
                    });
                }
                else if (dv.Name.Contains(StringTable.Get(9632)))
                {
                    // Replace changes every occurrence of the text in the name, not just the
                    // first.
                    DeviceItems.Add(new Devices()
                    {
                        Name = dv.Name.Replace(StringTable.Get(9652), StringTable.Get(9700)),
                        Device = dv//whole data
                    });
                }
                else
                {
                    // Devices matching neither check keep their own name, so every device returned
                    // by GetDevices gets a row.
                    DeviceItems.Add(new Devices()
                    {
                        Name = dv.Name,
                        Device = dv
                    });
                }
            }
        }
        /// <summary>
        /// Safely invoking PropertyChanged event handle
        /// </summary>
        /// <param name="PropName">Properties name</param>
        private void FirePropChange(String PropName)
        {
            //For thread safety
            PropertyChangedEventHandler propHandler = PropertyChanged;
            if (propHandler != null)
            {
                propHandler(this, new PropertyChangedEventArgs(PropName));
            }
        }
    }

}
