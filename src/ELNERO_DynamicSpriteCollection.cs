using UnityEngine;

public class ELNERO_DynamicSpriteCollection : tk2dSpriteCollectionData {
	/// <summary>
	/// If we get an error, Unity will make sure the render texture is no longer created.
	/// But since we already did our render delegate, we lose whatever we were changing.
	/// This forces us to restart the app, to make sure everything is setup correctly.
	/// 
	/// Users just restart.
	/// </summary>
	bool hasbeencreated = false;

	/// <summary>
	/// The texture reference is cleared before each material is destroyed. DestroyImmediate frees
	/// both now instead of at the end of the frame.
	/// </summary>
	void OnDestroy(){
		for(int i=0; i<inst.materials.Length; i++)
		{
			Material material = materials[i];
			if (material != null)
			{
				material.mainTexture = null;
				DestroyImmediate(material);
				materials[i] = null;
			}
		}
		
		for(int i=0; i<inst.textures.Length; i++)
		{
			Texture texture = textures[i];
			if (texture != null)
			{
				DestroyImmediate(texture);
				textures[i] = null;
			}
		}
	}

	/// <summary>
	/// A restart happens only after some texture has been seen created, so textures that are not
	/// yet created at startup do not trigger one.
	/// </summary>
	void Update(){
		for (int i = 0; i < textures.Length; i++) {
			RenderTexture rtexture = textures[i] as RenderTexture;
			if(!rtexture.IsCreated())
			{
				if(hasbeencreated)
				{
				   SceneManager.Instance.RestartGame();
				}
			}
			else
			{
			   hasbeencreated = true;
			}
		}
	}
}
