using UnityEngine;

public class Cell : MonoBehaviour
{
	// Contents of the cell
	public enum CellType
	{
		Nothing,
		Wall,
		Room,
		Corridor,
		Cavern
	};

	// Cell neighbour identifiers
	public const int N  = 0;
	/// <summary>
	/// Neighbour indices run clockwise from north, 0 to 7, and index the eight-element neighbours
	/// array.
	/// </summary>
	public const int NE = 1;
	public const int E  = 2;
	public const int SE = 3;
	public const int S  = 4;
	public const int SW = 5;
	public const int W  = 6;
	public const int NW = 7;

	// Contents of the cell
	private CellType mContents = new CellType();

	// Map reference
	private Map mMap = null;

	// Value of this cell for flood-fill maps to find a path to a goal
	[HideInInspector]
	public int tag = -1;

	// Neighbouring cells
	[HideInInspector]
	public Cell[] neighbours = new Cell[ 8 ];

	// Feature we are contained in
	private MapFeature mFeature = null;

	// Sprite for debug rendering
	private SpriteRenderer mSprite = null;
	public Color? customColor = null;
	

	public CellType contents
	{
		get
		{
			return mContents;
		}
		set
		{
			mContents = value;
			// Setting contents repaints the sprite. A customColor that is set still takes
			// priority.
			sprite.color = color;
		}
	}

	public Map Map
	{
		get
		{
			return mMap;
		}
		set
		{
			mMap = value;
		}
	}
	
	public MapFeature feature
	{
		get
		{
			return mFeature;
		}
		set
		{
			mFeature = value;
		}
	}

	public SpriteRenderer sprite
	{
		get
		{
			return mSprite;
		}
	}

	public Vector3 center
	{
		get
		{
			Vector3 pos = transform.localPosition;
			// The cell position is treated as its lower-left corner. For example, local (3, 4)
			// gives a centre of (3.5, 4.5, 0), and z is dropped.
			return new Vector3(pos.x + 0.5f, transform.localPosition.y + 0.5f, 0);
		}
	}

	// Gets the corresponding color for the cell's contents
	public Color color
	{
		get
		{
			// A custom colour overrides the colour chosen by contents.
			if ( customColor != null ) {
				return customColor.Value;
			}

			switch( contents )
			{
				case CellType.Nothing:
				{
					return Color.black;
				}
				case CellType.Wall:
				{
					return new Color( 0.2f, 0.2f, 0.2f );
				}
				case CellType.Room:
				{
					return new Color( 0.43f, 0.34f, 0.23f );
				}
				case CellType.Cavern:
				{
					return new Color( 0.34f, 0.43f, 0.15f );
				}
				case CellType.Corridor:
				{
					return Color.gray;
				}
				default:
				{
					return Color.magenta;
				}
			}
		}
		set {
			customColor = value;
			// This check lets the colour be set before Awake. Awake then applies it.
			if ( mSprite != null ) {
				mSprite.color = color;
			}
		}
	}

	// On spawn
	void Awake()
	{
		mSprite = GetComponent< SpriteRenderer >();
		mSprite.color = color;
	}

	// Can the player traverse this cell?
	public bool IsPassable
	{
		get
		{
			switch( contents )
			{
				// Only Nothing and Wall block movement. Room, Corridor and Cavern cells are all
				// passable.
				case CellType.Nothing:
				case CellType.Wall:
				{
					return false;
				}
			}

			// Any other contents are passable
			return true;
		}
	}

	// Show connections for this cell to neighbours
	void Update()
	{
		// Only the four orthogonal links are drawn, never diagonals. Each link is drawn from both
		// of its cells every frame.
		if( Map != null && Map.showConnections == true && IsPassable == true )
		{
			if( neighbours[ N ] != null && neighbours[ N ].IsPassable == true )
			{
				Debug.DrawLine( center, neighbours[ N ].center, Color.red );
			}

			if( neighbours[ E ] != null && neighbours[ E ].IsPassable == true )
			{
				Debug.DrawLine( center, neighbours[ E ].center, Color.green );
			}
			
			if( neighbours[ S ] != null && neighbours[ S ].IsPassable == true )
			{
				Debug.DrawLine( center, neighbours[ S ].center, Color.blue );
			}
			
			if( neighbours[ W ] != null && neighbours[ W ].IsPassable == true )
			{
				Debug.DrawLine( center, neighbours[ W ].center, Color.yellow );
			}
		}
	}
}
