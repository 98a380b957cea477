/*
 * Writes and deletes TH_WebRTC rows through the shared LINQ to SQL context _CallerDb, which is
 * created on demand by CreateDataContext. The write path either inserts the incoming entity or
 * copies its properties onto the tracked row with the same ClusterID. The delete path removes rows
 * by Guid. Both report every exception through SendErrorMsg and return false instead of throwing.
 * On a ChangeConflictException both resolve conflicts in favour of local changes and submit once
 * more. The file also declares private row-shape classes and the event arguments for sent
 * messages.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Data.Linq;
using System.CodeDom.Compiler;

using System.Reflection;


namespace SqlInterface
{
    public partial class SqlInterfaceClass : IDisposable
    {
        /// <summary>
        /// Returns true and sets id to the row's Guid text on success; on failure it returns false
        /// and id stays "". The caller's object receives the stored Id and ClusterID, but it is
        /// never itself attached to the context when an existing row is updated.
        /// </summary>
        public bool WriteWebRtcInvitation(ref TH_WebRTC webRtcInvitation, out string id)
        {
            bool bWriteWebRtcInvitationValue = false;
            id = "";

            try
            {
                if (_CallerDb == null)
                {
                    this.CreateDataContext();
                }

                int clusterId = webRtcInvitation.ClusterID;

                // A ClusterID of 0 skips the lookup, so the invitation is always inserted. A
                // non-zero ClusterID with no matching row is also inserted.
                TH_WebRTC existing = (clusterId == 0) ? null :
                    (_CallerDb.TH_WebRTCs.Where(invitation => invitation.ClusterID == clusterId)).FirstOrDefault();

                bool bNewInvitation = (existing == null);

                if (bNewInvitation)
                {
                    existing = webRtcInvitation;
                }
                else
                {
                    // These three fields are copied from the stored row first because
                    // CopyProperties copies every matching property. Otherwise the incoming Id,
                    // ClusterID and CreatedLtc would overwrite the stored ones. Example: an
                    // incoming Id of Guid.Empty is replaced by the stored Id X, and the copy then
                    // writes X back unchanged.
                    webRtcInvitation.Id = existing.Id;
                    webRtcInvitation.ClusterID = existing.ClusterID;
                    webRtcInvitation.CreatedLtc = existing.CreatedLtc;

                    webRtcInvitation.CopyProperties(existing);
                }

                // DeviceName is always set from this instance, overriding whatever the caller
                // supplied.
                existing.DeviceName = _deviceName ?? "";

                if (!existing.CreatedLtc.HasValue)
                {
                    // If no server date comes back, CreatedLtc stays null. ToUniversalTime treats
                    // a value of unspecified kind as local time.
                    DateTime? serverTime = _CallerDb.GetServerDate();
                    if (serverTime.HasValue)
                    {
                        existing.CreatedLtc = serverTime.Value.ToUniversalTime();
                    }
                }

                if (bNewInvitation)
                {
                    // Only new rows are queued for insert. An updated row is already tracked, so
                    // SubmitChanges picks up its changed properties.
                    _CallerDb.TH_WebRTCs.InsertOnSubmit(existing);
                }

                _CallerDb.SubmitChanges();

                // For a new invitation, existing is the caller's object itself. For an update,
                // this copies the stored key values back to the caller.
                webRtcInvitation.Id = existing.Id;
                webRtcInvitation.ClusterID = existing.ClusterID;
                id = existing.Id.ToString();

                bWriteWebRtcInvitationValue = true;
            }
            catch (ChangeConflictException eCC)
            {
                this.SendErrorMsg(eCC, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                // KeepChanges keeps the pending local values for conflicting members and takes
                // current database values for the rest. The single retry is not protected against
                // a second conflict, which lands in its general catch.
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);

                try
                {
                    _CallerDb.SubmitChanges();
                    // Only id is set on this path. webRtcInvitation.Id already holds the stored Id
                    // for an update, or is the inserted object's own Id for a new row.
                    id = webRtcInvitation.Id.ToString();
                    bWriteWebRtcInvitationValue = true;
                }
                catch (SqlException e)
                {
                    this.SendErrorMsg(e, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    bWriteWebRtcInvitationValue = false;
                }
                catch (Exception e)
                {
                    this.SendErrorMsg(e, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    bWriteWebRtcInvitationValue = false;
                }
            }
            catch (System.ArgumentNullException inEx)
            {
                this.SendErrorMsg(inEx, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
            catch (InvalidOperationException inEx)
            {
                this.SendErrorMsg(inEx, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
            catch (SqlException sEx)
            {
                this.SendErrorMsg(sEx, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
            catch (Exception inEx)
            {
                this.SendErrorMsg(inEx, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }

            return bWriteWebRtcInvitationValue;
        }




        /// <summary>
        /// Passing bKeepDataContext as false forces a new context before the query. A missing row
        /// is not an error: the submit then has nothing to delete and the method still returns
        /// true.
        /// </summary>
        public bool DeleteWebRtcInvitation(string id, bool bKeepDataContext = true)
        {
            bool bDeleteWebRtcInvitationValue = false;

            try
            {
                if ((_CallerDb == null) || (!bKeepDataContext))
                {
                    this.CreateDataContext();
                }

                // A null or malformed id throws here and ends in the general catch, which reports
                // it and returns false.
                Guid guidId = new Guid(id);

                var invitations = from invitation in _CallerDb.TH_WebRTCs
                                  where (invitation.Id == guidId)
                                  select invitation;

                foreach (var invitation in invitations)
                {
                    _CallerDb.TH_WebRTCs.DeleteOnSubmit(invitation);
                }

                _CallerDb.SubmitChanges();

                bDeleteWebRtcInvitationValue = true;
            }
            catch (ChangeConflictException eCC)
            {
                this.SendErrorMsg(eCC, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                // The conflict is resolved before the retry so the second SubmitChanges can apply
                // the pending deletes.
                _CallerDb.ChangeConflicts.ResolveAll(RefreshMode.KeepChanges);

                try
                {
                    _CallerDb.SubmitChanges();
                    bDeleteWebRtcInvitationValue = true;
                }
                catch (SqlException e)
                {
                    this.SendErrorMsg(e, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    bDeleteWebRtcInvitationValue = false;
                }
                catch (Exception e)
                {
                    this.SendErrorMsg(e, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                    bDeleteWebRtcInvitationValue = false;
                }
            }
            catch (SqlException sEx)
            {
                this.SendErrorMsg(sEx, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                bDeleteWebRtcInvitationValue = false;
            }
            catch (Exception inEx)
            {
                this.SendErrorMsg(inEx, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                bDeleteWebRtcInvitationValue = false;
            }

            return bDeleteWebRtcInvitationValue;
        }
        

        #region "PROPERTIES" 
        /// <summary>
        /// A one-character string built from character code 198, shared by all instances.
        /// </summary>
        private static readonly String WhatsAppSign = ((char)198).ToString();

        /// <summary>
        /// Every value is a string, so any size arithmetic needs parsing first.
        /// </summary>
        private class DbSpaceInfo
        {
            public String database_name { get; set; }
            public String database_size { get; set; }
            public String unallocated { get; set; }
            public String reserved { get; set; }
            public String data { get; set; }
            public String index_size { get; set; }
            public String unused { get; set; }
        }

        private class DbSysInfo
        {
            public int database_id { get; set; }
            public String Status { get; set; }
            public String state_desc { get; set; }

            public int DataFiles { get; set; }
            public int Data_MB { get; set; }
            public int LogFiles { get; set; }
            public int Log_MB { get; set; }
            public String User_access { get; set; }
            public String Recovery_model { get; set; }

            public byte compatibility_level { get; set; }
            public String compatibility_level_label { get; set; }
            public String Creation_date { get; set; }
            public String Last_backup { get; set; }
            public String fulltext { get; set; }
            public String autoclose { get; set; }
            public String page_verify_option { get; set; }
            public String read_only { get; set; }
            public String autoshrink { get; set; }
            public String auto_create_statistics { get; set; }
            public String auto_update_statistics { get; set; }
            public String standby { get; set; }
            public String cleanly_shutdown { get; set; }
        }

        private class DbTableSizeInfo
        {
            public String TableName { get; set; }
            public String SchemaName { get; set; }
            public long rows { get; set; }
            public long TotalSpaceKB { get; set; }
            public decimal TotalSpaceMB { get; set; }
            public long UsedSpaceKB { get; set; }
            public decimal UsedSpaceMB { get; set; }
            public long UnusedSpaceKB { get; set; }
            public decimal UnusedSpaceMB { get; set; }
        }

        /// <summary>
        /// Public fields rather than properties, so the Reflection helpers, which enumerate only
        /// properties, neither read nor fill them.
        /// </summary>
        private class HistoryItem
        {
            public int CallID;
            public byte? CallState;
            public int? CallerID;
            public string PhoneNumber;
            public bool AnonymousTreatment;
            public bool? Anonym;
            public string DisplayName;
            public string LineType;
            public short? Cause;
            public DateTime? CallStart;
            public DateTime? CallEnd;
            public TimeSpan? Duration;
            public string LastName;
            public string FirstName;
            public int? LineBit;
            public int? ConnectionType;
            public string CodecParameter;
            public bool? DataPrivacy;
            public string Email;
            public string WEMail;
            public string WFullName;
            public string WLabel;
        }

        /// <summary>
        /// Also fields, so invisible to the property-copy helpers. Id, ClusterID, DeviceName and
        /// CreatedLtc share their names with the TH_WebRTC members used above.
        /// </summary>
        private class WebRtcExtItem
        {
            public Guid Id;
            public Int32 ClusterID;
            public string Label;
            public string Description;
            public DateTime? StartUtc;
            public DateTime? ExpirationUtc;
            public string DeviceName;
            public byte StudioIndex;
            public int? CallerID;
            public string FullName;
            public string Email;
            public DateTime? CreatedLtc;
            public string FirstName;
            public string LastName;
            public string EMailCaller;
            public string City;
            public bool? VideoSupport;
            public bool? DualChannelAudioSupport;
            public string DualChannelAudioChannel1Label;
            public string DualChannelAudioChannel2Label;
            public string AdditionalParameters;
            public int? TalkbackSupport;
            public string TalkbackLabel;
        }
        #endregion
    }



    #region "SEND MESSAGE DATA"
    public partial class SqlInterfaceClass
    {
        public delegate void SendMsgEventHandler(object sender, SendMsgEventArgs e);
        /// <summary>
        /// All three values are fixed by the constructor. The private setters also make the
        /// Reflection copy helpers skip them as destinations.
        /// </summary>
        public class SendMsgEventArgs : EventArgs
        {
            public int MsgType { get; private set; } // readonly
            public UInt32 Code { get; private set; }
            public string Message { get; private set; } // readonly

            public SendMsgEventArgs(int nMsgType, UInt32 uCode, string strMessage)
            {
                MsgType = nMsgType;
                Code = uCode;
                Message = strMessage;
            }
        }
    }
    #endregion
}
