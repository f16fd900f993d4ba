/*
 * Builds an archive from a list of models and reports success as a bool; a separate call sends an
 * archive by email under a given name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using pelvatra.Core.Graphics;


namespace pelvatra.Core.Services.Sharing
{
    public interface IEmailSharingService
    {
        Task<bool> CreateArchiveAsync(List<ModelInfo> models);
        void SendArchiveByEmail(string name);
    }
}
