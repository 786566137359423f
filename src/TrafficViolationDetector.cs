/*
 * Counts and logs each entry of the assigned vehicle into this trigger made while the assigned
 * light is at stage 2, and ResetViolationCounters zeroes the count. Other objects return before
 * the light is read.
 */
using UnityEngine;

public class TrafficViolationDetector : MonoBehaviour
{
    [Header("신호위반 감지 설정")]
    [SerializeField] private TrafficLight trafficLight;           // 감시할 신호등
    [SerializeField] private GameObject targetVehicle;            // 감시할 차량 (플레이어 차량)
    
    private int violationCount = 0;                               // 신호위반 횟수
    
    // 적색 신호(2단계)일 때 진입하면 신호위반
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject != targetVehicle || trafficLight.currentLight != 2) return;
        
        violationCount++;
        Debug.Log($"신호위반 감지: {other.gameObject.name} (총 {violationCount}회)");
    }
    
    public void ResetViolationCounters()
    {
        violationCount = 0;
    }
}
