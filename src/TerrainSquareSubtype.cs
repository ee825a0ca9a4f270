/// <summary>
/// Pairs a sprite frame number with a subtype ID and exposes both read-only; the terrain drawing
/// code looks these up by neighbour key and draws FrameNum.
/// </summary>
public class TerrainSquareSubtype
{
        private int _frameNum = 0;
        public int FrameNum
        {
            get
            {
                return _frameNum;
            }
        }

        private string _id = "";
        public string ID
        {
            get
            {
                return _id;
            }
        }

        public TerrainSquareSubtype(int frameNum, string ID)
        {
            _frameNum = frameNum;
            _id = ID;
        }
}
