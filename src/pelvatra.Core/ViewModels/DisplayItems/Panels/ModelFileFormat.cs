/*
 * Lists the PLY, OBJ and WRL formats a model file can use.
 */
namespace pelvatra.Core.ViewModels.DisplayItems.Panels
{
    public enum ModelFileFormat
    {
        PlyFormat,
        ObjFormat,
        WrlFormat
    }
}
