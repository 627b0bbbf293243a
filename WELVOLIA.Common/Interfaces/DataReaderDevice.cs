/*
 * Declares an internal reader device, since the interface has no access modifier, that is started
 * and stopped explicitly and reports readings as a string through OnDataRead.
 */
using System.Windows.Forms;

namespace WELVOLIA.Common.Interfaces
{
    public delegate void DataDeviceReaderNotifyEvent(object sender, string readingData);

    /// <summary>
    /// Interface
    /// </summary>
    interface IDataReadingDevice
    {
        event DataDeviceReaderNotifyEvent OnDataRead;
        void StartReader();
        void StopReader();
    }
}
