using UnityEngine;

public class SingleColliderTimer : MonoBehaviour
{
    [Header("타이머 설정")]
    [SerializeField] private GameObject targetObject;             // 타이머를 작동시키는 오브젝트 (플레이어 차량)
    
    private bool isRunning = false;                               // 측정 중인지 여부
    private float elapsedTime = 0f;                               // 측정 시간 (초)
    
    void Update()
    {
        if (isRunning)
        {
            elapsedTime += Time.deltaTime;
        }
    }
    
    // 첫 통과 시 측정 시작, 다음 통과 시 측정 종료
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject != targetObject) return;
        
        isRunning = !isRunning;
        if (isRunning)
        {
            elapsedTime = 0f;
            Debug.Log("타이머 시작");
        }
        else
        {
            Debug.Log($"타이머 종료 - 기록: {elapsedTime:F2}초");
        }
    }
    
    public void initTimer()
    {
        isRunning = false;
        elapsedTime = 0f;
    }
}
