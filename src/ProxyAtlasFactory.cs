/*
 * Finds or builds one ProxyAtlas GameObject for each tk2d collection and material id, named from
 * both values, so sprites that share a material share an atlas. A newly built atlas gets its own
 * material using AtlasShader and the chosen sprite's texture, and then builds its sprite list.
 */
using System;

using UnityEngine;

public partial class ProxyAtlas : UIAtlas
{
    public static class Factory
    {
        static Shader atlasShaderPrototype = null;
        /// <summary>
        /// Resolved by Shader.Find on first use and cached. A value assigned to the setter replaces
        /// it.
        /// </summary>
        public static Shader AtlasShader
        {
            get
            {
                if (atlasShaderPrototype == null)
                {
                    atlasShaderPrototype = Shader.Find("Unlit/Transparent Colored");
                }
                return atlasShaderPrototype;
            }
            set
            {
                atlasShaderPrototype = value;
            }
        }


        public static ProxyAtlas GetAtlas(tk2dSpriteCollectionData sourceCollection, int spriteId)
        {
            ProxyAtlas atlas = null;

            if (sourceCollection == null)
            {
            	return null;
            }
    
            // GameObject.Find only returns active objects, so an inactive proxy object is not
            // reused.
            GameObject dest = GameObject.Find(ProxyAtlasName(sourceCollection, spriteId));
            if (dest != null)
            {
                atlas = dest.GetComponent<ProxyAtlas>();
            }

            // An object with the right name but no ProxyAtlas component is destroyed and rebuilt.
            if (atlas == null)
            {
                if (dest != null)
                {
                    GameObject.DestroyImmediate(dest);
                }

                atlas = ProxyAtlas.Factory.Convert(sourceCollection, spriteId);
            }

            return atlas;
        }

        static ProxyAtlas Convert(tk2dSpriteCollectionData collection, int spriteId)
        {
            tk2dSpriteDefinition spriteDef = collection.inst.spriteDefinitions[spriteId];
            // The chosen sprite must have a material, because its texture becomes the proxy
            // material's texture.
            Texture texture = spriteDef.material.mainTexture;

            string name = ProxyAtlasName(collection, spriteId);
            GameObject go = new GameObject(name);
            ProxyAtlas proxyAtlas = go.AddComponent<ProxyAtlas>();
            proxyAtlas.collection = collection;

            Material proxyMaterial = new Material(AtlasShader);
            proxyMaterial.hideFlags = HideFlags.DontSave;
            proxyMaterial.mainTexture = texture;
            proxyAtlas.spriteMaterial = proxyMaterial;

            proxyAtlas.RegenerateSpriteDefinitions();

            return proxyAtlas;
        }

        static string ProxyAtlasName(tk2dSpriteCollectionData collection, int spriteId)
        {
            if (collection != null)
            {
                tk2dSpriteDefinition tkDef = collection.inst.spriteDefinitions[spriteId];

                int materialId = tkDef.materialId;
                // Example: collection "Icons" with material id 2 gives "nguiProxyAtlas[Icons.2]".
                return string.Format("nguiProxyAtlas[{0}.{1}]", collection.spriteCollectionName, materialId);
            }

            // GetAtlas returns before this point on a null collection, so it never looks up this
            // empty name.
            return string.Empty;
        }
    }
}
