using System.Collections.Generic;
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
    public EnemyEnvInteraction EnemyPrefab;

    public float JumpForce = 50;
    public float DashForce = 50;
    public float TimeToActivateLogic = 1.0f;

    /// <summary>
    /// Entries are never removed, so Enemies.Count includes destroyed enemies. The spawner
    /// therefore creates NumberOfEnemies in total rather than keeping a constant population.
    /// </summary>
    List<EnemyInstance> Enemies;

    [System.Serializable]
    public class EnemyInstance
    {
        public EnemyEnvInteraction Instance;
        public bool JumpedAway;
        public float ActualTime;
    }

    public int NumberOfEnemies = 1;
    public float TimeBetweenEnemies = 1.0f;

    public bool Mirrored;
    public float ExitSceneTime = 0;
    /// <summary>
    /// Starts at zero, so the first enemy spawns on the first fixed step.
    /// </summary>
    float Countdown;

    void SpawnEnemy()
    {
        if (EnemyPrefab == null)
        {
            return;
        }

        var enemy = Instantiate(EnemyPrefab, transform);
        enemy.transform.localPosition = Vector3.zero;

        if (Mirrored)
        {
            var scale = enemy.transform.localScale;
            scale.x = -scale.x;
            enemy.transform.localScale = scale;
        }

        enemy.InitSpawn(TimeToActivateLogic);
        var rb = enemy.GetComponent<Rigidbody2D>();

        if (rb != null)
        {
            // The spawn impulse goes up by JumpForce and adds DashForce opposite the sign of the
            // enemy's x scale, so Mirrored reverses the dash direction.
            rb.AddForce(Vector2.up * JumpForce - Vector2.right * Mathf.Sign(enemy.transform.localScale.x) * DashForce, ForceMode2D.Impulse);
        }

        var item = new EnemyInstance();
        item.Instance = enemy;
        item.JumpedAway = false;
        item.ActualTime = 0;
        Enemies.Add(item);
    }

    private void Start()
    {
        Enemies = new List<EnemyInstance>();
    }

    private void FixedUpdate()
    {
        Countdown -= Time.deltaTime;

        if (Countdown <= 0 && NumberOfEnemies > Enemies.Count)
        {
            SpawnEnemy();
            Countdown = TimeBetweenEnemies;
        }

        for (int i = 0; i < Enemies.Count; i++)
        {
            // An ExitSceneTime of zero or less turns off jumping away entirely.
            if (ExitSceneTime > 0 && !Enemies[i].JumpedAway)
            {
                Enemies[i].ActualTime += Time.fixedDeltaTime;

                if (Enemies[i].ActualTime >= ExitSceneTime)
                {
                    // A destroyed instance compares equal to null under Unity's overloaded
                    // operator. Its entry is skipped and stays unmarked.
                    if (Enemies[i].Instance != null &&
                        Enemies[i].Instance.JumpScript.CanJumpAgainActualDelay <= 0 &&
                        Enemies[i].Instance.TriggerToCheckWhenJumpingAway.InContact >= 0)
                    {
                        Enemies[i].Instance.JumpAway(); 
                        // Marking the entry stops its timer, so JumpAway is requested at most once
                        // per enemy.
                        Enemies[i].JumpedAway = true;
                    }
                }
            }
        }
    }
}
