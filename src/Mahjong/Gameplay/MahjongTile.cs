/*
 * State of one tile: fixed id and position, a face that shuffling can change, and a removed flag.
 */
namespace Mahjong.Gameplay;

public sealed class MahjongTile(int id, int faceId, float x, float y, int layer)
{
    public int Id { get; } = id;

    public int FaceId { get; set; } = faceId;

    public float X { get; } = x;

    public float Y { get; } = y;

    public int Layer { get; } = layer;

    public bool IsRemoved { get; set; }
}
