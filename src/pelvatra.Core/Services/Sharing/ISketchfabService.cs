/*
 * Uploads a model and texture pair to Sketchfab, then adjusts the uploaded model by its uid and
 * builds its URL.
 */
using System;
using System.Threading.Tasks;


namespace pelvatra.Core.Services.Sharing
{
    public interface ISketchfabService
    {
        /// <summary>
        /// The input tuple carries the model and texture strings, and the result is another pair of
        /// strings.
        /// </summary>
        Task<Tuple<string, string>> TryShareAsync(Tuple<string, string> modelAndTexture, string modelName, string modelDescription, string token, bool isPrivate);
        void SetShadelessFlag(string uidModel, string token);
        void SetCategory(string uidModel, string token);
        string GetModelUrl(string modelUid);
    }
}
