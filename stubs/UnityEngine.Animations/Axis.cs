// Stand-in for Unity's UnityEngine.Animations namespace: src only imports it (BubbleManager.cs), so it
// holds just the Axis flags.
namespace UnityEngine.Animations
{
    [System.Flags]
    public enum Axis { None = 0, X = 1, Y = 2, Z = 4 }
}
