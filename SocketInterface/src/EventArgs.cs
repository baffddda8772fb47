using System;

namespace Seldara.LVDR.SocketInterface
{
    /// <summary>
    /// Carries only the request id, so a handler can tell which agent's request it is handling.
    /// </summary>
    public class BackupEventArgs : EventArgs
    {
        /// <summary>
        /// request id of backup
        /// </summary>
        public int reqID {get; internal set; }
      
        /// <param name="reqID">request id of the backup, used to identify between seperate agents start & backup requests</param>
        public BackupEventArgs(int reqID)
        {
            // The setter is internal, so code outside this assembly can read reqID but not change
            // it.
            this.reqID = reqID;
        }
    
    }


    /// <summary>
    /// Uses the same request id as BackupEventArgs, so a status check can be matched to the backup
    /// it concerns.
    /// </summary>
    public class CheckStatusEventArgs : EventArgs
    {
        /// <summary>
        /// request id of backup
        /// </summary>
        public int reqID { get; internal set; }

        /// <param name="reqID">request id of the backup, used to identify between seperate agents start & backup requests</param>
        public CheckStatusEventArgs(int reqID)
        {
            this.reqID = reqID;
        }

    }

    /// <summary>
    /// Has public setters and no constructor, so the handler fills it in; errorMsg stays null
    /// unless it is set.
    /// </summary>
    public class CheckStatusResult
    {
        /// <summary>
        /// is backup running for this request
        /// </summary>
        public bool backupRunning { get; set; }
        /// <summary>
        /// any error encountered
        /// </summary>
        public string errorMsg { get; set; }

    }



    /// <summary>
    /// called when UI has called "QueryPtoVSource" and passing in valid user info
    /// </summary>
    public class QueryPtoVSourceEventArgs : EventArgs
    {
        /// <summary>
        /// system to browse
        /// </summary>
        public string hostname { get; internal set; }

        /// <summary>
        /// user used to logon to the host system
        /// </summary>
        public string username { get; internal set; }
        
        /// <summary>
        /// password the user provided
        /// </summary>
        public string password { get; internal set; }

        /// <param name="hostname">system to browse</param>
        /// <param name="user">user used to logon to the host system</param>
        /// <param name="pass">password the user provided</param>
        public QueryPtoVSourceEventArgs(string hostname, string user, string pass)
        {
            // Values are stored as given, with no null or empty check.
            this.hostname = hostname;
            this.username = user;
            // The password is kept as a plain string for as long as this object lives.
            this.password = pass;
        }
    
    }
    
    /// <summary>
    /// result of query on pto v vE
    /// </summary>
    public class QueryPtoVSourceResult
    {
        /// <summary>
        /// if hostname and credentials are valid
        /// </summary>
        public bool isValid { get; set; }
        /// <summary>
        /// any error encountered
        /// </summary>
        public string errorMsg { get; set; }
    }
}
