/*
 * Packs a list of rectangle sizes into one bin of fixed width and height, choosing each placement
 * by best short-side fit and allowing 90-degree rotation, with Entry and Data as plain holders for
 * an atlas result. MaxRectsBinPack keeps two lists: free rectangles, seeded by Init with the whole
 * bin, and placed rectangles. Insert repeatedly scores every remaining size against every free
 * rectangle, places the single best pair and splits the free rectangle it used. After Insert,
 * Occupancy and WastedBinArea read the area total it computes, and halveHeight can shrink the bin
 * when the placements stay within the first half of its height.
 */
using System.Collections.Generic;
using System;

namespace GarleVel.Atlas
{
	/// <summary>
	/// A bare width and height with no position; Insert takes a list of these as its input.
	/// </summary>
	internal struct RectSize
	{
	    public int width;
	    public int height;
	
	    public RectSize (int w, int h)
	    {
	        width = w;
	        height = h;
	    }
	}
	
	public class Entry
	{
	    public int index;
	    public int x;
	    public int y;
	    public int w;
	    public int h;
	    public bool flipped;
	    public int src_w;
	    public int src_h;
	}
	
	public class Data
	{
	    public int width;
	    public int height;
	    public float occupancy;
	    public Entry[] entries;
	
	    /// <summary>
	    /// Returns the first entry whose index matches, or null when none does; Array.Find throws
	    /// if entries itself is null.
	    /// </summary>
	    public Entry FindEntryWithIndex (int index)
	    {
	        return Array.Find(entries, delegate(Entry e) { return index == e.index; });
	    }
	}
	
	
	internal class MaxRectsBinPack
	{
	    /// <summary>
	    /// Sum of the placed areas, rebuilt from scratch at the end of each Insert and held as a
	    /// long.
	    /// </summary>
	    long usedSurfaceArea;
	    int binWidth;
	    int binHeight;
	    /// <summary>
	    /// Largest bottom edge (y + height) recorded by ScoreRect for candidates that fit;
	    /// halveHeight compares it against the bin height.
	    /// </summary>
	    int maxY;
	    List<Rect> usedRectangles = new List<Rect>();
	    List<Rect> freeRectangles = new List<Rect>();
	    
	    /// <summary>
	    /// Leaves the free list empty, so nothing can be placed until Init is called.
	    /// </summary>
	    public MaxRectsBinPack(){
	    }
	    public MaxRectsBinPack(int width, int height)
	    {
	        Init(width, height);
	    }
	
	    public void Init(int width, int height)
	    {
	        binWidth = width;
	        binHeight = height;
	        
	        // The free list starts as one rectangle covering the whole bin, and clearing both
	        // lists lets one instance be reused for another pack.
	        Rect r = new Rect();
	        r.x = 0;
	        r.y = 0;
	        r.width = width;
	        r.height = height;
	
	        usedRectangles.Clear();
	
	        freeRectangles.Clear();
	        freeRectangles.Add(r);
	    }
	
	    /// <summary>
	    /// Example: binHeight 1024 and maxY 400 halve the height to 512 and return true, while maxY
	    /// 600 or 0 leaves it unchanged. Only binHeight changes; the free and placed lists stay as
	    /// they were.
	    /// </summary>
	    public bool halveHeight()
	    {
	        if(maxY > 0 && maxY < binHeight / 2)
	        {
	            binHeight = binHeight / 2;
	            return true;
	        }
	        return false;
	    }
	
	    /// <summary>
	    /// Consumes its input: each placed size is removed from rects, so afterwards the caller's
	    /// list holds only the sizes that did not fit. Returns true only when the placed count
	    /// equals the input count.
	    /// </summary>
	    public bool Insert(List<RectSize> rects)
	    {
	        int num_rects = rects.Count;
	        Rect bestNode = new Rect();
	        Rect newNode = new Rect();
	        while(rects.Count > 0)
	        {
	            int bestShortSideFit = int.MaxValue;
	            int bestLongSideFit = int.MaxValue;
	
	            int bestRectIndex = -1;
	            int freeRectIndex = -1;
	
	            int count = rects.Count;
	            for(int i=0; i<count; ++i)
	            {
	                int score1 = 0;
	                int score2 = 0;
	                
	                RectSize rect = rects[i];
	                int width = rect.width;
	                int height = rect.height;
	                
	                int tempFreeRectIndex = 0;
	                // Zero height is the "nothing fit" marker that ScoreRect checks after the
	                // search.
	                newNode.height = 0;
	                ScoreRect(ref newNode, rect.width, rect.height, ref score1, ref score2, ref tempFreeRectIndex);
	                
	                if(score1 < bestShortSideFit || (score1 == bestShortSideFit && score2 < bestLongSideFit))
	                {
	                    bestShortSideFit = score1;
	                    bestLongSideFit = score2;
	                    bestNode = newNode;
	                    bestRectIndex = i;
	                    freeRectIndex = tempFreeRectIndex;
	                    if(score1 == 0)
	                    {
	                        break;
	                    }
	                }
	            }
	
	            // No remaining size fits any free rectangle, so the loop stops and the leftovers
	            // stay in rects.
	            if(bestRectIndex == -1)
	            {
	                break;
	            }
	
	            PlaceRect(bestNode, freeRectIndex);
	            rects.RemoveAt(bestRectIndex);
	        }
	        
	        usedSurfaceArea = 0;
	
	        int rectCount = usedRectangles.Count;
	        for(int i=0; i<rectCount; ++i)
	        {
	            Rect r = usedRectangles[i];
	            usedSurfaceArea += r.width * r.height;
	        }
	        return usedRectangles.Count == num_rects;
	    }
	
	    public List<Rect> GetMapped()
	    {
	        return usedRectangles;
	    }
	
	    public float Occupancy()
	    {
	        return usedSurfaceArea / (float)(binWidth * binHeight);
	    }
	
	    public int WastedBinArea()
	    {
	        return (int)(binWidth * binHeight - usedSurfaceArea);
	    }
	
	    /// <summary>
	    /// When nothing fits, both scores become int.MaxValue, so the candidate cannot pass
	    /// Insert's strict less-than test and bestRectIndex stays -1 if no size fits.
	    /// </summary>
	    void ScoreRect(ref Rect rect, int width, int height, ref int score1, ref int score2, ref int freeRectIndex)
	    {
	        score1 = int.MaxValue;
	        score2 = int.MaxValue;
	        freeRectIndex = int.MaxValue;
	        
	        FindPositionForNewNodeBestShortSideFit(ref rect, width, height, ref score1, ref score2, ref freeRectIndex);
	        if(rect.height == 0)
	        {
	            score1 = int.MaxValue;
	            score2 = int.MaxValue;
	        }
	        else
	        {
	            int rectMaxY = rect.height + rect.y;
	            if(rectMaxY > maxY)
	                maxY = rectMaxY;
	        }
	    }
	
	    /// <summary>
	    /// SplitFreeNode always returns true, so the used free rectangle is always removed. Its
	    /// leftover strips are appended at the end of the list first, which leaves freeRectIndex
	    /// still pointing at it.
	    /// </summary>
	    void PlaceRect(Rect node, int freeRectIndex)
	    {
	        Rect freeRect = freeRectangles[freeRectIndex];
	        bool rem = SplitFreeNode(freeRect, node);
	        if(rem)
	            freeRectangles.RemoveAt(freeRectIndex); // erase freeRectIndex freeRectangles              
	        usedRectangles.Add(node);
	    }
	
	    /// <summary>
	    /// Squares skip the rotated test because rotating gives the same size. Example: a 30x20
	    /// item in a 64x32 free rectangle upright leaves 34 and 12 (short 12), but rotated to 20x30
	    /// it leaves 44 and 2 (short 2), so the rotated placement wins. Only an upright perfect fit
	    /// ends the search early.
	    /// </summary>
	    void FindPositionForNewNodeBestShortSideFit(ref Rect bestNode, int width, int height, ref int bestShortSideFit, ref int bestLongSideFit, ref int freeRectIndex)
	    {
	        bestNode.height = 0;
	        bool useBottom = width == height;
	        bestShortSideFit = int.MaxValue;
	        
	        int count = freeRectangles.Count;
	        for(int i=0; i<count; ++i)
	        {
	            Rect rect = freeRectangles[i];
	            // Try to place the rectangle in upright (non-flipped) orientation.
	            if(rect.width >= width && rect.height >= height)
	            {
	                int leftoverHoriz = rect.width - width;
	                int leftoverVert = rect.height - height;
	                int shortSideFit = Math.Min(leftoverHoriz, leftoverVert);
	                int longSideFit = Math.Max(leftoverHoriz, leftoverVert);
	
	                if(shortSideFit < bestShortSideFit || (shortSideFit == bestShortSideFit && longSideFit < bestLongSideFit))
	                {
	                    bestNode.x = rect.x;
	                    bestNode.y = rect.y;
	                    bestNode.width = width;
	                    bestNode.height = height;
	                    
	                    bestShortSideFit = shortSideFit;
	                    bestLongSideFit = longSideFit;
	                    freeRectIndex = i;
	                    
	                    if(shortSideFit == 0)
	                    {
	                        // found a perfect match, bail out
	                        break;
	                    }
	                }
	            }
	            // try flipped as well
	            if(!useBottom && rect.width >= height && rect.height >= width)
	            {
	                int flippedLeftoverHoriz = rect.width - height;
	                int flippedLeftoverVert = rect.height - width;
	                int flippedShortSideFit = Math.Min(flippedLeftoverHoriz, flippedLeftoverVert);
	                int flippedLongSideFit = Math.Max(flippedLeftoverHoriz, flippedLeftoverVert);
	
	                if(flippedShortSideFit < bestShortSideFit  || (flippedShortSideFit == bestShortSideFit && flippedLongSideFit < bestLongSideFit))
	                {
	                    bestNode.x = rect.x;
	                    bestNode.y = rect.y;
	                    bestNode.width = height;
	                    bestNode.height = width;
	                    
	                    bestShortSideFit = flippedShortSideFit;
	                    bestLongSideFit = flippedLongSideFit;
	                    freeRectIndex = i;
	                }
	            }
	        }
	    }
	
	    /// <summary>
	    /// Only the chosen free node is split; the other free rectangles are left unchanged. The
	    /// first block adds the strip past the used node's bottom edge at full width, or else the
	    /// strip above it. The second block adds the strip to its right or left; when a vertical
	    /// strip was already added, its height is trimmed. Example: free 64x32 at (0,0) with used
	    /// 20x30 at (0,0) yields 64x2 at (0,30) and 44x30 at (20,0), which do not overlap and,
	    /// together with the used node, cover the free node.
	    /// </summary>
	    bool SplitFreeNode(Rect freeNode, Rect usedNode)
	    {
	        bool adjusted = true;
	        bool added = false;
	        
	        // Test with SAT if the rectangles even intersect.
	        if (usedNode.x < freeNode.x + freeNode.width)
	        {
	            if(usedNode.y + usedNode.height < freeNode.y + freeNode.height)
	            {
	                adjusted = false;
	            
	                Rect newNode = freeNode;
	            
	                newNode.y = usedNode.y + usedNode.height;
	                newNode.height = freeNode.y + freeNode.height - (usedNode.y + usedNode.height);
	                
	                freeRectangles.Add(newNode);
	                added = true;
	            }
	            else if(usedNode.y > freeNode.y && usedNode.y < freeNode.y + freeNode.height)
	            {
	                Rect newNode = freeNode;
	            
	                newNode.height = usedNode.y - newNode.y;
	            
	                freeRectangles.Add(newNode);
	                added = true;
	            }
	        }
	
	        if(usedNode.y < freeNode.y + freeNode.height)
	        {
	            // With adjusted false, the right strip keeps freeNode.y and takes the used node's
	            // height, so it sits beside the used node and stays clear of the full-width strip
	            // below.
	            if(usedNode.x + usedNode.width < freeNode.x + freeNode.width)
	            {
	                Rect newNode = freeNode;
	                
	                newNode.x = usedNode.x + usedNode.width;
	                newNode.width = freeNode.x + freeNode.width - (usedNode.x + usedNode.width);
	                
	                if(added)
	                {
	                    newNode.height = usedNode.height;
	                    if(adjusted)
	                    {
	                        newNode.y += usedNode.height;
	                    }
	                }
	
	                freeRectangles.Add(newNode);
	            }
	            else if(usedNode.x > freeNode.x && usedNode.x < freeNode.x + freeNode.width)
	            {
	                Rect newNode = freeNode;
	                
	                newNode.width = usedNode.x - newNode.x;
	                
	                if(added)
	                {
	                    newNode.height -= usedNode.height;
	                    if(adjusted)
	                    {
	                        newNode.y += usedNode.height;
	                    }
	                }
	
	                freeRectangles.Add(newNode);
	            }
	        }
	
	        return true;
	    }                                             
	}
}
