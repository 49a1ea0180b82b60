using System.Collections.Generic;

namespace GarleVel.Atlas
{
	/// <summary>
	/// Packs the rectangles added with AddRect into as many atlases of the given size as needed.
	/// Entry.index is the order of the AddRect call; w and h are the placed size, which is the
	/// source size turned a quarter when flipped.
	/// </summary>
	public class Builder
	{
		private const int RESULT_OK = 0;
		private const int RESULT_RECT_TOO_LARGE = 1;
		private const int RESULT_TOO_MANY_ATLASES = 2;

		private int atlasWidth;
		private int atlasHeight;
		private int maxAllowedAtlasCount;
		private bool allowOptimizeSize;

		private List<RectSize> sourceRects = new List<RectSize>();
		private List<Data> atlases = new List<Data>();

		/// <summary>
		/// The packer turns a rectangle whenever that fits tighter, so allowRotation cannot forbid
		/// it; turned entries are marked flipped and the caller maps their UVs accordingly.
		/// </summary>
		public Builder(int atlasWidth, int atlasHeight, int maxAllowedAtlasCount, bool allowOptimizeSize, bool allowRotation)
		{
			this.atlasWidth = atlasWidth;
			this.atlasHeight = atlasHeight;
			this.maxAllowedAtlasCount = maxAllowedAtlasCount;
			this.allowOptimizeSize = allowOptimizeSize;
		}

		public void AddRect(int width, int height)
		{
			sourceRects.Add(new RectSize(width, height));
		}

		/// <summary>
		/// Returns RESULT_OK when every rectangle was placed. A rectangle that fits no empty atlas,
		/// or needing more than maxAllowedAtlasCount atlases, fails the whole build.
		/// </summary>
		public int Build()
		{
			atlases.Clear();

			List<int> remaining = new List<int>(sourceRects.Count);
			for (int i = 0; i < sourceRects.Count; i++) {
				remaining.Add(i);
			}

			while (remaining.Count > 0) {
				if (atlases.Count >= maxAllowedAtlasCount) {
					return RESULT_TOO_MANY_ATLASES;
				}

				List<RectSize> sizes = new List<RectSize>(remaining.Count);
				for (int i = 0; i < remaining.Count; i++) {
					sizes.Add(sourceRects[remaining[i]]);
				}

				MaxRectsBinPack packer = new MaxRectsBinPack(atlasWidth, atlasHeight);
				packer.Insert(sizes);
				List<Rect> mapped = packer.GetMapped();
				if (mapped.Count == 0) {
					return RESULT_RECT_TOO_LARGE;
				}

				List<Entry> entries = new List<Entry>(mapped.Count);
				for (int m = 0; m < mapped.Count; m++) {
					Entry entry = TakeSourceFor(mapped[m], remaining);
					if (entry != null) {
						entries.Add(entry);
					}
				}

				int height = atlasHeight;
				if (allowOptimizeSize) {
					while (packer.halveHeight()) {
						height /= 2;
					}
				}

				Data data = new Data();
				data.width = atlasWidth;
				data.height = height;
				data.occupancy = packer.Occupancy();
				data.entries = entries.ToArray();
				atlases.Add(data);
			}

			return RESULT_OK;
		}

		public Data[] GetAtlasData()
		{
			return atlases.ToArray();
		}

		/// <summary>
		/// The packer returns placed rectangles in its own order, so each is matched back to a not
		/// yet placed source of the same size, upright first, then turned.
		/// </summary>
		private Entry TakeSourceFor(Rect placed, List<int> remaining)
		{
			for (int pass = 0; pass < 2; pass++) {
				bool flipped = pass == 1;
				for (int i = 0; i < remaining.Count; i++) {
					RectSize source = sourceRects[remaining[i]];
					int w = flipped ? source.height : source.width;
					int h = flipped ? source.width : source.height;
					if (w == placed.width && h == placed.height) {
						Entry entry = new Entry();
						entry.index = remaining[i];
						entry.x = placed.x;
						entry.y = placed.y;
						entry.w = placed.width;
						entry.h = placed.height;
						entry.flipped = flipped;
						entry.src_w = source.width;
						entry.src_h = source.height;
						remaining.RemoveAt(i);
						return entry;
					}
				}
			}
			return null;
		}
	}
}
