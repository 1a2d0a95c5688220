/*
 * Empty component flagged to run in edit mode; it holds no members.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[ExecuteInEditMode]
public class SnapTilingSprite : MonoBehaviour
{
}
