/*
 * Stores the service's persistent state in a database reached through Pool. That state is the
 * settings row with id 1 (guid and local access token), the endpoint table (login and disconnect
 * times, active flag, push token), and the packet_queue table of stored packets. Each public
 * method takes a connection, releases it in a finally block, catches every exception, and logs it
 * at ERROR level. On failure a method returns its default result: false, an error ACK code, an
 * empty or partial list, or an empty PushData. Packets are written by EnqueuePacket, read back
 * oldest first by GetQueue or GetQueueRest together with their row id, and removed by
 * DeletePacket.
 */
using System;
using System.Data;
using System.Text;
using System.Text.Json;
using CYBERO.Utils;

namespace CYBERO.ComCloud
{
    public class DbManager : BaseObject
    {
        /// <summary>
        /// Must be set before any method is called, because every method takes its connection from
        /// it.
        /// </summary>
        public DbPool Pool { get; set; }
        /// <summary>
        /// Read only by EnqueuePacket, which uses CnType to choose how the active column is quoted.
        /// </summary>
        public ComCloudServiceSettings Settings { get; set; }
        public DatabaseManager? DatabaseManager { get; set; }

        /// <summary>
        /// A null value is stored as an empty string, not as NULL; for example, a packet with a
        /// null FunctionName is inserted with fu_name ''.
        /// </summary>
        private static void AddParameter(IDbCommand aCmd, string aName, object aValue)
        {
            IDbDataParameter param = aCmd.CreateParameter();
            param.ParameterName = aName;
            param.Value = aValue ?? string.Empty;
            aCmd.Parameters.Add(param);
        }

        /// <summary>
        /// Returns true only when row 1 holds a non-empty guid, and only then overwrites
        /// aEndpointToken; on no row, NULL, an empty string or an exception, the token keeps its
        /// old value.
        /// </summary>
        public bool LoadGuid(ref string aEndpointToken)
        {
            bool ret = false;

            try
            {
                IDbConnection conn = Pool.GetDbConnection();
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("select guid from coms_settings where id = 1");

                    IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), conn);
                    // ExecuteScalar yields null when no row matches and DBNull when the column is
                    // NULL, so both are checked.
                    object guidObj = cmd.ExecuteScalar();

                    if (guidObj == null || Convert.IsDBNull(guidObj))
                    {
                        ret = false;
                    }
                    else if(Convert.ToString(guidObj).Length == 0)
                    {
                        ret = false;
                    }
                    else
                    {
                        aEndpointToken = Convert.ToString(guidObj);
                        ret = true;
                    }
                }
                finally
                {
                    Pool.ReleaseConnection(conn);
                }
            }
            catch (Exception ex)
            {
                WriteLog("Error", "DbManager.LoadGuid", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
            }

            return ret;
        }

        /// <summary>
        /// Updates only row 1; if that row does not exist, zero rows change and nothing reports it.
        /// </summary>
        public void SaveGuid(string aEndpointToken)
        {
            try
            {
                IDbConnection conn = Pool.GetDbConnection();
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("update coms_settings set guid=@guid where id=1");

                    IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), conn);
                    AddParameter(cmd, "@guid", aEndpointToken);
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    Pool.ReleaseConnection(conn);
                }
            }
            catch (Exception ex)
            {
                WriteLog("Error", "DbManager.LoadGuid", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
            }
        }

        /// <summary>
        /// Writes a new random GUID string as local_access_token only when row 1's column is NULL
        /// or the row is missing; in the second case the update matches no row. An existing value,
        /// even an empty one, is left as it is.
        /// </summary>
        public void GenLocalAccessTokenIfNotExists()
        {
            try
            {
                IDbConnection conn = Pool.GetDbConnection();
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("select local_access_token from coms_settings where id=1");

                    IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), conn);
                    object oTmp = cmd.ExecuteScalar();

                    if(oTmp == null || Convert.IsDBNull(oTmp))
                    {
                        string accToken = Guid.NewGuid().ToString();
                        sb.Clear();
                        sb.Append("update coms_settings set local_access_token='").Append(accToken).Append("' where id=1");

                        oTmp = DbUtils.GetDbCommand(sb.ToString(), conn).ExecuteNonQuery();
                    }
                }
                finally
                {
                    Pool.ReleaseConnection(conn);
                }
            }
            catch (Exception ex)
            {
                WriteLog("Error", "DbManager.GenLocalAccessTokenIfNotExists", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
            }
        }

        /// <summary>
        /// Overload for callers that do not need the new queue row id.
        /// </summary>
        public int EnqueuePacket(CrossPacket aPacket)
        {
            ulong msgId = 0;
            return EnqueuePacket(aPacket, ref msgId);
        }

        /// <summary>
        /// Returns ACK_ASYNC_DEST_NOT_EXIST for an unknown destination and ACK_ASYNC_DEST_INACTIVE
        /// for an inactive one, with no insert in either case. It returns ACK_ASYNC_SUCCESS when
        /// the insert yields an id, and frQueueError on an exception or when no id comes back.
        /// </summary>
        public int EnqueuePacket(CrossPacket aPacket, ref ulong aMsgID)
        {
            int ret = CrossPacket.frQueueError;
            aMsgID = 0;
            string destIdent = aPacket.DestIdentifier;
            
            // For a routed destination, only the first route part is checked and stored as dest,
            // so the row is queued under that part and not under the full DestIdentifier.
            if(aPacket.IsDestinationRoute())
            {
                destIdent = aPacket.GetFirstRoutePart();
            }

            try
            {
                IDbConnection conn = Pool.GetDbConnection();
                try
                {
                    StringBuilder sb = new StringBuilder();
                    // On Postgres the column name is double-quoted, which makes it case-sensitive,
                    // so the uppercase ACTIVE spelling is matched exactly; other connection types
                    // use unquoted active.
                    if(Settings.CnType == CYBERO.Utils.Networking.ConnectionTypes.CONN_T_POSTGRES)
                    {
                        sb.Append("select \"ACTIVE\" from endpoint where ident=@ident");
                    }
                    else
                    {
                        sb.Append("select active from endpoint where ident=@ident");
                    }

                    IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), conn);
                    AddParameter(cmd, "@ident", destIdent);
                    object orRet = cmd.ExecuteScalar();
                    if (orRet == null || Convert.IsDBNull(orRet))
                    {
                        ret = ComCloudConst.ACK_ASYNC_DEST_NOT_EXIST;
                    }
                    else if (Convert.ToInt32(orRet) == 0)
                    {
                        // Any non-zero value counts as active.
                        ret = ComCloudConst.ACK_ASYNC_DEST_INACTIVE;
                    }
                    else
                    {
                        sb.Clear();
                        // The numeric Command is written into the SQL text as packet_typ, and
                        // every string value goes in as a parameter; "returning id" makes
                        // ExecuteScalar return the new row's id.
                        sb.Append("insert into packet_queue (src, dest, packet_typ, fu_name, res_ident, raw_packet) values (")
                            .Append("@src")
                            .Append(", @dest")
                            .Append(", ").Append(aPacket.Command)
                            .Append(", @fu_name")
                            .Append(", @res_ident")
                            .Append(", @raw_data")
                            .Append(") returning id");

                        WriteLog("SQL", "DbManager.EnqueuePacket", sb.ToString(), LogLevels.SQL);
                        IDbCommand cmdIns = DbUtils.GetDbCommand(sb.ToString(), conn);
                        AddParameter(cmdIns, "@src", aPacket.SrcIdentifier);
                        AddParameter(cmdIns, "@dest", destIdent);
                        AddParameter(cmdIns, "@fu_name", aPacket.FunctionName);
                        AddParameter(cmdIns, "@res_ident", aPacket.ResultIdent);
                        // The whole packet buffer is stored, so GetQueue can rebuild the packet
                        // from raw_packet.
                        DbUtils.SetBlobParameter(cmdIns, "@raw_data", aPacket.Buffer);
                        orRet = cmdIns.ExecuteScalar();
                        if(orRet != null && !Convert.IsDBNull(orRet))
                        {
                            ret = ComCloudConst.ACK_ASYNC_SUCCESS;
                            // aMsgID was reset to 0 at the start, and is set here only on success.
                            aMsgID = Convert.ToUInt64(orRet);
                        }
                    }
                }
                finally
                {
                    Pool.ReleaseConnection(conn);
                }
            }
            catch (Exception ex)
            {
                WriteLog("Error", "DbManager.EnqueuePacket", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
            }

            return ret;
        }

        /// <summary>
        /// Returns every queued row for aDest ordered by inserted time. Each row is rebuilt from
        /// raw_packet and given its row id through ConvertToQueuedPacket, and DeletePacket later
        /// matches on that id. If an exception occurs partway through, the packets read up to that
        /// point are still returned.
        /// </summary>
        public System.Collections.Generic.List<CrossPacket> GetQueue(string aDest)
        {
            System.Collections.Generic.List<CrossPacket> result = new System.Collections.Generic.List<CrossPacket>();

            try
            {
                IDbConnection conn = Pool.GetDbConnection();
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("select * from packet_queue where dest=@dest order by inserted");
                    WriteLog("SQL", "DbManager.GetQueue", sb.ToString(), LogLevels.SQL);

                    IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), conn);
                    AddParameter(cmd, "@dest", aDest);
                    using(IDataReader reader = cmd.ExecuteReader())
                    {
                        while(reader.Read())
                        {
                            CrossPacket tmpPack = CrossPacket.ConvertToQueuedPacket(new CrossPacket(DbUtils.GetByteArray(reader, "raw_packet")), DbUtils.GetUInt64(reader, "id"));
                            result.Add(tmpPack);
                        }
                    }
                }
                finally
                {
                    Pool.ReleaseConnection(conn);
                }
            }
            catch (Exception ex)
            {
                WriteLog("Error", "DbManager.GetQueue", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
            }

            return result;
        }

        /// <summary>
        /// Works like GetQueue, but selects only id, raw_packet and inserted, and wraps each packet
        /// with its insert time.
        /// </summary>
        public System.Collections.Generic.List<RestPacketEnvelope> GetQueueRest(string aDest)
        {
            System.Collections.Generic.List<RestPacketEnvelope> result = new System.Collections.Generic.List<RestPacketEnvelope>();

            try
            {
                IDbConnection conn = Pool.GetDbConnection();
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("select id, raw_packet, inserted from packet_queue where dest=@dest order by inserted");
                    WriteLog("SQL", "DbManager.GetQueue", sb.ToString(), LogLevels.SQL);

                    IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), conn);
                    AddParameter(cmd, "@dest", aDest);
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            CrossPacket tmpPack = CrossPacket.ConvertToQueuedPacket(new CrossPacket(DbUtils.GetByteArray(reader, "raw_packet")), DbUtils.GetUInt64(reader, "id"));
                            // The envelope keeps only the queued packet's buffer, plus the
                            // InsertTime set next.
                            RestPacketEnvelope env = new RestPacketEnvelope(tmpPack);
                            env.InsertTime = DbUtils.GetDateTime(reader, "inserted");

                            result.Add(env);
                        }
                    }
                }
                finally
                {
                    Pool.ReleaseConnection(conn);
                }
            }
            catch (Exception ex)
            {
                WriteLog("Error", "DbManager.GetQueue", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
            }

            return result;
        }

        /// <summary>
        /// Only CLOUD_COMMAND_ASYNC_FU_CONF packets delete anything, and they match on both
        /// ResultIdent and MessageID; packets with any other command are ignored.
        /// </summary>
        public void DeletePacket(CrossPacket aPacket)
        {
            if(aPacket.Command == ComCloudConst.CLOUD_COMMAND_ASYNC_FU_CONF)
            {
                DeletePacket(aPacket.ResultIdent, aPacket.MessageID);
            }
        }

        public void DeletePacket(string aResultIdent, ulong aMessageID)
        {
            try
            {
                IDbConnection conn = Pool.GetDbConnection();
                try
                {
                    StringBuilder sb = new StringBuilder();
                    // A row is deleted only when both its id and its res_ident match, so a
                    // confirmation that carries another result ident removes nothing.
                    sb.Append("delete from packet_queue where res_ident=@res_ident")
                        .Append(" and id=").Append(aMessageID);
                    WriteLog("SQL", "DbManager.DeletePacket", sb.ToString(), LogLevels.SQL);

                    IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), conn);
                    AddParameter(cmd, "@res_ident", aResultIdent);
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    Pool.ReleaseConnection(conn);
                }
            }
            catch (Exception ex)
            {
                WriteLog("Error", "DbManager.DeletePacket", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
            }
        }

        /// <summary>
        /// Deletes by row id alone, whatever res_ident the row has.
        /// </summary>
        public void DeletePacket(ulong aMessageID)
        {
            try
            {
                IDbConnection conn = Pool.GetDbConnection();
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("delete from packet_queue where id=").Append(aMessageID);
                    WriteLog("SQL", "DbManager.DeletePacket", sb.ToString(), LogLevels.SQL);

                    DbUtils.GetDbCommand(sb.ToString(), conn).ExecuteNonQuery();
                }
                finally
                {
                    Pool.ReleaseConnection(conn);
                }
            }
            catch (Exception ex)
            {
                WriteLog("Error", "DbManager.DeletePacket", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
            }
        }

        /// <summary>
        /// An existing ident gets last_login set to now and last_disconnect cleared, and aType is
        /// not used for it. An unknown ident is inserted with only ident and app_type, so its other
        /// columns take the table's defaults.
        /// </summary>
        public void EndpointLogin(string aIdent, int aType)
        {
            try
            {
                IDbConnection conn = Pool.GetDbConnection();
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("select id from endpoint where ident=@ident");
                    WriteLog("SQL", "DbManager.EndpointLogin", sb.ToString(), LogLevels.SQL);

                    IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), conn);
                    AddParameter(cmd, "@ident", aIdent);
                    object orRet = cmd.ExecuteScalar();
                    if(orRet != null && !Convert.IsDBNull(orRet))
                    {
                        sb.Length = 0;
                        sb.Append("update endpoint set last_login=CURRENT_TIMESTAMP, last_disconnect=null where ident=@ident");
                        WriteLog("SQL", "DbManager.EndpointLogin", sb.ToString(), LogLevels.SQL);
                        cmd = DbUtils.GetDbCommand(sb.ToString(), conn);
                        AddParameter(cmd, "@ident", aIdent);
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        sb.Length = 0;
                        sb.Append("insert into endpoint (ident, app_type) values (@ident, ").Append(aType).Append(") ");
                        WriteLog("SQL", "DbManager.EndpointLogin", sb.ToString(), LogLevels.SQL);
                        cmd = DbUtils.GetDbCommand(sb.ToString(), conn);
                        AddParameter(cmd, "@ident", aIdent);
                        cmd.ExecuteNonQuery();
                    }
                }
                finally
                {
                    Pool.ReleaseConnection(conn);
                }
            }
            catch (Exception ex)
            {
                WriteLog("Error", "DbManager.EndpointLogin", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
            }
        }

        /// <summary>
        /// An unknown ident matches no row, and nothing reports it.
        /// </summary>
        public void EndpointDisconnect(string aIdent, int aCode)
        {
            try
            {
                IDbConnection conn = Pool.GetDbConnection();
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("update endpoint set last_disconnect=CURRENT_TIMESTAMP, disconnect_code=").Append(aCode).Append(" where ident=@ident");
                    WriteLog("SQL", "DbManager.EndpointDisconnect", sb.ToString(), LogLevels.SQL);
                    IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), conn);
                    AddParameter(cmd, "@ident", aIdent);
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    Pool.ReleaseConnection(conn);
                }
            }
            catch (Exception ex)
            {
                WriteLog("Error", "DbManager.EndpointDisconnect", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
            }
        }

        /// <summary>
        /// An existing active endpoint yields ACK_ASYNC_DEST_OFFLINE and an inactive one yields
        /// ACK_ASYNC_DEST_INACTIVE. A missing row or an exception yields ACK_ASYNC_DEST_NOT_EXIST.
        /// </summary>
        public int CheckEndpoint(string aIdent)
        {
            int ret = ComCloudConst.ACK_ASYNC_DEST_NOT_EXIST;

            try
            {
                IDbConnection conn = Pool.GetDbConnection();
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("select active from endpoint where ident=@ident");
                    WriteLog("SQL", "DbManager.CheckEndpoint", sb.ToString(), LogLevels.SQL);

                    IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), conn);
                    AddParameter(cmd, "@ident", aIdent);
                    object orRet = cmd.ExecuteScalar();
                    if (orRet == null || Convert.IsDBNull(orRet))
                    {
                        ret = ComCloudConst.ACK_ASYNC_DEST_NOT_EXIST;
                    }
                    else if (Convert.ToInt32(orRet) == 0)
                    {
                        ret = ComCloudConst.ACK_ASYNC_DEST_INACTIVE;
                    }
                    else
                    {
                        ret = ComCloudConst.ACK_ASYNC_DEST_OFFLINE;
                    }
                }
                finally
                {
                    Pool.ReleaseConnection(conn);
                }
            }
            catch (Exception ex)
            {
                WriteLog("Error", "DbManager.CheckEndpoint", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
            }

            return ret;
        }

        /// <summary>
        /// JSON text is parsed into PushData without serializer options, so property names must
        /// match FirebaseToken case-sensitively. Invalid JSON is logged and nothing is written, and
        /// a JSON null reaches the overload below as null and is skipped.
        /// </summary>
        public void SetPushInformation(string aIdent, string aData)
        {
            try
            {
                PushData data = JsonSerializer.Deserialize<PushData>(aData);
                SetPushInformation(aIdent, data);
            }
            catch (Exception ex)
            {
                WriteLog("Error", "DbManager.SetPushInformation", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
            }
        }

        /// <summary>
        /// A null aData still takes and releases a connection but writes nothing, and a null
        /// FirebaseToken is stored as an empty string.
        /// </summary>
        public void SetPushInformation(string aIdent, PushData aData)
        {
            try
            {
                IDbConnection conn = Pool.GetDbConnection();
                try
                {
                    if (aData != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("update endpoint set firebase_token=@firebase_token where ident=@ident");
                        WriteLog("SQL", "DbManager.SetPushInformation", sb.ToString(), LogLevels.SQL);
                        IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), conn);
                        AddParameter(cmd, "@firebase_token", aData.FirebaseToken);
                        AddParameter(cmd, "@ident", aIdent);
                        cmd.ExecuteNonQuery();
                    }
                }
                finally
                {
                    Pool.ReleaseConnection(conn);
                }
            }
            catch (Exception ex)
            {
                WriteLog("Error", "DbManager.SetPushInformation", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
            }
        }

        /// <summary>
        /// Returns a PushData whose FirebaseToken stays null when no row matches or an exception
        /// occurs; if several rows match, the last one read wins.
        /// </summary>
        public PushData GetPushInformation(string aIdent)
        {
            PushData result = new PushData();

            try
            {
                IDbConnection conn = Pool.GetDbConnection();
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("select * from endpoint where ident=@ident");
                    WriteLog("SQL", "DbManager.GetPushInformation", sb.ToString(), LogLevels.SQL);

                    IDbCommand cmd = DbUtils.GetDbCommand(sb.ToString(), conn);
                    AddParameter(cmd, "@ident", aIdent);
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.FirebaseToken = DbUtils.GetString(reader, "firebase_token");
                        }
                    }
                }
                finally
                {
                    Pool.ReleaseConnection(conn);
                }
            }
            catch (Exception ex)
            {
                WriteLog("Error", "DbManager.CheckEndpoint", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
            }

            return result;
        }
    }
}
