using UnityEngine;

// Class with tools to increase modularity
namespace tk2dRuntime {
    /// <summary>
    /// Lets objects rebuild when a sprite collection they use changes.
    /// </summary>
    public interface ISpriteCollectionForceBuild {
        bool UsesSpriteCollection(tk2dSpriteCollectionData spriteCollection);
        void ForceBuild();
    }
}
