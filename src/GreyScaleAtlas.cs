/*
 * Makes a greyscale copy of an NGUI atlas. The copy reuses the colour atlas's sprite list and
 * texture, but draws through its own material built on a grey shader. Factory.GetAtlas returns its
 * argument unchanged if that is already greyscale. Otherwise it looks for a scene object named
 * after the colour atlas with a "_GreyScale" suffix, and if that object has no GreyScaleAtlas
 * component it destroys it and builds a new one. OnDestroy frees the material that Convert
 * created.
 */
using UnityEngine;

public class GreyScaleAtlas : UIAtlas
{

    public UIAtlas colorAtlas;

    /// <summary>
    /// Thanks: http://answers.unity3d.com/questions/1170703/how-to-destroy-the-material-you-create.html
    /// </summary>
    void OnDestroy()
    {
        // Convert marks this material DontSave, so it must be destroyed here by hand.
        if (spriteMaterial != null)
        {
            Material m = spriteMaterial;
            DestroyImmediate(m);
            spriteMaterial = null;
        }
    }


    public static class Factory
    {

        static Shader atlasShaderPrototype;

        /// <summary>
        /// Looked up once with Shader.Find and then cached; the setter lets a caller supply a
        /// different shader for materials created later.
        /// </summary>
        public static Shader AtlasShader
        {
            get
            {
                if (atlasShaderPrototype == null)
                {
                    atlasShaderPrototype = Shader.Find("Unlit/Transparent Grey");
                }
                return atlasShaderPrototype;
            }
            set {atlasShaderPrototype = value;}
        }


        public static GreyScaleAtlas GetAtlas(UIAtlas colorAtlas)
        {
            var greyScaleAtlas = colorAtlas as GreyScaleAtlas;

            if (greyScaleAtlas != null)
            {
                return greyScaleAtlas;
            }

            // For example, an atlas named "Icons" is looked up as the object "Icons_GreyScale", so
            // one greyscale copy is shared per colour atlas name.
            var greyScaleAtlasGo = GameObject.Find(GreyScaleAtlasName(colorAtlas));
            if (greyScaleAtlasGo != null)
            {
                greyScaleAtlas = greyScaleAtlasGo.GetComponent<GreyScaleAtlas>();
            }
            // This covers both cases: no object was found, or an object with that name has no
            // component. The stray object is destroyed first so that Convert's new object is the
            // only one with that name.
            if (greyScaleAtlas == null)
            {
                if (greyScaleAtlasGo != null)
                {
                    GameObject.DestroyImmediate(greyScaleAtlasGo);
                }
                greyScaleAtlas = Convert(colorAtlas);
            }

            return greyScaleAtlas;
        }

        private static GreyScaleAtlas Convert(UIAtlas colorAtlas)
        {
            GameObject greyScaleAtlasGo = null;
            string desiredName = GreyScaleAtlasName(colorAtlas);
            greyScaleAtlasGo = new GameObject(desiredName);

            var greyScaleAtlas = greyScaleAtlasGo.AddComponent<GreyScaleAtlas>();
            greyScaleAtlas.colorAtlas = colorAtlas;

            var spriteMatrial = new Material(AtlasShader);
            // Thanks: http://answers.unity3d.com/questions/1170703/how-to-destroy-the-material-you-create.html
            spriteMatrial.hideFlags = HideFlags.DontSave;
            // The texture and sprite list are shared, not copied; only the material, and with it
            // the shader, differs from the colour atlas.
            spriteMatrial.mainTexture = colorAtlas.spriteMaterial.mainTexture;
            greyScaleAtlas.spriteMaterial = spriteMatrial;
            greyScaleAtlas.spriteList = colorAtlas.spriteList;

            return greyScaleAtlas;
        }

        private static string GreyScaleAtlasName(UIAtlas colorAtlas)
        {
            if (colorAtlas != null)
            {
                return string.Format("{0}_GreyScale", colorAtlas.name);
            }
            else
            {
                return string.Empty;
            }
        }


    }
}
