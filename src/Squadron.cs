/*
 * Spawns a line of enemies once the squadron's trigger is entered, moves each one along a shared
 * path with a fixed lag, and drops a collectible where the last enemy died once enough have died.
 * ShmupEnemy calls RemoveEnemy on death. The squadron hides itself and its enemies after the whole
 * line has run the path.
 */
using System.Collections.Generic;
using UnityEngine;

public class Squadron : MonoBehaviour
{
    public ShmupEnemy EnemyPrefab;
    public PathMovement Path;
    private bool Activated;
    private float Countdown;

    public float TimeBetweenEnemies = 0.5f;
    public int NumberOfEnemies = 5;
    public float InitialShift = 128f;

    private float ActualTime;

    public GameObject RewriteXPosObject;

    public float Delay;

    private int ActualNumberOfDeadEnemies;

    public GameObject CollectibleToShow;

    private List<ShmupEnemy> Enemies;
    private bool ColectibleWasShown;

    void Start()
    {
        // Starting the clock at -Delay holds back spawning and movement for Delay seconds after
        // activation.
        ActualTime = -Delay;
        ColectibleWasShown = false;
        ActualNumberOfDeadEnemies = 0;
        if (CollectibleToShow != null)
        {
            CollectibleToShow.SetActive(false);
        }

        Enemies = new List<ShmupEnemy>();
    }

    public void RemoveEnemy(Vector3 pos)
    {
        ActualNumberOfDeadEnemies++;
        // Shows the collectible once, when the count reaches NumberOfEnemies, at the position of
        // the enemy that died last.
        if(ActualNumberOfDeadEnemies >= NumberOfEnemies && !ColectibleWasShown)
        {
            ColectibleWasShown = true;
            if (CollectibleToShow != null)
            {
                CollectibleToShow.SetActive(true);
                // Reparented under the level, so hiding the squadron does not hide the
                // collectible.
                CollectibleToShow.transform.parent = Player.Get().LevelDefinitionScript.transform;
                CollectibleToShow.transform.position = pos;
            }
        }
    }

    void Update()
    {
        if(!Activated)
        {
            return;
        }

        // Checked before the clock advances: with 5 enemies 0.5 s apart and a TrackTime of 10,
        // everything hides once ActualTime passes 12.5.
        if (Path != null && ActualTime - NumberOfEnemies * TimeBetweenEnemies > Path.TrackTime)
        {
            for(int i = 0; i < Enemies.Count; i++)
            {
                Enemies[i].gameObject.SetActive(false);
            }
            gameObject.SetActive(false);
            return;
        }

        ActualTime += Time.deltaTime;

        if (ActualTime < 0f)
        {
            return;
        }

        //Movement of enemies
        Countdown -= Time.deltaTime;

        // Spawns one enemy per TimeBetweenEnemies until NumberOfEnemies exist; each enemy's index
        // in the list is its ID.
        if (Countdown <= 0f && NumberOfEnemies > Enemies.Count)
        {
            ShmupEnemy Enemy = Instantiate(EnemyPrefab, transform);
            Enemies.Add(Enemy);

            Enemy.Init(this, Enemies.Count-1);

            Vector3 BasePos = transform.position;
            if (RewriteXPosObject != null)
            {
                BasePos.x = RewriteXPosObject.transform.position.x;
            }
            Enemy.transform.position = BasePos + Vector3.right * InitialShift;  
            Countdown = TimeBetweenEnemies;
            
        }

        MoveEnemies();
    }


    void MoveEnemies()
    {
        if(Path == null)
        {
            return;
        }

        Vector3 BasePos = transform.position;
        if (RewriteXPosObject != null)
        {
            BasePos.x = RewriteXPosObject.transform.position.x;
        }
        for (int i = 0; i < Enemies.Count; i++)
        {
            // Enemy i runs i * TimeBetweenEnemies behind the first one and is hidden once its own
            // time passes the end of the track.
            if(ActualTime - i * TimeBetweenEnemies > Path.TrackTime)
            {
                Enemies[i].gameObject.SetActive(false);
            }
            else
            {
                // Subtracting the first track point makes the path relative, so it starts at the
                // base position shifted right by InitialShift.
                Enemies[i].transform.position = Path.GetPointOnTrackInTime(ActualTime - i * TimeBetweenEnemies) - new Vector3(Path.Track[0].PointStart.x, Path.Track[0].PointStart.y, 0f) + BasePos + Vector3.right * InitialShift;
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.layer == 25 && !Activated)
        {
            Helper.Log("Activated Squadron");
            Activated = true;
        }
    }
}
