/*
 * Holds the device's saved preferences as a SQLite row: last company and user name, service URL,
 * last sync time, byte-valued switches and the last session id. Only siteskin and newerrordata
 * raise PropertyChanged when set, and the other properties change without notifying bindings.
 */
using SQLite;
using System.ComponentModel;

namespace Core.Data
{
    [Table("devicesettings")]
    public class DeviceSettings : INotifyPropertyChanged
    {
        [PrimaryKey, AutoIncrement]
        public int devicesettinsid { get; set; }
        public int lastcompanyid { get; set; }
        public string lastusername { get; set; }
        public string webserviceurl { get; set; }
        public DateTime lastsync { get; set; }
        public byte rememberusername { get; set; }
        public byte enablebarcodeapplication { get; set; }
        public byte enableonetoonescanning { get; set; }
        public byte enablepartialorders { get; set; }
        public byte enabledarkmode { get; set; }
        /// <summary>
        /// Starts as an empty string, so siteskin is never null on a new instance.
        /// </summary>
        private string _siteskin = "";
        public string siteskin
        {
            get
            {
                return _siteskin;
            }
            set
            {
                _siteskin = value;
                OnPropertyChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so the setters pass no
        /// argument.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private bool _newerrordata;

        public bool newerrordata
        {
            get
            {
                return _newerrordata;
            }
            set
            {
                _newerrordata = value;
                OnPropertyChanged();
            }
        }

        public int LastUserSessionId { get; set; }
    }
}
