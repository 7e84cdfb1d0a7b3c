/*
 * Defines a rectangle of grid tiles, using its scale as the size in tiles and its position as the
 * first tile.
 */
using System.Collections.Generic;
using EvteLio.Tx.Helpers;
using UnityEngine;

namespace EvteLio.Tx.View
{
    public class TileZone : AssetView
    {
        [System.Serializable]
        public class TilePosition
        {
            public int x;
            public int z;

            public TilePosition(int x, int z)
            {
                this.x = x;
                this.z = z;
            }
        }
        public TileZone()
        {
        }

        public override Dictionary<string, object> Serialize()
        {
            return null;
        }

        public TilePosition[] GetTilePositions()
        {
            int width = Mathf.RoundToInt(transform.localScale.x);
            int length = Mathf.RoundToInt(transform.localScale.z);
            // Scale (3, 1, 2) gives width 3 and length 2, so 6 tiles are stored row by row at z *
            // width + x. A scale that rounds to 0 on either axis gives an empty array.
            TilePosition[] tilePositions =  new TilePosition[length * width];

            // If this offset rounds to (5, y, 2) with that scale, the tiles are (5, 2), (6, 2),
            // (7, 2), (5, 3), (6, 3) and (7, 3).
            Vector3 offset = TransformHelper.Round(TransformHelper.Divide(transform.position, TXSetup.blockSize));

            for (int z = 0; z < length; z++)
            {
                for (int x = 0; x < width; x++)
                {
                    tilePositions[z * width + x] = new TilePosition(Mathf.RoundToInt(offset.x) + x, Mathf.RoundToInt(offset.z) + z);

                }
            }

            return tilePositions;
        }
    }
}
