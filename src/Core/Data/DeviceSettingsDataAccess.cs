/*
 * Reads and writes the single device settings row through BaseConn, holding locker around each
 * call.
 */
namespace Core.Data
{
    public class DeviceSettingsDataAccess : BaseDataAccess
    {
        public DeviceSettingsDataAccess()
        {

        }

        #region get methods
        public static DeviceSettings GetDeviceSettings()
        {
            lock (locker)
            {
                // Fetches the row whose key is 1, so all settings live in that one row.
                return BaseConn.Get<DeviceSettings>(1);
            }
        }
        #endregion

        #region update methods
        public static int UpdateSettings(DeviceSettings settings)
        {
            lock (locker)
            {
                return BaseConn.Update(settings);
            }
        }
        #endregion
    }
}
