using System.Data.SqlClient;


namespace SqlInterface
    {
    /// <summary>
    /// Each value is a distinct bit, so values can be OR-ed. For example, 0x03 sets incoming and
    /// outgoing.
    /// </summary>
    internal enum CallHistoryFilterFlags : uint
        {
        CHFT_INCOMING_CALLS = 0x01,                       //!< Incoming calls (can also be a redirected call)
        CHFT_OUTGOING_CALLS = 0x02,                       //!< Outgoing calls
        CHFT_PRETALK_CALLS = 0x04,                        //!< Calls that have not been answered yet
        CHFT_ONAIR_CALLS = 0x08                           //!< Answered calls
        }
    }
