using System;

namespace BRADEVAN
{
    /// <summary>Row of VersionHistory. DB_Id is the row's ID; 0 marks a record not yet stored.</summary>
    public class VersionRecord
    {
        public int DB_Id { get; set; }
        public string Version { get; set; }
        public DateTime DateFirstRun { get; set; }
        public bool FreshInstall { get; set; }
        public DateTime DateTermsAccepted { get; set; }

        public VersionRecord(int dbId, string version, DateTime dateFirstRun, bool freshInstall, DateTime dateTermsAccepted)
        {
            DB_Id = dbId;
            Version = version;
            DateFirstRun = dateFirstRun;
            FreshInstall = freshInstall;
            DateTermsAccepted = dateTermsAccepted;
        }
    }
}
