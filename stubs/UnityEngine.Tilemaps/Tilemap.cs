// Stand-in for Unity's UnityEngine.Tilemaps.Tilemap: keeps its color, draws nothing.
namespace UnityEngine.Tilemaps
{
    public class Tilemap : Behaviour
    {
        public Color color = Color.white;
    }
}
