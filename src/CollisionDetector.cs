/*
 * Counts OnCollisionEnter messages and logs the other object's name with the running total;
 * ResetStatistics sets the count back to zero.
 */
using UnityEngine;

public class CollisionDetector : MonoBehaviour
{
    private int collisionCount = 0;                               // 충돌 횟수
    
    void OnCollisionEnter(Collision collision)
    {
        collisionCount++;
        Debug.Log($"충돌 감지: {collision.gameObject.name} (총 {collisionCount}회)");
    }
    
    public void ResetStatistics()
    {
        collisionCount = 0;
    }
}
