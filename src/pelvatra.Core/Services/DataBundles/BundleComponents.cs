/*
 * Enumerates the directories, files and hair files a data bundle is made of. All values are
 * implicit, starting at 0 in each enum. Inserting a member therefore renumbers every member after
 * it, which matters wherever the numbers rather than the names are stored.
 */
namespace pelvatra.Core.Services.DataBundles
{
    using Newtonsoft.Json;

    public enum BundleDir
    {
        CAPTURED_DATA,
        RESULTS,
        METADATA,
        HAIRS
    }

    public enum BundleFile
    {
        CLIENT_INFO,
        ARCHIVE,
        
        // Online Mesh (raw)
        ONLINE_MESH,
        LOWRES_ONLINE_MESH,
        
        // Display mesh + texture
        MODEL_MESH_PLY,
        MODEL_PLY,
        MODEL_HEAD_PLY,
        
        // Display mesh's texture
        MODEL_TEXTURE,
        MODEL_TEXTURE_OLD,
        MODEL_HEAD_TEXTURE,
        MODEL_RECOLORED_HAIR_TEXTURE,

        RESULT_INFORMATION,
        RESULT_ARCHIVE,
        RESULT_BUNDLE_INFO,

        DISPLAY_IMAGE,
        DISPLAY_IMAGE3D,
        DISPLAY_IMAGEPREVIEW,
        DISPLAY_IMAGE_WITH_HAIR,
        DISPLAY_IMAGE_PREDICTED_HAIR,
        FACE_IMAGE
    };

    public enum BundleHairFiles
    {
        MESH,
        TEXTURE,
        DISPLAY_IMAGE
    }
}
