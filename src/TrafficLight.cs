using UnityEngine;

public class TrafficLight : MonoBehaviour
{
    [Header("신호 설정")]
    public float[] lightDuration = { 5f, 2f, 5f };                // 단계별 지속 시간 (초) - 0: 녹색, 1: 황색, 2: 적색
    
    public int currentLight { get; private set; }                 // 현재 신호 단계
    
    private float[] initialDurations;                             // 시작 시 지속 시간
    private float timer;                                          // 현재 단계 경과 시간
    
    void Awake()
    {
        initialDurations = (float[])lightDuration.Clone();
    }
    
    void Update()
    {
        timer += Time.deltaTime;
        if (timer < lightDuration[currentLight]) return;
        
        // 다음 단계로 (0 → 1 → 2 → 0)
        timer = 0f;
        currentLight = (currentLight + 1) % lightDuration.Length;
        Debug.Log($"신호등 {name} 단계 변경: {currentLight}");
    }
    
    // 처음 지속 시간으로 0단계부터 다시 시작
    public void initLights()
    {
        lightDuration = (float[])initialDurations.Clone();
        currentLight = 0;
        timer = 0f;
    }
}
