/*
 * Writes six indices per quad (numberOfQuads * 6 in all) as two triangles sharing vertices p and
 * p+2; quad 1 gives 4,5,6,4,6,7.
 */
namespace Brivizo.Vertices
{
    public class QuadIndexBufferData : IndexBufferData
    {
        public QuadIndexBufferData(IndexBufferType type, int numberOfQuads)
            : base(type, numberOfQuads * 6)
        {
            int x = 0;
            int p = 0;
            for (x = 0; x < numberOfQuads; x++)
            {
                Write((ushort)(p), (ushort)(p + 1), (ushort)(p + 2),
                    (ushort)(p), (ushort)(p + 2), (ushort)(p + 3));
                p += 4;
            }
        }
    }
}
