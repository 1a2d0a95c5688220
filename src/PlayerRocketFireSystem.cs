/*
 * Spawns projectiles for the rocket: Fire(index) creates one projectile per firing position of the
 * chosen system, parents it under the level and aims it from that position's transform.
 */
using UnityEngine;

public class PlayerRocketFireSystem : MonoBehaviour {

    public FiringSystem[] FiringSystems;

    [System.Serializable]
    public class FiringSystem
    {
        public GameObject[] FiringPosition;
        public Projectile ProjectilePrefab;
    }

    public void Fire(int index)
    {
        for(int i = 0; i < FiringSystems[index].FiringPosition.Length; i++)
        {
            Projectile proj = Instantiate<Projectile>(FiringSystems[index].ProjectilePrefab, Player.Get().LevelDefinitionScript.transform);
            proj.Init(FiringSystems[index].FiringPosition[i].transform);
        }
    }

    void Start ()
    {
		
	}
	
	void Update ()
    {
		
	}
}
