namespace EvteLio.Tx.Entities.Grid
{
    /// <summary>
    /// Wall numbers of a square tile for TileModel.TestWall, named by the side a line leaves the
    /// tile through: Left when j grows, Right when j falls, Top when i grows, Bottom when i falls
    /// (the numbering of DirectionHelper.GetWallIndex).
    /// </summary>
    public static class TileWallPlace
    {
        public const int Left = 0;
        public const int Bottom = 1;
        public const int Right = 2;
        public const int Top = 3;
    }
}
