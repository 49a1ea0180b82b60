// Vectrosity stand-in: LineManager keeps the lines handed to it (with the transform they follow) until they are removed or their time runs out; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
	public class LineManager : MonoBehaviour
	{
		private readonly List<VectorLine> lines = new List<VectorLine>();
		private readonly List<Transform> transforms = new List<Transform>();
		private readonly List<float> removeTimes = new List<float>();

		// A time of 0 keeps the line until RemoveLine; otherwise it goes after that many seconds.
		public void AddLine(VectorLine line, Transform thisTransform, float time)
		{
			lines.Add(line);
			transforms.Add(thisTransform);
			removeTimes.Add(time > 0f ? Time.time + time : 0f);
		}

		public void RemoveLine(VectorLine line)
		{
			int i = lines.IndexOf(line);
			if (i >= 0) {
				lines.RemoveAt(i);
				transforms.RemoveAt(i);
				removeTimes.RemoveAt(i);
			}
		}

		private void Update()
		{
			for (int i = lines.Count - 1; i >= 0; i--) {
				if (removeTimes[i] > 0f && Time.time >= removeTimes[i]) {
					RemoveLine(lines[i]);
				}
			}
		}
	}
}
