/*
 * Holds the status fields common to server replies, and a compact text form of them for logs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GarleVel.Utils;

public class ServerEventArgs : EventArgs {
    public int statusCode;
    public long serverTime;
    public int sequenceNumber;
    public bool inMaintenance;
    public bool upgradeClient;
    public int errorCode;
    public String errorMessage = String.Empty;
    public bool success = true;

    public ServerEventArgs() { }

    public ServerEventArgs(int statusCode, Dictionary<string, object> data) {
        this.statusCode = statusCode;
        // With null data only statusCode is set; success stays true and errorMessage stays empty.
        if (data != null) {
            // A missing serverTime falls back to ServerTime.MaxServerMs.
            this.serverTime = DataAccessHelper.GetLong("serverTime", data, ServerTime.MaxServerMs);
            this.sequenceNumber = DataAccessHelper.GetInt("seq", data, 0);
            this.errorCode = DataAccessHelper.GetInt("errorType", data, 0);
            this.errorMessage = DataAccessHelper.GetString("message", data, String.Empty);
            // Without an explicit success key, success follows errorType. An errorType of 5 gives
            // false, while a missing errorType reads as 0 and so gives true.
            this.success = DataAccessHelper.GetBool("success", data, errorCode == 0);
            this.inMaintenance = DataAccessHelper.GetBool("inMaint", data, false);
            this.upgradeClient = DataAccessHelper.GetBool("upgrade", data, false);
        }
    }

    /// <summary>
    /// Produces, for example, sc=200|msg=|err=0|success=True|st=...|seq=3|. inMaintenance and
    /// upgradeClient are left out.
    /// </summary>
    public String ToDebugString() {
        var sb = new StringBuilder();
        sb.Append("sc=").Append(statusCode).Append("|");
        sb.Append("msg=").Append(errorMessage).Append("|");
        sb.Append("err=").Append(errorCode).Append("|");
        sb.Append("success=").Append(success).Append("|");
        sb.Append("st=").Append(serverTime).Append("|");
        sb.Append("seq=").Append(sequenceNumber).Append("|");
        return sb.ToString();
    }
}
