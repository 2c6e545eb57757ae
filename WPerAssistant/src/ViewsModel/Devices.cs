using System;
using System.Linq;
using ProtectedStrings;
using System.ComponentModel;
using Ornithopter.WP7Lib.DeviceCore;
namespace WPerAssistant.ViewsModel
{
    // Class to bind device to WPF UI listbox
    // noted that we need to use "proper"/Property style Class
    // if we not using that style, the databind won't work.
    // Implemented INotifyPropertyChanged interface
    // this is useful for re-listing any properties in the devices view listbox.
    public class Devices : INotifyPropertyChanged
    {
        private string strName;//field for Name Property
        private Device dvDevice;

        public string Name
        {
            get { return strName; }
            set
            {
                //looking for changes by comparing against the previous value
                if (value != strName)
                {
                    // Only a different value is stored and announced, so assigning the same name
                    // twice raises no event and the list row is not redrawn.
                    strName = value;
                    //publish
                    FirePropChange(StringTable.Get(9572));
                }
            }
        }

        public Device Device
        {
            get { return dvDevice; }
            set
            {
                // This is a reference comparison unless Device overloads the operator, so the same
                // device object set again raises no event.
                if (value != dvDevice)
                {
                    dvDevice = value;
                    FirePropChange(StringTable.Get(9584));
                }
            }
        }

        /// <summary>
        /// Required member to implements from INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Safely invoking PropertyChanged event handle
        /// </summary>
        /// <param name="PropName">Properties name</param>
        private void FirePropChange(String PropName)
        {
            //For thread safety
            PropertyChangedEventHandler propHandler = PropertyChanged;
            // Checked because the event is null while no binding or handler is attached; raising
            // it then would throw.
            if (propHandler != null)
            {
                // The sender is this wrapper, so listeners see the Devices item, not the inner
                // Device, as the source.
                propHandler(this, new PropertyChangedEventArgs(PropName));
            }
        }
    }
}
