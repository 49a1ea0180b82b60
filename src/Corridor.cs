using UnityEngine;
using System.Collections.Generic;

// Corridor between two rooms on the map
public class Corridor : MapFeature
{
	// Struct for a line segment through the corrider
	public struct LineSegment
	{
		public Vector3 start;
		public Vector3 end;
	}

	/// <summary>
	/// Holds one segment for aligned rooms, or two for the L-shaped fallback.
	/// </summary>
	private List< LineSegment > mSegments = new List< LineSegment >( 1 );
	private Room room1;
	private Room room2;

	// One or more line segments that go through the corridor
	public List< LineSegment > segments
	{
		get
		{
			return mSegments;
		}
	}

	// Corridor constructor
	public Corridor( Room r1, Room r2, Color color )
	{
		// The corridor is added to both rooms before its segments are built. Room size and
		// position must already be set, because BuildCorridor reads them.
		mId = string.Format( "{0} <-> {1}", r1.id, r2.id );
		debugColor = color;
		room1 = r1;
		room2 = r2;
		room1.mCorridors.Add( this );
		room2.mCorridors.Add( this );

		BuildCorridor();
	}

	// Given one of the two rooms this corridor links together, return
	// the other one
	public Room otherRoom( Room startingRoom )
	{
		if( room1 == startingRoom )
		{
			return room2;
		}
		else if( room2 == startingRoom )
		{
			return room1;
		}
		else
		{
			Debug.LogError( "Room not on corridor: " + startingRoom.id );
			// Returns null for a room this corridor does not join.
			return null;
		}
	}

	private void BuildCorridor()
	{
		// Try and find two spots between the rooms that are the same. Much
		// more difficult with irregular rooms, such as generated caverns
		// Find two matching positions for the start end end points
		int r1X = room1.width / 2;
		int r1Y = room1.height / 2;
		int r2X = room2.width / 2;
		int r2Y = room2.height / 2;

		// Centres use integer division: a width of 5 gives column 2, and a width of 4 gives column
		// 2.
		if( ( r1X + room1.X == r2X + room2.X ) || // Are the rooms vertically aligned?
			( r1Y + room1.Y == r2Y + room2.Y ) ) // Are the rooms horizontally aligned?
		{
			// Rooms are aligned, only one corridor segment needed
			AddLineSegment( r1X, r1Y, r2X, r2Y );
		}
		else
		{
			// Rooms are offset, so figure out a solution that uses
			// multiple corridor cells
			int worldR1X = r1X + room1.X;
			int worldR1Y = r1Y + room1.Y;
			int worldR2X = r2X + room2.X;
			int worldR2Y = r2Y + room2.Y;

			// Determine which direction we will be travelling, well
			// a direction in particular
			int dX = worldR1X - worldR2X;
			int dY = worldR1Y - worldR2Y;
			int dXMag = Mathf.Abs( dX );
			int dYMag = Mathf.Abs( dY );

			bool corridorFound = false;

			// If the horizontal distance between the two rooms (centres) is
			// less than or equal to the vertical distance, we try to do the
			// corridor vertically
			if( dXMag <= dYMag )
			{
				// Finds the first column that both rooms share, starting at room1's left edge. The
				// rows stay at the centre rows, so the segment is vertical.
				for( int room1HPos = 0; room1HPos < room1.width; ++room1HPos )
				{
					for( int room2HPos = 0; room2HPos < room2.width; ++room2HPos )
					{
						r1X = room1HPos;
						r2X = room2HPos;

						// Are the cells aligned?
						if( r1X + room1.X == r2X + room2.X )
						{
							corridorFound = true;
							break;
						}
					}

					if( corridorFound == true )
					{
						break;
					}
				}

				// We have found a solution
				if( corridorFound == true )
				{
					AddLineSegment( r1X, r1Y, r2X, r2Y );
				}
			}
			else
			{
				// Finds the first shared row. The columns stay at the centre columns, so the
				// segment is horizontal.
				for( int room1VPos = 0; room1VPos < room1.height; ++room1VPos )
				{
					for( int room2VPos = 0; room2VPos < room2.height; ++room2VPos )
					{
						r1Y = room1VPos;
						r2Y = room2VPos;

						// Do the cells line up?
						if( r1Y + room1.Y == r2Y + room2.Y )
						{
							corridorFound = true;
							break;
						}
					}

					if( corridorFound == true )
					{
						break;
					}
				}

				// We have found a solution
				if( corridorFound == true )
				{
					AddLineSegment( r1X, r1Y, r2X, r2Y );
				}
			}

			// If we didn't find a good way to get between the two rooms, our job
			// is to find any way between the rooms. We do this by using the room
			// centres, which, however they have been generated, will have a corridor
			// cell (if the corridor is even in just one cell)
			if( corridorFound == false )
			{
				// Resets the centres, because the search loops overwrote one axis.
				r1X = room1.width / 2;
				r1Y = room1.height / 2;
				r2X = room2.width / 2;
				r2Y = room2.height / 2;

				// The corridor will travel from r1 along the Y axis,
				// and will then turn in the corner along the X axis, before
				// meeting r2

				// First piece of corridor, to the corner
				Vector3 r1Pos = room1.GetCellCenter( r1X, r1Y ).Value;
				// The path is L-shaped: it runs along room1's centre column to room2's centre row,
				// then along that row to room2's centre.
				Vector3 r2Pos = room2.GetCellCenter( r2X, r2Y ).Value;
				LineSegment xCorridor;
				xCorridor.start = r1Pos;
				xCorridor.end = new Vector3( r1Pos.x, r2Pos.y );
				mSegments.Add( xCorridor );

				// Second piece of corridor, to r2
				LineSegment yCorridor;
				yCorridor.start = xCorridor.end;
				yCorridor.end = r2Pos;
				mSegments.Add( yCorridor );
			}
		}
	}

	private void AddLineSegment( int r1X, int r1Y, int r2X, int r2Y )
	{
		// Create a line segment between r1 and r2
		LineSegment lineSegment = new LineSegment();
		lineSegment.start = room1.GetCellCenter( r1X, r1Y ).Value;
		lineSegment.end = room2.GetCellCenter( r2X, r2Y ).Value;
		mSegments.Add( lineSegment );
	}

	public override void DebugDraw()
	{
		// Show centre connection
		Debug.DrawLine( room1.center, room2.center, new Color( 0.4f, 0.4f, 0.4f ) );

		// Show segments
		foreach( LineSegment lineSegment in mSegments )
		{
			Debug.DrawLine( lineSegment.start, lineSegment.end, debugColor );
		}
	}
}
