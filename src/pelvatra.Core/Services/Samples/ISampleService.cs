/*
 * Lists the bundled samples and, from a model name, resolves that sample's directory, mesh file
 * and texture file as strings.
 */
using System.Collections.Generic;


namespace pelvatra.Core.Services.Samples
{
    public interface ISampleService
    {
        IEnumerable<Sample> GetSamples();
        string GetSampleDirectory(string modelName);
        string GetSampleMeshFile(string modelName);
        string GetSampleTextureFile(string modelName);
    }
}
