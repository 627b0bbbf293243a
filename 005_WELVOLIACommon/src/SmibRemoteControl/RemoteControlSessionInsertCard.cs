/*
 * Card-insertion command whose only payload is the TrackData string, written as a single Param and
 * read back from a Param of that name.
 */
namespace WELVOLIA.Common.SmibRemoteControl
{
    /// <summary>
    /// Represents the request to send to SMIB application
    /// to simulate insertion of card
    /// </summary>
    public class RemoteControlSessionInsertCard : RemoteControlSessionCommand
    {
        #region Properties

        public string TrackData { get; set; }

        #endregion

        #region Overrides

        protected override string AddPropertiesToXml()
        {
            return AddPropertyToXml("TrackData", TrackData);
        }

        protected override void Initialize()
        {
            // Cleared before parsing, so XML without a TrackData Param yields an empty string.
            TrackData = "";
        }

        protected override void SetPropertyFromXml(string propertyName, string propertyValue)
        {
            // Param names other than TrackData are ignored.
            if (propertyName.Equals("TrackData"))
            {
                TrackData = propertyValue;
            }
        }

        #endregion
        #region Constructors
        /// <summary>
        /// Starts with empty track data, which LoadXml can then fill; the factory uses this form.
        /// </summary>
        public RemoteControlSessionInsertCard() : this("")
        {

        }

        public RemoteControlSessionInsertCard(string trackData)
            : base(WCP_RemoteControlType.RCT_CODE_INSERT_CARD)
        {
            TrackData = trackData;
        }
        #endregion
    }
}
