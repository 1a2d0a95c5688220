/*
 * Shifts this object vertically according to how far the player is above ParentPos. With
 * PlayerDistanceMax 400 and the player 200 above, the ratio is 0.5, so with the defaults the
 * target shift is 100. The local position eases toward that target at ShiftSpeed.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class CatchingPlayerLimits:MonoBehaviour {
	
	public float PlayerDistanceMin = 0;
	public float PlayerDistanceMax = 400;
	
	public float ShiftMin = 0;
	public float ShiftMax = 200;
	public float ShiftSpeed = 2;
	
	
	
	public GameObject ParentPos;
	
	void Start () {

	}
	
	void Update () {
		Vector2 pos = Vector3.zero;
		float val = Player.Get().transform.position.y-ParentPos.transform.position.y;

		val = Mathf.Clamp(val,PlayerDistanceMin,PlayerDistanceMax);
		
		pos.y = Mathf.Lerp(ShiftMin,ShiftMax,val/PlayerDistanceMax);
		
		// pos.x is zero, so this also eases the local x and z back toward zero.
		transform.localPosition = Vector3.Lerp(transform.localPosition,pos,Time.deltaTime*ShiftSpeed);
	}
}
