/*
 * Plain data record tying a texture name and skin name to a Costumes value.
 */
namespace BunnyIntermediateRuntime {
    public class BunnyCostume {
        public string TextureName;
        public string SkinName;
        public Costumes CostumeType;
    }
}
