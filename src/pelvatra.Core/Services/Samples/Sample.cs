/*
 * Describes one sample model by its name and the paths to its mesh, texture and preview image.
 */
namespace pelvatra.Core.Services.Samples
{
    public class Sample
    {
        public string Name { get; set; }
        public string ModelFile { get; set; }
        public string TextureFile { get; set; }
        public string DisplayImage { get; set; }
    }
}
