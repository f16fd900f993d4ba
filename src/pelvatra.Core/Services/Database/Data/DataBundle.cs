/*
 * SQLite row for a data bundle: its name and dates, local state and progress, server state and
 * address, and the account that may be used to send it. BundleFileSender writes Progress as a
 * percent of files sent. AuthPassword holds encrypted bytes, which GetAuthPassword decrypts with
 * AuthEmail.
 */
using System;
using pelvatra.Core.Services.DataBundles;
using SQLite;

namespace pelvatra.Core.Services.Database.Data
{
    public class DataBundle
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime CreatedDate { get; set; }
        public double LastUpdateTime { get; set; }
        public BundleState State { get; set; }
        public int Progress { get; set; }
        public string Code { get; set; }
        public int Size { get; set; }
        public BundleServerState ServerState { get; set; }
        public BundleType BundleType { get; set; }
        public string ServerAddress { get; set; }
        public string SketchfabLink { get; set; }
        public string Owner { get; set; }
        public bool IsComputedLocally { get; set; }
        public bool IsUsedSpecialAuthentication { get; set; }
        public string AuthEmail { get; set; }
        public byte[] AuthPassword { get; set; }
    }
}
