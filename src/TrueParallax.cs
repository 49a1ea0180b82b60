using UnityEngine;

/// <summary>
/// On the tile map camera: moves each layer by a share of the camera's movement since the
/// component was enabled, so far layers seem to move slower than the map. The tutorial turns it
/// off while it steers the camera.
/// </summary>
public class TrueParallax : MonoBehaviour
{
	public Transform[] layers = new Transform[0];
	/// <summary>
	/// Per layer: 0 stays fixed on the map, 1 moves along with the camera.
	/// </summary>
	public float[] factors = new float[0];

	private Vector3 cameraStart;
	private Vector3[] layerStarts = new Vector3[0];

	void OnEnable()
	{
		cameraStart = transform.position;
		layerStarts = new Vector3[layers.Length];
		for (int i = 0; i < layers.Length; i++) {
			if (layers[i] != null) {
				layerStarts[i] = layers[i].position;
			}
		}
	}

	void LateUpdate()
	{
		Vector3 moved = transform.position - cameraStart;
		moved.z = 0f;
		for (int i = 0; i < layers.Length && i < layerStarts.Length; i++) {
			if (layers[i] != null) {
				float factor = i < factors.Length ? factors[i] : 0f;
				layers[i].position = layerStarts[i] + moved * factor;
			}
		}
	}
}
