using System;
using UnityEngine;

namespace RalteNex {
	public enum FieldTileBorder {
		None,
		Hover,
	}

	public enum FieldTileAccent {
		None, Selected, Move, MoveLast, RangedMove, Obstacle,
		Ally, Enemy, EnemyHalf, Neutral, TargetTile,
	}

	public class FieldTile : MonoBehaviour {
		public FieldTileBorder border;
		public FieldTileAccent accent;
		public CreatureStack creature;
		public bool isHidden;
		// Nothing stands or walks on an obstacle.
		public bool isObstacle;
		// Something on the tile can be activated.
		public bool canActivate;
		public int tileX;
		public int tileY;

		public IntVector2 index {
			get { return new IntVector2( tileX, tileY ); }
		}
	}

	/// <summary>
	/// A hex grid of width by height pointy-top tiles at axial indices, built from the tile
	/// prototype. tileSize is a tile's radius, which is also the length of each border.
	/// </summary>
	public class Field : MonoBehaviour {
		public GameObject tilePrototype;
		public int width;
		public int height;
		public float tileSize = 40f;

		private FieldTile[,] _tiles;
		private static readonly float Sqrt3 = (float)Math.Sqrt( 3.0 );

		private void Awake() {
			_tiles = new FieldTile[ width, height ];
			for( int x = 0; x < width; ++x ) {
				for( int y = 0; y < height; ++y ) {
					GameObject tileObject = (GameObject)Instantiate( tilePrototype, Vector3.zero, Quaternion.identity );
					tileObject.transform.parent = transform;
					tileObject.transform.localPosition = GetPositionAtIndex( x, y ) - transform.position;
					tileObject.SetActive( true );
					FieldTile tile = tileObject.GetComponent<FieldTile>();
					tile.tileX = x;
					tile.tileY = y;
					_tiles[ x, y ] = tile;
				}
			}
		}

		public FieldTile GetTileAtIndex( int x, int y ) {
			if( x < 0 || y < 0 || x >= width || y >= height ) {
				return null;
			}
			return _tiles[ x, y ];
		}

		public FieldTile GetTileAtIndex( IntVector2 index ) {
			return GetTileAtIndex( index.x, index.y );
		}

		public Vector3 GetPositionAtIndex( int x, int y ) {
			return transform.position + new Vector3( tileSize * Sqrt3 * ( x + 0.5f * y ), tileSize * 1.5f * y, 0f );
		}

		/// <summary>
		/// The tile whose hexagon holds the point, or null.
		/// </summary>
		public FieldTile GetTileAtPosition( Vector2 position ) {
			Vector2 local = position - (Vector2)transform.position;
			float r = local.y / ( 1.5f * tileSize );
			float q = local.x / ( Sqrt3 * tileSize ) - 0.5f * r;
			float s = -q - r;
			int x = (int)Math.Round( q );
			int y = (int)Math.Round( r );
			int z = (int)Math.Round( s );
			if( Math.Abs( x - q ) > Math.Abs( y - r ) && Math.Abs( x - q ) > Math.Abs( z - s ) ) {
				x = -y - z;
			} else if( Math.Abs( y - r ) > Math.Abs( z - s ) ) {
				y = -x - z;
			}
			return GetTileAtIndex( x, y );
		}

		public float GetBorderLength( int direction ) {
			return tileSize;
		}

		/// <summary>
		/// The border facing Utilities.Directions[direction], from a tile's centre, running in
		/// turning order: it ends where the border of the next direction begins.
		/// </summary>
		public void GetBorderLine( int direction, out Vector2 from, out Vector2 to ) {
			from = Corner( 60f * direction - 30f );
			to = Corner( 60f * direction + 30f );
		}

		private Vector2 Corner( float degrees ) {
			double angle = degrees * Math.PI / 180.0;
			return new Vector2( tileSize * (float)Math.Cos( angle ), tileSize * (float)Math.Sin( angle ) );
		}
	}
}
