/*
 * Applies one jump impulse, upward by JumpForce and against the sign of localScale.x by DashForce,
 * then deactivates, so each enable jumps once.
 */
using UnityEngine;

public class EnemyJump : MonoBehaviour
{
    public Rigidbody2D RB;
    public float JumpForce = 200;
    public float DashForce = 0;

    // Update is called once per frame
    void Update()
    {
        RB.AddForce(Vector2.up * JumpForce - Vector2.right * Mathf.Sign(RB.transform.localScale.x) * DashForce, ForceMode2D.Impulse);
        this.gameObject.SetActive(false);
    }
}
