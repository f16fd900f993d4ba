/*
 * Describes one model by mesh and texture paths plus flags. IsTheSame treats two entries as equal
 * when both paths compare equal case-sensitively, so two null paths also match, and it ignores
 * encryption and content type.
 */
namespace pelvatra.Core.Graphics
{
    public struct ModelInfo
    {
        public string meshFile;
        public string textureFile;
        public bool isEncrypted;
        public ModelContentType modelType;
        public bool IsTheSame(ModelInfo comparedModel)
        {
            if (string.Compare(meshFile, comparedModel.meshFile)==0
                && string.Compare(textureFile, comparedModel.textureFile)==0)
                return true;

            return false;
        }
    }
}
